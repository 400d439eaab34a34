/*
 * Charge selection choices; FreeCharge and PrepaidCharge alias Free (1) and Prepaid (2).
 */
namespace ZalnoRen.Domain.Enums
{
    public enum ChargeSelectionMode
    {
        None = 0,
        Free = 1,
        Prepaid = 2,
        FreeCharge = Free,
        PrepaidCharge = Prepaid
    }
}
