/*
 * Supplies the rows of a navigation list from a caller-owned list of NavigationItem, which the
 * adapter keeps by reference rather than copying. Each row is a single TextView whose Tag carries
 * the item's Id, and GetItemId returns the same Id.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;

namespace DorneLor.Adapters
{
    /// <summary>
    /// Zeilen der Navigationsleiste; jede Zeile trägt die Kennung ihres Eintrags als Tag.
    /// </summary>
    public class AdapterNavigation : BaseAdapter<NavigationItem>
    {
        #region Private fields

        private readonly Context _context;
        private readonly List<NavigationItem> _items;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterNavigation"/> class.
        /// </summary>
        public AdapterNavigation(Context context, List<NavigationItem> items)
        {
            _context = context;
            _items = items;
        }

        #endregion Constructor

        #region Adapter

        /// <inheritdoc />
        public override int Count
        {
            get { return _items.Count; }
        }

        /// <inheritdoc />
        public override NavigationItem this[int position]
        {
            get { return _items[position]; }
        }

        /// <inheritdoc />
        public override long GetItemId(int position)
        {
            return _items[position].Id;
        }

        /// <inheritdoc />
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];
            // A recycled row is reused only if it is a TextView; both Text and Tag are overwritten
            // below, so nothing from its previous position survives.
            var textView = convertView as TextView ?? new TextView(_context);
            // A null or empty Counter shows the title alone; otherwise the counter is appended in
            // parentheses, e.g. Title "Farms" with Counter "3" gives "Farms (3)".
            textView.Text = string.IsNullOrEmpty(item.Counter) ? item.Title : item.Title + " (" + item.Counter + ")";
            textView.Tag = item.Id;
            return textView;
        }

        #endregion Adapter
    }
}
