namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// The two settings groups; MasterSettings members carry the EINSTELL prefix and FTPSettings
    /// members the FTP prefix.
    /// </summary>
    public enum SettingsGroup
    {
        FTP = 0,
        EINSTELL = 1
    }
}
