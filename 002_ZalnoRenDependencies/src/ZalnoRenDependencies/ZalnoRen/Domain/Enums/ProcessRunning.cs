namespace ZalnoRen.Domain.Enums
{
    public enum ProcessRunning
    {
        Started = 0,
        Stopped = 1
    }
}
