namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Nine representation kinds, 0 to 8, all prefixed KZ_VETRET; an unset value reads as
    /// KZ_VETRET_FREIWOEND.
    /// </summary>
    public enum RepresentativeType
    {
        KZ_VETRET_FREIWOEND = 0,
        KZ_VETRET_FREITAG = 1,
        KZ_VETRET_URLAUB = 2,
        KZ_VETRET_KRANK = 3,
        KZ_VETRET_KUR = 4,
        KZ_VETRET_ARZT = 5,
        KZ_VETRET_BRAT = 6,
        KZ_VETRET_BILD = 7,
        KZ_VETRET_SONST = 8
    }
}
