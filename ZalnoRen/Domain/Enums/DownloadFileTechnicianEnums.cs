namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Technician download file names, implicitly numbered 0 to 14; inserting a member shifts the
    /// value of every member after it.
    /// </summary>
    public enum DownloadFileTechnicianEnums
    {
        Codeset,
        Stamm,
        Besamer,
        Kunden,
        Besamung,
        Bullen,
        Bullenbestand,
        Chargen,
        Tier,
        Lagerorte,
        LagerorteBullen,
        FTP,
        Einstellungen,
        Zuchtwerte,
        TiereLoeschen
    }
}
