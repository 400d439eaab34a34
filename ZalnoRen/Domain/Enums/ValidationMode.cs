namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Two validation levels; Full is 0 and so is the default.
    /// </summary>
    public enum ValidationMode
    {
        Full = 0,
        Partial = 1
    }
}
