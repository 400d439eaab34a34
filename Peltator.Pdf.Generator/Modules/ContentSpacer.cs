/*
 * Content module that inserts vertical space: each draw moves the top of the remaining area down
 * by Height, shrinks its height by the same amount, and always reports itself finished.
 */
using Peltator.Pdf.Generator.Domain;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;

namespace Peltator.Pdf.Generator.Modules
{
    public class ContentSpacer : IContentModule
    {
        public double Height { get; set; }
        public bool IsFirstContentOnPage { get; set; }

        public ContentSpacer(double height)
        {
            Height = height;
        }

        /// <summary>
        /// With bounds at top 100, height 600 and a Height of 20, the new area is top 120, height
        /// 580; nothing is drawn.
        /// </summary>
        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            double top = bounds.Top + Height;
            bounds = new PdfVisualRectangle(bounds.Left, top, bounds.Width, bounds.Height - Height);
            return true;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
