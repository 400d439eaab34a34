namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Farm status values 0 to 2, under the KZ_BETRIEBSSTATUS prefix listed in FarmProperties.
    /// </summary>
    public enum FarmStatus
    {
        KZ_BETRIEBSSTATUS_NORMAL = 0,
        KZ_BETRIEBSSTATUS_GELOESCHT = 1,
        KZ_BETRIEBSSTATUS_GEAENDERT = 2
    }
}
