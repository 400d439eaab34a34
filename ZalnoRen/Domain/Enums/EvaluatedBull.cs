namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Three values for a bull, fixed at 0, 1 and 2.
    /// </summary>
    public enum EvaluatedBull
    {
        KZ_PRUEFBULLE_NEIN = 0,
        KZ_PRUEFBULLE_JA = 1,
        KZ_PRUEFBULLE_BEZAHLT = 2
    }
}
