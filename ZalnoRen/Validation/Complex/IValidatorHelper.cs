/*
 * Declares shared checks for validators. Several compare a Codeset against an enum setting and
 * return a bool, and others inspect a ValidatorBase. GetCodesetValueAsInt takes a codeset value
 * string and returns an int.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Validation.Complex
{
    public interface IValidatorHelper
    {
        bool ProveTestBullSetting(Codeset codeset, EvaluatedBull evaluatedBull);
        bool ProvePaidBySetting(Codeset codeset, IsPaidByFarm isPaidByFarm);
        bool IsPaidByForFarm_EBB(ValidatorBase baseValidator);
        bool IsCurrentPaidBy_EBB(ValidatorBase baseValidator);
        EvaluatedBull GetTypeOfBull(Codeset codeset);
        bool IsCurrentUserRegularTechnician(ValidatorBase baseValidator);
        int GetCodesetValueAsInt(string _codesetValue);
        bool ProvePortion(Codeset codeset, PortionType portionType);
    }
}
