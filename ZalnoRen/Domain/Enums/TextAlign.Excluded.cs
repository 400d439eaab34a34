/*
 * Text alignment choices for table columns; numbering starts at 1, not 0.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum TextAlign
    {
        LEFT = 1,
        CENTER = 2,
        RIGHT = 3
    }
}
