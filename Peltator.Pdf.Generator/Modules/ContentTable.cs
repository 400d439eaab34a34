/*
 * Lays out a DataTable as a text table on a PDF page, one page-sized portion per call. Column
 * widths are fixed in the constructor as fractions of the summed ProportionalDistribution values,
 * and drawing looks them up by ColumnIndex. Each Draw call prints the header, a rule, then as many
 * data rows as fit. It takes those rows from the front of Table and removes them, so the same
 * instance resumes on the next page where it stopped. Position is tracked by advancing bounds.Top
 * and shrinking bounds.Height in SetTop and MoveTop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Peltator.Pdf.Generator.Domain;
using Xfinium.Pdf.Graphics.Text;

namespace Peltator.Pdf.Generator.Modules
{
    /// <summary>
    /// Contentguide Darstellung einer Tabelle innerhalb eines PDF-Dokumentes
    /// </summary>
    public class ContentTable : IContentModule
    {
        #region Private Properties

        PdfRgbColor _forecolor = PdfRgbColor.Black;
        /// <summary>
        /// Maps ColumnIndex to that column's share of the table width. It is filled once by
        /// CalculateCellPosition, and the share values add up to 1.
        /// </summary>
        private Dictionary<int, double> _percentageDistribution;

        #endregion

        #region Public Properties

        /// <summary>
        /// The rows of this table are consumed while drawing, so the caller's DataTable is emptied
        /// as pages are produced.
        /// </summary>
        public DataTable Table { get; private set; }

        public List<ColumnInfo> ColumnInfos { get; private set; }

        public bool IsFirstContentOnPage { get; set; }

        public byte[] Forecolor { get { return Shared.GetSystemColor(_forecolor); } set { _forecolor = Shared.GetXFiniumColor(value); } }

        #endregion

        #region Constructor

        /// <summary>
        /// CalculateCellPosition must run after ColumnInfos is set, because every draw method reads
        /// _percentageDistribution.
        /// </summary>
        public ContentTable(DataTable table, List<ColumnInfo> columnInfos)
        {
            Table = table;
            ColumnInfos = columnInfos;
            Forecolor = Shared.GetSystemColor(PdfRgbColor.Black);

            CalculateCellPosition();
        }

        #endregion

        #region IPrintModule (Members) 

        /// <summary>
        /// The margin is a third of the font size; for size 9, every side gets 3.
        /// </summary>
        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            var standardFont = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            var sao = new PdfStringAppearanceOptions() { Font = standardFont, Brush = new PdfBrush(_forecolor) };

            double stdMargin = pageProperties.StandardFontSize / 3;
            double marginLeft = stdMargin;
            double marginRight = stdMargin;
            double marginTop = stdMargin;
            double marginBottom = stdMargin;

            DrawHeader(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom);

            double penWidth = 1.0;
            DrawLine(page, bounds, penWidth);

            DrawDataRows(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom, penWidth);

            MoveTop(marginBottom + marginTop, bounds);

            // True means every row has been drawn; false tells the caller to call Draw again on a
            // fresh page.
            return Table.Rows.Count == 0;
        }

        private void DrawHeader(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom)
        {
            double maxHeight = 0;
            // Half the font size is added above the first text line. The header's tallest wrapped
            // cell sets how far the table moves down.
            double top = bounds.Top + (sao.Font.Size / 2) + marginTop;
            double left = bounds.Left;

            foreach (ColumnInfo column in ColumnInfos)
            {
                string valueText = column.DisplayName;

                double localLeft = left + marginLeft;
                // For bounds.Width 500 and share 0.25, columnWidth is 125. With margin 3,
                // columnBox is 119, and text starts 3 points right of the column edge.
                double columnWidth = (bounds.Width * _percentageDistribution[column.ColumnIndex]);
                double columnBox = columnWidth - marginRight - marginLeft;

                var options = new PdfStringLayoutOptions();
                options.HorizontalAlign = PdfStringHorizontalAlign.Left;
                options.Width = columnBox;
                options.X = localLeft;
                options.Y = top;

                page.Graphics.DrawString(valueText, sao, options);

                double height = PdfTextEngine.GetStringHeight(valueText, sao.Font, columnBox) + marginTop + marginBottom;

                if (height > maxHeight)
                {
                    maxHeight = height;
                }

                // The step equals columnWidth, so columns sit edge to edge.
                left += columnBox + marginRight + marginLeft;
            }

            SetTop(top + maxHeight, bounds);
        }

        private double DrawDataRows(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom, double penWidth)
        {
            // Every data row uses the height of one text line plus top and bottom margins,
            // whatever its content.
            double height = PdfTextEngine.GetStringHeight("|", sao.Font, bounds.Width) + marginTop + marginBottom;

            do
            {
                if (Table.Rows.Count == 0)
                    break;

                // A row is drawn only while its height plus the bottom margin is less than the
                // remaining bounds height.
                if (height + (marginBottom) >= bounds.Height)
                    break;

                // The first remaining row is always drawn; it is removed below, which lets the
                // loop and later Draw calls move through the table.
                var row = Table.Rows[0];
                double top = bounds.Top + (sao.Font.Size / 2) + marginTop;
                double left = bounds.Left;

                foreach (ColumnInfo column in ColumnInfos)
                {
                    string value = string.Empty;
                    object rowValue = row[column.ColumnIndex];

                    // Null and DBNull print as empty text. ValueFormat is placed into a composite
                    // format, so "N2" gives "{0:N2}".
                    if (rowValue != null && !DBNull.Value.Equals(rowValue))
                    {
                        if (column.ValueFormat != null)
                        {
                            value = string.Format("{0:" + column.ValueFormat + "}", rowValue);
                        }
                        else
                        {
                            value = rowValue.ToString();
                        }
                    }
            
                    double localLeft = left + marginLeft;
                    double columnWidth = (bounds.Width * _percentageDistribution[column.ColumnIndex]);
                    double columnBox = columnWidth - marginRight - marginLeft;

                    var options = new PdfStringLayoutOptions();
                    options.HorizontalAlign = GetAlign(column.HorizAlign);
                    options.Width = columnBox;
                    options.X = localLeft;
                    options.Y = top;

                    // The text is cut to what fits in a single-line box of the column's width, so
                    // long values never wrap into the next row.
                    string textDraw = PdfTextEngine.GetStringInBox(value, sao.Font, columnBox, height);

                    textDraw = textDraw.CropStringToWidth(columnBox, sao.Font);

                    page.Graphics.DrawString(textDraw, sao, options);

                    left += columnBox + marginRight + marginLeft;
                }

                Table.Rows.Remove(row);

                MoveTop(height, bounds);
            } while (!(height + (marginBottom) >= bounds.Height));

            return height;
        }

        private void DrawLine(PdfPage page, PdfVisualRectangle bounds, double penWidth)
        {
            var pen = new PdfPen(PdfRgbColor.Black, penWidth);
            page.Graphics.DrawLine(pen, new PdfPoint(bounds.Left, bounds.Top), new PdfPoint(bounds.Left + bounds.Width, bounds.Top));
            MoveTop(penWidth, bounds);
        }

        private void CalculateCellPosition()
        {
            // Dictionary.Add throws if two ColumnInfos share a ColumnIndex. Example: distributions
            // 1, 2, 1 give shares 0.25, 0.5, 0.25.
            _percentageDistribution = new Dictionary<int, double>();

            double sum = ColumnInfos.Sum(v => v.ProportionalDistribution);

            foreach (ColumnInfo column in ColumnInfos.OrderBy(v => v.ColumnIndex))
            {
                _percentageDistribution.Add(column.ColumnIndex, column.ProportionalDistribution / sum);
            }
        }

        private PdfStringHorizontalAlign GetAlign(HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    return PdfStringHorizontalAlign.Center;
                case HorizontalAlignment.Right:
                    return PdfStringHorizontalAlign.Right;
                default:
                    return PdfStringHorizontalAlign.Left;
            }
        }

        /// <summary>
        /// Top is moved to an absolute position, and Height shrinks by the distance moved. If that
        /// would go negative, Height becomes 0.
        /// </summary>
        private void SetTop(double setTop, PdfVisualRectangle bounds)
        {
            double oldTop = bounds.Top;
            bounds.Top = setTop;

            var height = setTop - oldTop;

            if (bounds.Height - height < 0.0)
            {
                bounds.Height = 0;
                return;
            }

            bounds.Height -= height;
        }

        /// <summary>
        /// The move is relative. For example, with Height 10 and a move of 12, Top still advances
        /// by 12 and Height is set to 0.
        /// </summary>
        private void MoveTop(double moveTop, PdfVisualRectangle bounds)
        {
            bounds.Top += moveTop;

            if (bounds.Height - moveTop < 0.0)
            {
                bounds.Height = 0;
                return;
            }

            bounds.Height -= moveTop;
        }

        /// <summary>
        /// Überprüft ob der übermittelte Parameter double-parsable ist
        /// </summary>
        /// <param name="value">Überprüfungsparameter</param>
        /// <param name="dblValue"></param>
        /// <returns></returns>
        private bool DoubleParse(Object value, out double dblValue)
        {
            try
            {
                dblValue = Convert.ToDouble(value);
                return true;
            }
            catch (Exception)
            {
                dblValue = 0;
                return false;
            }
        }

        #endregion

        #region ICloneable (Members)

        /// <summary>
        /// This is a shallow copy, so the clone shares Table, ColumnInfos and the width map with
        /// the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
