using System;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

namespace ZalnoRen.Validation.Complex
{
    /// <summary>
    /// Calculates the fee of the insemination (Presenter.CurrentFinalFee) from the bull's price and the service fees
    /// and shows it in the view.
    /// </summary>
    public class ServiceFeeValidator : ValidatorBase
    {
        private IRepositoryServiceFee _serviceFeeRep;
        private IRepositoryCodesets _codesetsRep;
        private IValidatorHelper _validatorHelper;

        public ServiceFeeValidator(IRepositoryServiceFee serviceFeeRep, IRepositoryCodesets codesetsRep, IValidatorHelper validatorHelper, IRepositoryBullStocks bullStocksRep)
        {
            _serviceFeeRep = serviceFeeRep;
            _codesetsRep = codesetsRep;
            _validatorHelper = validatorHelper;
        }

        protected override void DoValidation()
        {
            decimal fee = decimal.Zero;

            // With no bull or no paid-by setting, the fee stays zero.
            if (Presenter.CurrentBull != null && Presenter.CurrentPaidBy != null)
            {
                // Part 2 is checked first, so a split portion is never charged the bull price
                // twice.
                if (Presenter.CurrentPortion != null && _validatorHelper.ProvePortion(Presenter.CurrentPortion, PortionType.KZ_PORTTEIL_TEIL2))
                {
                    // zweite Nutzung einer geteilten Portion: nur die Gebühr für die Portionierung
                    fee = GetServiceFee("KZ_DL_NUTZUNGPORTIONIERUNG2");
                }
                else if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN)
                    && Presenter.CurrentBullType != EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT
                    && Presenter.CurrentBullStocksType != BullStocksType.Prepaid)
                {
                    // nicht vorausbezahlt: Samenpreis und Besamungsgebühr
                    fee = Presenter.CurrentBull.Price + GetServiceFee("KZ_DL_INSEMINATION");
                }
            }

            // Always written, even when it is zero, so that an earlier fee is replaced.
            Presenter.CurrentFinalFee = fee;
            if (Presenter.DataEntryInseminationView != null)
            {
                Presenter.DataEntryInseminationView.Price = fee;
            }
            // nach bestandener Prüfung von "Bezahlt von" läuft die Kette über die Bullenprüfung weiter (BullValidator: FlagResultOfPaidByValidation)
            if (PreviousValidator is PaidByValidator)
            {
                Presenter.FlagResultOfPaidByValidation = true;
            }
            Console.WriteLine("ServiceFeeValidation Done -> " + fee);
        }

        /// <summary>
        /// Amount of the service fee for the service codeset; a missing fee counts as zero and is reported once
        /// (ShowMessageForServiceFee tells that the message was shown; the presenter resets it).
        /// </summary>
        private decimal GetServiceFee(string serviceName)
        {
            var service = _codesetsRep.GetCodesetWithName(serviceName);
            // A missing codeset is treated like a missing fee.
            var serviceFee = service != null ? _serviceFeeRep.GetServiceFeeForServiceWithId(service.Id) : null;

            if (serviceFee == null)
            {
                // The message is shown once until the presenter resets the flag. Every missing fee
                // still counts as zero.
                if (!Presenter.ShowMessageForServiceFee)
                {
                    Presenter.ShowMessageForServiceFee = true;
                    Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeForServiceIsMissing));
                }
                return decimal.Zero;
            }
            return serviceFee.Amount;
        }
    }
}
