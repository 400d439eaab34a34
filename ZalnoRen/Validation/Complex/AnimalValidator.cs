/*
 * Checks the presenter's current animal against its last valid insemination and that
 * insemination's bull, then fills or clears presenter state and insemination view fields. Each
 * failure path sets NextValidator to null, so no later validator in the chain runs; success leaves
 * the chain as it is. The order matters: animal presence first, then the insemination lookup, then
 * the age and bull checks, and only then the role-dependent bull assignment.
 */
using System;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV.inseminationDatasets;

namespace ZalnoRen.Validation.Complex
{
    public class AnimalValidator : ValidatorBase
    {
        private IRepositoryInseminations _inseminationRep;
        private IRepositoryBulls _bullsRep;
        private SettingsHelper _settingsHelper = new SettingsHelper();


        public AnimalValidator(IRepositoryInseminations inseminationRep, IRepositoryBulls bullsRep)
        {
            _inseminationRep = inseminationRep;
            _bullsRep = bullsRep;
        }

        protected override void DoValidation()
        {
            if (Presenter.CurrentAnimal == null)
            {
                Console.WriteLine("AnimalValidation Canceled -> Animal not set");
                // Ending the chain here stops later validators from working on an unset animal.
                NextValidator = null;
                return;
            }
            var lastValidInsemination = _inseminationRep.GetLastValidInseminationForAnimal(Presenter.CurrentAnimal);
            if (lastValidInsemination == null)
            {
                // With no insemination on record, the lactation counter starts at one and the fee
                // at zero.
                Presenter.CurrentLactationCounter = 1;
                Presenter.CurrentFinalFee = 0M;
                ResetViewForInvalidInsemination();
                Console.WriteLine("AnimalValidation Canceled -> No Insemination");
                NextValidator = null;
                return;
            }
            var bull = _bullsRep.GetBullWithNumber(lastValidInsemination.BullNumber);
            // The comparison is strict: an insemination exactly 120 days before the current date
            // fails, while one 119 days before passes.
            bool valid = lastValidInsemination.Date > Presenter.CurrentDate - new TimeSpan(120, 0, 0, 0);
            bool bullFound = bull != null;
            if (!(valid && bullFound))
            {
                Presenter.CurrentBull = null;
                Presenter.CurrentCharge = null;
                Presenter.CurrentPaidBy = null;
                Presenter.CurrentPortion = null;
                ResetViewForInvalidBull();
                NextValidator = null;
                return;
            }
            // Only this role gets the bull copied to the presenter; other roles pass with
            // CurrentBull unchanged.
            if (_settingsHelper.GetRoleForCurrentUserSession() == RolesEnum.Arariver)
            {
                Presenter.CurrentBull = bull;
            }
            Console.WriteLine("AnimalValidation Done");
        }
        private void ResetViewForInvalidInsemination()
        {
            Presenter.DataEntryInseminationView.Portion = -1;
            Presenter.CurrentFinalFee = 0M;
        }
        private void ResetViewForInvalidBull()
        {
            Presenter.DataEntryInseminationView.BullName = "";
            Presenter.DataEntryInseminationView.BullNumber = "";
            Presenter.DataEntryInseminationView.ChargeNumber = "";
            Presenter.DataEntryInseminationView.PaidBy = -1;
            Presenter.ProveContainerSettingsForSelectedPaidBy(null);
        }
    }
}
