/*
 * Shows the entries of a caller-owned list of FileDocument as TextViews, each with the entry's
 * Image drawn at the start edge and its Name as text. The row id comes from FileDocument.Id, and
 * the list is held by reference, not copied.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;

namespace DorneLor.Data
{
    /// <summary>
    /// Zeilen des Dokumentenbrowsers: Symbol und Name jeder Datei bzw. jedes Ordners.
    /// </summary>
    public class AdapterFileDocuments : BaseAdapter<FileDocument>
    {
        #region Private fields

        private readonly Context _context;
        private readonly List<FileDocument> _documents;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterFileDocuments"/> class.
        /// </summary>
        public AdapterFileDocuments(Context context, List<FileDocument> documents)
        {
            _context = context;
            _documents = documents;
        }

        #endregion Constructor

        #region Adapter

        /// <inheritdoc />
        public override int Count
        {
            get { return _documents.Count; }
        }

        /// <inheritdoc />
        public override FileDocument this[int position]
        {
            get { return _documents[position]; }
        }

        /// <inheritdoc />
        public override long GetItemId(int position)
        {
            return _documents[position].Id;
        }

        /// <inheritdoc />
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var document = _documents[position];
            // A recycled TextView is reused; its text and start drawable are both reset below, so
            // nothing from the earlier position carries over.
            var textView = convertView as TextView ?? new TextView(_context);
            textView.Text = document.Name;
            // Image is used as a drawable resource id for the start side, which is the left in
            // left-to-right layouts; the three zeros leave top, end and bottom without a drawable.
            textView.SetCompoundDrawablesRelativeWithIntrinsicBounds(document.Image, 0, 0, 0);
            return textView;
        }

        #endregion Adapter
    }
}
