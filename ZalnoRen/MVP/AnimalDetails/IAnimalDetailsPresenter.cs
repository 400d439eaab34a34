/*
 * Callbacks from the animal details view to its presenter: notices of field changes, country code
 * and birthdate selection, saving, and raising cancel or action events with an animal.
 */
using ZalnoRen.Domain;
using System;

namespace ZalnoRen.MVP.AnimalDetails
{
    public interface IAnimalDetailsPresenter
    {
        /// <summary>
        /// Receives the codeset id of the chosen country code rather than its list position.
        /// </summary>
        void OnCountryCodeSelected(int codesetId);
        void OnNameChanged();
        void OnBarnNumberChanged();
        void OnBirthdateChanged();
        void OnFatherBICChanged();
        void OnFatherNumberChanged();
        void OnFatherNameChanged();
        void OnSaveAnimal();
        void OnSelectBirthdate(DateTime dateTime);
        void OnRaiseCanceledEvent();
        void OnRaiseActionEvent(Animal animal);
    }
}
