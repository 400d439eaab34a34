/*
 * Chooses how the charge for an insemination is looked up and records the choice in
 * CurrentChargeType. The choice depends on the paid-by value, whose container is in use, and how
 * many bull stocks or stock charges exist. DoValidation picks its path from the previous
 * validator's type name, and every path that looks up charges ends in
 * FindBullStocksForCurrentProgrammMode, which calls one of the presenter's charge searches. When
 * member-prepaid stocks are missing it may ask the user, cutting the chain meanwhile. The chain is
 * resumed through CallNextValidator with the NextValidator saved at the start of DoValidation.
 */
using ZalnoRen.Database.RepositoryInterfaces;
using System;
using ZalnoRen.Helper;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Database.RepositoriesSQLite;

namespace ZalnoRen.Validation.Complex
{
    public class ChargeValidator : ValidatorBase
    {

        private IRepositoryBullStocks _bullStocksRep;
        private IRepositoryCodesets _codesetsRep;
        private IValidatorHelper _validatorHelper;
        /// <summary>
        /// Saved at the start of DoValidation, because the question dialog sets NextValidator to
        /// null.
        /// </summary>
        private IValidator _currentNextValidator;

        /// <summary>
        /// Starts as None, and each run of FindBullStocksForCurrentProgrammMode overwrites it. It
        /// stays AskQuestion when the user answers yes to the missing-stock question.
        /// </summary>
        public ChargeType CurrentChargeType { get; set; }

        public ChargeValidator(IRepositoryBullStocks _bullStocksRep, IRepositoryCodesets _codesetsRep, IValidatorHelper _validatorHelper)
        {
            this._bullStocksRep = _bullStocksRep;
            this._codesetsRep = _codesetsRep;
            this._validatorHelper = _validatorHelper;
            CurrentChargeType = ChargeType.None;
        }

        /// <summary>
        /// Without a predecessor the charge selection is always shown. After the paid-by or portion
        /// validator it is shown only when FlagPrepareChargeSelection is set, which BullValidator
        /// or DoValidationForPaidBy may raise. After BullValidator it depends on the charge already
        /// entered, and other predecessor names do nothing.
        /// </summary>
        protected override void DoValidation()
        {
            _currentNextValidator = NextValidator;
            if (PreviousValidator != null)
            {
                switch (PreviousValidator.GetType().Name)
                {
                    case "BullValidator":
                        DoValidationForBull();
                        break;
                    case "PaidByValidator":
                        DoValidationForPaidBy();
                        if (Presenter.FlagPrepareChargeSelection)
                        {
                            ShowChargeSelection();
                        }
                        break;
                    case "PortionValidator":
                        DoValidationForPaidBy();
                        if (Presenter.FlagPrepareChargeSelection)
                        {
                            ShowChargeSelection();
                        }
                        break;
                }
            }
            else
            {
                ShowChargeSelection();
            }
        }

        /// <summary>
        /// Non-veterinarian roles only. A changed paid-by field clears the charge number in the
        /// view. With a bull selected in Partial mode, charge selection is also requested for the
        /// check that follows in DoValidation.
        /// </summary>
        private void DoValidationForPaidBy()
        {
            if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
            {
                if (Presenter.FlagPrepaidFieldChanged)
                {
                    Presenter.DataEntryInseminationView.ChargeNumber = "";
                    if (Presenter.CurrentBull != null && ValidationMode == ValidationMode.Partial)
                    {
                        Presenter.FlagPrepareChargeSelection = true;
                    }
                }
            }
        }

        /// <summary>
        /// Example: with no charge, or a charge of length zero, the selection is shown. With a
        /// charge entered, it is shown only when editing an existing record in Partial mode.
        /// </summary>
        private void DoValidationForBull()
        {
            if ((Presenter.CurrentCharge == null) || (Presenter.CurrentCharge != null && Presenter.CurrentCharge.Length == 0) || (ValidationMode == ValidationMode.Partial && Presenter.ViewMode == ViewMode.UPDATE))
            {
                ShowChargeSelection();
            }
        }

        /// <summary>
        /// All six counts are queried on every call. Veterinarians are judged by stock counts and
        /// other roles by stock-charge counts. The farm totals go into the parameter named
        /// amountOfPrepaidBullStocks, the free counts into amountOfFreeBullStocks, and the role's
        /// prepaid counts into amountOfAnyPrepaidBullStocks.
        /// </summary>
        private void ShowChargeSelection()
        {
            int amountTotalBulStocks = _bullStocksRep.AmountOfAnyBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull);
            int amountFreeBullStocks = _bullStocksRep.AmountOfFreeBullStocks(Presenter.CurrentBull, Presenter.CurrentUserRole);
            int amountPrepaidBullStocks = _bullStocksRep.AmountOfAnyPrepaidBullStocks(Presenter.CurrentBull, Presenter.CurrentUserRole);

            int amountTotalBulStocksCharge = _bullStocksRep.AmountOfBullStocksCharges(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentUserRole);
            int amountFreeBullStocksCharge = _bullStocksRep.AmountOfFreeBullStocksCharges(Presenter.CurrentBull, Presenter.CurrentUserRole);
            int amountPrepaidBullStocksCharge = _bullStocksRep.AmountOfAnyPrepaidBullStocksCharges(Presenter.CurrentBull, Presenter.CurrentUserRole);

            // Anzeige der Bullenchargen für Bestandsbullen
            if (Presenter.CurrentUserRole == UserRole.PROGRAMMART_TIERARZT)
            {
                FindBullStocksForCurrentProgrammMode(amountTotalBulStocks, amountFreeBullStocks, amountPrepaidBullStocks);
            }
            else
            {

                FindBullStocksForCurrentProgrammMode(amountTotalBulStocksCharge, amountFreeBullStocksCharge, amountPrepaidBullStocksCharge);
            }
        }

        /// <summary>
        /// An EBB paid-by searches the charge table by farm and bull; otherwise the container's
        /// owner decides. With no container, or the regular technician's own, member paid-by is
        /// judged by the prepaid counts and any other paid-by by the free counts. Another
        /// technician's container always searches the charge table with that container.
        /// </summary>
        private void FindBullStocksForCurrentProgrammMode(int amountOfPrepaidBullStocks, int amountOfFreeBullStocks, int amountOfAnyPrepaidBullStocks)
        {
            if (_validatorHelper.IsCurrentPaidBy_EBB(this))
            {
                Presenter.OnSearchChargeFromChargeTable(Presenter.CurrentFarm, Presenter.CurrentBull, null);
                CurrentChargeType = ChargeType.CommonFB;
            }
            else
            {
                if (Presenter.CurrentContainer == null || (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber == Presenter.CurrentRegularTechnician.PersonalNumber))
                {
                    if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                    {
                        // For veterinarians any positive farm count gives a single prepaid search.
                        // Other roles get a single or a full search when exactly one or more than
                        // one prepaid stock exists, and None when there is none.
                        if (amountOfPrepaidBullStocks > 0)
                        {
                            if (Presenter.CurrentUserRole == UserRole.PROGRAMMART_TIERARZT)
                            {
                                Presenter.OnSearchChargePrepaid(true, false);
                                CurrentChargeType = ChargeType.PrepaidSingle;
                            }
                            else
                            {
                                if (amountOfAnyPrepaidBullStocks == 1)
                                {
                                    Presenter.OnSearchChargePrepaid(true, false);
                                    CurrentChargeType = ChargeType.PrepaidSingle;
                                }
                                else if (amountOfAnyPrepaidBullStocks > 1)
                                {
                                    Presenter.OnSearchChargePrepaid(false, false);
                                    CurrentChargeType = ChargeType.PrepaidAll;
                                }
                                else
                                {
                                    CurrentChargeType = ChargeType.None;
                                }
                            }
                        }
                        else
                        {
                            // No farm stocks: only the role equal to default(UserRole) is asked,
                            // and only until the question has been answered. Other roles fall
                            // straight back to free stocks through
                            // InseminationWithoutPrepaidBullStocks.
                            CurrentChargeType = ChargeType.AskQuestion;
                            if (Presenter.CurrentUserRole == default(UserRole))
                            {
                                if (!Presenter.FlagBullStocksQuestionAnswered)
                                {
                                    NextValidator = null;
                                    Presenter.ValidationHasFailed = true;
                                    // Yes keeps AskQuestion and the member paid-by and continues
                                    // the chain. No falls back to free stocks, as
                                    // InseminationWithoutPrepaidBullStocks does directly for the
                                    // other roles.
                                    Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                            R.GetString(Resource.String.InfoMessageNoPrepaidBullStocksInseminateAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                            delegate
                                            {
                                                Presenter.ValidationHasFailed = false;
                                                Presenter.FlagBullStocksQuestionAnswered = true;
                                                CallNextValidator();
                                            },
                                            delegate
                                            {
                                                InseminationWithoutPrepaidBullStocks(amountOfFreeBullStocks);
                                            });
                                }
                            }
                            else
                            {
                                InseminationWithoutPrepaidBullStocks(amountOfFreeBullStocks);
                            }
                        }
                    }
                    else
                    {
                        // Paid-by other than member. Examples: free 1 and prepaid 0 gives
                        // FreeSingle; free 0 and prepaid 1 gives PrepaidSingle; free 1 and prepaid
                        // 1, or free 3, gives FreeAll; free 0 with prepaid 0 or 2 gives None.
                        if (amountOfFreeBullStocks == 1 && amountOfAnyPrepaidBullStocks == 0)
                        {
                            Presenter.OnSearchChargeFree(true);
                            CurrentChargeType = ChargeType.FreeSingle;
                        }
                        else
                        {
                            if (amountOfFreeBullStocks == 0 && amountOfAnyPrepaidBullStocks == 1)
                            {
                                Presenter.OnSearchChargePrepaid(true, true);
                                CurrentChargeType = ChargeType.PrepaidSingle;
                            }
                            else if (amountOfFreeBullStocks > 0)
                            {
                                Presenter.OnSearchChargeFree(false);
                                CurrentChargeType = ChargeType.FreeAll;
                            }
                            else
                            {
                                CurrentChargeType = ChargeType.None;
                            }
                        }
                    }
                }
                else if (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentRegularTechnician.PersonalNumber)
                {
                    // Another technician's container: member paid-by includes the farm in the
                    // charge-table search, while any other paid-by searches by bull and container
                    // only.
                    if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                    {
                        Presenter.OnSearchChargeFromChargeTable(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentContainer);
                        CurrentChargeType = ChargeType.CommonFBC;
                    }
                    else
                    {
                        // ausschließlich für Container des anderen Technikers muss Charge über die Container-Id, Bullnummer die CHARGE Tabelle abgefragt werden
                        Presenter.OnSearchChargeFromChargeTable(null, Presenter.CurrentBull, Presenter.CurrentContainer);
                        CurrentChargeType = ChargeType.CommonBC;
                    }
                }
            }
        }

        /// <summary>
        /// Falls back from prepaid to free stocks. Paid-by becomes KZ_VORAUSBEZAHLT_NEIN, though
        /// the view is not updated here. One free stock is preselected, several open the full list,
        /// and none gives None. Then the failure flag is cleared and the chain resumes.
        /// </summary>
        private void InseminationWithoutPrepaidBullStocks(int amountOfFreeBullStocks)
        {
            Presenter.CurrentPaidBy = _codesetsRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN.ToString());
            // Wenn nur eine Charge-Nr gefunden wurde, diese auswählen
            if (amountOfFreeBullStocks == 1)
            {
                Presenter.OnSearchChargeFree(true);
                CurrentChargeType = ChargeType.FreeSingle;
            }
            else if (amountOfFreeBullStocks > 1)
            {
                Presenter.OnSearchChargeFree(false);
                CurrentChargeType = ChargeType.FreeAll;
            }
            else
            {
                CurrentChargeType = ChargeType.None;
            }
            Presenter.ValidationHasFailed = false;
            CallNextValidator();
        }

        /// <summary>
        /// Restores and starts the saved next validator. If none was saved, nothing happens and
        /// NextValidator stays as DoValidation or the dialog left it.
        /// </summary>
        private void CallNextValidator()
        {
            if (_currentNextValidator != null)
            {
                NextValidator = _currentNextValidator;
                NextValidator.Validate();
            }
        }
    }
}
