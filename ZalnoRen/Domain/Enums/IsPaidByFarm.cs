namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Four values, 0 to 3, for the KZ_VORAUSBEZAHLT farm property.
    /// </summary>
    public enum IsPaidByFarm
    {
        KZ_VORAUSBEZAHLT_NEIN = 0,
        KZ_VORAUSBEZAHLT_MITGLIED = 1,
        KZ_VORAUSBEZAHLT_EBB = 2,
        KZ_VORAUSBEZAHLT_BB = 3
    }
}
