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
    /// Contentguide Darstellung einer Tabelle innerhalb eines PDF-Dokumentes inklusive Fußzeile, auf welcher die berechneten Summen dargestellt werden
    /// </summary>
    public class ContentTableWithSubtotal : IContentModule
    {
        #region Private Properties

        /// <summary>
        /// Farbe der Schriftart
        /// </summary>
        private PdfRgbColor _forecolor = PdfRgbColor.Black;

        /// <summary>
        /// Berechnete Summen
        /// </summary>
        private Dictionary<int, double> _subtotals;

        /// <summary>
        /// Verteilung der Tabellenspalten in Prozent
        /// </summary>
        private Dictionary<int, double> _percentageDistribution;

        #endregion

        #region Public Properties

        /// <summary>
        /// Zu erstellende Tabelle
        /// </summary>
        public DataTable Table { get; private set; }

        /// <summary>
        /// Tabellen-Spaltendefinition
        /// </summary>
        public List<ColumnInfo> ColumnInfos { get; private set; }

        /// <summary>
        /// Spaltenindizes, für die Summen berechnet werden
        /// </summary>
        public int[] ColumnsForSubTotal { get; private set; }

        public bool IsFirstContentOnPage { get; set; }

        /// <summary>
        /// Schriftfarbe
        /// </summary>
        public byte[] Forecolor { get { return Shared.GetSystemColor(_forecolor); } set { _forecolor = Shared.GetXFiniumColor(value); } }

        #endregion

        #region Constructor

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        /// <param name="table">Zu erstellende Tabelle</param>
        /// <param name="columnInfos">Tabellen-Spaltendefinition</param>
        /// <param name="columnsForSubTotal">Spaltenindizes, für die Summen berechnet werden</param>
        public ContentTableWithSubtotal(DataTable table, List<ColumnInfo> columnInfos, params int[] columnsForSubTotal)
        {
            Table = table;
            ColumnInfos = columnInfos;
            ColumnsForSubTotal = columnsForSubTotal;
            Forecolor = Shared.GetSystemColor(PdfRgbColor.Black);

            // Subtotals are created once per instance and never reset, so each page's footer shows
            // the running sum of all rows drawn so far, not just that page's rows.
            _subtotals = new Dictionary<int, double>();

            // Needs ColumnInfos already set, and throws if two ColumnInfos share a ColumnIndex.
            CalculateCellPosition();
        }

        #endregion

        #region IPrintModule (Members) 

        /// <summary>
        /// Darstellung der Tabelle
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="pageNumber">Seitenzahl</param>
        /// <param name="pageProperties">Iformationen über die zu verwendende Seite</param>
        /// <returns>Informationen darüber, ob noch weitere Daten vorhanden sind</returns>
        public bool Draw(ushort pageNumber, PdfPage page, PageProperties pageProperties, ref PdfVisualRectangle bounds)
        {
            var standardFont = new PdfStandardFont(pageProperties.StandardFontFace, pageProperties.StandardFontSize);
            var sao = new PdfStringAppearanceOptions() { Font = standardFont, Brush = new PdfBrush(_forecolor) };

            // All four cell paddings are a third of the font size, e.g. 12 pt gives 4 pt.
            double stdMargin = pageProperties.StandardFontSize / 3;
            double marginLeft = stdMargin;
            double marginRight = stdMargin;
            double marginTop = stdMargin;
            double marginBottom = stdMargin;

            // Order matters: each step draws at bounds.Top and then moves it down, so header,
            // rule, rows, gap, rule and subtotal stack in that sequence.
            DrawHeader(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom);

            double penWidth = 0.8;
            DrawLine(page, bounds, penWidth);

            // Returns the height of the last row drawn, which the final SetTop adds below the
            // subtotal row.
            double lastTop = DrawDataRows(page, bounds, sao, marginLeft, marginRight, marginTop, marginBottom, penWidth);

            // Gap of one top and one bottom padding between the last row and the closing rule;
            // DrawDataRows keeps room for it.
            MoveTop(marginBottom + marginTop, bounds);

            DrawLine(page, bounds, penWidth);
            // DrawLine has already advanced by the pen width, and this adds the same amount again
            // before the subtotal row.
            MoveTop(penWidth, bounds);

            double top = DrawSubtotal(page, bounds, sao, marginLeft, marginRight, marginTop);

            // Absolute position below the subtotal text, e.g. Top 700 and font 12 give a subtotal
            // Y of 710, and a last row of 20 pt then gives 738.
            SetTop(top + lastTop + marginTop + marginBottom, bounds);

            // True once every row has been drawn and removed; false means rows remain for another
            // page.
            return Table.Rows.Count == 0;
        }

        /// <summary>
        /// Zeichnet den Kopf einer Tabelle
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="sao">Anzeigeoptionen für die zu anzeigende Schrift</param>
        /// <param name="marginLeft">Abstand zum linken Seitenrand</param>
        /// <param name="marginRight">Abstand zum rechten Seitenrand</param>        
        /// <param name="marginTop">Abstand zum oberen Seitenrand</param>
        /// <param name="marginBottom">Abstand zum unteren Seitenrand</param>        
        private void DrawHeader(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom)
        {
            double maxHeight = 0;
            // Text Y is offset half a font size plus the top padding below the current top; data
            // and subtotal rows use the same offset.
            double top = bounds.Top + (sao.Font.Size / 2) + marginTop;
            double left = bounds.Left;

            foreach (ColumnInfo column in ColumnInfos)
            {
                string valueText = column.DisplayName;

                double localLeft = left + marginLeft;
                // A column's width is its share of the full width, e.g. 500 pt × 0.25 = 125 pt,
                // and 2 × 4 pt padding leaves a 117 pt text box.
                double columnWidth = (bounds.Width * _percentageDistribution[column.ColumnIndex]);
                double columnBox = columnWidth - marginRight - marginLeft;

                var options = new PdfStringLayoutOptions();
                options.HorizontalAlign = PdfStringHorizontalAlign.Left;
                options.Width = columnBox;
                options.X = localLeft;
                options.Y = top;

                page.Graphics.DrawString(valueText, sao, options);

                // Header cells wrap, so the tallest wrapped header plus padding sets the header
                // row height.
                double height = PdfTextEngine.GetStringHeight(valueText, sao.Font, columnBox) + marginTop + marginBottom;

                if (height > maxHeight)
                {
                    maxHeight = height;
                }

                // Advances by the full column width (box plus both paddings), so columns stay
                // aligned with the data and subtotal rows.
                left += columnBox + marginRight + marginLeft;
            }

            SetTop(top + maxHeight, bounds);
        }

        /// <summary>
        /// Zeichnen der Zeilen der zu erstellenden Tabelle
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="sao">Anzeigeoptionen für die zu anzeigende Schrift</param>
        /// <param name="marginLeft">Abstand zum linken Seitenrand</param>
        /// <param name="marginRight">Abstand zum rechten Seitenrand</param>        
        /// <param name="marginTop">Abstand zum oberen Seitenrand</param>
        /// <param name="marginBottom">Abstand zum unteren Seitenrand</param>        
        /// <param name="penWidth">Breite der zu erstellenden Line</param>
        /// <returns></returns>
        private double DrawDataRows(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop, double marginBottom, double penWidth)
        {
            // Height of one text line, measured on a single character; every row is at least this
            // tall plus padding.
            double defaultHeight = PdfTextEngine.GetStringHeight("|", sao.Font, bounds.Width);
            double height = 0;

            do
            {

                // Reset for each row; a multi-line cell further along may raise it for the rest of
                // this row.
                height = defaultHeight + marginTop + marginBottom;

                // With an empty table nothing is drawn and the default row height is still
                // returned.
                if (Table.Rows.Count == 0)
                    break;

                // Always the first remaining row, because each drawn row is removed at the end of
                // the pass.
                var row = Table.Rows[0];
                double top = bounds.Top + (sao.Font.Size / 2) + marginTop;
                double left = bounds.Left;

                foreach (ColumnInfo column in ColumnInfos)
                {
                    string value = string.Empty;
                    object rowValue = row[column.ColumnIndex];

                    // Null and DBNull print as empty cells.
                    if (rowValue != null && !DBNull.Value.Equals(rowValue))
                    {
                        if (column.ValueFormat != null)
                        {
                            // ValueFormat goes inside a composite format, e.g. "N2" gives
                            // "{0:N2}"; a format containing braces breaks it.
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

                    string textDraw = string.Empty;

                    // A cell with line breaks is laid out across the whole table width, and the
                    // row grows by one line height per line: two breaks give three lines.
                    if (value.Contains("\n"))
                    {
                        options.Width = bounds.Width - marginRight - marginLeft;

                        int countBreakLine = value.CountStringOccurrence("\n") + 1;

                        height = defaultHeight * countBreakLine + marginTop + marginBottom;

                        textDraw = value;
                    }
                    else
                    {                        
                        // Single-line cells are cut to what fits in the box at the current row
                        // height, then trimmed to the box width so they do not run into the next
                        // column.
                        textDraw = PdfTextEngine.GetStringInBox(value, sao.Font, columnBox, height);

                        textDraw = textDraw.CropStringToWidth(columnBox, sao.Font);
                    }

                    page.Graphics.DrawString(textDraw, sao, options);

                    left += columnBox + marginRight + marginLeft;

                    // Subtotal columns are summed as they are drawn; values that do not convert to
                    // double, including DBNull, add 0.
                    if (ColumnsForSubTotal != null && ColumnsForSubTotal.Contains(column.ColumnIndex))
                    {
                        double convertedValue = 0;
                        DoubleParse(rowValue, out convertedValue);

                        if (_subtotals.ContainsKey(column.ColumnIndex))
                        {
                            _subtotals[column.ColumnIndex] += convertedValue;
                        }
                        else
                        {
                            _subtotals.Add(column.ColumnIndex, convertedValue);
                        }

                    }
                }

                // Removing the row is what advances the loop and what Draw's return value checks.
                Table.Rows.Remove(row);

                MoveTop(height, bounds);
            } while (!(height + (marginTop + marginBottom) * 3 + (penWidth) >= bounds.Height));

            return height;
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

        /// <summary>
        /// Zeichnet die Fußzeile der Tabelle
        /// </summary>
        /// <param name="page">PDF-Element, welches verändert wird</param>
        /// <param name="bounds">Grenzen des Rechtecks der zur Verfügung stehenden Seite</param>
        /// <param name="sao">Anzeigeoptionen für die zu anzeigende Schrift</param>
        /// <param name="marginLeft">Abstand zum linken Seitenrand</param>
        /// <param name="marginRight">Abstand zum rechten Seitenrand</param>        
        /// <param name="marginTop">Abstand zum oberen Seitenrand</param>        
        private double DrawSubtotal(PdfPage page, PdfVisualRectangle bounds, PdfStringAppearanceOptions sao, double marginLeft, double marginRight, double marginTop)
        {
            double top = bounds.Top + (sao.Font.Size / 2) + marginTop;
            var left = bounds.Left;

            foreach (ColumnInfo column in ColumnInfos)
            {

                double localLeft = left + marginLeft;
                double columnWidth = (bounds.Width * _percentageDistribution[column.ColumnIndex]);
                double columnBox = columnWidth - marginRight - marginLeft;

                var options = new PdfStringLayoutOptions();
                options.HorizontalAlign = GetAlign(column.HorizAlign);
                options.Width = columnBox;
                options.X = localLeft;
                options.Y = top;

                // Only columns that have received at least one row get a value; other columns stay
                // blank.
                if (_subtotals != null && _subtotals.ContainsKey(column.ColumnIndex))
                {
                    string valueText = string.Format("{0:" + column.ValueFormat + "}", _subtotals[column.ColumnIndex]);
                    page.Graphics.DrawString(valueText, sao, options);
                }

                left += columnBox + marginRight + marginLeft;

            }

            // The Y used for the subtotal text, which Draw uses to place what follows.
            return top;
        }

        /// <summary>
        /// Zeichnet eine Linie auf der der PDF-Seite
        /// </summary>
        /// <param name="page">PDF-Seite</param>
        /// <param name="bounds">Rahmen der sich zur Verfügung stehenden Fläche</param>
        /// <param name="penWidth">Breite der Linie</param>
        private void DrawLine(PdfPage page, PdfVisualRectangle bounds, double penWidth)
        {
            // Spans the full width at the current top, then moves down by the pen width.
            var pen = new PdfPen(PdfRgbColor.Black, penWidth);
            page.Graphics.DrawLine(pen, new PdfPoint(bounds.Left, bounds.Top), new PdfPoint(bounds.Left + bounds.Width, bounds.Top));
            MoveTop(penWidth, bounds);
        }

        /// <summary>
        /// Berechnet die Positionen der einzelnen Tabellenspalten
        /// </summary>
        private void CalculateCellPosition()
        {
            _percentageDistribution = new Dictionary<int, double>();

            // Proportions are normalised by their sum, e.g. 2, 1, 1 give 0.5, 0.25, 0.25. A zero
            // sum yields non-finite fractions, and a duplicate ColumnIndex makes Add throw.
            double sum = ColumnInfos.Sum(v => v.ProportionalDistribution);

            foreach (ColumnInfo column in ColumnInfos.OrderBy(v => v.ColumnIndex))
            {
                _percentageDistribution.Add(column.ColumnIndex, column.ProportionalDistribution / sum);
            }
        }

        /// <summary>
        /// Ermittelt die horizontale Ausrichtung des Textes innerhalb einer Tabellenzelle
        /// </summary>
        /// <param name="horizontalAlignment">Ausrichtung des Textes innerhalb einer Tabellenzelle</param>
        /// <returns>Horizontale Ausrichtung des Textes innerhalb einer Tabellenzelle</returns>
        private PdfStringHorizontalAlign GetAlign(HorizontalAlignment horizontalAlignment)
        {
            // Any value other than Center or Right is drawn left-aligned.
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
        /// Setzt die Y-Position auf der PDF-Seite
        /// </summary>
        /// <param name="setTop">Y-Position</param>
        /// <param name="bounds">Rahmen der sich zur Verfügung stehenden Fläche</param>
        private void SetTop(double setTop, PdfVisualRectangle bounds)
        {
            // Moves to an absolute Y and shrinks Height by the distance moved, e.g. Top 100,
            // Height 500 and SetTop(130) leave Height 470. Moving up grows Height.
            double oldTop = bounds.Top;
            bounds.Top = setTop;

            var height = setTop - oldTop;

            // Height is clamped at 0 when the move passes the bottom; Top is still set.
            if (bounds.Height - height < 0.0)
            {
                bounds.Height = 0;
                return;
            }

            bounds.Height -= height;
        }

        /// <summary>
        /// Ändert die Y-Position auf der PDF-Seite
        /// </summary>
        /// <param name="moveTop">Y-Position</param>
        /// <param name="bounds">Rahmen der sich zur Verfügung stehenden Fläche</param>
        private void MoveTop(double moveTop, PdfVisualRectangle bounds)
        {
            // Same as SetTop but relative; Top moves even when Height is clamped to 0.
            bounds.Top += moveTop;

            if (bounds.Height - moveTop < 0.0)
            {
                bounds.Height = 0;
                return;
            }

            bounds.Height -= moveTop;
        }

        #endregion

        #region ICloneable (Members)

        public object Clone()
        {
            // Shallow copy: the clone shares Table, ColumnInfos and the subtotal dictionary, so
            // drawing either one consumes the same rows and adds to the same sums.
            return MemberwiseClone();
        }

        #endregion
    }
}
