/*
 * Lists the named colors. Each member carries a ColorAttribute holding a number and a display name
 * next to its integer value, so code can read either the enum value or the attribute data.
 */
namespace Peltator.Pdf.Generator.Domain
{
    public enum Color
    {
        [ColorAttribute(0, "Black")]
        Black = 0,
        [ColorAttribute(1, "White")]
        White = 1,
        [ColorAttribute(2, "Gray")]
        Gray = 2,
        [ColorAttribute(3, "LightDray")]
        LightDray = 3,
        [ColorAttribute(4, "DarkGray")]
        DarkGray = 4,
        [ColorAttribute(5, "Blue")]
        Blue = 5,
        [ColorAttribute(6, "LightBlue")]
        LightBlue = 6,
        [ColorAttribute(7, "DarkBlue")]
        DarkBlue = 7,
        [ColorAttribute(8, "Green")]
        Green = 8,
        [ColorAttribute(9, "LightGreen")]
        LightGreen = 9,
        [ColorAttribute(10, "DarkGreen")]
        DarkGreen = 10,
        [ColorAttribute(11, "Red")]
        Red = 11,
        [ColorAttribute(13, "DarkRed")]
        DarkRed = 12,

    }
}
