/*
 * Enumerates nine charge type values, with None first as the default zero value.
 */
namespace ZalnoRen.Validation.Complex
{
    public enum ChargeType
    {
        None,
        FreeAll,
        FreeSingle,
        PrepaidAll,
        PrepaidSingle,
        CommonFBC,
        CommonFB,
        CommonBC,
        AskQuestion
    }
}
