/*
 * Checks the portion entered for an insemination against the bull's test-bull setting, the paid-by
 * value and the bull stock type, comparing against codeset values looked up by name. On an invalid
 * combination it shows a warning, focuses the portion field, clears NextValidator and sets
 * ValidationHasFailed. PROGRAMMART_EBB users with a bull set skip the check.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using System;
using System.Text;

namespace ZalnoRen.Validation.Complex
{
    public class PortionValidator : ValidatorBase
    {
        IRepositoryCodesets _codesetsRep;

        public PortionValidator(IRepositoryCodesets codesetsRep)
        {
            _codesetsRep = codesetsRep;
        }

        protected override void DoValidation()
        {
            if (Presenter.CurrentBull != null && Presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            // A missing bull or paid-by fails without any dialog or focus change.
            if (Presenter.CurrentBull == null | Presenter.CurrentPaidBy == null)
            {
                System.Console.WriteLine("PortionValidation Canceled -> Variable not set");
                NextValidator = null;
                Presenter.ValidationHasFailed = true;
                return;
            }

            // No portion becomes -1, which the portion <= 0 rule below accepts.
            var portion = (Presenter.CurrentPortion == null) ? -1 : int.Parse(Presenter.CurrentPortion.Value);
            var isTestBull = Presenter.CurrentBull.IsTestBull;
            var paidBy = int.Parse(Presenter.CurrentPaidBy.Value);
            // The portion and paid-by codesets are parsed with int.Parse, so those names must
            // exist and hold numeric values.
            var portion1 = int.Parse(_codesetsRep.GetCodesetWithName("KZ_PORTTEIL_TEIL1").Value);
            var portion2OrHigher = int.Parse(_codesetsRep.GetCodesetWithName("KZ_PORTTEIL_TEIL2GLT").Value);
            var isTestBullKZPruefbullBezahlt = _codesetsRep.GetCodesetWithName("KZ_PRUEFBULLE_BEZAHLT");
            var isTestBullKZNein = _codesetsRep.GetCodesetWithName("KZ_PRUEFBULLE_NEIN");
            var paidByEBB = int.Parse(_codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_EBB").Value);
            var paidByBB = int.Parse(_codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_BB").Value);
            var paidByMember = int.Parse(_codesetsRep.GetCodesetWithName("KZ_VORAUSBEZAHLT_MITGLIED").Value);

            // For a bull that is not KZ_PRUEFBULLE_BEZAHLT and a stock type other than
            // KZ_BULLENBESTAND_ICH, EBB or BB paid-by rejects a portion equal to
            // KZ_PORTTEIL_TEIL2GLT.
            if ((portion > 0) && (isTestBull.Id != isTestBullKZPruefbullBezahlt.Id) && Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH)
            {
                if ((paidBy == paidByEBB || paidBy == paidByBB) && (portion == portion2OrHigher))
                {
                    CancelValidation();
                    return;
                }
            }

            // Accepted: no portion; a portion from TEIL1 to TEIL2GLT inclusive with MITGLIED
            // paid-by, when the test-bull setting is NEIN or PRUEFBULLE_BEZAHLT; or a portion from
            // TEIL1 up to but not including TEIL2GLT when paid-by is numerically above MITGLIED.
            // For example, paid-by above MITGLIED with a portion equal to TEIL2GLT fails.
            if ((portion <= 0)
                        || ((portion >= portion1 && portion <= portion2OrHigher) && (paidBy == paidByMember) && (isTestBull.Id == isTestBullKZNein.Id))
                        || ((portion >= portion1 && portion <= portion2OrHigher) && (paidBy == paidByMember) && (isTestBull.Id == isTestBullKZPruefbullBezahlt.Id))
                        || ((portion >= portion1 && portion < portion2OrHigher) && (paidBy > paidByMember)))
            {
                System.Console.WriteLine("PortionValidation successful");
            }
            else
            {
                CancelValidation();
                return;
            }

            System.Console.WriteLine("PortionValidation Done");
        }

        /// <summary>
        /// Shared failure path: shows a warning, focuses the portion field, clears NextValidator
        /// and marks the validation as failed.
        /// </summary>
        private void CancelValidation()
        {
            Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Portion.");
            Presenter.DataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
            System.Console.WriteLine("PortionValidation failed");
            NextValidator = null;
            Presenter.ValidationHasFailed = true;
        }
    }
}
