/*
 * Contract for cloneable units that draw onto a PDF page; bounds is passed by ref, so Draw may
 * replace the caller's rectangle.
 */
namespace Peltator.Pdf.Generator.Domain
{
    using System;
    using Xfinium.Pdf;
    using Xfinium.Pdf.Graphics;

    public interface IPrintModule : ICloneable
    {
        #region Method

        bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds);

        #endregion // Method
    }
}
