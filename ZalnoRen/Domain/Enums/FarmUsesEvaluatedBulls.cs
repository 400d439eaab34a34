namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Values 0 to 2 for the KZ_TESTBULLENEINSATZ farm property; 0 is also the default.
    /// </summary>
    public enum FarmUsesEvaluatedBulls
    {
        KZ_TESTBULLENEINSATZ_NEIN = 0,
        KZ_TESTBULLENEINSATZ_ROTBUNT = 1,
        KZ_TESTBULLENEINSATZ_SCHWARZROT = 2
    }
}
