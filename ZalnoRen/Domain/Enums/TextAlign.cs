namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Members carry fixed hexadecimal values, 3, 5 and 17, rather than the indexes 0 to 2.
    /// </summary>
    public enum TextAlign
    {
        LEFT = 0x3,
        RIGHT = 0x5,
        CENTER = 0x11
    }
}
