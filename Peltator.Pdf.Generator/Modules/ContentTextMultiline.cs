/*
 * Content module that flows a block of text across pages. Each Draw fits as much of Text as the
 * remaining area holds. When some text is left over, it keeps only the rest and reports
 * unfinished, so the next page continues with it. Once the remaining text fits, it is drawn whole
 * and the area's top moves below it.
 */
using Peltator.Pdf.Generator.Domain;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;
using System;

namespace Peltator.Pdf.Generator.Modules
{
    public class ContentTextMultiline : IContentModule
    {
        private PdfRgbColor _forecolor = PdfRgbColor.Black;
        public ContentTextMultiline(string text)
        {
            Text = text;
            Forecolor = Shared.GetSystemColor(PdfRgbColor.Black);
        }

        public byte[] Forecolor
        {
            get { return Shared.GetSystemColor(_forecolor); }
            set { _forecolor = Shared.GetXFiniumColor(value); }
        }

        public string Text { get; set; }

        public bool IsFirstContentOnPage { get; set; }

        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            double top = bounds.Top;

            PdfStandardFont psf = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            PdfStringAppearanceOptions sao = new PdfStringAppearanceOptions
            {
                Font = psf,
                Brush = new PdfBrush(_forecolor)
            };
            PdfStringLayoutOptions slo = new PdfStringLayoutOptions
            {
                HorizontalAlign = PdfStringHorizontalAlign.Left,
                Width = bounds.Width,
                X = bounds.Left,
                Y = top
            };

            // GetStringInBox returns the leading part of Text that fits in the remaining width and
            // height; a shorter result means the page is full.
            string strMultiLine = PdfTextEngine.GetStringInBox(Text, psf, bounds.Width, bounds.Height);
            if (strMultiLine.Length < Text.Length)
            {
                page.Graphics.DrawString(strMultiLine, sao, slo);
                // The drawn part is dropped and leading whitespace trimmed so the next page does
                // not start with a blank. Bounds are not moved, since the page ends here.
                Text = Text.Substring(strMultiLine.Length).TrimStart();
                return false;
            }
            else
            {
                page.Graphics.DrawString(Text, sao, slo);


                double height = PdfTextEngine.GetStringHeight(Text, psf, bounds.Width);
                top += height;
                bounds = new PdfVisualRectangle(bounds.Left, top, bounds.Width, bounds.Height - height);

                return true;
            }
        }


        /// <summary>
        /// Strings are immutable, so shortening Text on a clone leaves the template's text whole.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
