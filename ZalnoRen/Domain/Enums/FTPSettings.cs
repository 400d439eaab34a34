namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Positions 0 to 3 of the four FTP setting entries.
    /// </summary>
    public enum FTPSettings
    {
        FTP_SERVER = 0,
        FTP_NUTZER = 1,
        FTP_PASSWORT = 2,
        FTP_PFAD = 3
    }
}
