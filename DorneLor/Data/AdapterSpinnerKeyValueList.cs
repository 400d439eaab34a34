/*
 * Adapts a list of integer keys paired with text arrays for a spinner. Each row shows the array's
 * parts separated by spaces and carries the key in its Tag, and GetItemId returns the same key, so
 * a selection can be mapped back to its key either way.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace DorneLor.Data
{
    /// <summary>
    /// Spinner-Einträge aus einer Schlüsselaufstellung: der Schlüssel steht im Tag der Zeile, die Texte werden angezeigt.
    /// </summary>
    public class AdapterSpinnerKeyValueList : BaseAdapter<KeyValuePair<int, string[]>>
    {
        #region Private fields

        private readonly Context _context;
        private readonly List<KeyValuePair<int, string[]>> _items;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterSpinnerKeyValueList"/> class.
        /// </summary>
        public AdapterSpinnerKeyValueList(Context context, List<KeyValuePair<int, string[]>> items)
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
        public override KeyValuePair<int, string[]> this[int position]
        {
            get { return _items[position]; }
        }

        /// <inheritdoc />
        public override long GetItemId(int position)
        {
            // The key widens from int to long for the item id, so callers reading the selected
            // item id get the key unchanged.
            return _items[position].Key;
        }

        /// <inheritdoc />
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var textView = convertView as TextView ?? new TextView(_context);
            // Joins every part with one space, e.g. {"12", "Holstein"} becomes "12 Holstein"; an
            // empty array gives an empty row.
            textView.Text = string.Join(" ", _items[position].Value);
            textView.Tag = _items[position].Key;
            return textView;
        }

        #endregion Adapter
    }
}
