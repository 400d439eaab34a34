/*
 * Draws a page footer: a filled band across the full page width, as tall as the page's bottom
 * margin, with "Seite" and the page number right-aligned and vertically centred inside it. The
 * footer only paints inside the bottom margin. It hands back bounds with the same values and
 * always reports that it is finished.
 */
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;
using Peltator.Pdf.Generator.Domain;

namespace Peltator.Pdf.Generator.Modules
{
    /// <summary>
    /// Contentguide Darstellung einer Fußzeile innerhalb eines PDF-Dokumentes
    /// </summary>
    public class FooterSimplePageNumber : IFooterModule
    {
        #region Private Properties

        /// <summary>
        /// Hintergrundfarbe
        /// </summary>
        private PdfRgbColor _backcolor = PdfRgbColor.LightGray;

        /// <summary>
        /// Schriftfarbe
        /// </summary>
        private PdfRgbColor _forecolor = PdfRgbColor.Black;

        #endregion

        #region Constructors

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        /// <param name="backColor"></param>
        /// <param name="foreColor"></param>
        public FooterSimplePageNumber(Color backColor = Color.LightDray, Color foreColor = Color.Black)
        {
            // The enum colours become library colours, then byte arrays, and go through the
            // property setters. That way they take the same conversion path as values assigned
            // from outside.
            Forecolor = Shared.GetSystemColor(foreColor.GetXFiniumColor());
            Backcolor = Shared.GetSystemColor(backColor.GetXFiniumColor());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Hintergrundfarbe
        /// </summary>
        public byte[] Backcolor { get { return Shared.GetSystemColor(_backcolor); } set { _backcolor = Shared.GetXFiniumColor(value); } }

        /// <summary>
        /// Schriftfarbe
        /// </summary>
        public byte[] Forecolor { get { return Shared.GetSystemColor(_forecolor); } set { _forecolor = Shared.GetXFiniumColor(value); } }

        #endregion

        #region IPrintModule (Members)

        /// <summary>
        /// Darstellung der Fußzeile
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="pageNumber">Seitenzahl</param>
        /// <param name="pageProperties">Iformationen über die zu verwendende Seite</param>
        /// <returns>Informationen darüber, ob noch weitere Daten vorhanden sind</returns>
        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            var standardFont = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            var marginBottom = pageProperties.MarginBottom;
            var text = "Seite " + pageNumber;

            var sao = new PdfStringAppearanceOptions() { Font = standardFont, Brush = new PdfBrush(_forecolor) };
            // The layout box spans the bounds width and the bottom margin height, beginning at
            // page.Height minus that margin, so the text is centred in the margin strip.
            var options = new PdfStringLayoutOptions()
            {
                HorizontalAlign = PdfStringHorizontalAlign.Right,
                VerticalAlign = PdfStringVerticalAlign.Middle,
                Width = bounds.Width,
                Height = marginBottom,
                X = bounds.Left,
                Y = page.Height - marginBottom
            };

            var height = PdfTextEngine.GetStringHeight(text, standardFont, bounds.Width);

            // The band is drawn before the text so the text lies on top of the fill.
            page.Graphics.DrawRectangle(new PdfBrush(_backcolor), 0, page.Height - marginBottom, page.Width, marginBottom);
            page.Graphics.DrawString(text, sao, options);

            // The content area is left with the same values, so the footer takes no space from it.
            bounds = new PdfVisualRectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height);

            // The footer has no leftover data, so it always reports that it is done.
            return true;
        }

        #endregion

        #region ICloneable (Members)

        /// <summary>
        /// This is a shallow copy; the colour fields are shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
