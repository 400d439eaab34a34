namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Bull filters 0 to 4; BullsAll, HoldedBulls and BullsOwnFarm alias the first three and add no
    /// new values.
    /// </summary>
    public enum ShowBulls
    {
        All = 0,
        OnlyWithStocks = 1,
        OnlyWithPrepaidStocks = 2,
        OnlyWithFreeStocks = 3,
        FreeAndPrepaidForCurrentFarm = 4,
        BullsAll = All,
        HoldedBulls = OnlyWithStocks,
        BullsOwnFarm = OnlyWithPrepaidStocks
    }
}
