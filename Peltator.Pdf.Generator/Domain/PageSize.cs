namespace Peltator.Pdf.Generator.Domain
{
    /// <summary>
    /// Each value maps to one fixed row in PageProperties. A new value needs both a row and a
    /// branch there.
    /// </summary>
    public enum PageSize
    {
        A2 = 0,
        A3 = 1,
        A4 = 2,
        A5 = 3,
        A6 = 4,
    }
}
