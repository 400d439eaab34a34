// Stand-in for Xfinium.Pdf (commercial, not served by any registry): the document classes that
// Peltator.Pdf.Generator calls, handing on to PdfSharpCore so that a real PDF is written.
namespace Xfinium.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using PdfSharpCore.Drawing;
    using PdfSharpCore.Pdf;
    using Xfinium.Pdf.Graphics;
    using Xfinium.Pdf.Graphics.OptionalContent;

    /// <summary>
    /// PDF-Dokument mit festem Layout
    /// </summary>
    public class PdfFixedDocument
    {
        #region Attribut

        private readonly PdfDocument _document = new PdfDocument();

        #endregion // Attribut

        #region Constructor

        public PdfFixedDocument()
        {
            Pages = new PdfPageCollection(_document);
        }

        #endregion // Constructor

        #region Properties

        public PdfPageCollection Pages { get; private set; }

        public PdfDocumentInformation DocumentInformation { get; set; }

        public PdfDisplayMode DisplayMode { get; set; }

        public PdfOptionalContentProperties OptionalContentProperties { get; set; }

        #endregion // Properties

        #region Method

        /// <summary>
        /// Schreibt das Dokument als PDF in den Stream (der Stream bleibt offen)
        /// </summary>
        public void Save(Stream stream)
        {
            foreach (PdfPage page in Pages)
            {
                page.CloseGraphics();
            }
            if (DocumentInformation != null)
            {
                _document.Info.Author = DocumentInformation.Author ?? string.Empty;
                _document.Info.Title = DocumentInformation.Title ?? string.Empty;
                _document.Info.Keywords = DocumentInformation.Keywords ?? string.Empty;
                _document.Info.ModificationDate = DocumentInformation.ModifyDate;
            }
            if (OptionalContentProperties != null)
            {
                // This stub writes only an empty /OCGs array and an empty /D dictionary, whatever
                // the properties object holds, unlike Xfinium, which writes the document's
                // optional content groups and their settings.
                var properties = new PdfDictionary(_document);
                properties.Elements["/OCGs"] = new PdfArray(_document);
                properties.Elements["/D"] = new PdfDictionary(_document);
                _document.Internals.Catalog.Elements["/OCProperties"] = properties;
            }
            if (DisplayMode == PdfDisplayMode.UseOC)
            {
                _document.PageMode = PdfPageMode.UseOC;
            }
            _document.Save(stream, false);
        }

        #endregion // Method
    }

    /// <summary>
    /// Die Seiten eines Dokumentes
    /// </summary>
    public class PdfPageCollection : List<PdfPage>
    {
        private readonly PdfDocument _document;

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// Hängt eine neue Seite an das Dokument an
        /// </summary>
        public new PdfPage Add()
        {
            var page = new PdfPage(_document.AddPage());
            base.Add(page);
            return page;
        }
    }

    /// <summary>
    /// Eine Seite, Maße in Punkt, Ursprung oben links
    /// </summary>
    public class PdfPage
    {
        #region Attribut

        private readonly PdfSharpCore.Pdf.PdfPage _page;
        private XGraphics _xGraphics;
        private PdfGraphics _graphics;

        #endregion // Attribut

        #region Constructor

        internal PdfPage(PdfSharpCore.Pdf.PdfPage page)
        {
            _page = page;
        }

        #endregion // Constructor

        #region Properties

        public double Width
        {
            get { return _page.Width.Point; }
            set { _page.Width = XUnit.FromPoint(value); }
        }

        public double Height
        {
            get { return _page.Height.Point; }
            set { _page.Height = XUnit.FromPoint(value); }
        }

        public int Rotation
        {
            get { return _page.Rotate; }
            set { _page.Rotate = value; }
        }

        /// <summary>
        /// Zeichenfläche der Seite (wird beim ersten Zugriff angelegt)
        /// </summary>
        public PdfGraphics Graphics
        {
            get
            {
                if (_graphics == null)
                {
                    _xGraphics = XGraphics.FromPdfPage(_page);
                    _graphics = new PdfGraphics(_xGraphics);
                }
                return _graphics;
            }
        }

        #endregion // Properties

        #region Method

        internal void CloseGraphics()
        {
            if (_xGraphics != null)
            {
                _xGraphics.Dispose();
                _xGraphics = null;
                _graphics = null;
            }
        }

        #endregion // Method
    }

    /// <summary>
    /// Dokumenteigenschaften
    /// </summary>
    public class PdfDocumentInformation
    {
        public string Author { get; set; }

        public string Title { get; set; }

        public string Keywords { get; set; }

        public DateTime ModifyDate { get; set; }
    }

    /// <summary>
    /// Anzeige des Dokumentes beim Öffnen
    /// </summary>
    public enum PdfDisplayMode
    {
        UseNone = 0,
        UseOC = 1
    }
}
