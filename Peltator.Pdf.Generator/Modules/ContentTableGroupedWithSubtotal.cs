/*
 * Draws a DataTable as a grouped table that can span pages. Each Draw call writes the column
 * headers, as many rows as fit, a closing line and a row of running subtotals, and reports
 * finished only when the table has no rows left. Rows are removed from Table as they are drawn, so
 * the next page starts with the next unprinted row. Column widths come from each ColumnInfo's
 * share of the total proportion, computed once in the constructor. Every layout step moves the top
 * of the same bounds rectangle downward, and a bold group heading is written whenever the grouping
 * column's value changes.
 */
using Peltator.Pdf.Generator.Domain;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf;
using System.Collections.Generic;
using System.Data;
using System;
using Xfinium.Pdf.Graphics.Text;
using System.Linq;

namespace Peltator.Pdf.Generator.Modules
{
    public class ContentTableGroupedWithSubtotal : IContentModule
    {
        /// <summary>
        /// Sum, per subtotal column index, of every row drawn so far. It is never reset, so each
        /// page's subtotal row shows the running total up to that page.
        /// </summary>
        private Dictionary<int, double> _subtotals;
        /// <summary>
        /// Fraction of the bounds width given to each column index.
        /// </summary>
        private Dictionary<int, double> _percentageDistribution;

        public DataTable Table { get; private set; }
        public List<ColumnInfo> ColumnInfos { get; private set; }
        public int ColumnForGrouping { get; private set; }
        public int[] ColumnsForSubTotal { get; private set; }
        public bool IsFirstContentOnPage { get; set; }

        private PdfRgbColor _forecolor = PdfRgbColor.Black;
        public byte[] Forecolor
        {
            get { return Shared.GetSystemColor(_forecolor); }
            set { _forecolor = Shared.GetXFiniumColor(value); }
        }

        public ContentTableGroupedWithSubtotal(DataTable table, List<ColumnInfo> columnInfos, int columnForGrouping, params int[] columnsForSubTotal)
        {
            Table = table;
            ColumnInfos = columnInfos;
            ColumnForGrouping = columnForGrouping;
            ColumnsForSubTotal = columnsForSubTotal;

            Forecolor = Shared.GetSystemColor(PdfRgbColor.Black);

            _subtotals = new Dictionary<int, double>();

            // Every ColumnInfo needs a distinct ColumnIndex; a repeated index makes the dictionary
            // add throw here.
            CalculateCellPosition();
        }

        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            PdfStandardFont psf = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            PdfStringAppearanceOptions sao = new PdfStringAppearanceOptions
            {
                Font = psf,
                Brush = new PdfBrush(_forecolor)
            };

            // Cell padding is a third of the font size; for example, a 10pt font gives about 3.33
            // on each side.
            double marginLeft = pageProperties.StandardFontSize / 3;
            double marginRight = pageProperties.StandardFontSize / 3;
            double marginTop = pageProperties.StandardFontSize / 3;
            double marginBottom = pageProperties.StandardFontSize / 3;

            // Each helper below changes Top and Height on the bounds object it is given, so every
            // later step reads the position the previous one left behind.
            DrawHeader(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom);

            double penWidth = 0.8;
            DrawLine(page, bounds, penWidth);
            double rowHeight = DrawDataRows(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom, penWidth);

            // Gap between the last data row and the closing line.
            MoveTop(marginTop + marginBottom, bounds);

            DrawLine(page, bounds, penWidth);

            MoveTop(penWidth, bounds);

            double setTopSubtotal = DrawSubtotal(page, bounds, sao, marginLeft, marginRight, marginTop);

            // Moves the top below the subtotal row so that following content modules start under
            // the table.
            SetTop(setTopSubtotal + rowHeight + marginTop + marginBottom, bounds);

            // False keeps this module at the front of the document's list, so the next page
            // repeats the header and continues with the remaining rows.
            return Table.Rows.Count == 0; //done
        }

        private void DrawHeader(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom)
        {
            double headerHeight = 0;
            // Text is placed half a font size plus the padding below the current top.
            double top = bounds.Top + sao.Font.Size / 2 + marginTop;
            double left = bounds.Left;

            foreach (ColumnInfo info in ColumnInfos)
            {
                string strTitle = info.DisplayName;
                double textLeft = left + marginLeft;
                // Cell width is the column's share of the full width minus its padding. Adding the
                // padding back when advancing left makes the columns tile the width. With shares
                // 0.5, 0.25, 0.25 on width 400 and a 10pt font, the first cell is about 193.3 wide
                // and the next column starts 200 to the right.
                double textWidth = bounds.Width * _percentageDistribution[info.ColumnIndex] - marginRight - marginLeft;

                PdfStringLayoutOptions sloCell = new PdfStringLayoutOptions
                {
                    HorizontalAlign = PdfStringHorizontalAlign.Left,
                    Width = textWidth,
                    X = textLeft,
                    Y = top
                };
                page.Graphics.DrawString(strTitle, sao, sloCell);

                double height = PdfTextEngine.GetStringHeight(strTitle, sao.Font, textWidth) + marginTop + marginBottom;
                // The tallest wrapped title sets the header height.
                if (height > headerHeight) headerHeight = height;
                left += textWidth + marginRight + marginLeft;
            }

            SetTop(top + headerHeight, bounds);
        }

        private double DrawDataRows(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom, double penWidth)
        {
            // One line of text plus padding. It is measured once and used for every row, group
            // heading and the subtotal row.
            double rowHeight = PdfTextEngine.GetStringHeight("|", sao.Font, bounds.Width) + marginTop + marginBottom;
            // Reset on every call, so the first row on a page always gets a group heading, unless
            // its grouping value is itself an empty string.
            string groupValue = "";
            bool isFirstRow = true;
            do
            {
                if (Table.Rows.Count == 0)
                    break;

                DataRow currentRow = Table.Rows[0];

                bool isNewGroup = groupValue != currentRow[ColumnForGrouping].ToString();
                // Space this row needs: one row, plus, for a new group, the 5pt gap, the heading
                // row and its line.
                double nextHeight = rowHeight + (isNewGroup ? 5 + rowHeight + penWidth : 0);
                // The extra rowHeight, three paddings and a pen width reserve room for the closing
                // line and the subtotal row. With rowHeight 18, a 10pt font and pen 0.8, a plain
                // row needs at least 56.8 remaining and a new group needs 80.6. The first row on
                // each page is drawn regardless, so every page makes progress.
                if (!isFirstRow && nextHeight + rowHeight + (marginTop + marginBottom) * 3 + penWidth >= bounds.Height)
                    break;
                isFirstRow = false;

                if (isNewGroup)
                {
                    groupValue = currentRow[ColumnForGrouping].ToString();
                    MoveTop(5, bounds);
                    RenderGroupRow(currentRow, page, bounds, sao, rowHeight, marginLeft, marginRight, marginTop, marginBottom, penWidth);

                    DrawLine(page, bounds, penWidth);
                }

                RenderStandardRow(currentRow, page, bounds, sao, rowHeight, marginLeft, marginRight, marginTop, marginBottom, penWidth);

                // Drawn rows are deleted from the DataTable itself, which is how the next Draw
                // call knows where to resume.
                Table.Rows.Remove(currentRow);
            } while (!(rowHeight + (marginTop + marginBottom) * 3 + penWidth >= bounds.Height));

            return rowHeight;
        }

        private void RenderStandardRow(DataRow currentRow, PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double rowHeight, double marginLeft, double marginRight, double marginTop, double marginBottom, double penWidth)
        {
            double top = bounds.Top + sao.Font.Size / 2 + marginTop;
            double left = bounds.Left;

            foreach (ColumnInfo info in ColumnInfos)
            {
                string strValue = String.Empty;
                object value = currentRow[info.ColumnIndex];

                //format value
                if (value != null && !DBNull.Value.Equals(value))
                {
                    if (info.ValueFormat != null)
                        strValue = String.Format("{0:" + info.ValueFormat + "}", value);
                    else
                        strValue = value.ToString();
                }

                double textLeft = left + marginLeft;
                double textWidth = bounds.Width * _percentageDistribution[info.ColumnIndex] - marginRight - marginLeft;

                PdfStringLayoutOptions sloCell = new PdfStringLayoutOptions
                {
                    HorizontalAlign = GetAlign(info.HorizAlign),
                    Width = textWidth,
                    X = textLeft,
                    Y = top
                };

                // The grouping column keeps its width but stays blank, as its value is shown in
                // the group heading.
                if (info.ColumnIndex != ColumnForGrouping)
                {
                    string strCropValue = PdfTextEngine.GetStringInBox(strValue, sao.Font, textWidth, rowHeight);//crop to first word that fits
                    strCropValue= Shared.CropStringToWidth(strCropValue, textWidth, sao.Font);//leftover crop
                    page.Graphics.DrawString(strCropValue, sao, sloCell);
                }

                left += textWidth + marginRight + marginLeft;
                if (ColumnsForSubTotal != null && ColumnsForSubTotal.Contains(info.ColumnIndex))
                {
                    double dblValue = 0;
                    DoubleParse(value, out dblValue);

                    if (_subtotals.ContainsKey(info.ColumnIndex))
                        _subtotals[info.ColumnIndex] += dblValue;
                    else
                        _subtotals.Add(info.ColumnIndex, dblValue);
                }
            }
            MoveTop(rowHeight, bounds);
        }

        private void RenderGroupRow(DataRow currentRow, PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double rowHeight, double marginLeft, double marginRight, double marginTop, double marginBottom, double penWidth)
        {
            double top = bounds.Top + sao.Font.Size / 2 + marginTop;
            double left = bounds.Left;

            string value = currentRow[ColumnForGrouping].ToString();

            double textLeft = left + marginLeft;
            // The heading spans the whole width instead of a single column.
            double textWidth = bounds.Width - marginRight - marginLeft;

            PdfStringLayoutOptions sloCell = new PdfStringLayoutOptions
            {
                HorizontalAlign = GetAlign(ColumnInfos.Where(c => c.ColumnIndex == ColumnForGrouping).Select(c => c.HorizAlign).FirstOrDefault()),
                Width = textWidth,
                X = textLeft,
                Y = top
            };

            // Bold is set on the font shared with the standard rows, so it is switched off again
            // after drawing.
            sao.Font.Bold = true;
            string strValue = PdfTextEngine.GetStringInBox(value, sao.Font, textWidth, rowHeight);
            strValue = Shared.CropStringToWidth(strValue, textWidth, sao.Font);
            page.Graphics.DrawString(strValue, sao, sloCell);
            sao.Font.Bold = false;
            MoveTop(rowHeight, bounds);
        }

        private bool DoubleParse(object value, out double dblValue)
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

        /// <summary>
        /// Writes each column's accumulated total in that column's position and alignment; columns
        /// without a total stay empty. Returns the text's top so that Draw can move below the row.
        /// </summary>
        private double DrawSubtotal(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop)
        {
            double top = bounds.Top + sao.Font.Size / 2 + marginTop;
            double left = bounds.Left;

            foreach (ColumnInfo info in ColumnInfos)
            {
                double textLeft = left + marginLeft;
                double textWidth = bounds.Width * _percentageDistribution[info.ColumnIndex] - marginRight - marginLeft;

                PdfStringLayoutOptions sloCell = new PdfStringLayoutOptions
                {
                    HorizontalAlign = GetAlign(info.HorizAlign),
                    Width = textWidth,
                    X = textLeft,
                    Y = top
                };

                if (_subtotals != null && _subtotals.ContainsKey(info.ColumnIndex))
                {
                    string strValue = String.Format("{0:" + info.ValueFormat + "}", _subtotals[info.ColumnIndex]);
                    page.Graphics.DrawString(strValue, sao, sloCell);
                }
                left += textWidth + marginRight + marginLeft;
            }
            return top;
        }

        /// <summary>
        /// Draws a rule across the full bounds width at the current top, then moves the top down by
        /// the pen width.
        /// </summary>
        private void DrawLine(PdfPage page, PdfVisualRectangle bounds, double penWidth)
        {
            PdfPen pen = new PdfPen(PdfRgbColor.Black, penWidth);
            page.Graphics.DrawLine(pen, new PdfPoint(bounds.Left, bounds.Top), new PdfPoint(bounds.Left + bounds.Width, bounds.Top));
            MoveTop(penWidth, bounds);
        }

        private void CalculateCellPosition()
        {
            _percentageDistribution = new Dictionary<int, double>();

            // Example: proportions 2, 1 and 1 give shares 0.5, 0.25 and 0.25.
            double totalProportion = ColumnInfos.Sum(v => v.ProportionalDistribution);
            foreach (ColumnInfo info in ColumnInfos.OrderBy(v => v.ColumnIndex))
                _percentageDistribution.Add(info.ColumnIndex, info.ProportionalDistribution / totalProportion);
        }

        /// <summary>
        /// Anything other than Center or Right is drawn left-aligned.
        /// </summary>
        private PdfStringHorizontalAlign GetAlign(HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    return PdfStringHorizontalAlign.Center;
                case HorizontalAlignment.Right:
                    return PdfStringHorizontalAlign.Right;
                case HorizontalAlignment.Left:
                default:
                    return PdfStringHorizontalAlign.Left;
            }
        }

        /// <summary>
        /// Moves the top to an absolute position and shrinks the height by the distance moved,
        /// never below 0. With top 100 and height 50, SetTop(170) leaves height 0.
        /// </summary>
        private void SetTop(double setTop, PdfVisualRectangle bounds)
        {
            double moveTop = bounds.Top;
            bounds.Top = setTop;
            double diff = setTop - moveTop;
            if (bounds.Height - diff < 0)
                bounds.Height = 0;
            else
                bounds.Height -= diff;
        }

        /// <summary>
        /// Same as SetTop but relative; the height is clamped at 0 rather than going negative.
        /// </summary>
        private void MoveTop(double moveTop, PdfVisualRectangle bounds)
        {
            bounds.Top += moveTop;
            if (bounds.Height - moveTop < 0)
                bounds.Height = 0;
            else
                bounds.Height -= moveTop;
        }

        /// <summary>
        /// Shallow copy: the clone shares Table, ColumnInfos and the subtotal dictionary with the
        /// original, so rows drawn through either are gone from both.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
