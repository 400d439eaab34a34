/*
 * Horizontal alignment values; LEFT and RIGHT alias Left and Right.
 */
namespace Peltator.Pdf.Generator.Domain
{
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        LEFT = Left,
        RIGHT = Right
    }
}
