/*
 * Internal color choices, implicitly numbered from Red 0 to Default 5.
 */
namespace ZalnoRen.Domain.Enums
{
    internal enum ColorTypes
    {
        Red,
        Blue,
        Green,
        Black,
        Gray,
        Default
    }
}
