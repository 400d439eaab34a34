namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Only two values exist: Active and Enabled alias Started (0), and Inactiv and Disabled alias
    /// Stopped (1).
    /// </summary>
    public enum ProcessRunning
    {
        Started = 0,
        Stopped = 1,
        Active = Started,
        Enabled = Started,
        Inactiv = Stopped,
        Disabled = Stopped
    }
}
