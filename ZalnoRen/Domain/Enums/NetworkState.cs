namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Network states; Unknown is 0, the value an unset field holds.
    /// </summary>
    public enum NetworkState
    {
        Unknown = 0,
        ConnectedWifi = 1,
        ConnectedData = 2,
        Disconnected = 3
    }
}
