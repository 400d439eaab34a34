// Stand-in for the Xamarin.Android.Support libraries (V4: DrawerLayout, MenuItemCompat, GravityCompat, ContextCompat,
// FileProvider; V7: AppCompatActivity, ActionBar, ActionBarDrawerToggle, Toolbar, SearchView): state and events as
// on a device, nothing drawn.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    /// <summary>Menu item helpers.</summary>
    public static class MenuItemCompat
    {
        public static Android.Views.View GetActionView(IMenuItem item)
        {
            return item.ActionView;
        }
    }

    public static class GravityCompat
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Resource helpers.</summary>
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }
    }

    /// <summary>Shares files as content:// URIs.</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/files" + new System.Uri(file.AbsolutePath).AbsolutePath);
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// A layout whose first child is the content and whose further children are drawers that open and close.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<Android.Views.View> _open = new HashSet<Android.Views.View>();
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void AddDrawerListener(IDrawerListener listener)
        {
            _listeners.Add(listener);
        }

        public void OpenDrawer(Android.Views.View drawerView)
        {
            if (drawerView != null && _open.Add(drawerView))
            {
                // Only OnDrawerOpened and OnDrawerClosed are ever called here. The support
                // DrawerLayout also reports OnDrawerSlide and OnDrawerStateChanged while a drawer
                // animates, and it calls OnDrawerOpened only once the opening settles.
                _listeners.ForEach(l => l.OnDrawerOpened(drawerView));
            }
        }

        public void OpenDrawer(int gravity)
        {
            // The support DrawerLayout throws IllegalArgumentException when no drawer has that
            // gravity; here OpenDrawer and CloseDrawer by gravity quietly do nothing then, because
            // Drawer gives null.
            OpenDrawer(Drawer(gravity));
        }

        public void CloseDrawer(Android.Views.View drawerView)
        {
            if (drawerView != null && _open.Remove(drawerView))
            {
                _listeners.ForEach(l => l.OnDrawerClosed(drawerView));
            }
        }

        public void CloseDrawer(int gravity)
        {
            CloseDrawer(Drawer(gravity));
        }

        public void CloseDrawers()
        {
            foreach (var drawer in new List<Android.Views.View>(_open))
            {
                CloseDrawer(drawer);
            }
        }

        public bool IsDrawerOpen(Android.Views.View drawer)
        {
            return _open.Contains(drawer);
        }

        public bool IsDrawerOpen(int drawerGravity)
        {
            return _open.Contains(Drawer(drawerGravity));
        }

        /// <summary>The drawer child for a gravity: the first drawer for Start, the last for End.</summary>
        private Android.Views.View Drawer(int gravity)
        {
            // Picks the drawer by its position among the children, not by its layout_gravity as
            // the support DrawerLayout does. With three children, Start gives child 1 and End
            // gives child 2; with two children, both give child 1.
            return ChildCount < 2 ? null : GetChildAt(gravity == V4.View.GravityCompat.End ? ChildCount - 1 : 1);
        }

        /// <summary>Told when a drawer opens or closes.</summary>
        public interface IDrawerListener : Android.Runtime.IJavaObject
        {
            void OnDrawerOpened(Android.Views.View drawerView);

            void OnDrawerClosed(Android.Views.View drawerView);

            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);

            void OnDrawerStateChanged(int newState);
        }
    }
}

namespace Android.Support.V7.App
{
    /// <summary>An activity with a support action bar (a Toolbar set by SetSupportActionBar, else a plain one).</summary>
    public class AppCompatActivity : Activity
    {
        private ActionBar _actionBar = new ActionBar(null);

        public ActionBar SupportActionBar
        {
            get { return _actionBar; }
        }

        /// <summary>The toolbar serving as action bar, if any.</summary>
        public V7.Widget.Toolbar SupportToolbar { get; private set; }

        public void SetSupportActionBar(V7.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            _actionBar = new ActionBar(toolbar) { Title = toolbar?.Title ?? Title };
            if (toolbar != null)
            {
                toolbar.NavigationOnClick = () => OnMenuItemSelected(0, new MenuItem(Android.Resource.Id.Home, 0, ""));
            }
        }

        public void SupportInvalidateOptionsMenu()
        {
            InvalidateOptionsMenu();
        }
    }

    /// <summary>The action bar: title and home button.</summary>
    public class ActionBar : Java.Lang.Object
    {
        private readonly V7.Widget.Toolbar _toolbar;
        private string _title;

        internal ActionBar(V7.Widget.Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                if (_toolbar != null)
                {
                    _toolbar.Title = value;
                }
            }
        }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool HomeButtonEnabled { get; private set; }

        public void SetTitle(int resId)
        {
            Title = Application.Context.GetString(resId);
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }
    }

    /// <summary>Opens and closes a drawer from the home button of the action bar or toolbar.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Android.Support.V4.Widget.DrawerLayout _drawerLayout;

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawerLayout = drawerLayout;
        }

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : this(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
            if (toolbar != null)
            {
                // Toggles on every navigation tap, even when DrawerIndicatorEnabled is false; the
                // support toggle then leaves the drawer alone and calls its toolbar navigation
                // click listener instead.
                toolbar.NavigationOnClick = Toggle;
            }
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// Does nothing here; the support toggle updates the drawer indicator to match whether the
        /// drawer is open.
        /// </summary>
        public void SyncState()
        {
        }

        /// <summary>Toggles the drawer when the item is the home button.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item != null && item.ItemId == Android.Resource.Id.Home && DrawerIndicatorEnabled)
            {
                Toggle();
                return true;
            }
            return false;
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
        {
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }

        private void Toggle()
        {
            if (_drawerLayout.IsDrawerOpen(V4.View.GravityCompat.Start))
            {
                _drawerLayout.CloseDrawer(V4.View.GravityCompat.Start);
            }
            else
            {
                _drawerLayout.OpenDrawer(V4.View.GravityCompat.Start);
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// A bar with title, navigation button and its own menu; each menu item is a child view with the item's id whose
    /// tap raises MenuItemClick.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        private readonly Menu _menu = new Menu();

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Title = ResourceText(attrs?.GetAttributeValue(null, "title"));
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public string Title { get; set; }

        public IMenu Menu
        {
            get { return _menu; }
        }

        /// <summary>What the navigation (home) button does.</summary>
        internal Action NavigationOnClick { get; set; }

        public void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, _menu);
            foreach (var item in _menu.Items)
            {
                if (FindViewById(item.ItemId) == null)
                {
                    AddView(new ActionMenuItemView(Context, this, item));
                }
            }
        }

        /// <summary>Host hook: a tap on the navigation button.</summary>
        public bool PerformNavigationClick()
        {
            NavigationOnClick?.Invoke();
            return NavigationOnClick != null;
        }

        internal void OnItemClick(IMenuItem item)
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
        }

        private static string ResourceText(string value)
        {
            return value == null ? null : Android.Content.Res.ResourceTable.Text(Android.Content.Res.ResourceTable.Resolve(value));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }

    /// <summary>A menu item shown in a toolbar.</summary>
    public class ActionMenuItemView : TextView
    {
        private readonly Toolbar _toolbar;

        internal ActionMenuItemView(Context context, Toolbar toolbar, IMenuItem item) : base(context)
        {
            _toolbar = toolbar;
            Item = item;
            Id = item.ItemId;
            Text = item.Title;
            Visibility = item.IsVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        public IMenuItem Item { get; }

        public override bool Enabled
        {
            get { return base.Enabled && Item.IsEnabled; }
            set { base.Enabled = value; }
        }

        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            base.PerformClick();
            _toolbar.OnItemClick(Item);
            return true;
        }
    }

    /// <summary>A search field: its text field (id search_src_text) raises QueryTextChange on each change.</summary>
    public class SearchView : LinearLayout
    {
        private readonly AutoCompleteTextView _text;

        public SearchView(Context context) : this(context, null)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _text = new AutoCompleteTextView(context) { Id = context.Resources.GetIdentifier("search_src_text", "id", null) };
            _text.TextChanged += (s, e) => QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, _text.Text));
            AddView(_text);
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query
        {
            get { return _text.Text; }
        }

        public string QueryHint
        {
            get { return _text.Hint; }
            set { _text.Hint = value; }
        }

        public int InputType
        {
            get { return (int)_text.InputType; }
            set { _text.InputType = (Android.Text.InputTypes)value; }
        }

        public bool Iconified { get; set; } = true;

        public void SetIconifiedByDefault(bool iconified)
        {
            Iconified = iconified;
        }

        public void SetQuery(string query, bool submit)
        {
            _text.Text = query;
            if (submit)
            {
                // Raises QueryTextSubmit even for a null or empty query, which the support
                // SearchView does not submit.
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
            }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }
    }
}
