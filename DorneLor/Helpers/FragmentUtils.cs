/*
 * Static helpers for Android views: moving the caret to the end of an EditText, recursively
 * detaching view trees, and styling or filling the text field inside an AppCompat SearchView.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    public static class FragmentUtils
    {
        /// <summary>
        /// Shifts the cursor to the end of the text in a EditText.
        /// </summary>
        /// <param name="et">The EditText instance</param>
        public static void MoveCursorToEnd(EditText et)
        {
            if (et != null)
            {
                // Selecting at the text length puts an empty selection after the last character; a
                // null EditText is ignored.
                et.SetSelection(et.Length());
            }
        }

        /// <summary>
        /// Only ViewGroups are processed; any other view becomes null through the as-cast and is
        /// ignored. Each group's background drawable loses its callback before its children are
        /// visited recursively.
        /// </summary>
        public static void UnbindView(View view)
        {
            view = view as ViewGroup;
            if (view != null)
            {
                if ((view as ViewGroup).Background != null)
                    (view as ViewGroup).Background.Callback = null;
                for (int i = 0; i < (view as ViewGroup).ChildCount; i++)
                {
                    UnbindView((view as ViewGroup).GetChildAt(i));
                    (view as ViewGroup).RemoveAllViews();
                }
            }
        }
        
        internal static void SetSearchViewTextColor(Android.Support.V7.Widget.SearchView searchView)
        {
            // Looks up the search field by its AppCompat id, sets its background to RGB 60, 97,
            // 132 and sets the keyboard action to Search.
            var editText = (AutoCompleteTextView) searchView.FindViewById(Resource.Id.search_src_text);
            editText.SetBackgroundColor(new Color(60, 97, 132));
            editText.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
        }

        internal static void SetSearchViewText(Android.Support.V7.Widget.SearchView searchView, string searchText)
        {
            var editText = (AutoCompleteTextView)searchView.FindViewById(Resource.Id.search_src_text);
            editText.Text = searchText;
            editText.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
        }
    }
}
