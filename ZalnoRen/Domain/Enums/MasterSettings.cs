namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Indexes 0 to 7 of settings in the EINSTELL group of SettingsGroup, whose name each member
    /// carries as its prefix.
    /// </summary>
    public enum MasterSettings
    {
        EINSTELL_TECHNIKER = 0,
        EINSTELL_REGION = 1,
        EINSTELL_STAMMTECHNIKER = 2,
        EINSTELL_MITARBEITERNR = 3,
        EINSTELL_LFDBELEG = 4,
        EINSTELL_LFDDATENSATZ = 5,
        EINSTELL_CONTAINER = 6,
        EINSTELL_VORGANG_NR = 7
    }
}
