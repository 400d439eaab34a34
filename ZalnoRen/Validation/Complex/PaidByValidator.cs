/*
 * Checks, as the step after ContainerValidator, that the paid-by choice on the entry fits the
 * farm's own paid-by setting. Where it does not, it resets the entry to the farm's value,
 * re-applies the container settings and warns. DoValidation acts only when PreviousValidator's
 * class name is "ContainerValidator". DoValidationsForContainer sets one of two flags or marks the
 * validation failed. When neither flag is set afterwards, NextValidator is replaced by a new
 * ChargeValidator wired to the same presenter and mode.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using System;
using System.Text;

namespace ZalnoRen.Validation.Complex
{
    public class PaidByValidator : ValidatorBase
    {
        IValidatorHelper _validatorHelper;
        /// <summary>
        /// Set only in the final else branch and not reset between runs, so once true on an
        /// instance it stays true.
        /// </summary>
        bool _fartherValidations;
        /// <summary>
        /// Set to true only for the accepted EBB-farm/NEIN-entry cases; the failure branches set it
        /// to false.
        /// </summary>
        bool _finalValidation;
        RepositoryBullStocksSqlite _bullStocksRep;
        RepositoryCodesetsSqlite _codesetsRep;


        public PaidByValidator(RepositoryBullStocksSqlite _bullStocksRep, RepositoryCodesetsSqlite _codesetsRep, ValidatorHelper _validatorHelper)
        {
            this._bullStocksRep = _bullStocksRep;
            this._codesetsRep = _codesetsRep;
            this._validatorHelper = _validatorHelper;
        }

        protected override void DoValidation()
        {
            if (PreviousValidator != null)
            {
                var prevName = PreviousValidator.GetType().Name;
                if (prevName == "ContainerValidator")
                {
                    // NextValidator is dereferenced here, so a successor must be assigned before
                    // this step runs.
                    System.Console.WriteLine("nextValidator:" + NextValidator.GetType().Name);
                    DoValidationsForContainer();

                    if (!_fartherValidations && !_finalValidation)
                    {
                        // The charge step gets the same repositories and helper, and its null
                        // NextValidator makes it the last step.
                        ChargeValidator chargenValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
                        chargenValidator.Presenter = Presenter;
                        chargenValidator.ValidationMode = ValidationMode;
                        chargenValidator.PreviousValidator = this;
                        chargenValidator.NextValidator = null;
                        NextValidator = chargenValidator;
                    }
                }
            }
        }

        void DoValidationsForContainer()
        {
            // The farm is KZ_VORAUSBEZAHLT_NEIN while the entry is EBB: the entry is reset to the
            // farm's value and the step fails with a warning.
            if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentFarm.PaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN)
                    && _validatorHelper.IsCurrentPaidBy_EBB(this))
            {
                _finalValidation = false;
                Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                Presenter.ValidationHasFailed = true;
                Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.WrongValueFarmIsNotEBB)); ;
                NextValidator = null;
            }
            else if (_validatorHelper.IsPaidByForFarm_EBB(this)
                        && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN)
                        && Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber == Presenter.CurrentRegularTechnician.PersonalNumber
                            && Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
            {
                if (Presenter.ViewMode == ViewMode.UPDATE)
                {
                    _finalValidation = true;
                }
                else if (Presenter.ViewMode == ViewMode.CREATE)
                {
                    if (Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH)
                    {
                        _finalValidation = true;
                    }
                    else
                    {
                        Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                        Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                        Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), string.Format(R.GetString(Resource.String.InvalidPaidByForCurrentFarm), Presenter.CurrentFarm.PaidBy.Value));
                        Presenter.ValidationHasFailed = true;
                        NextValidator = null;
                    }
                    // This runs for both CREATE outcomes, pushing the possibly reset paid-by to
                    // the view as an int and re-applying container settings.
                    Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                    Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                }
            }
            else if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentFarm.PaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB) 
                && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_BB))
            {
                _finalValidation = false;
                Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageInvalidPaidByFarmisEBB)); ;
                Presenter.ValidationHasFailed = true;
                NextValidator = null;
            }
            else if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentFarm.PaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_BB) 
                && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB))
            {
                _finalValidation = false;
                Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageInvalidPaidByFarmisBB)); ;
                Presenter.ValidationHasFailed = true;
                NextValidator = null;
            }
            else
            {
                // Every other combination is accepted.
                _fartherValidations = true;
            }
        }
    }
}
