/*
 * Presenter contract for the insemination entry form; the presenter holds the form state as
 * read-write Current* properties and a set of bool flags. Searches come as pairs of an On...
 * callback and a Search...ByNumber method. Dialog-backed fields come as pairs of a ShowDialog...
 * method that takes the current selection and a Check... method that takes a value.
 * RunningProcessChanged publishes a ProcessRunning value to subscribers, and the presenter exposes
 * its view and an IViewHelper.
 */
using ZalnoRen.Domain;
using System;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.DataEntry.DataEntryInsemination
{
    public interface IDataEntryInseminationPresenter 
    {
        void OnDateSelected(DateTime date);

        void OnSearchFarm();

        void OnRegionOfFarmChanged();

        void SearchFarmByNumberAndRegion();

        void OnStartProcess();

        void OnStopProcess();

        void OnProcessChanged();

        void ShowDialogEmbryoTransfer(int selection);

        void CheckEmbryoTransfer(int value);

        void ShowAnimalLactation();

        void ShowDialogAnimalType(int selection);

        void CheckAnimalType(int value);

        void OnSearchAnimal();

        void SearchAnimalByFivePositionsEarNumber();

        void OnSearchBull();

        void SearchBullByNumber();

        void OnSearchCharge();

        void SearchChargeByNumber();

        void ShowDialogPortion(int selection);

        void CheckPortion(int value);

        void ShowDialogPaidBy(int selection);

        void CheckPaidBy(int value);

        void ShowDialogRepresentationType(int selection);

        void CheckRepresentationType( int value);

        void OnSearchRepresentative();

        void SearchRepresentativeByNumber();

        void OnSearchContainer();

        void SearchContainerByNumber();

        /// <summary>
        /// Both optional flags default to false, so OnSave() is the same call as OnSave(false,
        /// false).
        /// </summary>
        void OnSave(bool biologicalPlaisibilityValidationWasExecuted = false, bool nocomplexValidations = false);

        void OnReset();

        void SwitchToService();

        event Action<ProcessRunning> RunningProcessChanged;

        /// <summary>
        /// Both flags default to false, so OnSearchChargePrepaid() equals
        /// OnSearchChargePrepaid(false, false); OnSearchChargeFree likewise defaults selectFirst to
        /// false.
        /// </summary>
        void OnSearchChargePrepaid(bool selectFirst = false, bool anyPrepaid = false);

        void OnSearchChargeFree(bool selectFirst = false);

        /// <summary>
        /// Receives farm, bull and user as arguments, separately from the CurrentFarm, CurrentBull
        /// and CurrentUser properties.
        /// </summary>
        void OnSearchChargeFromChargeTable(Farm farm, Bull bull, User user);

        DateTime CurrentDate { get; set; }

        string CurrentProcessNumber { get; set; }

        int CurrentSequenceNumber { get; set; }

        /// <summary>
        /// ViewMode and ViewHelper are get-only, so holders of this interface cannot replace them.
        /// </summary>
        ViewMode ViewMode { get; }

        IViewHelper ViewHelper { get; }

        Animal CurrentAnimal { get; set; }

        Bull CurrentBull { get; set; }
        Farm CurrentFarm { get; set; }

        Codeset CurrentPaidBy { get; set; }

        BullStocksType CurrentBullStocksType { get; set; }

        EvaluatedBull CurrentBullType { get; set; }

        int      CurrentLactationCounter { get; set; }
        string   CurrentCharge { get; set; }
        /// <summary>
        /// CurrentFinalFee is decimal, so fee amounts avoid binary floating-point rounding.
        /// </summary>
        decimal  CurrentFinalFee { get; set; }

        Codeset CurrentPortion { get; set; }

        Codeset CurrentRepresentativeType { get; set; }

        User CurrentRepresentative { get; set; }

        /// <summary>
        /// CurrentContainer is typed User, the same type as CurrentRepresentative,
        /// CurrentRegularTechnician and CurrentUser.
        /// </summary>
        User CurrentContainer { get; set; }

        Codeset CurrentEmbryoTransfer { get; set; }

        Codeset CurrentAnimalType { get; set; }

        IDataEntryInseminationView DataEntryInseminationView { get; }

        Insemination OriginInsemination { get; set; }

        UserRole CurrentUserRole { get; set; }

        User CurrentRegularTechnician { get; set; }

        User CurrentUser { get; set; }

        /// <summary>
        /// This and the following bool flags are public read-write, so any holder of the interface
        /// can change them between calls.
        /// </summary>
        bool PartialValidationIsInEditMode { get; set; }

        bool FlagResultOfPaidByValidation { get; set; }

        bool FlagPrepareChargeSelection { get; set; }

        bool FlagResultOfBullStockValidation { get; set; }

        void CheckDateTime();

        bool FlagShowMessageBullWithBullStocks { get; set; }

        bool FlagSpermExchange { get; set; }

        bool ShowMessageForServiceFee { get; set; }

        bool ValidationHasFailed { get; set; }

        bool FlagPrepaidFieldChanged { get; set; }

        bool FlagBullStocksQuestionAnswered { get; set; }

        /// <summary>
        /// Takes no argument, while IViewHelper.SaveDataEntryArguments takes a DataEntryArguments.
        /// </summary>
        void SaveDataEntryArguments();

        /// <summary>
        /// Takes the paid-by Codeset as an argument, which can differ from CurrentPaidBy.
        /// </summary>
        void ProveContainerSettingsForSelectedPaidBy(Codeset currentPaidBy);
    }
}
