namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Movement edit modes 0 to 4; Create, being 0, is the default.
    /// </summary>
    public enum MovementEditMode
    {
        Create = 0,
        Update = 1,
        Delete = 2,
        Insemination2RU = 3,
        StockCorrection = 4
    }
}
