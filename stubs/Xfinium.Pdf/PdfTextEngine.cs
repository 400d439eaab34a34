// Stand-in for Xfinium.Pdf (commercial, not served by any registry): text measuring and line breaking,
// measured with PdfSharpCore.
namespace Xfinium.Pdf.Graphics.Text
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PdfSharpCore.Drawing;
    using Xfinium.Pdf.Graphics;

    /// <summary>
    /// Misst Texte und bricht sie an Leerzeichen und Zeilenwechseln um
    /// </summary>
    public static class PdfTextEngine
    {
        #region Attribut

        private static readonly XGraphics _measureContext = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

        #endregion // Attribut

        #region Method

        /// <summary>
        /// Breite und Höhe einer Zeile
        /// </summary>
        public static PdfSize MeasureString(string text, PdfFont font)
        {
            lock (_measureContext)
            {
                return new PdfSize(_measureContext.MeasureString(text, font.XFont).Width, font.XFont.GetHeight());
            }
        }

        /// <summary>
        /// Höhe des auf die Breite umbrochenen Textes
        /// </summary>
        public static double GetStringHeight(string text, PdfFont font, double width)
        {
            return Wrap(text, font, width).Count * font.XFont.GetHeight();
        }

        /// <summary>
        /// Der Anfang des Textes, der umbrochen in die Box passt (ein zu langes Wort bleibt ganz)
        /// </summary>
        public static string GetStringInBox(string text, PdfFont font, double width, double height)
        {
            var lines = Wrap(text, font, width);
            int count = Math.Min(lines.Count, (int)(height / font.XFont.GetHeight()));
            return count == 0 ? string.Empty : text.Substring(0, lines[count - 1].Item2);
        }

        internal static List<string> GetLines(string text, PdfFont font, double width)
        {
            return Wrap(text, font, width).Select(v => text.Substring(v.Item1, v.Item2 - v.Item1).TrimEnd('\r')).ToList();
        }

        /// <summary>
        /// Zeilen als (Anfang, Ende) im Text; Width &lt;= 0 bricht nur an Zeilenwechseln um
        /// </summary>
        private static List<Tuple<int, int>> Wrap(string text, PdfFont font, double width)
        {
            var lines = new List<Tuple<int, int>>();
            int start = 0;
            while (true)
            {
                int newLine = text.IndexOf('\n', start);
                int end = newLine < 0 ? text.Length : newLine;
                do
                {
                    int fit = -1;
                    int space = start;
                    while (space < end)
                    {
                        space = text.IndexOf(' ', space + 1);
                        if (space < 0 || space > end)
                        {
                            space = end;
                        }
                        if (fit >= 0 && width > 0 && MeasureString(text.Substring(start, space - start).TrimEnd('\r'), font).Width > width)
                        {
                            break;
                        }
                        fit = space;
                    }
                    fit = Math.Max(fit, start);
                    lines.Add(Tuple.Create(start, fit));
                    start = fit;
                    while (start < end && text[start] == ' ')
                    {
                        start++;
                    }
                } while (start < end);
                if (newLine < 0)
                {
                    return lines;
                }
                start = newLine + 1;
            }
        }

        #endregion // Method
    }
}
