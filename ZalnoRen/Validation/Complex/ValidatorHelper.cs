/*
 * Helpers for the complex validators. They match codesets against enum settings by comparing the
 * codeset Name with fixed names, check the payer codesets of the current farm and entry, compare
 * the current user with the regular technician, and parse codeset values as integers. The payer
 * checks fetch the KZ_VORAUSBEZAHLT_BB and KZ_VORAUSBEZAHLT_EBB codesets from the repository on
 * every call and compare them by Id.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.DataEntry.DataEntryService;

namespace ZalnoRen.Validation.Complex
{
    public class ValidatorHelper : IValidatorHelper
    {

        RepositoryCodesetsSqlite _codesetsRep = new RepositoryCodesetsSqlite();

        /// <summary>
        /// True only when the codeset's Name equals one of the three listed names and portionType
        /// is the enum member with the same name; every other combination, including unknown names,
        /// gives false.
        /// </summary>
        public bool ProvePortion(Codeset codeset, PortionType portionType)
        {
            if (codeset.Name == "KZ_PORTTEIL_TEIL1" && portionType == PortionType.KZ_PORTTEIL_TEIL1)
            {
                return true;
            }
            if (codeset.Name == "KZ_PORTTEIL_TEIL2" && portionType == PortionType.KZ_PORTTEIL_TEIL2)
            {
                return true;
            }
            if (codeset.Name == "KZ_PORTTEIL_TEIL2GLT" && portionType == PortionType.KZ_PORTTEIL_TEIL2GLT)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same name-to-member matching for the three KZ_PRUEFBULLE values.
        /// </summary>
        public bool ProveTestBullSetting(Codeset codeset, EvaluatedBull evaluatedBull)
        {
            if (codeset.Name == "KZ_PRUEFBULLE_BEZAHLT" && evaluatedBull == EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT)
            {
                return true;
            }
            if (codeset.Name == "KZ_PRUEFBULLE_JA" && evaluatedBull == EvaluatedBull.KZ_PRUEFBULLE_JA)
            {
                return true;
            }
            if (codeset.Name == "KZ_PRUEFBULLE_NEIN" && evaluatedBull == EvaluatedBull.KZ_PRUEFBULLE_NEIN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same name-to-member matching for the four KZ_VORAUSBEZAHLT values.
        /// </summary>
        public bool ProvePaidBySetting(Codeset codeset, IsPaidByFarm isPaidByFarms)
        {
            if (codeset.Name == "KZ_VORAUSBEZAHLT_BB" && isPaidByFarms == IsPaidByFarm.KZ_VORAUSBEZAHLT_BB)
            {
                return true;
            }
            if (codeset.Name == "KZ_VORAUSBEZAHLT_EBB" && isPaidByFarms == IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB)
            {
                return true;
            }
            if (codeset.Name == "KZ_VORAUSBEZAHLT_MITGLIED" && isPaidByFarms == IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED)
            {
                return true;
            }
            if (codeset.Name == "KZ_VORAUSBEZAHLT_NEIN" && isPaidByFarms == IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the farm's PaidBy codeset is either BB or EBB; Presenter, CurrentFarm and
        /// PaidBy are read without null checks.
        /// </summary>
        public bool IsPaidByForFarm_EBB(ValidatorBase baseValidator)
        {
            if (baseValidator.Presenter.CurrentFarm.PaidBy.Id == _codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_BB").Id || baseValidator.Presenter.CurrentFarm.PaidBy.Id == _codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_EBB").Id)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool IsCurrentPaidBy_EBB(ValidatorBase baseValidator)
        {
            // A missing payer on the entry counts as neither BB nor EBB, so false is returned.
            if (baseValidator.Presenter.CurrentPaidBy != null)
            {
                if (baseValidator.Presenter.CurrentPaidBy.Id == _codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_BB").Id || baseValidator.Presenter.CurrentPaidBy.Id == _codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_EBB").Id)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Names other than the three listed ones fall back to KZ_PRUEFBULLE_NEIN, the initial
        /// value.
        /// </summary>
        public EvaluatedBull GetTypeOfBull(Codeset codeset)
        {
            EvaluatedBull typeOfBull = EvaluatedBull.KZ_PRUEFBULLE_NEIN;
            if (codeset.Name == "KZ_PRUEFBULLE_BEZAHLT")
            {
                typeOfBull = EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT;
            }
            if (codeset.Name == "KZ_PRUEFBULLE_JA")
            {
                typeOfBull =  EvaluatedBull.KZ_PRUEFBULLE_JA;
            }
            if (codeset.Name == "KZ_PRUEFBULLE_NEIN")
            {
                typeOfBull =  EvaluatedBull.KZ_PRUEFBULLE_NEIN;
            }
            return typeOfBull;
        }

        /// <summary>
        /// Compares the two people by PersonalNumber, not by object identity.
        /// </summary>
        public bool IsCurrentUserRegularTechnician(ValidatorBase baseValidator)
        {
            if (baseValidator.Presenter.CurrentUser.PersonalNumber == baseValidator.Presenter.CurrentRegularTechnician.PersonalNumber)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the value is null or does not parse, because int.TryParse overwrites the
        /// -1 with 0 on failure; for example, "42" gives 42 and "abc" gives 0.
        /// </summary>
        public int GetCodesetValueAsInt(string _codesetValue)
        {
            int number = -1;
            int.TryParse(_codesetValue, out number);
            return number;
        }
    }
}
