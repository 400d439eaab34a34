namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Three portion kinds, 0 to 2, all prefixed KZ_PORTTEIL.
    /// </summary>
    public enum PortionType
    {
        KZ_PORTTEIL_TEIL1 = 0,
        KZ_PORTTEIL_TEIL2 = 1,
        KZ_PORTTEIL_TEIL2GLT = 2
    }
}
