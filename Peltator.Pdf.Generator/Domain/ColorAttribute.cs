using System;
using System.Reflection;
using Xfinium.Pdf.Graphics;


namespace Peltator.Pdf.Generator.Domain
{
    /// <summary>
    /// Hilfsklasse für die Erweiterungsmethode für Enums
    /// </summary>
    public static class ColorAttributeTransform
    {
        /// <summary>
        /// Liefert das Attribute des übermittelten Enums
        /// </summary>
        /// <param name="value">Enumeration</param>
        /// <returns>Gibt die Instanz des Enumattributes zurück</returns>
        public static ColorAttribute GetColorAttribute(this Color value)
        {
            // Looks the member up by its name, so only values that match a declared Color member
            // are supported here.
            var memInfo = value.GetType().GetRuntimeField(value.ToString());
            var attributes = (ColorAttribute[])memInfo.GetCustomAttributes(typeof(ColorAttribute), true);

            // Only the first ColorAttribute is used; a member without one yields null.
            if (attributes.Length > 0)
            {
                return attributes[0];
            }
            return null;
        }

        /// <summary>
        /// Liefert die Instanz des Xfinium Farbattribute
        /// </summary>
        /// <param name="value">Undokumentierte Farbe</param>
        /// <returns></returns>
        public static PdfRgbColor GetXFiniumColor(this Color value)
        {
            // Maps each Color to a predefined Xfinium colour; LightDray maps to LightGray.
            switch (value)
            {
                case Color.Black:
                    return PdfRgbColor.Black;
                case Color.White:
                    return PdfRgbColor.White;
                case Color.Gray:
                    return PdfRgbColor.Gray;
                case Color.LightDray:
                    return PdfRgbColor.LightGray;
                case Color.DarkGray:
                    return PdfRgbColor.DarkGray;
                case Color.Blue:
                    return PdfRgbColor.Blue;
                case Color.LightBlue:
                    return PdfRgbColor.LightBlue;
                case Color.DarkBlue:
                    return PdfRgbColor.DarkBlue;
                case Color.Green:
                    return PdfRgbColor.Green;
                case Color.LightGreen:
                    return PdfRgbColor.LightGreen;
                case Color.DarkGreen:
                    return PdfRgbColor.DarkGreen;
                case Color.Red:
                    return PdfRgbColor.Red;
                case Color.DarkRed:
                    return PdfRgbColor.DarkRed;
                // Any value not listed above, including numeric values without a named member,
                // falls back to White.
                default:
                    return PdfRgbColor.White;
            }
        }

    }

    /// <summary>
    /// Attribut für die undokumentierten Farben der PDF-Library
    /// </summary>
    public class ColorAttribute : Attribute
    {
        /// <summary>
        /// Id des Enums
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Die undokiumentierte Farbe
        /// </summary>
        public string XfiniumColor { get; set; }

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        /// <param name="id">Id des Enum-Typens</param>
        /// <param name="color">RGB-Farbe</param>
        public ColorAttribute(int id, string color)
        {
            Id = id;
            XfiniumColor = color;
        }
    }
}
