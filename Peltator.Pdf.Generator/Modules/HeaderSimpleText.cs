using System;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;
using Peltator.Pdf.Generator.Domain;

namespace Peltator.Pdf.Generator.Modules
{
    /// <summary>
    /// Contentguide Darstellung einer Kopfzeile innerhalb eines PDF-Dokumentes
    /// </summary>
    public class HeaderSimpleText : IHeaderModule
    {
        #region Public Properties

        /// <summary>
        /// Anzeigetext der Kopfzeile
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Hintergrundfarbe
        /// </summary>
        public byte[] Backcolor { get { return Shared.GetSystemColor(_backcolor); } set { _backcolor = Shared.GetXFiniumColor(value); } }

        /// <summary>
        /// Schriftfarbe
        /// </summary>
        public byte[] Forecolor { get { return Shared.GetSystemColor(_forecolor); } set { _forecolor = Shared.GetXFiniumColor(value); } }

        #endregion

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
        /// <param name="text">Text der Kopfzeile</param>
        /// <param name="backColor">Hintergrundfarbe</param>
        /// <param name="foreColor">Schriftfarbe</param>
        public HeaderSimpleText(string text, Color backColor = Color.LightDray, Color foreColor = Color.Black)
        {
            Text = text;
            Forecolor = Shared.GetSystemColor(foreColor.GetXFiniumColor());
            Backcolor = Shared.GetSystemColor(backColor.GetXFiniumColor());
        }

        #endregion

        #region IPrintModule (Members)

        /// <summary>
        /// Darstellung der Kopfzeile
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="pageNumber">Seitenzahl</param>
        /// <param name="pageProperties">Iformationen über die zu verwendende Seite</param>
        /// <returns>Informationen darüber, ob noch weitere Daten vorhanden sind</returns>
        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            // top tracks the lower edge of the header band, starting at the current top of the
            // bounds.
            double top = bounds.Top;

            var standardFont = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            var sao = new PdfStringAppearanceOptions() { Font = standardFont, Brush = new PdfBrush(_forecolor) };
            // No vertical alignment is set, so the text starts at the top of the bounds.
            var options = new PdfStringLayoutOptions() { HorizontalAlign = PdfStringHorizontalAlign.Left, Width = bounds.Width, X = bounds.Left, Y = bounds.Top };
            // Height of the text after wrapping to the available width.
            var height = PdfTextEngine.GetStringHeight(Text, standardFont, bounds.Width);

            // bounds.Top is added a second time, which leaves a gap below the text as large as the
            // top offset, e.g. Top 20 and height 14 give 54.
            top += height + bounds.Top;

            // The band starts at the page origin, ignoring the bounds, and is drawn before the
            // text so the text is not covered.
            page.Graphics.DrawRectangle(new PdfBrush(_backcolor), 0, 0, page.Width, top);
            page.Graphics.DrawString(Text, sao, options);

            // The height shrinks by the same amount the top moves down, so the bottom edge stays
            // put, e.g. Top 20, Height 800 and top 54 give Top 54, Height 766.
            bounds = new PdfVisualRectangle(bounds.Left, top, bounds.Width, bounds.Height - top + bounds.Top);

            // Always reports true.
            return true;
        }

        #endregion

        #region ICloneable (Members)

        public object Clone()
        {
            // Shallow copy, so the clone shares the same Text and colours.
            return MemberwiseClone();
        }
        #endregion
    }
}
