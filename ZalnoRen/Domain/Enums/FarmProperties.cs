namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Five farm property indexes, 0 to 4; each name is the constant prefix of one farm enum in
    /// this folder.
    /// </summary>
    public enum FarmProperties
    {
        KZ_ZAHLUNGSART = 0,
        KZ_TESTBULLENEINSATZ = 1,
        KZ_MITGLIEDMLP = 2,
        KZ_VORAUSBEZAHLT = 3,
        KZ_BETRIEBSSTATUS = 4
    }
}
