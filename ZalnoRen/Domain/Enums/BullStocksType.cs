/*
 * Stock kinds; KZ_BULLENBESTAND_ICH is an alias sharing value 0 with Prepaid.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum BullStocksType
    {
        Prepaid = 0,
        Free = 1,
        None = 2,
        KZ_BULLENBESTAND_ICH = Prepaid
    }
}
