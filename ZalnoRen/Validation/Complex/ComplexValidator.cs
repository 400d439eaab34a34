/*
 * Validates the insemination data-entry form by building linked sequences of validator objects and
 * calling Validate on the first one in each sequence. Each public entry point picks a sequence
 * based on the field being checked and on the presenter's CurrentUserRole. For PROGRAMMART_EBB,
 * several entry points return at once, and the all-fields and bull paths use a shorter sequence.
 * Repositories and helpers are created once per ComplexValidator and shared by every validator it
 * builds. Validator objects are created fresh on each call. Every run sets the presenter's
 * PartialValidationIsInEditMode to true and clears it after the head's Validate returns.
 */
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Helper;

namespace ZalnoRen.Validation.Complex
{
    public class ComplexValidator
    {
        /// <summary>
        /// Every validator in every sequence gets this same presenter, so they all read and write
        /// one shared form state. This class also reads CurrentUserRole and the edit-mode flag from
        /// it.
        /// </summary>
        private DataEntryInseminationPresenter presenter;
        /// <summary>
        /// These helpers and repositories are built once, when the ComplexValidator is constructed.
        /// The same instances are passed into every validator that any method creates, so no call
        /// opens its own.
        /// </summary>
        private SettingsHelper _settingsHelper = new SettingsHelper();
        private ValidatorHelper _validatorHelper = new ValidatorHelper();
        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private RepositoryCodesetsSqlite _codesetsRep = new RepositoryCodesetsSqlite();
        private RepositoryInseminationsSqlite _inseminationsRep = new RepositoryInseminationsSqlite();
        /// <summary>
        /// Held through the interface. The one instance is handed to every ServiceFeeValidator
        /// built here, including the second, third and fourth ones in the technician sequence.
        /// </summary>
        private IRepositoryServiceFee _serviceFeesRep = new RepositoryServiceFeeSqlite();

        /// <summary>
        /// The presenter is stored without a null check, so a null presenter fails at the first
        /// CurrentUserRole or flag access in any method.
        /// </summary>
        public ComplexValidator(DataEntryInseminationPresenter presenter)
        {
            this.presenter = presenter;
        }

        /// <summary>
        /// Any role other than PROGRAMMART_EBB falls through to the technician sequence, including
        /// roles added later.
        /// </summary>
        public void ValidateAll()
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                ValidateAllEbbMode();
            }
            else
            {
                ValidateAllTechnicianMode();
            }
        }

        private void ValidateAllEbbMode()
        {
            // Only the two ValidateAll paths clear ShowMessageForServiceFee before running. The
            // per-field methods leave it as it is.
            presenter.ShowMessageForServiceFee = false;
            // Full mode is fixed here, whatever the caller wants. The per-field methods instead
            // take the mode as a parameter.
            ValidationMode mode = ValidationMode.Full;
            // The flag is cleared only after Validate returns normally. No try/finally surrounds
            // the run, so an exception from any validator leaves it set to true.
            presenter.PartialValidationIsInEditMode = true;
            BullValidator bullVal = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            ServiceFeeValidator serviceFVal = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

            // This builds the sequence bull, then service fee, then charge. The null NextValidator
            // on the charge validator ends it.
            bullVal.Presenter = this.presenter;
            bullVal.NextValidator = serviceFVal;
            bullVal.ValidationMode = mode;
            serviceFVal.Presenter = this.presenter;
            serviceFVal.PreviousValidator = bullVal;
            serviceFVal.NextValidator = chargeValidator;
            serviceFVal.ValidationMode = mode;
            chargeValidator.Presenter = this.presenter;
            // PreviousValidator here names bullVal, not the service fee validator that links to
            // it. Each link's PreviousValidator is chosen separately from its NextValidator.
            chargeValidator.PreviousValidator = bullVal;
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = mode;

            // Only the head is called. The other validators are reached only through the
            // NextValidator links; nothing here calls them directly.
            bullVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// This sequence has 18 validators, compared with three in the EBB path.
        /// </summary>
        private void ValidateAllTechnicianMode()
        {
            presenter.ShowMessageForServiceFee = false;
            ValidationMode mode = ValidationMode.Full;
            presenter.PartialValidationIsInEditMode = true;
            // Several types occur more than once as separate instances, each with its own links.
            // For example, there are four ContainerValidator objects (number, code, straw number
            // and animal type by variable name), two BullValidator, four ServiceFeeValidator, two
            // ChargeValidator, two PortionValidator and two RepresentativeValidator objects, all
            // built with the same constructor arguments.
            BullValidator bullVal = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            RepresentativeValidator repVal = new RepresentativeValidator(_validatorHelper);
            ContainerValidator contNumVal = new ContainerValidator(_validatorHelper);
            ServiceFeeValidator serviceFVal = new ServiceFeeValidator(this._serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            PortionValidator portionVal = new PortionValidator(this._codesetsRep);
            ServiceFeeValidator serviceFSecVal = new ServiceFeeValidator(this._serviceFeesRep, this._codesetsRep, this._validatorHelper, this._bullStocksRep);
            ContainerValidator contCodeVal = new ContainerValidator(_validatorHelper);
            PaidByValidator pBVal = new PaidByValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            ContainerValidator contStrawNumVal = new ContainerValidator(_validatorHelper);
            BullValidator bullVal2 = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            ServiceFeeValidator serviceFVal2 = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ServiceFeeValidator serviceFSecVal2 = new ServiceFeeValidator(this._serviceFeesRep, this._codesetsRep, this._validatorHelper, this._bullStocksRep);
            ChargeValidator chargeValidator2 = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            PortionValidator portionVal2 = new PortionValidator(this._codesetsRep);
            RepresentativeTypeValidator repTypeVal = new RepresentativeTypeValidator(this._validatorHelper);
            RepresentativeValidator repAniTypeVal = new RepresentativeValidator(_validatorHelper);
            ContainerValidator contAniTypeVal = new ContainerValidator(_validatorHelper);

            // The order through NextValidator is: bull, representative, container number, service
            // fee, charge, portion, secondary service fee, container code, paid by, service fee 2,
            // bull 2, secondary service fee 2, container straw number, portion 2, charge 2,
            // representative type, representative animal type, container animal type.
            bullVal.Presenter = this.presenter;
            bullVal.NextValidator = repVal;
            bullVal.ValidationMode = mode;
            repVal.Presenter = this.presenter;
            repVal.PreviousValidator = bullVal;
            repVal.NextValidator = contNumVal;
            repVal.ValidationMode = mode;
            contNumVal.Presenter = this.presenter;
            // contNumVal's PreviousValidator is bullVal, though repVal is the one linking to it.
            // When reordering the sequence, both properties must be set by hand.
            contNumVal.PreviousValidator = bullVal;
            contNumVal.NextValidator = serviceFVal;
            contNumVal.ValidationMode = mode;
            serviceFVal.Presenter = this.presenter;
            serviceFVal.PreviousValidator = bullVal;
            serviceFVal.NextValidator = chargeValidator;
            serviceFVal.ValidationMode = mode;
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = bullVal;
            chargeValidator.NextValidator = portionVal;
            chargeValidator.ValidationMode = mode;
            // portionVal gets no PreviousValidator here. The same is true for portionVal2,
            // repAniTypeVal and contAniTypeVal.
            portionVal.Presenter = this.presenter;
            portionVal.NextValidator = serviceFSecVal;
            portionVal.ValidationMode = mode;
            serviceFSecVal.Presenter = this.presenter;
            serviceFSecVal.PreviousValidator = portionVal;
            serviceFSecVal.ValidationMode = mode;
            serviceFSecVal.NextValidator = contCodeVal;
            contCodeVal.Presenter = this.presenter;
            // contCodeVal's PreviousValidator is bullVal2, which comes later in the NextValidator
            // order, not earlier.
            contCodeVal.PreviousValidator = bullVal2;
            contCodeVal.NextValidator = pBVal;
            contCodeVal.ValidationMode = mode;
            pBVal.Presenter = this.presenter;
            pBVal.PreviousValidator = contCodeVal;
            pBVal.NextValidator = serviceFVal2;
            pBVal.ValidationMode = mode;
            serviceFVal2.Presenter = this.presenter;
            // serviceFVal2 passes on to bullVal2, the second BullValidator, which in turn
            // continues to serviceFSecVal2.
            serviceFVal2.NextValidator = bullVal2;
            serviceFVal2.PreviousValidator = pBVal;
            serviceFVal2.ValidationMode = mode;
            bullVal2.Presenter = this.presenter;
            bullVal2.PreviousValidator = pBVal;
            bullVal2.NextValidator = serviceFSecVal2;
            bullVal2.ValidationMode = mode;
            serviceFSecVal2.Presenter = this.presenter;
            serviceFSecVal2.PreviousValidator = bullVal2;
            serviceFSecVal2.NextValidator = contStrawNumVal;
            serviceFSecVal2.ValidationMode = mode;
            contStrawNumVal.Presenter = this.presenter;
            contStrawNumVal.PreviousValidator = pBVal;
            contStrawNumVal.NextValidator = portionVal2;
            contStrawNumVal.ValidationMode = mode;
            portionVal2.Presenter = this.presenter;
            portionVal2.NextValidator = chargeValidator2;
            portionVal2.ValidationMode = mode;
            chargeValidator2.Presenter = this.presenter;
            chargeValidator2.PreviousValidator = pBVal;
            chargeValidator2.NextValidator = repTypeVal;
            chargeValidator2.ValidationMode = mode;
            repTypeVal.Presenter = this.presenter;
            // repTypeVal explicitly has no previous validator. It is the only validator in this
            // sequence set that way.
            repTypeVal.PreviousValidator = null;
            repTypeVal.NextValidator = repAniTypeVal;
            repTypeVal.ValidationMode = mode;
            repAniTypeVal.Presenter = this.presenter;
            repAniTypeVal.ValidationMode = mode;
            repAniTypeVal.NextValidator = contAniTypeVal;
            contAniTypeVal.Presenter = this.presenter;
            contAniTypeVal.ValidationMode = mode;
            // The null link on the animal-type container validator ends the 18-step sequence.
            contAniTypeVal.NextValidator = null;

            bullVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// This method is not limited by role, unlike most per-field methods, so EBB users get the
        /// same four-step sequence: animal, bull, service fee, charge. The mode defaults to
        /// Partial, but callers may pass Full.
        /// </summary>
        public void ValidateAnimal(ValidationMode validationMode = ValidationMode.Partial)
        {
            presenter.PartialValidationIsInEditMode = true;
            //AnimalValidator
            AnimalValidator animalVal = new AnimalValidator(this._inseminationsRep, this._bullsRep);
            // AnimalValidator is the only validator built here with the insemination repository,
            // so this is the only path that uses that field.
            BullValidator bullVal = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            ServiceFeeValidator serviceFVal = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

            animalVal.Presenter = this.presenter;
            animalVal.PreviousValidator = null;
            animalVal.NextValidator = bullVal;
            // The caller's mode is copied onto all four validators, so one run never mixes Partial
            // and Full.
            animalVal.ValidationMode = validationMode;
            bullVal.Presenter = this.presenter;
            bullVal.PreviousValidator = animalVal;
            bullVal.NextValidator = serviceFVal;
            bullVal.ValidationMode = validationMode;
            serviceFVal.Presenter = this.presenter;
            serviceFVal.PreviousValidator = bullVal;
            serviceFVal.NextValidator = chargeValidator;
            serviceFVal.ValidationMode = validationMode;
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = bullVal;
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = validationMode;

            // The sequence starts at the animal validator. Bull, service fee and charge run only
            // through its link.
            animalVal.Validate();

            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// This dispatches by role the same way ValidateAll does, but passes the caller's mode
        /// instead of forcing Full.
        /// </summary>
        public void ValidateBull(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                ValidateBullEbb(validationMode);
            }
            else
            {
                ValidateBullTechnician(validationMode);
            }
        }

        /// <summary>
        /// The links match ValidateAllEbbMode, but ShowMessageForServiceFee is left untouched and
        /// the mode comes from the caller.
        /// </summary>
        private void ValidateBullEbb(ValidationMode validationMode)
        {
            presenter.PartialValidationIsInEditMode = true;
            BullValidator bullVal = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            ServiceFeeValidator serviceFVal = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

            bullVal.Presenter = this.presenter;
            bullVal.NextValidator = serviceFVal;
            bullVal.ValidationMode = validationMode;
            serviceFVal.Presenter = this.presenter;
            serviceFVal.PreviousValidator = bullVal;
            serviceFVal.NextValidator = chargeValidator;
            serviceFVal.ValidationMode = validationMode;
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = bullVal;
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = validationMode;

            bullVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// The sequence is bull, representative, container, service fee, charge. These are the
        /// first five steps of the technician sequence in ValidateAllTechnicianMode, ending here at
        /// the charge validator.
        /// </summary>
        private void ValidateBullTechnician(ValidationMode validationMode)
        {
            presenter.PartialValidationIsInEditMode = true;
            BullValidator bullVal = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            RepresentativeValidator repVal = new RepresentativeValidator(_validatorHelper);
            ContainerValidator contCodeVal = new ContainerValidator(_validatorHelper);
            ServiceFeeValidator serviceFVal = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

            bullVal.Presenter = this.presenter;
            bullVal.NextValidator = repVal;
            bullVal.ValidationMode = validationMode;
            repVal.Presenter = this.presenter;
            repVal.PreviousValidator = bullVal;
            repVal.NextValidator = contCodeVal;
            repVal.ValidationMode = validationMode;
            contCodeVal.Presenter = this.presenter;
            // As in the full sequence, the container validator's PreviousValidator is bullVal, not
            // repVal.
            contCodeVal.PreviousValidator = bullVal;
            contCodeVal.NextValidator = serviceFVal;
            contCodeVal.ValidationMode = validationMode;
            serviceFVal.Presenter = this.presenter;
            serviceFVal.PreviousValidator = bullVal;
            serviceFVal.NextValidator = chargeValidator;
            serviceFVal.ValidationMode = validationMode;
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = bullVal;
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = validationMode;

            bullVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// This is a single validator with both links null, and no role check. EBB users also reach
        /// it.
        /// </summary>
        public void ValidateCharge(ValidationMode validationMode = ValidationMode.Partial)
        {
            presenter.PartialValidationIsInEditMode = true;
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = null;
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = validationMode;
            chargeValidator.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// EBB users return before the flag is touched, so PartialValidationIsInEditMode keeps
        /// whatever value it had.
        /// </summary>
        public void ValidateContainer(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            presenter.PartialValidationIsInEditMode = true;
            // The container validator runs alone. Neither link is assigned here.
            ContainerValidator contVal = new ContainerValidator(_validatorHelper);
            contVal.Presenter = this.presenter;
            contVal.ValidationMode = validationMode;
            contVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// EBB users return at once. For others, the sequence starts at a container validator, not
        /// at the paid-by validator the method is named for.
        /// </summary>
        public void ValidatePaidBy(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            presenter.PartialValidationIsInEditMode = true;
            PaidByValidator paidValidator = new PaidByValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            ContainerValidator containerValidator = new ContainerValidator(_validatorHelper);
            ContainerValidator contCodeValidator = new ContainerValidator(_validatorHelper);
            BullValidator bullValidator = new BullValidator(_bullsRep, _bullStocksRep, _codesetsRep, _validatorHelper, _settingsHelper);
            ServiceFeeValidator serviceFeeValidator = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            ServiceFeeValidator serviceFeeSecondaryValidator = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            RepresentativeTypeValidator repTypeVal = new RepresentativeTypeValidator(_validatorHelper);
            ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);
            PortionValidator portionVal = new PortionValidator(_codesetsRep);

            // The order is container, paid by, service fee, bull, then in Partial mode only
            // representative type, then secondary service fee, container code, portion and charge.
            containerValidator.Presenter = this.presenter;
            containerValidator.PreviousValidator = bullValidator;
            containerValidator.NextValidator = paidValidator;
            containerValidator.ValidationMode = validationMode;
            paidValidator.Presenter = this.presenter;
            paidValidator.PreviousValidator = containerValidator;
            paidValidator.NextValidator = serviceFeeValidator;
            paidValidator.ValidationMode = validationMode;
            serviceFeeValidator.Presenter = this.presenter;
            serviceFeeValidator.ValidationMode = validationMode;
            serviceFeeValidator.PreviousValidator = paidValidator;
            serviceFeeValidator.NextValidator = bullValidator;
            bullValidator.Presenter = this.presenter;
            bullValidator.PreviousValidator = paidValidator;
            bullValidator.ValidationMode = validationMode;

            // In Partial mode, representative type is inserted after bull, giving nine steps. Full
            // mode links bull straight to the secondary service fee, giving eight steps. In Full
            // mode, repTypeVal is still created but gets no presenter, mode or links.
            if (validationMode == ValidationMode.Partial)
            {
                bullValidator.NextValidator = repTypeVal;
                repTypeVal.Presenter = this.presenter;
                repTypeVal.PreviousValidator = paidValidator;
                repTypeVal.NextValidator = serviceFeeSecondaryValidator;
                repTypeVal.ValidationMode = validationMode;
            }
            else
            {
                bullValidator.NextValidator = serviceFeeSecondaryValidator;
            }
            // In both branches, the secondary service fee validator continues to the container
            // code validator. The branch changes only what comes before it.
            serviceFeeSecondaryValidator.Presenter = this.presenter;
            serviceFeeSecondaryValidator.PreviousValidator = bullValidator;
            serviceFeeSecondaryValidator.NextValidator = contCodeValidator;
            serviceFeeSecondaryValidator.ValidationMode = validationMode;

            contCodeValidator.Presenter = this.presenter;
            // The container code validator names paidValidator as its previous validator, although
            // the secondary service fee validator links to it.
            contCodeValidator.PreviousValidator = paidValidator;
            contCodeValidator.NextValidator = portionVal;
            contCodeValidator.ValidationMode = validationMode;
            // portionVal gets no PreviousValidator here, the same as in the technician sequence.
            portionVal.Presenter = this.presenter;
            portionVal.NextValidator = chargeValidator;
            portionVal.ValidationMode = validationMode;
            chargeValidator.Presenter = this.presenter;
            chargeValidator.PreviousValidator = paidValidator;
            // The null link on the charge validator ends the sequence in both modes.
            chargeValidator.NextValidator = null;
            chargeValidator.ValidationMode = validationMode;

            // Only the first container validator is called. The rest run through the links set
            // above.
            containerValidator.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// EBB users return unchanged. For others, the sequence is portion, then service fee.
        /// </summary>
        public void ValidatePortion(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            presenter.PartialValidationIsInEditMode = true;
            PortionValidator portionValidator = new PortionValidator(_codesetsRep);
            ServiceFeeValidator serviceFeeValidator = new ServiceFeeValidator(_serviceFeesRep, _codesetsRep, _validatorHelper, _bullStocksRep);
            portionValidator.Presenter = this.presenter;
            portionValidator.NextValidator = serviceFeeValidator;
            portionValidator.ValidationMode = validationMode;
            serviceFeeValidator.Presenter = this.presenter;
            serviceFeeValidator.PreviousValidator = portionValidator;
            // The service fee validator's NextValidator is not assigned here, so the sequence ends
            // wherever its own value leads.
            serviceFeeValidator.ValidationMode = validationMode;
            portionValidator.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// The representative type validator runs alone, with both links set to null. EBB users
        /// return before the edit-mode flag is set.
        /// </summary>
        public void ValidateRepresentationType(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (this.presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            presenter.PartialValidationIsInEditMode = true;
            RepresentativeTypeValidator repTypeval = new RepresentativeTypeValidator(this._validatorHelper);
            repTypeval.Presenter = this.presenter;
            repTypeval.PreviousValidator = null;
            repTypeval.NextValidator = null;
            repTypeval.ValidationMode = validationMode;
            repTypeval.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }

        /// <summary>
        /// The representative validator runs alone for non-EBB users. Neither link is assigned
        /// here.
        /// </summary>
        public void ValidateRepresentative(ValidationMode validationMode = ValidationMode.Partial)
        {
            if (presenter.CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return;
            }

            presenter.PartialValidationIsInEditMode = true;
            RepresentativeValidator repVal = new RepresentativeValidator(_validatorHelper);
            repVal.Presenter = this.presenter;
            repVal.ValidationMode = validationMode;
            repVal.Validate();
            presenter.PartialValidationIsInEditMode = false;
        }
    }
}
