namespace ZalnoRen.Domain.Enums
{
    public enum BullStocksType
    {
        Prepaid = 0,
        Free = 1,
        None = 2
    }
}
