/*
 * Holds the layout settings for generated pages: orientation, paper size, four margins and a
 * default standard font face and size. SetPageSizeSettings applies the size and orientation to a
 * PdfPage. Margins and font values are only stored here for other code to read.
 */
namespace Peltator.Pdf.Generator.Domain
{
    using Xfinium.Pdf;
    using Xfinium.Pdf.Graphics;

    public class PageProperties
    {
        #region Attribut

        private PdfStandardFontFace _standardFontFace;
        /// <summary>
        /// Default standard font size; it stays 10 unless the setter changes it.
        /// </summary>
        private double _standardFontSize = 10d;
        /// <summary>
        /// One {width, height} row per paper size, ordered A2, A3, A4, A5, A6 to match the PageSize
        /// values 0 to 4; e.g. row 2 gives A4 as 595 by 842 points.
        /// </summary>
        private readonly int[,] _pageSizes = new int[,] { { 1191, 1684 }, { 842, 1191 }, { 595, 842 }, { 420, 595 }, {298, 420}};

        #endregion // Attribut

        #region Constructor

        public PageProperties(PageOrientation orientation, PageSize size, double marginLeft, double marginTop, double marginRight, double marginBottom)
        {
            this.Orientation = orientation;
            this.Size = size;
            this.MarginLeft = marginLeft;
            this.MarginTop = marginTop;
            this.MarginRight = marginRight;
            this.MarginBottom = marginBottom;
        }
        /// <summary>
        /// The margins keep their default of 0 and the font face keeps its enum default; only
        /// orientation and size are set here.
        /// </summary>
        public PageProperties()
        {
            this.Orientation = PageOrientation.Portrait;
            this.Size = PageSize.A4;
        }

        #endregion // Constructor

        #region Properties

        public double MarginBottom { get; set; }

        public double MarginLeft { get; set; }

        public double MarginRight { get; set; }

        public double MarginTop { get; set; }

        public PageOrientation Orientation { get; set; }

        public PageSize Size { get; set; }

        public PdfStandardFontFace StandardFontFace { 
            get { return _standardFontFace; }
            set { _standardFontFace = value; }
        }

        public double StandardFontSize { 
            get { return _standardFontSize; }
            set { _standardFontSize = value; }
        }

        #endregion // Properties

        #region Method

        /// <summary>
        /// Does nothing for a null page; a Size outside A2 to A6 leaves the page's width and height
        /// untouched.
        /// </summary>
        public void SetPageSizeSettings(ref PdfPage page)
        {
            if (page != null)
            {
                // Set the Paper Size
                if (this.Size == PageSize.A2)
                {
                    page.Width = this._pageSizes[0, 0];
                    page.Height = this._pageSizes[0, 1];
                }
                else if (this.Size == PageSize.A3)
                {
                    page.Width = this._pageSizes[1, 0];
                    page.Height = this._pageSizes[1, 1];
                }
                else if (this.Size == PageSize.A4)
                {
                    page.Width = this._pageSizes[2, 0];
                    page.Height = this._pageSizes[2, 1];
                }
                else if (this.Size == PageSize.A5)
                {
                    page.Width = this._pageSizes[3, 0];
                    page.Height = this._pageSizes[3, 1];
                }
                else if (this.Size == PageSize.A6)
                {
                    page.Width = this._pageSizes[4, 0];
                    page.Height = this._pageSizes[4, 1];
                }

                // Set Orientation
                if (this.Orientation == PageOrientation.Landscape)
                {
                    // Width and height stay in portrait order and the page is rotated instead, so
                    // A4 landscape ends up 595 wide, 842 high, rotated 90; Portrait leaves any
                    // existing rotation as it is.
                    page.Rotation = 90;
                }
            }
        }

        #endregion // Method
    }
}
