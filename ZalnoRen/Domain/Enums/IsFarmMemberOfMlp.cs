namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Two values, 0 and 1, for the KZ_MITGLIEDMLP farm property.
    /// </summary>
    public enum IsFarmMemberOfMlp
    {
        KZ_MITGLIEDMLP_NEIN = 0,
        KZ_MITGLIEDMLP_JA = 1
    }
}
