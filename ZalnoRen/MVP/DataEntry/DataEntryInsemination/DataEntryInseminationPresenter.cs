/*
 * Runs the insemination entry screen. The values being entered live in the Current* properties.
 * The view is filled from them, and user input triggers lookups of farms, animals, bulls, charges
 * and users in SQLite repositories. At the end an Insemination is built and stored. Records are
 * written inside a process: a farm is chosen, a process for farm and date is started or resumed,
 * and OnSave stores records until the process is stopped. Each selection screen replaces this
 * view; on return the view is switched back and state is applied in a MyViewCreated handler
 * followed by InitializeView. The lookup handlers skip their work while _searching or
 * PartialValidationIsInEditMode is set, and the presenter sets those flags around its own field
 * writes.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;
using ZalnoRen.MVP.Selection.BullSelection;
using ZalnoRen.MVP.Selection.ChargeSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using ZalnoRen.MVP.Selection.UserSelection;
using ZalnoRen.Validation.BiologicalPlausibility;
using ZalnoRen.Validation.Complex;
using System;
using System.Text.RegularExpressions;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.AnimalLactation;
using log4net;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoRen.MVP.DataEntry.DataEntryInsemination
{
    public class DataEntryInseminationPresenter : IDataEntryInseminationPresenter, IPresenter
    {
        /// <summary>
        /// The repositories are created inline and never reassigned in this class, so every lookup
        /// and write goes through these SQLite implementations for the whole life of the presenter.
        /// </summary>
        private ZalnoRen.Database.RepositoriesSQLite.IRepositoryCodesets _codesetRep = new RepositoryCodesetsPoolSqlite();
        private RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private RepositoryUsersSqlite _userRep = new RepositoryUsersSqlite();
        private RepositoryDataEntryLogSqlite _dataEntryLogRep = new RepositoryDataEntryLogSqlite();
        private IRepositoryProcess _processRep = new RepositoryProcessSqlite();
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
        private RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite();
        private IRepositorySettings _repositorySettings = new RepositorySettingsSqlite();
        private RepositoryChargeSqlite _chargeRep = new RepositoryChargeSqlite();
        /// <summary>
        /// Source of session data used throughout: the user role, the current user and regular
        /// technician, the region, the last touch time and the dataset sequence that is advanced
        /// after a successful new save.
        /// </summary>
        private SettingsHelper _settingsHelper = new SettingsHelper();

        /// <summary>
        /// Built in the constructor with the view helper. The three charge search methods use it to
        /// collect prepaid, free or charge-table rows for a bull.
        /// </summary>
        private ChargeSelectionHelper _chargeHelper;

        /// <summary>
        /// Today's date with the time of day cut off, so later comparisons work in whole days.
        /// LoadProcessPropertiesToUi replaces it with the process date, and OnDateSelected and
        /// CheckDateTime replace it later.
        /// </summary>
        private DateTime _currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        /// <summary>
        /// Shown as the farm region when no farm is chosen. It is refreshed from the settings in
        /// SetDefaultValues and from the view when the user edits the region.
        /// </summary>
        private string _currentRegionNumber = "";
        /// <summary>
        /// Starts at -1 until DataEntryHelper.CreateNewProcessNumber fills it through ref together
        /// with the process number. The pair is handed on to the service presenter in
        /// SwitchToService.
        /// </summary>
        private int _currentSequenceNumber = -1;
        private string _currentProcessNumber = "";
        /// <summary>
        /// Dataset string of the record being built. CreateInseminationObj fills it, and after a
        /// successful new save it is passed to UpdateSequenceNumberOfBaseServices.
        /// </summary>
        private string _currentDataset = "";

        /// <summary>
        /// Null while another screen is shown; the presenter sets it to null before each SwitchView
        /// and assigns it again when returning. Most public handlers return without effect while it
        /// is null.
        /// </summary>
        private IDataEntryInseminationView _dataEntryInseminationView;
        private IDataEntryServiceView _dataEntryServiceView;
        private IViewHelper _viewHelper;

        /// <summary>
        /// Chosen once in the constructor and never changed here. CREATE enters new records, UPDATE
        /// replaces an existing one and READ only shows it.
        /// </summary>
        private ViewMode _viewMode = ViewMode.CREATE;

        private log4net.ILog _logger;

        /// <summary>
        /// Re-entrancy guard. The lookup methods set it while they run and skip work when it is
        /// already set, and SetDefaultValues holds it while filling fields. Each early return must
        /// clear it again, or later lookups would stay blocked.
        /// </summary>
        private bool _searching = false;
        /// <summary>
        /// True while the loaded process has an active status. It decides whether farm defaults are
        /// applied, whether saved entry arguments are restored and whether the process toggle
        /// starts or stops.
        /// </summary>
        private bool _isProcessRunning = false;

        /// <summary>
        /// Null when no process is loaded. The save paths refuse to build a record without it.
        /// </summary>
        private Process _currentProcess;
        private Codeset _currentDatasetStatus;
        private Insemination _currentInsemination;
        /// <summary>
        /// Keeps a built record between the first OnSave call and a positive plausibility result,
        /// so a later OnSave with biologicalPlausibilityValidationFinished set can store it without
        /// rebuilding.
        /// </summary>
        private Insemination _validatedInseminationToSave;
        /// <summary>
        /// The record passed to the constructor. UPDATE keeps its technician number and READ/UPDATE
        /// show its dataset number.
        /// </summary>
        private Insemination _originInsemination;

        private ComplexValidator _validatorComplex;

        /// <summary>
        /// Backs FlagPrepareChargeSelection.
        /// </summary>
        private bool _chargeSelect = false;
        /// <summary>
        /// Set by ResetAfterSave and consumed once by the next SetDefaultValues, which then derives
        /// the container from the representative.
        /// </summary>
        private bool _afterSave = false;
        /// <summary>
        /// Set by OnSearchCharge. The next prepaid or free charge search consumes it and shows the
        /// selection list instead of auto-picking the first stock.
        /// </summary>
        private bool _chargeSelected = false;

        private BioPlausibilityValidator bioPlausibilityValidator;

        /// <summary>
        /// True only while ShowDialogPaidBy writes the chosen value into the view, so CheckPaidBy
        /// skips its own lookup and validation for that write.
        /// </summary>
        private bool _prepaidSelectedByButton = false;

        /// <summary>
        /// Set by OnReset so the next SaveDataEntryArguments call skips storing a snapshot and only
        /// clears the flag. This keeps the cleared arguments from being overwritten.
        /// </summary>
        private bool _resetAllFields = false;

        private TableSortingMode _lastBullSelection;

        /// <summary>
        /// With a null insemination the presenter starts empty. With a record it copies the
        /// record's values into the Current* properties for READ or UPDATE, or as a template for
        /// CREATE. View setup is deferred until the view raises MyViewCreated.
        /// </summary>
        public DataEntryInseminationPresenter(IDataEntryInseminationView view, IViewHelper viewManager, ViewMode viewMode, Insemination insemination)
        {
            _logger = LogManager.GetLogger("DataEntryInseminationPresenter");
            _dataEntryInseminationView = view;
            _viewHelper = viewManager;
            _viewMode = viewMode;

            bioPlausibilityValidator = new BioPlausibilityValidator(_viewHelper);

            CurrentUserRole = _settingsHelper.GetRoleForCurrentUserSession();
            CurrentRegularTechnician = _settingsHelper.GetRegularTechnician();
            CurrentUser = _settingsHelper.GetCurrentUser();

            // The message is shown, but construction still continues with whatever the settings
            // returned.
            if (CurrentUserRole == UserRole.NONE || CurrentUser == null || CurrentRegularTechnician == null)
            {
                _viewHelper.ShowDialogMessage("Fehler", "Die Besamungserfassungsmaske kann nicht geladen werden, die Codesets sind evtl. deaktiviert.");
            }

            //Setzten der Vorbelegungswerte
            CurrentBullStocksType = BullStocksType.None;

            //Wird genutzt um im Bearbeitungsmodus zu prüfen, ob die Initialwerte noch korrekt sind!
            PartialValidationIsInEditMode = false;

            // Both helpers receive references at construction: the validator gets this presenter
            // so it can read the Current* properties, and the charge helper gets the view helper
            // to show its dialogs.
            _validatorComplex = new ComplexValidator(this);
            _chargeHelper = new ChargeSelectionHelper(_viewHelper);
            if (insemination != null)
            {
                _originInsemination = insemination;
                _currentInsemination = insemination;
                // The process is found by the record's process number and date. In edit mode this
                // pre-fills _currentProcess, so SearchForExisitingProcess later does not look for
                // the running one.
                _currentProcess = _processRep.GetProcessWithNumber(_currentInsemination.ProcessNumber, _currentInsemination.Date);

                //Nur anwählen, wenn es auch eine Animal gibt, ansonsten leerlassen
                CurrentAnimal = _animalRep.GetAnimalWithEarNumber(_currentInsemination.EarNumber, _currentInsemination.FarmNumber);

                // An animal that is no longer in the repository but has an ear number on the
                // record becomes a bare Animal built from that number, so the mask still shows it.
                // An empty ear number leaves CurrentAnimal null.
                if (CurrentAnimal == null && _currentInsemination.EarNumber != "")
                {
                    CurrentAnimal = new Animal(_currentInsemination.EarNumber);
                }

                CurrentEmbryoTransfer = _currentInsemination.EmbryoTransfer;
                CurrentLactationCounter = _currentInsemination.Counter;
                CurrentAnimalType = _currentInsemination.AnimalType;

                CurrentBull = _bullRep.GetBullWithNumber(_currentInsemination.BullNumber);

                // A bull missing from the repository is likewise replaced by a placeholder built
                // from the stored number and the codeset KZ_TESTBULLENEINSATZ_NEIN, so later code
                // can read CurrentBull.Number.
                if (CurrentBull == null)
                {
                    CurrentBull = new Bull(_currentInsemination.BullNumber, _codesetRep.GetCodesetWithName("KZ_TESTBULLENEINSATZ_NEIN"));
                }

                // A record used as a template for a new entry starts with a fee of 0.00. READ and
                // UPDATE keep the stored fee.
                if (viewMode == ViewMode.CREATE)
                    CurrentFinalFee = 0.00M;
                else
                    CurrentFinalFee = _currentInsemination.Fee;

                CurrentCharge = _currentInsemination.ChargeNumber;
                CurrentPortion = _currentInsemination.Portion;
                CurrentPaidBy = _currentInsemination.PaidBy;
                CurrentRepresentativeType = _currentInsemination.RepresentationType;

                // Representative and container are stored as personal numbers and resolved to
                // users here; an unknown number leaves the property null.
                CurrentRepresentative =
                    _userRep.GetUserWithPersonalNumber(_currentInsemination.Representative);
                CurrentContainer =
                    _userRep.GetUserWithPersonalNumber(_currentInsemination.Container);
            }

            // All view work waits for this event, because setting fields before the view exists
            // would go nowhere.
            _dataEntryInseminationView.MyViewCreated += InitializeView;
        }

        public DateTime CurrentDate { get { return _currentDate; } set { _currentDate = value; } }
        public string CurrentProcessNumber { get { return _currentProcessNumber; } set { _currentProcessNumber = value; } }
        public int CurrentSequenceNumber { get { return _currentSequenceNumber; } set { _currentSequenceNumber = value; } }

        public ViewMode ViewMode
        {
            get { return _viewMode; }
        }

        public IViewHelper ViewHelper
        {
            get { return _viewHelper; }
        }

        public Animal CurrentAnimal { get; set; }

        public Bull CurrentBull { get; set; }

        public ZalnoRen.Domain.Farm CurrentFarm { get; set; }

        public ZalnoRen.Domain.Codeset CurrentPaidBy { get; set; }

        public BullStocksType CurrentBullStocksType { get; set; }

        public EvaluatedBull CurrentBullType { get; set; }

        public int CurrentLactationCounter { get; set; }

        public string CurrentCharge { get; set; }

        public decimal CurrentFinalFee { get; set; }

        public ZalnoRen.Domain.Codeset CurrentPortion { get; set; }

        public ZalnoRen.Domain.Codeset CurrentRepresentativeType { get; set; }

        public User CurrentRepresentative { get; set; }

        public User CurrentContainer { get; set; }

        public ZalnoRen.Domain.Codeset CurrentEmbryoTransfer { get; set; }

        public ZalnoRen.Domain.Codeset CurrentAnimalType { get; set; }

        public IDataEntryInseminationView DataEntryInseminationView
        {
            get { return _dataEntryInseminationView; }
        }

        public Insemination OriginInsemination
        {
            get { return _originInsemination; }

            set { _originInsemination = value; }
        }

        public UserRole CurrentUserRole { get; set; }
        public User CurrentRegularTechnician { get; set; }
        public User CurrentUser { get; set; }
        public bool PartialValidationIsInEditMode { get; set; }
        public bool FlagResultOfPaidByValidation { get; set; }
        public bool FlagResultOfBullStockValidation { get; set; }
        public bool FlagShowMessageBullWithBullStocks  { get; set; }
        public bool FlagSpermExchange { get; set; }
        public bool FlagPrepareChargeSelection
        {
            get { return _chargeSelect; }

            set { _chargeSelect = value; }
        }
        /// <summary>
        /// Set by CheckPaidBy and ShowDialogPaidBy when the paid-by choice changed from an earlier
        /// value, and cleared after a save.
        /// </summary>
        public bool FlagPrepaidFieldChanged { get; set; }

        public bool ShowMessageForServiceFee { get; set; }
        /// <summary>
        /// Cleared right before ValidateAll. CreateInseminationObj refuses to build a record while
        /// it is true.
        /// </summary>
        public bool ValidationHasFailed { get; set; }
        /// <summary>
        /// Must be true before OnSave stores anything. Vets get it set directly; for other roles it
        /// is left to the plausibility validator, and it is cleared again after each successful
        /// store.
        /// </summary>
        public bool ValidationOfBiologicalPlausibilityWasSuccessfull { get; set; }
        public bool FlagBullStocksQuestionAnswered { get; set; }

        /// <summary>
        /// Raised after a successful UPDATE and by OnReset outside CREATE mode to leave the mask.
        /// </summary>
        public event Action BackToOverviewAction;

        /// <summary>
        /// Rebuilds every view field from the presenter state. Order matters: the process is loaded
        /// first, because it sets CurrentFarm and _isProcessRunning. The farm, after-save
        /// container, animal and bull are shown next, then the mode-dependent enabling is applied.
        /// Lactation and animal type are refreshed last.
        /// </summary>
        private void SetDefaultValues()
        {
            _currentRegionNumber = _settingsHelper.GetCurrentRegion();

            SearchForExisitingProcess();
          

            if (_dataEntryInseminationView != null)
            {
                // Held for the whole fill so that field writes which reach
                // SearchFarmByNumberAndRegion or the other guarded lookups are ignored.
                _searching = true;

                SetPropertiesOfSelectedFarm();
             
                // After a save, the container is derived once more from the representative.
                // SetPropertiesOfSelectedFarm has just restored the farm's paid-by, which
                // SetCurrentContainer reads.
                if (_afterSave)
                {
                    SetCurrentContainer();
                    _afterSave = false;
                }
                
                if (CurrentAnimal != null)
                {
                    _dataEntryInseminationView.AnimalName = CurrentAnimal.Name;
                    _dataEntryInseminationView.AnimalNumber1 = CurrentAnimal.SevenPositionsEarNumber;
                    _dataEntryInseminationView.AnimalNumber2 = CurrentAnimal.FivePositionsEarNumber;
                }

                // Charge selection only makes sense with a bull, so the button follows whether one
                // is set.
                if (CurrentBull != null)
                {
                    _dataEntryInseminationView.BullName = CurrentBull.Name;
                    _dataEntryInseminationView.BullNumber = CurrentBull.Number;
                    _dataEntryInseminationView.Price = CurrentFinalFee;

                    _dataEntryInseminationView.EnableSelectCharge(true);
                }
                else
                {
                    _dataEntryInseminationView.EnableSelectCharge(false);
                }

                

                if (CurrentContainer != null)
                {
                    _dataEntryInseminationView.ContainerNumber = CurrentContainer.PersonalNumber;
                }

                // The container field is hidden for the vet role.
                if (CurrentUserRole == UserRole.PROGRAMMART_TIERARZT)
                {
                    _dataEntryInseminationView.HideContainer(true);
                }

                // Applied before the mode-specific enabling and again at the end, so the USE_CT
                // state set by ShowModeSwitch is the last one written.
                ShowModeSwitch();

                // May move _currentDate to today when the last interaction was on an earlier day,
                // so it must run before the date is written to the view.
                CheckDateTime();

                // A missing date shows as today instead of DateTime.MinValue.
                _dataEntryInseminationView.Date = (_currentDate == DateTime.MinValue) ? new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) : _currentDate;

                // Codeset-backed fields are shown by their integer value; a missing codeset shows
                // as -1, and the representation type uses -10.
                _dataEntryInseminationView.EmbryoTransfer = (CurrentEmbryoTransfer != null) ? DataEntryHelper.GetCodesetValueAsInt(CurrentEmbryoTransfer.Value) : -1;
                _dataEntryInseminationView.Lactation = CurrentLactationCounter;
                _dataEntryInseminationView.AnimalType = (CurrentAnimalType != null) ? DataEntryHelper.GetCodesetValueAsInt(CurrentAnimalType.Value) : -1;
                _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                _dataEntryInseminationView.Portion = (CurrentPortion != null) ? DataEntryHelper.GetCodesetValueAsInt(CurrentPortion.Value) : -1;
              _dataEntryInseminationView.RepresentationType = (CurrentRepresentativeType != null) ? DataEntryHelper.GetCodesetValueAsInt(CurrentRepresentativeType.Value) : -10;
                _dataEntryInseminationView.PaidBy = (CurrentPaidBy != null) ? DataEntryHelper.GetCodesetValueAsInt(CurrentPaidBy.Value) : -1;
                ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
              

                _viewHelper.SetViewTitle("Erfassen");

                // The dataset number and the read or edit titles are applied only when a process
                // is loaded. In CREATE mode the dataset number is hidden.
                if ( _settingsHelper != null && _currentProcess != null )
                {
                    if (_viewMode == ViewMode.READ)
                    {
                        if (_currentProcess != null)
                        {
                            _viewHelper.SetViewTitle("Ansehen " + _originInsemination.TechnicianNumber + "/" + _currentProcess.ProcessNumber);
                        }

                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.READ_MODE, false, CurrentUserRole);
                        _dataEntryInseminationView.DatasetNumber = _originInsemination.Dataset;
                        _dataEntryInseminationView.ShowDatasetNumber(true);
                    }
                    else if (_viewMode == ViewMode.UPDATE)
                    {
                        if (_currentProcess != null)
                        {
                            _viewHelper.SetViewTitle("Bearbeiten " + _originInsemination.TechnicianNumber + "/" + _currentProcess.ProcessNumber);
                        }

                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.UPDATE_MODE, false, CurrentUserRole);
                        _dataEntryInseminationView.DatasetNumber = _originInsemination.Dataset;
                        _dataEntryInseminationView.ShowDatasetNumber(true);
                    }
                    else
                    {
                        _dataEntryInseminationView.ShowDatasetNumber(false);
                    }
               }
                        
                ShowModeSwitch();

                _searching = false;
            }

            ResetLactationTextView();

            // Runs after the view block, so a chosen animal without an animal type gets the type
            // of its last valid insemination.
            GetLastValidInseminationForSelectedAnimal();
            

          }

        /// <summary>
        /// In the EBB role a new entry preselects the farm when the repository holds exactly one
        /// farm. With zero or several farms nothing is chosen.
        /// </summary>
        private void SearchForDefaultProcessForEBB()
        {
            if ( _settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_EBB
                && ViewMode == ViewMode.CREATE )
            {
                List<Farm> farms = new List<Farm>();

                farms = _farmRep.GetAllFarms();

                if (farms.Count == 1)
                {
                    ZalnoRen.Domain.Farm farm = farms[0];
                    CurrentFarm = farm;

                    SetPropertiesOfSelectedFarm();
                }
            }

        }

        /// <summary>
        /// Splits the farm number into region and number for the view. Example: farm number
        /// "12345678" shows region "12" and number "345678", so Number must have at least eight
        /// characters. Without a farm the fields are cleared and the region falls back to the
        /// current region.
        /// </summary>
        private void SetPropertiesOfSelectedFarm()
        {
            if (_dataEntryInseminationView != null)
            {
                if (CurrentFarm != null)
                {
                    _dataEntryInseminationView.FarmRegion = CurrentFarm.Number.Substring(0, 2);
                    _dataEntryInseminationView.FarmNumber = CurrentFarm.Number.Substring(2, 6);
                    _dataEntryInseminationView.FarmName = CurrentFarm.Name;

                    _dataEntryInseminationView.PaymentMethod = CurrentFarm.PaymentMethod.Description;


                    // The farm's default paid-by is applied only while a process is running and
                    // nothing was chosen yet, so a user's choice is not overwritten on every view
                    // rebuild.
                    if (_currentProcess != null && _isProcessRunning && CurrentPaidBy == null)
                    {
                        CurrentPaidBy = CurrentFarm.PaidBy;

                        if (CurrentPaidBy != null)
                        {
                            // The codeset value is parsed with Int32.Parse, so a non-numeric value
                            // would throw here, unlike DataEntryHelper.GetCodesetValueAsInt used
                            // elsewhere.
                            _dataEntryInseminationView.PaidBy = Int32.Parse(CurrentPaidBy.Value);
                        }

                        ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
                    }
                }
                else
                {
                    _dataEntryInseminationView.FarmRegion = _currentRegionNumber;
                    _dataEntryInseminationView.FarmNumber = "";
                    _dataEntryInseminationView.FarmName = "";
                    _dataEntryInseminationView.PaidBy = -1;
                    ProveContainerSettingsForSelectedPaidBy(null);
                    _dataEntryInseminationView.PaymentMethod = "";
                }
            }
        }
        //Setzen des Vertretungs-Vorschlags
        //Ist der Stammtechniker des Betriebs nicht der aktuelle User, wird er als Vertreter gesetzt
        //Ist er der aktuelle User, werden die Vertretungsfelder geleert
        private void SetDefaultRepresentative()
        {
            if (_dataEntryInseminationView != null)
            {
                // A representative already set, restored or chosen, always wins and is only
                // written to the view. The representation type is then taken from that
                // representative's last insemination of the day.
                if (CurrentRepresentative != null)
                {
                    // Raised around the writes so the representative lookup handler does not run
                    // for these programmatic values.
                    PartialValidationIsInEditMode = true;

                    _dataEntryInseminationView.RepresentativeName = CurrentRepresentative.Name;
                    _dataEntryInseminationView.RepresentativeNumber = CurrentRepresentative.PersonalNumber;

                    PartialValidationIsInEditMode = false;
                    GetRepresentativeType();
                }
                else
                {
                    // Defaults are only proposed in CREATE mode with a farm. When the current user
                    // is the farm's regular technician the fields are emptied; otherwise that
                    // technician becomes the representative.
                    if (CurrentFarm != null && ViewMode == ViewMode.CREATE)
                    {
                        if (_settingsHelper.GetCurrentUser().PersonalNumber == CurrentFarm.RegularTechnician.PersonalNumber)
                        {
                            PartialValidationIsInEditMode = true;

                            _dataEntryInseminationView.RepresentativeName = "";
                            _dataEntryInseminationView.RepresentativeNumber = "";
                            _dataEntryInseminationView.RepresentationType = -1;

                            PartialValidationIsInEditMode = false;
                        }
                        else
                        {
                            PartialValidationIsInEditMode = true;
                            CurrentRepresentative = CurrentFarm.RegularTechnician;

                            _dataEntryInseminationView.RepresentativeName = CurrentFarm.RegularTechnician.Name;
                            _dataEntryInseminationView.RepresentativeNumber = CurrentFarm.RegularTechnician.PersonalNumber;

                            PartialValidationIsInEditMode = false;

                            GetRepresentativeType();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the representation type from the last insemination of CurrentDate by this
        /// representative. It is used only when that record's representative is a four-character
        /// personal number equal to the current one and has a type; otherwise the type stays as it
        /// is.
        /// </summary>
        private void GetRepresentativeType()
        {
            Insemination lastInsemination = _inseminationRep.GetLastInseminationWithDateAndRepresentative(CurrentDate, CurrentRepresentative);

            if ( lastInsemination != null 
                && lastInsemination.Representative.Trim().Length == 4
                && CurrentRepresentative != null
                && lastInsemination.Representative == CurrentRepresentative.PersonalNumber
                && lastInsemination.RepresentationType != null)
            {
                CurrentRepresentativeType = lastInsemination.RepresentationType;
                DataEntryInseminationView.RepresentationType = DataEntryHelper.GetCodesetValueAsInt(CurrentRepresentativeType.Value);
            }

        }

        //Es soll der Vorgang aktuell gebucht angezeigt werden
        private void SearchForExisitingProcess()
        {
            if (_currentProcess == null)
            {
                _processRep.GetRunningProcess(out _currentProcess);
           }

            LoadProcessPropertiesToUi();

         }

        /// <summary>
        /// Copies the process number, date and farm into the presenter and sets _isProcessRunning
        /// from the process status. Subscribers then learn whether a process is running. Without a
        /// process, the not-running controls are enabled instead.
        /// </summary>
        private void LoadProcessPropertiesToUi()
        {
            if (_dataEntryInseminationView != null)
            { 
                if (_currentProcess != null)
                {
                    _currentProcessNumber = _currentProcess.ProcessNumber;
                    _currentDate = _currentProcess.Date;
                    CurrentFarm = _farmRep.GetFarmWithFarmNumber(_currentProcess.FarmNumber);

                    // Both status branches enable the same control groups; they differ only in the
                    // running flag and in the state sent to subscribers.
                    if (_currentProcess.Status == true)
                    {
                        _isProcessRunning = true;

                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_RUNNING, true, CurrentUserRole);
                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_NOT_RUNNING, false, CurrentUserRole);
                        ShowModeSwitch();

                        RaiseRunningProcessChanged(ProcessRunning.Started);
                    }
                    else
                    {
                        _isProcessRunning = false;

                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_RUNNING, true, CurrentUserRole);
                        _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_NOT_RUNNING, false, CurrentUserRole);
                        ShowModeSwitch();

                        RaiseRunningProcessChanged(ProcessRunning.Stopped);
                    }
                }
                else
                {
                    _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_RUNNING, false, CurrentUserRole);
                    _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_NOT_RUNNING, true, CurrentUserRole);
                    ShowModeSwitch();

                    RaiseRunningProcessChanged(ProcessRunning.Stopped);
                }
            }
        }

        /// <summary>
        /// Reports the process state to the surrounding layout. The running flag is updated
        /// together with the notification, inside the subscriber check, so with no subscriber only
        /// the event is skipped and the flag stays as the caller left it.
        /// </summary>
        private void RaiseRunningProcessChanged(ProcessRunning state)
        {
            if (RunningProcessChanged != null)
            {
                _isProcessRunning = state == ProcessRunning.Started;
                RunningProcessChanged(state);
            }
        }

        /// <summary>
        /// Gate for starting a process. It needs a farm, a set date that is not in the future, and
        /// a technician of an allowed type or one working on his own farm. Each failure shows a
        /// message and returns false.
        /// </summary>
        private bool ValidateInput()
        {
            if (CurrentFarm == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageFarmNotSelected));
                return false;
            }
            if (CurrentDate.Equals(DateTime.MinValue))
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageDateNoSelected));
                return false;
            }
            // Both dates are midnight values, so Days counts whole days. Example: CurrentDate
            // tomorrow gives -1 and is rejected; today gives 0 and passes.
            if (DateTime.Now.Date.Subtract(CurrentDate).Days < 0 )
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageDateNotBeInFuture));
                return false;
            }
            User technician = _settingsHelper.GetCurrentUser();
            if (technician != null)
            {
                //EBB-Techniker und eigener Betieb werden nicht gepürft
                bool isTechnicianTypeEbb = DataEntryHelper.AllowedTechnicianType(technician.InseminatorType);
                if (!isTechnicianTypeEbb)
                {
                     // The same variable then also holds the own-farm result, so either condition
                     // lets the technician pass.
                     isTechnicianTypeEbb = DataEntryHelper.IsOwnFarm(technician, this.CurrentFarm);
                }
                if (!isTechnicianTypeEbb)
                {

                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageTechnicianIsEBB));
                    return false;
                }
            }
            else
            {
                _viewHelper.ShowDialogMessage("Fehler", "Techniker konnte nicht ermitellt werden.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a fresh process for CurrentFarm on _currentDate. A number is generated, the
        /// process is stored, and if the repository refuses it the mask is reset and a stop is
        /// reported. On success farm defaults are applied, the default representative is set and
        /// the visitor fee is created.
        /// </summary>
        private void CreateNewProcess()
        {
            if (_dataEntryInseminationView != null 
                && CurrentFarm != null)
            {
                // Both numbers are produced together through ref, and the new process uses the
                // freshly written _currentProcessNumber.
                DataEntryHelper.CreateNewProcessNumber(ref _currentProcessNumber,
                    ref _currentSequenceNumber);

                _currentProcess = new Process(_currentProcessNumber,
                    CurrentFarm.Number,
                    _currentDate,
                    true);

                // A false result means a process with this number and date could not be stored.
                // The view is reloaded and the process is reported as stopped, without going
                // through RaiseRunningProcessChanged.
                if (_processRep.CreateNewProcess(ref _currentProcess, _currentProcessNumber) == false)
                {
                    string msg = "";
                    msg += R.GetString(Resource.String.ErrorMessageCantStartNewProcess);
                    msg += " Vorgangsnummer wurde eventuell zurückgesetzt! ";
                    msg += "\nEin Vorgang mit Nummer:";
                    msg += _currentProcessNumber;
                    msg += " und Datum:" + _currentDate.ToString("dd.MM.yyyy");
                    msg += "existiert bereits!";

                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), msg);
                    _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);

                    RunningProcessChanged(ProcessRunning.Stopped);

                    return;
                }

                //setze voreingestellt
                CurrentPaidBy = CurrentFarm.PaidBy;

                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageNewProcessWasStarted));

                _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_RUNNING, true, CurrentUserRole);
                _dataEntryInseminationView.EnableViewElements((int)EnableMode.PROCESS_NOT_RUNNING, false, CurrentUserRole);
                ShowModeSwitch();

                if (CurrentPaidBy != null)
                {
                    _dataEntryInseminationView.PaidBy = Int32.Parse( CurrentPaidBy.Value);
                }
               ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
                
                

                
                _dataEntryInseminationView.PaymentMethod = CurrentFarm.PaymentMethod.Description;

               // The representative must be resolved before the visitor fee, because
               // CreateVisitorFee receives the representative and its type. A failed fee is only
               // logged, and the process still starts.
               SetDefaultRepresentative();
               if (!DataEntryHelper.CreateVisitorFee(_currentProcess, CurrentRepresentative, CurrentRepresentativeType, CurrentFarm, CurrentDate, ViewHelper))
               {
                   _logger.Info("Besuchergebühr konnte nicht gespeichert werden!");   
               }

                if (!ViewHelper.IsSdkOlderThenLolipop)
                {
                   ViewHelper.InitializeNavigation();
                }

                // Der Vorgang wird erst beim Beenden gestoppt.

                RaiseRunningProcessChanged(ProcessRunning.Started);
                // A brand-new process must not be filled with arguments saved from an earlier
                // session, so the restore in InitializeView is switched off.
                LoadOldState = false;

                SetPropertiesOfSelectedFarm();
                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
            }
        }

        /// <summary>
        /// Asks before stopping. On confirmation the process is stopped in the repository, both
        /// views are dropped, subscribers are told and the stop questions are handled with the
        /// process still set. Only then is _currentProcess cleared and the bull selection sorting
        /// reset. Declining does nothing.
        /// </summary>
        private void AskToReallyStopProcess()
        {
            if (_currentProcess != null)
            {
                var msg = string.Format(R.GetString(Resource.String.MessageReallyStopProcess), CurrentFarm.Number, CurrentFarm.Name);

                _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExclamation),
                    msg,
                    R.GetString(Resource.String.ButtonTextYes),
                    R.GetString(Resource.String.ButtonTextNo),
                    delegate {
                        _processRep.StopRunningProcessWithId(_currentProcess.Id);

                        _dataEntryInseminationView = null;
                        _dataEntryServiceView = null;

                        RunningProcessChanged(ProcessRunning.Stopped);
                        DataEntryHelper.ManageProcessStopQuestions(_currentProcess, _viewHelper);
                        _currentProcess = null;

                        ResetBullSelectionSortingType();
                    },
                    delegate { });
            }
        }

        /// <summary>
        /// Only when a sorting mode is stored is it replaced by a new mode for
        /// BullSelectionForInsemination, built with 0 and true and an empty filter text. This way
        /// the next process starts with that mode rather than the last user choice.
        /// </summary>
        private void ResetBullSelectionSortingType()
        {
            TableSortingMode tableSortingMode = _repositorySettings.GetSortingModeForBullSelection();
            if (tableSortingMode != null)
            {
                tableSortingMode = new TableSortingMode(ViewDefinitions.BullSelectionForInsemination, 0, true);
                tableSortingMode.FilterText = "";
                _repositorySettings.SaveSortingModeForBullSelection(tableSortingMode);
            }
        }

        /// <summary>
        /// Logs the session state, and warns when the current user or the user's inseminator type
        /// cannot be found. It then turns the USE_CT controls on or off.
        /// </summary>
        private void ShowModeSwitch()
        {
             _logger.InfoFormat("Calling ShowModeSwitch");
            _logger.InfoFormat("Current ViewMode:"+_viewMode);
            _logger.InfoFormat("Current Pogramm Mode:" + CurrentUserRole);
            if (CurrentUser != null)
            {
                _logger.InfoFormat("CurrentUser: Name" + CurrentUser.Name + ", Number:" + CurrentUser.PersonalNumber);
                if (CurrentUser.InseminatorType != null)
                {
                    _logger.InfoFormat("CurrentUser.InseminatorType.Name:" + CurrentUser.InseminatorType.Name + "value:"+ CurrentUser.InseminatorType.Value);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorNoInseminationType));
                    _logger.InfoFormat("CurrentUser.InseminatorType==null");
                }
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), "Angemeldete Techniker konnte nicht ermittelt werden!");
                _logger.InfoFormat("CurrentUser==null");
            }
            // USE_CT is offered only for a new entry by role PROGRAMMART_TECHNIKER whose
            // inseminator type is KZ_TECHNIKERART_TECHANGESTELL, and only while a process with
            // active status is loaded. Every other combination disables it.
            bool showUseCTMode = (_viewMode == ViewMode.CREATE && CurrentUserRole == UserRole.PROGRAMMART_TECHNIKER && CurrentUser != null
                && CurrentUser.InseminatorType != null && CurrentUser.InseminatorType.Name == "KZ_TECHNIKERART_TECHANGESTELL"
                && (_currentProcess != null && _currentProcess.Status == true));

            if (_dataEntryInseminationView != null)
            {
                _dataEntryInseminationView.EnableViewElements((int)EnableMode.USE_CT, showUseCTMode, CurrentUserRole);
            }
        }


        /// <summary>
        /// Fills the animal type from the animal's last valid insemination, but only when an animal
        /// is set and no type was chosen yet. With no earlier insemination the field shows -1.
        /// </summary>
        private void GetLastValidInseminationForSelectedAnimal()
        {
            if (_dataEntryInseminationView != null)
            {
                if (CurrentAnimal != null)
                {
                    if (CurrentAnimalType == null)
                    {
                        int animalType = -1;

                        Insemination lastInsemination = _inseminationRep.GetLastValidInseminationForAnimal(CurrentAnimal);

                        if (lastInsemination != null)
                        {
                            if (_dataEntryInseminationView != null)
                            {
                                CurrentAnimalType = lastInsemination.AnimalType;
                                // When the codeset value does not parse, TryParse sets animalType
                                // to 0, not to -1.
                                int.TryParse(CurrentAnimalType.Value, out animalType);
                                _dataEntryInseminationView.AnimalType = animalType;
                            }
                        }
                        else
                        {
                            _dataEntryInseminationView.AnimalType = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the animal details screen to create an animal on the given farm. The ear number is
        /// built from the view's five-digit number, and the chosen or cancelled result is applied
        /// once the insemination view is back.
        /// </summary>
        private void CreateNewAnimal(ZalnoRen.Domain.Farm CurrentFarm, string fiveFigureEarNumber)
        {
            if (_dataEntryInseminationView != null)
            {
                //Neues Tier erfassen
                Codeset codeset = _codesetRep.GetCodesetWithGroupAndValue("KZ_LKZ", "DE");
                // The seven-position number is the special value of the codeset for group KZ_LKZ
                // and value DE, then seven zeros, then the five digits typed in the view. This
                // reads the view rather than the fiveFigureEarNumber parameter.
                string sevenFigureEarNumber = codeset.SpecialValue + "0000000" + _dataEntryInseminationView.AnimalNumber2;
                AnimalDetailsPresenter nextPresenter = new AnimalDetailsPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalDetails, false) as IAnimalDetailsView, _viewHelper, ViewMode.CREATE, false);
                nextPresenter.CurrentAnimal = new Animal(CurrentFarm, sevenFigureEarNumber, codeset, string.Empty, string.Empty, "10", string.Empty, string.Empty, null, null);
                nextPresenter.CurrentAnimal.BicNumberOfFather = "10";

                // After saving the animal, the type and lactation are cleared before
                // InitializeView so they are looked up for the new animal. The lactation screen
                // opens next.
                nextPresenter.AnimalDetailsAction += (Animal animal) =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        CurrentAnimalType = null;
                        CurrentAnimal = animal;
                        CurrentLactationCounter = 0;

                        InitializeView();
                        ShowAnimalLactation();
                    };
                };

                // On cancel the animal is cleared and the mask is rebuilt without it.
                nextPresenter.AnimalDetailsCanceled += () =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        CurrentAnimal = null;
                        CurrentLactationCounter = 0;

                        InitializeView();
                    };
                };
            }
        }

        public object GUI
        {
            get { return _dataEntryInseminationView; }
        }

        /// <summary>
        /// True at first, so the first InitializeView of a new entry with a running process
        /// restores the saved entry arguments once; the restore then turns it off.
        /// </summary>
        private bool _loadOldState = true;

        public bool LoadOldState
        {
            get { return _loadOldState; }
            set { _loadOldState = value; }
        }

        /// <summary>
        /// Central refresh after the view is created. SetDefaultValues runs first, then saved
        /// arguments may be restored. The view is attached and EBB farm defaults are applied. After
        /// that come the default representative, the process notification and the container
        /// enabling that depends on the paid-by value.
        /// </summary>
        public void InitializeView()
        {
            if (_dataEntryInseminationView != null)
            {
              
                SetDefaultValues();
               

                //Nachladen aus dem Settings
                if ( (LoadOldState) && _viewMode == ViewMode.CREATE && _isProcessRunning == true)
                {
                    DataEntryArguments args = _viewHelper.DataEntryFields;

                    if (args != null)
                    {
                        _dataEntryInseminationView.LoadDataFromOldBundle(args);

                        // An animal already set, for example one chosen on a sub-screen, wins over
                        // the saved one and is shown again after the bundle has filled the fields.
                        if (CurrentAnimal == null)
                            CurrentAnimal = (args.Animal != null) ? args.Animal : null;
                        else
                        {
                            _dataEntryInseminationView.AnimalName = CurrentAnimal.Name;
                            _dataEntryInseminationView.AnimalNumber1 = CurrentAnimal.SevenPositionsEarNumber;
                            _dataEntryInseminationView.AnimalNumber2 = CurrentAnimal.FivePositionsEarNumber;
                        }


                        CurrentAnimalType = (args.AnimalTypeCodeset != null) ? args.AnimalTypeCodeset : null;

                        CurrentBull = (args.Bull != null) ? args.Bull : null;
                        CurrentCharge = args.Charge;
                        CurrentContainer = (args.Container != null) ? args.Container : null;
                        CurrentEmbryoTransfer = (args.EmbryoTransferCodeset != null) ? args.EmbryoTransferCodeset : null;
                        CurrentFinalFee = args.FinalPrice;
                        CurrentLactationCounter = args.LactationCounter;
                        CurrentPortion = (args.PortionCodeset != null) ? args.PortionCodeset : null;
                        CurrentPaidBy = (args.PaidByCodeset != null) ? args.PaidByCodeset : null;
                        CurrentRepresentative = (args.Representative != null) ? args.Representative : null;
                        CurrentRepresentativeType = (args.RepresentativeTypeCodeset != null) ? args.RepresentativeTypeCodeset : null;
                    }

                    LoadOldState = false;
                }

                // Checked again because the calls above can set the view to null, for example when
                // SetDefaultValues ends in a dialog that switches screens.
                if (_dataEntryInseminationView != null)
                {
                    _dataEntryInseminationView.onAttach(this);
                    SearchForDefaultProcessForEBB();
                }

                SetDefaultRepresentative();
                RereshTheViewForProcess();
                ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
            }
        }

        /// <summary>
        /// Tells subscribers again that a process is running, so the surrounding layout reloads it
        /// after a view rebuild. Nothing is sent when no process is running.
        /// </summary>
        private void RereshTheViewForProcess()
        {
            //Nachladen des Vorgang wenn nötig (der Vorgang wird in die DataEntryLayout nachgeladen
            if (_currentProcess != null && _isProcessRunning == true)
            {
                RunningProcessChanged(ProcessRunning.Started);
            }
        }

        /// <summary>
        /// Compared with the current clock time, so today at midnight passes while any later day is
        /// refused and replaced by today. Accepted dates are stored without time of day.
        /// </summary>
        public void OnDateSelected(DateTime date)
        {
            if (_dataEntryInseminationView != null)
            {
                if (date > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Datum darf nicht in der Zukunft liegen!");
                    _currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    _dataEntryInseminationView.Date = _currentDate;
                }
                else
                {
                    _currentDate = new DateTime(date.Year, date.Month, date.Day);
                    _dataEntryInseminationView.Date = date;
                }
            }
        }

        /// <summary>
        /// Opens farm selection. The old view and its InitializeView handler are dropped first, so
        /// no duplicate initialisation runs when the new view is created.
        /// </summary>
        public void OnSearchFarm()
        {
            if (_dataEntryInseminationView != null)
            {
                _dataEntryInseminationView.MyViewCreated -= InitializeView;
                _dataEntryInseminationView = null;

                FarmSelectionPresenter farmSelectionPresenter = new FarmSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false) as IFarmSelectionView, _viewHelper, _currentRegionNumber, false);

                farmSelectionPresenter.FarmSelectedAction += (int farmId) =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        // Ids of 0 or less are treated as no selection and leave the farm
                        // unchanged.
                        if (farmId > 0)
                        {
                            ZalnoRen.Domain.Farm selectedFarm = _farmRep.GetFarmWithId(farmId);
                        
                            if (selectedFarm != null)
                            {
                                CurrentFarm = selectedFarm;
                                DataEntryHelper.ValidateCodesetsOfSelectedFarm(CurrentFarm, _viewHelper);

                                // Outside a running process a new farm resets the representative,
                                // its type and the container before the farm defaults and the
                                // default representative are applied. Inside a running process
                                // only the farm name is updated.
                                if (_isProcessRunning == false)
                                {
                                    CurrentRepresentative = null;
                                    CurrentRepresentativeType = null;
                                    CurrentContainer = null;
                                    DataEntryInseminationView.ContainerNumber = "";
                                    _dataEntryInseminationView.RepresentativeName = "";
                                    _dataEntryInseminationView.RepresentativeNumber = "";
                                    _dataEntryInseminationView.RepresentationType = -1;
                                    ShowFarmInformation(selectedFarm);
                                    SetPropertiesOfSelectedFarm();
                                    SetDefaultRepresentative();
                                }
                                _dataEntryInseminationView.FarmName = CurrentFarm.Name;
                            }
                        }

                        InitializeView();
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                    };
                };

                // On cancel the view is rebuilt with the unchanged state.
                farmSelectionPresenter.FarmSelectionCanceled += () =>
                {
                    _dataEntryInseminationView = null;

                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += InitializeView;
                };
            }
        }

        /// <summary>
        /// Keeps the region in step with the view, so a later farm lookup or an empty farm uses the
        /// edited region.
        /// </summary>
        public void OnRegionOfFarmChanged()
        {
            if (_dataEntryInseminationView != null)
            {
                _currentRegionNumber = _dataEntryInseminationView.FarmRegion;
            }
        }

        /// <summary>
        /// Looks up a farm once six characters have been typed, using a two-character region. A
        /// six-character number with a region of another length counts as not found and shows the
        /// warning. Shorter numbers do nothing.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;

                if (_dataEntryInseminationView != null)
                {
                    string farmNumber = _dataEntryInseminationView.FarmNumber;
                    _currentRegionNumber = _dataEntryInseminationView.FarmRegion;

                    if (farmNumber.Length == 6)
                    {
                        ZalnoRen.Domain.Farm selectedFarm = null;
                        if (_currentRegionNumber.Length == 2)
                            selectedFarm = _farmRep.GetFarmWithNumberAndRegion(farmNumber, _currentRegionNumber);

                        if (selectedFarm != null)
                        {
                            DataEntryHelper.ValidateCodesetsOfSelectedFarm(selectedFarm, _viewHelper);
                            CurrentFarm = selectedFarm;
                            if (_isProcessRunning == false)
                            {
                                CurrentRepresentative = null;
                                CurrentRepresentativeType = null;
                                CurrentContainer = null;
                                DataEntryInseminationView.ContainerNumber = "";
                                _dataEntryInseminationView.RepresentativeName = "";
                                _dataEntryInseminationView.RepresentativeNumber = "";
                                _dataEntryInseminationView.RepresentationType = -1;
                                ShowFarmInformation(selectedFarm);
                                SetPropertiesOfSelectedFarm();
                                SetDefaultRepresentative();  
                            }

                            _dataEntryInseminationView.FarmName = CurrentFarm.Name;

                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotPresent));
                            // The guard is cleared before the early return, or every later farm
                            // lookup would be skipped.
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Warns when the farm's status is KZ_BETRIEBSSTATUS_GELOESCHT; any other status shows
        /// nothing.
        /// </summary>
        private void ShowFarmInformation(ZalnoRen.Domain.Farm farm)
        {
            string msg = string.Empty;

            if (farm.Status.Name == "KZ_BETRIEBSSTATUS_GELOESCHT")
                msg += R.GetString(Resource.String.MessageFarmDeleted);

            if (msg != string.Empty)
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExclamation), msg);
        }

        /// <summary>
        /// One toggle for the process button: stop while running, otherwise start.
        /// </summary>
        public void OnProcessChanged()
        {
            if (_isProcessRunning == true)
            {
                OnStopProcess();
            }
            else
            {
                OnStartProcess();
            }
        }

        /// <summary>
        /// Starts a process only when input is valid, none is loaded and a farm is chosen. The EBB
        /// role always gets a new process. Other roles first look for an earlier process of the
        /// same date and farm, and reuse it only after two confirmations.
        /// </summary>
        public void OnStartProcess()
        {

            if (ValidateInput() == true && _currentProcess == null && CurrentFarm != null)
            {
               
             if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_EBB)
             {
                  CreateNewProcess();
              }
               else
               {
                    // With no earlier process a new one is created. An earlier one with no
                    // inseminations and only a cancelled visitor fee is also replaced by a new one
                    // without asking.
                    Process oldProcess = DataEntryHelper.ProveIfProcessOldProcessExisiting(_currentDate, CurrentFarm);
             
                    if ( oldProcess != null)
                    {
                        //PROCESS HAS ONLY BESUCHERGEBÜHR
                        if (_inseminationRep.GetInseminationsCountInProcess(oldProcess) == 0
                         && _serviceRep.ProcessHasOnlyCanceledVisitorFee(oldProcess))
                        {
                            CreateNewProcess();
                        }
                        else
                        {

                            // First question: reuse the process found? Answering No creates a new
                            // process. Answering Yes leads to a second warning, whose Yes restarts
                            // the old process and whose No also creates a new one.
                            _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderInfo),
                                 string.Format(R.GetString(Resource.String.MessageOldProcessFound),
                                    _currentDate.ToString("dd.MM.yyyy"),
                                    CurrentFarm.Number,
                                    CurrentFarm.Name),
                                    R.GetString(Resource.String.ButtonTextYes),
                                    R.GetString(Resource.String.ButtonTextNo),

                                      delegate {                                    
               
                                      _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                              R.GetString(Resource.String.MessageAskUserToStartOldProcess),
                                               R.GetString(Resource.String.ButtonTextYes),
                                               R.GetString(Resource.String.ButtonTextNo),
                                           delegate {
                                               // A restarted process is marked active locally, so
                                               // LoadProcessPropertiesToUi treats it as running and
                                               // the saved-argument restore stays off.
                                               if (_processRep.StartProcessWithId(oldProcess.Id) == true)
                                               {
                                                   oldProcess.Status = true;
                                                   LoadOldState = false;
                                                   _currentProcess = oldProcess;

                                                   if (!DataEntryHelper.CreateVisitorFee(_currentProcess, CurrentRepresentative, CurrentRepresentativeType, CurrentFarm, CurrentDate, _viewHelper))
                                                   {
                                                       _logger.Info("Besuchergebühr konnte nicht gespeichert werden!");
                                                   }

                                                   // The process must be loaded first, because it sets
                                                   // CurrentFarm and the running flag that the farm
                                                   // defaults and the representative default depend on.
                                                   LoadProcessPropertiesToUi();
                                                   SetPropertiesOfSelectedFarm();
                                                   SetDefaultRepresentative();

                                                   _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageOldProcessWasStarted));

                                                   if (_dataEntryInseminationView != null)
                                                   {
                                                       _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                                                   }

                                               }
                                               else
                                               {
                                                   _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageCantStartOldProcess));
                                                   return;
                                               }

                                               if (_dataEntryInseminationView != null)
                                               {
                                                   _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                                               }

                                           },
                                           delegate
                                           {
                                               CreateNewProcess();
                                           });
                                   },
                                 delegate {
                                     CreateNewProcess();});
                      
                        }
                       
                    }
                    else
                    {
                      
                        CreateNewProcess();
                    }
                }
                
            }
        }

        /// <summary>
        /// When a five-digit animal number is already typed, the user first confirms discarding the
        /// entry, and then the stop itself. Otherwise only the stop question is asked.
        /// </summary>
        public void OnStopProcess()
        {
            if (_dataEntryInseminationView != null 
                && _dataEntryInseminationView.AnimalNumber2.Length == 5)
            {
                _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExclamation),
                                    R.GetString(Resource.String.MessageReallyDiscardProcess),
                                    R.GetString(Resource.String.ButtonTextYes),
                                    R.GetString(Resource.String.ButtonTextNo),
                                    delegate { AskToReallyStopProcess(); },
                                    delegate {  });
            }
            else
            {
                AskToReallyStopProcess();
            }
        }

        /// <summary>
        /// Lists the KZ_ET codesets sorted by their string value and preselects position selection
        /// - 1. The item callback stores e + 1, and the confirm handler looks the codeset up by
        /// that number, so position i must match value i + 1. Example: picking the third item sets
        /// selection 3 and looks up value "3".
        /// </summary>
        public void ShowDialogEmbryoTransfer(int selection)
        {
            if (_dataEntryInseminationView != null)
            {
                List<string> items = new List<string>();

                foreach (Codeset item in _codesetRep.GetCodesetsWithGroup("KZ_ET").OrderBy(o => o.Value).ToList())
                {
                    items.Add(item.Description);
                }

                _viewHelper.ShowDialogSelection(R.GetString(Resource.String.HeaderSelection), items.ToArray(), selection - 1,
                    delegate 
                    {
                        // The local variable has the property's name, so the property is assigned
                        // through this.
                        Codeset CurrentEmbryoTransfer = _codesetRep.GetCodesetWithGroupAndValue("KZ_ET", selection.ToString());

                        if (CurrentEmbryoTransfer != null)
                        {
                            this.CurrentEmbryoTransfer = CurrentEmbryoTransfer;
                            _dataEntryInseminationView.EmbryoTransfer = DataEntryHelper.GetCodesetValueAsInt(this.CurrentEmbryoTransfer.Value);
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                        }
                        else
                        {
                            this.CurrentEmbryoTransfer = null;
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Embryo Transfer.");
                            _dataEntryInseminationView.EmbryoTransfer = -1;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.EMBRYOTRANSFER);
                        }
                    },
                    delegate (int e) { selection = e + 1; });
            }
        }

        // OnEditText Methoden

        public void CheckEmbryoTransfer(int value)
        {
            // Checks a typed embryo-transfer value against group KZ_ET. A known value is taken and
            // focus moves on. An unknown one is reported, the field shows -1 and focus stays,
            // while CurrentEmbryoTransfer keeps its earlier value.
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode)
                {
                    Codeset embryoTransfer = _codesetRep.GetCodesetWithGroupAndValue("KZ_ET", value.ToString());

                    if (embryoTransfer != null)
                    {
                        CurrentEmbryoTransfer = embryoTransfer;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Embryo Transfer.");
                        _dataEntryInseminationView.EmbryoTransfer = -1;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.EMBRYOTRANSFER);
                    }
                }
            }
        }

        /// <summary>
        /// Same position-to-value scheme as the embryo-transfer dialog, for group KZ_TIERART. A
        /// valid choice moves focus to the bull number.
        /// </summary>
        public void ShowDialogAnimalType(int selection)
        {
            if (_dataEntryInseminationView != null)
            {
                List<string> items = new List<string>();

                foreach (Codeset item in _codesetRep.GetCodesetsWithGroup("KZ_TIERART").OrderBy(o => o.Value).ToList())
                {
                    items.Add(item.Description);
                }

                _viewHelper.ShowDialogSelection(R.GetString(Resource.String.HeaderSelection), items.ToArray(), selection - 1,
                     delegate 
                     {
                         Codeset animalType = _codesetRep.GetCodesetWithGroupAndValue("KZ_TIERART", selection.ToString());

                         if (animalType != null)
                         {
                             CurrentAnimalType = animalType;
                             _dataEntryInseminationView.AnimalType = DataEntryHelper.GetCodesetValueAsInt(CurrentAnimalType.Value);
                             _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
                         }
                         else
                         {
                             CurrentAnimalType = null;
                             _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Tierart.");
                             _dataEntryInseminationView.AnimalType = -1;
                             _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                         }
                     },
                     delegate (int e) { selection = e + 1; });
            }
        }

        // OnEditText Methoden

        public void CheckAnimalType(int value)
        {
            //Wird genutzt um im Bearbeitungsmodus zu prüfen, ob die Initialwerte noch korrekt sind!
            if (_dataEntryInseminationView != null)
            {
                // Typed animal-type values are checked against KZ_TIERART. An unknown value is
                // reported and the field reset, without clearing CurrentAnimalType.
                if (!PartialValidationIsInEditMode)
                {
                    Codeset animalType = _codesetRep.GetCodesetWithGroupAndValue("KZ_TIERART", value.ToString());

                    if (animalType != null)
                    {
                        CurrentAnimalType = animalType;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Tierart.");
                        _dataEntryInseminationView.AnimalType = -1;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                    }
                }
            }
        }

        /// <summary>
        /// Opens animal selection for the current farm and is refused without a farm. A chosen
        /// animal is validated and shown, and the lactation screen follows.
        /// </summary>
        public void OnSearchAnimal()
        {
            if (_dataEntryInseminationView != null)
            {
                if (CurrentFarm != null)
                {
                    AnimalSelectionPresenter animalSelectionPresenter = new AnimalSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalSelection, false) as IAnimalSelectionView, _viewHelper, CurrentFarm);

                    animalSelectionPresenter.AnimalSelectedAction += (int animalId) =>
                    {
                        _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                        _dataEntryInseminationView.MyViewCreated += () =>
                        {
                            // Type and lactation are cleared before InitializeView, so the type is
                            // filled again from the animal's history and the lactation comes from
                            // the next screen.
                            CurrentAnimalType = null;
                            CurrentLactationCounter = 0;
                            CurrentAnimal = _animalRep.GetAnimalWithId(animalId);
                            _validatorComplex.ValidateAnimal(ValidationMode.Partial);
                            InitializeView();
                            ShowAnimalLactation();
                        };
                    };

                    animalSelectionPresenter.AnimalSelectionCanceled += () =>
                    {
                        _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                        _dataEntryInseminationView.MyViewCreated += InitializeView;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                    };
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
                }
            }
        }

        /// <summary>
        /// Resolves the typed five-digit ear number among the current farm's animals by exact
        /// comparison. With no match, or with 99999, it offers to create an animal. With several
        /// matches the user picks one by full ear number, and with exactly one it is taken
        /// directly.
        /// </summary>
        public void SearchAnimalByFivePositionsEarNumber()
        {
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode)
                {
                    if (CurrentFarm != null)
                    {
                        string earNumber = _dataEntryInseminationView.AnimalNumber2;
                        List<Animal> animals = _animalRep.GetAnimalsForCurrentFarm(CurrentFarm).Where(v => (string.Compare(v.FivePositionsEarNumber, earNumber) == 0)).ToList();


                        // The value 99999 always leads to the create question, even when animals
                        // with that number exist.
                        if (animals == null || (animals.Count() == 0) || _dataEntryInseminationView.AnimalNumber2 == "99999")
                        {
                            //FRAGEN ob neuess Tier angelegt werden kann?
                            _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExclamation),
                                    R.GetString(Resource.String.MessageCreateNewAnimalBecauseNotFound),
                                    R.GetString(Resource.String.ButtonTextYes),
                                    R.GetString(Resource.String.ButtonTextNo),
                                    delegate
                                    {
                                        //Neues Tier erfassen
                                        CreateNewAnimal(CurrentFarm, _dataEntryInseminationView.AnimalNumber2);
                                    },
                                     delegate
                                     {
                                         CurrentAnimal = null;
                                         _dataEntryInseminationView.AnimalName = string.Empty;
                                         _dataEntryInseminationView.AnimalNumber1 = string.Empty;
                                         _dataEntryInseminationView.AnimalNumber2 = string.Empty;
                                     });

                            return;
                        }

                        // selectedIndex is updated by the item callback, and the confirm handler
                        // picks that entry. Example: choosing the second listed ear number selects
                        // animals[1].
                        if (animals != null && (animals.Count() > 1))
                        {
                            int selectedIndex = 0;
                            _viewHelper.ShowDialogSelection(R.GetString(Resource.String.MessageSelectEarNumber),
                                animals.Select(v => v.EarNumber).ToArray(),
                                selectedIndex,
                                delegate
                                {
                                    CurrentAnimalType = null;
                                    CurrentLactationCounter = 0;

                                    if (animals != null && animals.Count > 0)
                                    {
                                        CurrentAnimal = animals[selectedIndex];

                                        _validatorComplex.ValidateAnimal(ValidationMode.Partial);
                                        
                                        _dataEntryInseminationView.AnimalName = CurrentAnimal.Name;
                                        _dataEntryInseminationView.AnimalNumber1 = CurrentAnimal.SevenPositionsEarNumber;
                                       
                                        GetLastValidInseminationForSelectedAnimal();
                                        ShowAnimalLactation();
                                    }
                                },
                                delegate (int e) { selectedIndex = e; });
                        }
                        else
                        {
                            // Type and lactation are reset so the lookup and the lactation screen
                            // below fill them for this animal.
                            CurrentAnimalType = null;
                            CurrentLactationCounter = 0;

                            if (animals != null && animals.Count > 0)
                            {
                                CurrentAnimal = animals[0];
                                if (CurrentAnimal != null)
                                {
                                    _validatorComplex.ValidateAnimal(ValidationMode.Partial);

                                    _dataEntryInseminationView.AnimalName = CurrentAnimal.Name;
                                    _dataEntryInseminationView.AnimalNumber1 = CurrentAnimal.SevenPositionsEarNumber;

                                    GetLastValidInseminationForSelectedAnimal();
                                    ShowAnimalLactation();
                                }
                            }
                        }
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
                    }
                }
            }
        }

        /// <summary>
        /// The lactation field is clickable only when an animal is chosen, because the lactation
        /// screen needs one.
        /// </summary>
        private void ResetLactationTextView()
        {
            if (_dataEntryInseminationView != null)
            {
                if (CurrentAnimal == null)
                {
                    _dataEntryInseminationView.SetLactationClickable(false);
                }
                else
                {
                    _dataEntryInseminationView.SetLactationClickable(true);
                }
            }
        }

        /// <summary>
        /// Opens the lactation screen for the current animal, counter and date. The current view's
        /// InitializeView handler is removed first, so switching back does not initialise twice.
        /// </summary>
        public void ShowAnimalLactation()
        {
            if (_dataEntryInseminationView != null)
            {
                _dataEntryInseminationView.MyViewCreated -= InitializeView;

                AnimalLactationPresenter animalLactationPresenter = new AnimalLactationPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalLactation, false) as IAnimalLactationView, _viewHelper, CurrentLactationCounter, CurrentDate) { CurrentAnimal = this.CurrentAnimal };

                animalLactationPresenter.LactationSelectedAction += (int counter) =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        // The chosen counter is set before InitializeView so the rebuilt view
                        // shows it. The animal is validated after the view is ready.
                        CurrentLactationCounter = counter;

                        InitializeView();
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.EMBRYOTRANSFER);

                        ShowChargesAfterLactationView();
                    };
                };

                // Cancelling clears lactation (to -1), animal and bull, so the entry restarts at
                // the animal number.
                animalLactationPresenter.LactationSelectionCanceled += () =>
                {
                    _dataEntryInseminationView = null;
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                    _dataEntryInseminationView.MyViewCreated += InitializeView;
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);

                    CurrentLactationCounter = -1;
                    CurrentAnimal = null;
                    CurrentBull = null;
                };

                // The lactation screen can also supply a bull together with the counter. Both are
                // set before the rebuild, and the bull is validated after it.
                animalLactationPresenter.RaiseUseCopulationBull += (Bull bull, int counter) =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        CurrentLactationCounter = counter;
                        CurrentBull = bull;

                        InitializeView();
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.EMBRYOTRANSFER);

                        if (_validatorComplex != null)
                        {
                            _validatorComplex.ValidateBull(ValidationMode.Partial);
                        }
                    };

                };
            }
        }

        /// <summary>
        /// Runs the partial animal validation after returning from the lactation screen.
        /// </summary>
        private void ShowChargesAfterLactationView()
        {
            if (_validatorComplex != null)
            {
                _validatorComplex.ValidateAnimal(ValidationMode.Partial);
            }
        }

        /// <summary>
        /// Opens bull selection for free and prepaid bulls of the current farm. It needs a farm and
        /// is skipped while partial validation is in edit mode.
        /// </summary>
        public void OnSearchBull()
        {
            if (_dataEntryInseminationView != null 
                && CurrentFarm != null
                && PartialValidationIsInEditMode == false)
            {
                IBullSelectionView bullSelectionView = _viewHelper.SwitchView(ViewDefinitions.BullSelection, false) as IBullSelectionView;

                BullSelectionPresenter bullSelectionPresenter
                    = new BullSelectionPresenter(bullSelectionView,
                        _viewHelper,
                        false,
                        ShowBulls.FreeAndPrepaidForCurrentFarm,
                        true)
                    {
                        CurrentFarm = this.CurrentFarm,
                        InseminationMode = true
                    };

                bullSelectionPresenter.BullSelectedAction += (int bullId) =>
                {
                    //Set the new Table SortingType 
                    bullSelectionPresenter.SaveSortingType();

                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        // A new bull resets the bull-stock answer and the charge, since a charge
                        // belongs to one bull. The bull is validated after InitializeView has
                        // shown it.
                        this.FlagBullStocksQuestionAnswered = false;
                        CurrentBull = _bullRep.GetBullWithId(bullId);
                        _dataEntryInseminationView.EnableSelectCharge(true);
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);

                        CurrentCharge = "";
                        _dataEntryInseminationView.ChargeNumber = "";

                        InitializeView();
                        _validatorComplex.ValidateBull(ValidationMode.Partial);
                    };
                };

                bullSelectionPresenter.BullSelectionCanceled += () =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                    _dataEntryInseminationView.MyViewCreated += InitializeView;
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
                };
            }
        }

        // OnEditText Methoden

        public void SearchBullByNumber()
        {
            // Resolves a typed bull number. Six digits are padded with two zeros, so "123456" is
            // looked up as "00123456" and written back when found. An eight-digit number then
            // loads the bull, clears the charge and shows name and price. An unknown eight-digit
            // number disables charge selection and shows a warning.
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode && !_searching)
                {
                    _searching = true;

                    if (_dataEntryInseminationView != null)
                    {
                        string bullNumber = _dataEntryInseminationView.BullNumber;

                        if (bullNumber.Length == 6)
                        {
                            //Mit zwei 0nen auffüllen
                            string bullNumberRight = "";
                            bullNumberRight = bullNumber;
                            bullNumberRight = "00" + bullNumberRight;
                            CurrentBull = _bullRep.GetBullWithNumber(bullNumberRight);
                            if (CurrentBull != null)
                            {
                                DataEntryInseminationView.BullNumber = bullNumberRight;
                                bullNumber = bullNumberRight;
                            }
                        }

                        // A six-digit number that was not found keeps its length of six, so this
                        // block is skipped and CurrentBull stays null.
                        if (bullNumber.Length == 8)
                        {
                            CurrentBull = _bullRep.GetBullWithNumber(bullNumber);
                            if (CurrentBull != null)
                            {
                                FlagBullStocksQuestionAnswered = false;
                                _dataEntryInseminationView.EnableSelectCharge(true);
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);

                                _dataEntryInseminationView.ChargeNumber = "";
                                CurrentCharge = "";

                                _dataEntryInseminationView.BullName = CurrentBull.Name;
                                _dataEntryInseminationView.Price = CurrentBull.Price;

                                _validatorComplex.ValidateBull(ValidationMode.Partial);
                            }
                            else
                            {
                                _dataEntryInseminationView.EnableSelectCharge(false);
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);

                                CurrentCharge = "";

                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotPresent));
                                _dataEntryInseminationView.BullName = "Bulle";

                                _searching = false;
                            }
                        }
                    }

                    _searching = false;
                }
            }
        }

        /// <summary>
        /// Marks the next charge search as user-triggered, so it shows a list rather than
        /// auto-picking. It then asks the validator to check the charge.
        /// </summary>
        public void OnSearchCharge()
        {
            _chargeSelected = true;
            if (_validatorComplex != null)
            {
                _validatorComplex.ValidateCharge(ValidationMode.Partial);
            }
        }

        // OnEditText Methoden

        public void SearchChargeByNumber()
        {
            // Takes a typed charge as entered, up to 15 characters. Example: a 16-character entry
            // is refused with a warning and CurrentCharge keeps its earlier value.
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode && !_searching)
                {

                    string chargenummer = _dataEntryInseminationView.ChargeNumber;

                    if (chargenummer.Length > 15)
                    {
                        _viewHelper.ShowDialogMessage("Warnung", "Charge darf maximal 15-Stellen lang sein!");
                        return;
                    }

                    _searching = true;

                    if (_dataEntryInseminationView != null)
                    {

                        CurrentCharge = chargenummer;
                    }

                    _searching = false;
                }
            }
        }

        /// <summary>
        /// With selectFirst, the single prepaid stock for bull and farm is taken directly.
        /// Otherwise a list of the prepaid stocks is shown, or a warning when there are none. A
        /// user-triggered search (see _chargeSelected) always gets the list.
        /// </summary>
        public void OnSearchChargePrepaid(bool selectFirst = false, bool anyPrepaid = false)
        {
            if (_dataEntryInseminationView != null)
            {
                if (_chargeSelected == true)
                {
                    selectFirst = false;
                    _chargeSelected = false;
                }

                List<ZalnoRen.Domain.TableHeaderColumn> columns = null;
                List<TableContentRow> rows = null;
                ZalnoRen.Domain.BullStocks bullStock = null;

                if (selectFirst == true)
                {
                    // An invalid charge number from the stock becomes an empty charge, which the
                    // save validation later rejects.
                    _chargeHelper.SelectSinglePrepaidForCurrentFarm(CurrentBull, ref bullStock, CurrentFarm, anyPrepaid);

                    if (bullStock != null)
                    {
                        CurrentCharge = ValidChargeNumber(bullStock.ChargeNumber);
                        _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                    }
                }
                else
                {
                    if (_chargeHelper.PrepaidBullStocksForCurrentBull(ref columns, ref rows, CurrentBull,
                        ref bullStock, CurrentFarm))
                    {
                        ChargeSelectionPresenter chargeSelectionPresenter
                            = new ChargeSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.ChargeSelection, false) as IChargeSelectionView, _viewHelper, columns, rows, ChargeSelectionMode.Prepaid) { CurrentBull = CurrentBull, CurrentFarm = CurrentFarm };

                        // Stock ids from this list are resolved for the current bull. The chosen
                        // charge is written before the view switch, and the rebuild then shows it.
                        chargeSelectionPresenter.ChargeSelectedAction += (int bullStockId, bool backToPreviousView) =>
                        {
                            ZalnoRen.Domain.BullStocks selectedBullStock = _bullStocksRep.GetBullStockWithID(bullStockId, CurrentBull);

                            if (selectedBullStock != null)
                            {
                                CurrentCharge = selectedBullStock.ChargeNumber;
                                _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                            }

                            _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                            _dataEntryInseminationView.MyViewCreated += InitializeView;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                        };

                        chargeSelectionPresenter.ChargeSelectionCanceled += () =>
                        {
                            _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                            _dataEntryInseminationView.MyViewCreated += InitializeView;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
                        };
                    }
                    else
                    {
                        //Infodialog

                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorNoChargeWasFound));
                    }
                }
            }
        }

        /// <summary>
        /// Accepts letters, digits and _ , . + / - only. Example: "AB-12/3" is returned unchanged,
        /// while "AB 12" fails on the space, shows a warning and returns an empty string.
        /// </summary>
        private string ValidChargeNumber(string chargeNumber)
        {
            // Regex.IsMatch - Validates whether an input string is in an appropriate format.
            if (!Regex.IsMatch(chargeNumber, "^[a-zA-Z0-9_,.+/-]*$", RegexOptions.IgnoreCase))
            {
                _viewHelper.ShowDialogMessage("Warnung", "Chargenummer beinhaltet ungültige Zeichen!\n Chargenummer: " + chargeNumber);
                return string.Empty;
            }
            return chargeNumber;
        }

        /// <summary>
        /// Same flow as the prepaid search, but for the bull's free stocks and without a farm
        /// filter. Charges taken from stocks here pass through ValidChargeNumber.
        /// </summary>
        public void OnSearchChargeFree(bool selectFirst = false)
        {
            if (_dataEntryInseminationView != null)
            {
                if (_chargeSelected == true)
                {
                    selectFirst = false;
                    _chargeSelected = false;
                }

                List<ZalnoRen.Domain.TableHeaderColumn> columns = null;
                List<TableContentRow> rows = null;
                ZalnoRen.Domain.BullStocks bullStock = null;

                if (selectFirst == true)
                {
                    _chargeHelper.OnSingleFreeBullStockSelected(CurrentBull, ref bullStock);

                    if (bullStock != null)
                    {
                        CurrentCharge = ValidChargeNumber(bullStock.ChargeNumber);
                        _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                    }
                    // An auto-pick ends here even when no stock was found; the list is not shown
                    // as a fallback.
                    return;
                }

                if (_chargeHelper.FreeBullStocksForCurrentBull(ref columns, ref rows, CurrentBull, ref bullStock))
                {
                    ChargeSelectionPresenter chargeSelectionPresenter
                       = new ChargeSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.ChargeSelection, false) as IChargeSelectionView, _viewHelper, columns, rows, ChargeSelectionMode.Free) { CurrentBull = CurrentBull, CurrentFarm = CurrentFarm };
                
                    chargeSelectionPresenter.ChargeSelectedAction += (int bullStockId, bool backToPreviousView) =>
                    {
                        ZalnoRen.Domain.BullStocks selectedBullStock = _bullStocksRep.GetBullStockWithID(bullStockId, CurrentBull);
                
    				    if (selectedBullStock != null)
                        {
                            CurrentCharge = ValidChargeNumber(selectedBullStock.ChargeNumber);
                            _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                        }
                
    				    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                        _dataEntryInseminationView.MyViewCreated += InitializeView;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                    };
                
                    chargeSelectionPresenter.ChargeSelectionCanceled += () =>
                    {
                        _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                        _dataEntryInseminationView.MyViewCreated += InitializeView;
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
                    };
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorNoChargeWasFound));
                }
            }
        }

        /// <summary>
        /// Looks up charges for bull, farm and container in the charge table. A single plausible
        /// charge with no rows is taken directly, otherwise the rows are offered for selection.
        /// Without a bull nothing happens.
        /// </summary>
        public void OnSearchChargeFromChargeTable(Domain.Farm farm, ZalnoRen.Domain.Bull bull, User container)
        {
            if (_dataEntryInseminationView != null)
            {
                string plausibilityChargenummer = "";
                List<ZalnoRen.Domain.TableHeaderColumn> columns = null;
                List<TableContentRow> rows = null;

                if (bull != null)
                {
                    if (_chargeHelper.ChargeFromChargeTable(ref columns, ref rows, bull,
                                                farm, container,
                                                ref plausibilityChargenummer))
                    {
                        if ((plausibilityChargenummer.Length > 0) && (rows.Count == 0))
                        {
                            CurrentCharge = ValidChargeNumber(plausibilityChargenummer);
                            _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                        }
                        else
                        {
                            // Ids from this list are charge ids resolved through the charge
                            // repository, not bull-stock ids.
                            ChargeSelectionPresenter chargeSelectionPresenter
                                = new ChargeSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.ChargeSelection, false) as IChargeSelectionView, _viewHelper, columns, rows, ChargeSelectionMode.None) { CurrentBull = CurrentBull };

                            chargeSelectionPresenter.ChargeSelectedAction += (int chargeId, bool backToPreviousView) =>
                            {
                                ZalnoRen.Domain.Charge selectedCharge = _chargeRep.GetChargeWithID(chargeId);

                                if (selectedCharge != null)
                                {
                                    CurrentCharge = ValidChargeNumber(selectedCharge.ChargeNumber);
                                    _dataEntryInseminationView.ChargeNumber = CurrentCharge;
                                }

                                _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                                _dataEntryInseminationView.MyViewCreated += InitializeView;
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                            };

                            chargeSelectionPresenter.ChargeSelectionCanceled += () =>
                            {
                                _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                                _dataEntryInseminationView.MyViewCreated += InitializeView;
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
                            };
                        }
                    }
                    else
                    {
                        //Infodialog
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorNoChargeWasFound));
                    }
                }
            }
        }
        /// <summary>
        /// Same position-to-value scheme as the other codeset dialogs, for group KZ_PORTTEIL. A
        /// valid choice moves focus to paid-by.
        /// </summary>
        public void ShowDialogPortion(int selection)
        {
            if (_dataEntryInseminationView != null)
            {
                List<string> items = new List<string>();

                foreach (Codeset item in _codesetRep.GetCodesetsWithGroup("KZ_PORTTEIL").OrderBy(o => o.Value).ToList())
                {
                    items.Add(item.Description);
                }

                _viewHelper.ShowDialogSelection(R.GetString(Resource.String.HeaderSelection), items.ToArray(), selection - 1,
                  delegate {
                      Codeset portion = _codesetRep.GetCodesetWithGroupAndValue("KZ_PORTTEIL", selection.ToString());

                      if (portion != null)
                      {
                          CurrentPortion = portion;
                          _dataEntryInseminationView.Portion = DataEntryHelper.GetCodesetValueAsInt(CurrentPortion.Value);
                          _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PAIDBY);
                      }
                      else
                      {
                          CurrentPortion = null;
                          _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning),
                              R.GetString(Resource.String.MessageInvalidValueFor) + " Portionsteilung.");
                          _dataEntryInseminationView.Portion = -1;
                          _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                      }
                  },
                  delegate (int e) { selection = e + 1; });
            }
        }

        // OnEditText Methoden

        public void CheckPortion(int value)
        {
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode)
                {
                    // -1 means an empty field and clears the portion without a message. Any other
                    // value must exist in KZ_PORTTEIL and is validated.
                    if (value != -1)
                    {
                        Codeset portion = _codesetRep.GetCodesetWithGroupAndValue("KZ_PORTTEIL", value.ToString());
                        if (portion != null)
                        {
                            CurrentPortion = portion;
                            _validatorComplex.ValidatePortion(ValidationMode.Partial);
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PAIDBY);
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Portionsteilung.");
                            _dataEntryInseminationView.Portion = -1;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PORTION);
                            CurrentPortion = null;
                        }
                    }
                    else
                    {
                        CurrentPortion = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other codeset dialogs, the preselected row is found by value instead of
        /// position, and the chosen row is taken directly from the list. This is because the values
        /// are not consecutive.
        /// </summary>
        public void ShowDialogPaidBy(int selection)  //1-4,16
        {
            if (_dataEntryInseminationView != null)
            {
                List<string> items = new List<string>();

                // The sort is on the string Value, so it is lexical: "16" sorts before "2".
                List<Codeset> paidByCodesets = _codesetRep.GetCodesetsWithGroup("KZ_VORAUSBEZAHLT").OrderBy(o => o.Value).ToList();

                foreach (Codeset item in paidByCodesets)
                {
                    items.Add(item.Description);
                }

                // FindIndex returns -1 when the current value is not in the list, which shows the
                // dialog with nothing preselected.
                int selectedIndex = paidByCodesets.FindIndex(o => o.Value == selection.ToString());

                _viewHelper.ShowDialogSelection(R.GetString(Resource.String.HeaderSelection), items.ToArray(),  selectedIndex,
                  delegate 
                  {
                      Codeset paidBy = (selectedIndex >= 0 && selectedIndex < paidByCodesets.Count) ? paidByCodesets[selectedIndex] : null;

                      if (paidBy != null)
                      {
                          // A change counts only against an earlier, different choice. Example: id
                          // 3 replaced by id 5 sets the flag, while a first choice or the same id
                          // clears it.
                          if (CurrentPaidBy != null && CurrentPaidBy.Id != paidBy.Id)
                          {
                              FlagPrepaidFieldChanged = true;
                          }
                          else
                          {
                              FlagPrepaidFieldChanged = false;
                          }

                          CurrentPaidBy = paidBy;
                          _validatorComplex.ValidatePaidBy(ValidationMode.Partial);

                          _prepaidSelectedByButton = true;
                          _dataEntryInseminationView.PaidBy = DataEntryHelper.GetCodesetValueAsInt(CurrentPaidBy.Value);
                          
                        
                        ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
                          _prepaidSelectedByButton = false;
                          _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIONTYPE);
                    

                      }
                      else
                      {
                          CurrentPaidBy = null;
                          FlagPrepaidFieldChanged = true;
                          _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Bezahlt von.");
                          _dataEntryInseminationView.PaidBy = -1;
                          ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
                          
                          _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PAIDBY);
                      }
                  },
                  delegate (int e) { selectedIndex = e; });
            }
        }

        /// <summary>
        /// Enables or clears the container according to paid-by, for every role but EBB.
        /// KZ_VORAUSBEZAHLT_NEIN enables the container. MITGLIED, EBB and BB, or no paid-by at all,
        /// clear and disable it. Any other paid-by value leaves the container untouched.
        /// </summary>
        public void ProveContainerSettingsForSelectedPaidBy(Codeset currentPaidBy)
        {
            ValidatorHelper validatorHelper = new ValidatorHelper();
            if (CurrentUserRole != UserRole.PROGRAMMART_EBB)
            {

                if (currentPaidBy != null)
                {
                    if (validatorHelper.ProvePaidBySetting(currentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN) )
                    {
                        _dataEntryInseminationView.EnableContainer(true);
                    }
                    else if (validatorHelper.ProvePaidBySetting(currentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                    {
                        CurrentContainer = null;
                        _dataEntryInseminationView.ContainerNumber = "";
                        _dataEntryInseminationView.EnableContainer(false);  
                    } else if (validatorHelper.ProvePaidBySetting(currentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB)
                               ||  validatorHelper.ProvePaidBySetting(currentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_BB))
                    {
                        CurrentContainer = null;
                        _dataEntryInseminationView.ContainerNumber = "";
                        _dataEntryInseminationView.EnableContainer(false);
                    }
                }
                else
                {
                    CurrentContainer = null;
                    _dataEntryInseminationView.ContainerNumber = "";
                    _dataEntryInseminationView.EnableContainer(false);  
                }

            }
        }

        // OnEditText Methoden

        public void CheckPaidBy(int value)
        {
            if (_dataEntryInseminationView != null)
            {
                // Skipped while the dialog writes its own choice (see _prepaidSelectedByButton),
                // so a dialog choice is not validated twice.
                if (!PartialValidationIsInEditMode && (!_prepaidSelectedByButton))
                {
                    Codeset paidBy = _codesetRep.GetCodesetWithGroupAndValue("KZ_VORAUSBEZAHLT", value.ToString());

                    if (paidBy != null)
                    {
                        if (CurrentPaidBy != null && CurrentPaidBy.Id != paidBy.Id)
                        {
                            FlagPrepaidFieldChanged = true;
                        }
                        else
                        {
                            FlagPrepaidFieldChanged = false;
                        }

                        CurrentPaidBy = paidBy;

                        // Validation and container handling need a farm. Without one, the value is
                        // kept but nothing else happens.
                        if (CurrentFarm != null)
                        {
                            _validatorComplex.ValidatePaidBy(ValidationMode.Partial);
                            ProveContainerSettingsForSelectedPaidBy(CurrentPaidBy);
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIONTYPE);
                           
                        }
                    }
                    else
                    {
                        FlagPrepaidFieldChanged = true;
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Bezahlt von.");
                        _dataEntryInseminationView.PaidBy = -1;
                        ProveContainerSettingsForSelectedPaidBy(null);
                        _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.PAIDBY);
                    }
                }
            }
        }

        /// <summary>
        /// Same position-to-value scheme for group KZ_VETRET. A valid choice moves focus to the
        /// representative number.
        /// </summary>
        public void ShowDialogRepresentationType(int selection)
        {
            if (_dataEntryInseminationView != null)
            {
                List<string> items = new List<string>();

                foreach (Codeset item in _codesetRep.GetCodesetsWithGroup("KZ_VETRET").OrderBy(o => o.Value).ToList())
                {
                    items.Add(item.Description);
                }

                _viewHelper.ShowDialogSelection(R.GetString(Resource.String.HeaderSelection), items.ToArray(), selection - 1,
                    delegate 
                    {
                        Codeset repType = _codesetRep.GetCodesetWithGroupAndValue("KZ_VETRET", selection.ToString());

                        if (repType != null)
                        {
                            CurrentRepresentativeType = repType;
                            _dataEntryInseminationView.RepresentationType = DataEntryHelper.GetCodesetValueAsInt(CurrentRepresentativeType.Value);
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                        }
                        else
                        {
                            CurrentRepresentativeType = null;
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Vertretungsart.");
                            _dataEntryInseminationView.RepresentationType = -1;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIONTYPE);
                        }
                    },
                    delegate (int e) { selection = e + 1; });
            }
        }

        // OnEditText Methoden

        public void CheckRepresentationType(int value)
        {
           if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode)
                {
                    // Values of 0 or less clear the representation type and still run validation,
                    // so clearing the field is checked as well.
                    if (value > 0)
                    {
                        Codeset repType = _codesetRep.GetCodesetWithGroupAndValue("KZ_VETRET", value.ToString());

                        if (repType != null)
                        {
                            CurrentRepresentativeType = repType;

                            if (CurrentFarm != null)
                            {
                                _validatorComplex.ValidateRepresentationType(ValidationMode.Partial);
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageInvalidValueFor) + " Vertretungsart.");
                            _dataEntryInseminationView.RepresentationType = -1;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIONTYPE);
                        }
                    }
                    else
                    {
                        CurrentRepresentativeType = null;
                        if (CurrentFarm != null)
                        {
                            _validatorComplex.ValidateRepresentationType(ValidationMode.Partial);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens user selection to choose a representative. On return InitializeView runs first, so
        /// its defaults are written before the chosen user replaces them and is validated.
        /// </summary>
        public void OnSearchRepresentative()
        {
            if (_dataEntryInseminationView != null)
            {
                User currentUser = _settingsHelper.GetCurrentUser();

                UserSelectionPresenter userSelectionPresenter = new UserSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.UserSelection, false) as IUserSelectionView, _viewHelper, currentUser);

                userSelectionPresenter.UserSelectedAction += (int userId) =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                   
                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        InitializeView();
                        CurrentRepresentative = _userRep.GetUserWithId(userId);
                        _dataEntryInseminationView.RepresentativeName = CurrentRepresentative.Name;
                        _dataEntryInseminationView.RepresentativeNumber = CurrentRepresentative.PersonalNumber;
                        _validatorComplex.ValidateRepresentative(ValidationMode.Partial);
                    };
                    
                };

                userSelectionPresenter.UserSelectionCanceled += () =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                    _dataEntryInseminationView.MyViewCreated += InitializeView;
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                };
            }
        }

        // OnEditText Methoden

        public void SearchRepresentativeByNumber()
        {
            // Resolves a four-character personal number to the representative. The logged-in user
            // cannot represent himself. Other lengths only clear the shown name and keep
            // CurrentRepresentative.
            if (_dataEntryInseminationView != null)
            {
                User currentUser = _settingsHelper.GetCurrentUser();

                if (!PartialValidationIsInEditMode && !_searching)
                {
                    _searching = true;

                    string searchedRepresentativeNumber = _dataEntryInseminationView.RepresentativeNumber;

                    if (searchedRepresentativeNumber.Length == 4)
                    {
                        CurrentRepresentative = _userRep.GetUserWithPersonalNumber(searchedRepresentativeNumber);

                        // An unknown number, or no logged-in user, ends in the not-present warning
                        // and an emptied field.
                        if (CurrentRepresentative != null && currentUser != null)
                        {
                            if (CurrentRepresentative.PersonalNumber == currentUser.PersonalNumber)
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.InvalidRepresentative));
                                CurrentRepresentative = null;
                                _dataEntryInseminationView.RepresentativeName = string.Empty;
                                _dataEntryInseminationView.RepresentativeNumber = string.Empty;
                                _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                                _searching = false;
                                return;
                            }
                            else
                            {
                                _dataEntryInseminationView.RepresentativeName = CurrentRepresentative.Name;
                                _validatorComplex.ValidateRepresentative(ValidationMode.Partial);
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageRepresentativeNotPresent));
                            _dataEntryInseminationView.RepresentativeName = string.Empty;
                            _dataEntryInseminationView.RepresentativeNumber = string.Empty;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIVENUMBER);
                        }
                    }
                    else
                    {
                        _dataEntryInseminationView.RepresentativeName = string.Empty;
                    }

                    _searching = false;
                }
            }
        }

        /// <summary>
        /// Opens user selection for the container. As with the representative, InitializeView runs
        /// before the chosen user is set and validated.
        /// </summary>
        public void OnSearchContainer()
        {
            if (_dataEntryInseminationView != null)
            {
                UserSelectionPresenter userSelectionPresenter = new UserSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.UserSelection, false) as IUserSelectionView, _viewHelper);

                userSelectionPresenter.UserSelectedAction += (int userId) =>
            {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;

                    _dataEntryInseminationView.MyViewCreated += () =>
                    {
                        InitializeView();
                        CurrentContainer = _userRep.GetUserWithId(userId);
                        _dataEntryInseminationView.ContainerNumber = CurrentContainer.PersonalNumber;
                        _validatorComplex.ValidateContainer(ValidationMode.Partial);
                    };
                };

                userSelectionPresenter.UserSelectionCanceled += () =>
                {
                    _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                    _dataEntryInseminationView.MyViewCreated += InitializeView;
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CONTAINERNUMBER);
                };
            }
        }

        // OnEditText Methoden

        public void SearchContainerByNumber()
        {
            // A four-character number loads the container. An unknown one is reported and the
            // field emptied, without clearing CurrentContainer. An empty field clears it, and
            // other lengths change nothing.
            if (_dataEntryInseminationView != null)
            {
                if (!PartialValidationIsInEditMode && !_searching)
                {
                    _searching = true;

                    string containerNumber = _dataEntryInseminationView.ContainerNumber;

                    if (containerNumber.Length == 4)
                    {
                        CurrentContainer = _userRep.GetUserWithPersonalNumber(containerNumber);

                        if (CurrentContainer != null)
                        {
                           _validatorComplex.ValidateContainer(ValidationMode.Partial);
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageContainerNotPresent));
                            _dataEntryInseminationView.ContainerNumber = string.Empty;
                            _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                        }
                    }
                    else if (containerNumber.Length == 0)
                    {
                        CurrentContainer = null;
                    }

                    _searching = false;
                }
            }
        }

        /// <summary>
        /// Saves in two steps. The first call builds the record, with or without the complex
        /// validations, and starts the plausibility check, whose record waits in
        /// _validatedInseminationToSave. Once ValidationOfBiologicalPlausibilityWasSuccessfull is
        /// true, this call or a later one with biologicalPlausibilityValidationFinished stores it.
        /// READ only leaves the mask.
        /// </summary>
        public void OnSave(bool biologicalPlausibilityValidationFinished = false, bool nocomplexValidations = false)
        {
            Domain.User technician = _settingsHelper.GetCurrentUser();

            if (technician != null)
            {
                Insemination validatedInseminationToSave = null;
                bool result = false;

                switch (_viewMode)
                {
                    case ViewMode.CREATE:
                        if (!nocomplexValidations)
                            result = ValidateInseminationFieldsWithComplexValidations(ref validatedInseminationToSave, technician);
                        else
                            result = CreateInseminationObj(ref validatedInseminationToSave, technician);


                        // A call made after the plausibility check skips rebuilding and the new
                        // check and goes on with the stored record.
                        if(!biologicalPlausibilityValidationFinished & result)
                        {
                            _validatedInseminationToSave = validatedInseminationToSave;
                            // Vets skip the plausibility check, so their record is stored in this
                            // same call.
                            if (CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
                                this.bioPlausibilityValidator.ProveCurrentInsemination(this);
                            else
                                this.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                        }
                        biologicalPlausibilityValidationFinished = false;


                        if (_validatedInseminationToSave != null && ValidationOfBiologicalPlausibilityWasSuccessfull == true)
                        {
                            // A new record is always stored with KZ_STATUSBEWSATZ_NEU_UNBEKANNT
                            // and as not sent, whatever CreateInseminationObj put there.
                            _validatedInseminationToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                            _validatedInseminationToSave.Send = false;


                            // After storing, movements are created from the record and
                            // FlagSpermExchange. The log entry records whether that inserted a
                            // movement, then the dataset sequence is advanced and the mask is
                            // reset.
                            if (_inseminationRep.SaveNewInsemination(_validatedInseminationToSave))
                            {
                                //Versenden der Fragen bzgl. Bullenwechsel und Spermarückgabe
                                MovementsHelper helper = new MovementsHelper(MovementEditMode.Create, _validatedInseminationToSave, null, this.FlagSpermExchange);
                                bool movementInserted = helper.Execute();
                                ValidationOfBiologicalPlausibilityWasSuccessfull = false;


                                //Protokolleintrag für den neuen Datensatz speichern
                                _dataEntryLogRep.InsertInseminationLogEntry(_validatedInseminationToSave, movementInserted);


                                _validatedInseminationToSave = null;

                                ShowMessageForServiceFee = false;

                                _logger.InfoFormat("update Dataset:" + _currentDataset);
                                _settingsHelper.UpdateSequenceNumberOfBaseServices(_currentDataset);

                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSaveInseminationSuccess));

                                ResetAfterSave();
                            }
                            else
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageCantSaveInsemination));
                            }
                        }
                        break;

                    case ViewMode.READ:
                        this.OnReset();
                        break;

                    // An edit never changes the stored record in place. A new record with the same
                    // dataset is saved, and the original is then marked as cancelled.
                    case ViewMode.UPDATE:
                        if (!nocomplexValidations)
                            result = ValidateInseminationFieldsWithComplexValidations(ref validatedInseminationToSave, technician);
                        else
                            result = CreateInseminationObj(ref validatedInseminationToSave, technician);

                        if (!biologicalPlausibilityValidationFinished & result)
                        {
                            _validatedInseminationToSave = validatedInseminationToSave;
                            if (CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
                                this.bioPlausibilityValidator.ProveCurrentInsemination(this);
                            else
                                this.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                        }
                        biologicalPlausibilityValidationFinished = false;
                        if (_validatedInseminationToSave != null && ValidationOfBiologicalPlausibilityWasSuccessfull == true)
                        {
                            // The new record's status follows the original. Example: an original
                            // already sent, or still NEU_BEKANNT, gives NEU_BEKANNT; an unsent
                            // NEU_UNBEKANNT original gives NEU_UNBEKANNT.
                            bool flagSent = _currentInsemination.Send;
                            if (flagSent || (!flagSent && _currentInsemination.DatasetStatus.Name == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name))
                            {
                                _validatedInseminationToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                            }
                            else
                            {
                                _validatedInseminationToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                            }
                           

                            _validatedInseminationToSave.Send = false;


                            if (_inseminationRep.SaveNewInsemination(_validatedInseminationToSave))
                            {
                                ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                // The original gets the matching cancel status, STORNO_BEKANNT or
                                // STORNO_UNBEKANNT, and is flagged as not sent.
                                if (flagSent || (!flagSent && _currentInsemination.DatasetStatus.Name == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name))
                                {
                                    _currentInsemination.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_BEKANNT");
                                }
                                else
                                {
                                    _currentInsemination.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_UNBEKANNT");
                                }
                                _currentInsemination.Send = false;

                                if (_inseminationRep.UpdateExisitingInsemination(_currentInsemination))
                                {
                                    ShowMessageForServiceFee = false;

                                    _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageUpdateInseminationSuccess));

                                    // The overview handlers run before the movements and the log
                                    // entry below are written.
                                    if (BackToOverviewAction != null)
                                    {
                                        BackToOverviewAction();
                                    }
                                }
                                else
                                {
                                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantUpdateInsemination));
                                    _validatedInseminationToSave = null;
                                    // When the original cannot be updated, the pending record is
                                    // dropped and neither movements nor a log entry are written,
                                    // although the replacement record was already saved.
                                    break;
                                }

                                //Versenden der Fragen bzgl. Bullenwechsel und Spermarückgabe
                                MovementsHelper helper = new MovementsHelper(MovementEditMode.Update, _validatedInseminationToSave, _currentInsemination, this.FlagSpermExchange);
                                bool movementInserted = helper.Execute();

                                _dataEntryLogRep.InsertInseminationLogEntry(_validatedInseminationToSave, movementInserted);
                                
                                _validatedInseminationToSave = null;

                                ShowMessageForServiceFee = false;

                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSaveInseminationSuccess));
                            }
                            else
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageCantSaveInsemination));
                            }
                        }
                        break;
                }
            }
            else
            {
                _viewHelper.ShowDialogMessage("Fehler", "Angemeldete Techniker konnte nicht ermittelt werden.");
            }
        }

        private void CorrectContainerValue(ref Insemination _validatedInseminationToSave)
        {
            if (DataEntryHelper.AllowedTechnicianType(_validatedInseminationToSave.PaidBy))
            {
                _validatedInseminationToSave.Container = "";
            }
        }

        /// <summary>
        /// Picks the validation set by role: EBB skips the representative and payment-method checks
        /// that other roles need.
        /// </summary>
        private bool ValidateInseminationFieldsWithComplexValidations(ref Insemination insemination, User technician)
        {
            if (CurrentUserRole == UserRole.PROGRAMMART_EBB)
            {
                return StartComplexValidationForEbbMode(ref insemination, technician);
            }
            else
            {
                return StartComplexValidationForTechicianMode(ref insemination, technician);
            }
        }

        /// <summary>
        /// Checks in order: process and farm, technician, animal, lactation, animal type, bull,
        /// charge. The first missing item is reported with focus on its field. Then the full
        /// validation runs and the record is built.
        /// </summary>
        private bool StartComplexValidationForEbbMode(ref Insemination insemination, User technician)
        {
            if (_dataEntryInseminationView != null)
            {
                if (_currentProcess == null || CurrentFarm == null )
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                    return false;
                }

                if (technician == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));
                    return false;
                }
                //Nur die gewünschten Felder prüfen
                if (CurrentAnimal == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                    return false;
                }

                // Lactation must be positive. 0 after a reset and -1 after a cancelled lactation
                // screen both stop the save.
                if (CurrentLactationCounter <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageLactationCounterMissing));
                    return false;
                }

                if (CurrentAnimalType == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalTypeIsMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                    return false;
                }

                if (CurrentBull == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageBullMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
                    return false;
                }

                if ((CurrentCharge == null) || (CurrentCharge.Length == 0))
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageChargenumberMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
                    return false;
                }
            
                // Cleared first so an earlier failure does not block this attempt; only a failure
                // reported during ValidateAll stops CreateInseminationObj.
                ValidationHasFailed = false;

                _validatorComplex.ValidateAll();
                return CreateInseminationObj(ref insemination, technician);
            }
            else
            {
                _logger.ErrorFormat("_dataEntryInseminationView == null");
                return false;
            }
        }

        /// <summary>
        /// Same checks as the EBB variant. In addition, representative and representation type must
        /// be set together or both left empty, and the farm needs a payment method. Example: a
        /// representative without a type is refused with focus on the type field.
        /// </summary>
        private bool StartComplexValidationForTechicianMode(ref Insemination insemination, User technician)
        {
            if (_dataEntryInseminationView != null)
            {
                if (_currentProcess == null || CurrentFarm == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                    return false;
                }

                if (technician == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));
                    return false;
                }
                //Nur die gewünschten Felder prüfen
                if (CurrentAnimal == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);
                    return false;
                }

                if (CurrentLactationCounter <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageLactationCounterMissing));
                    return false;
                }

                if (CurrentAnimalType == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalTypeIsMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALTYPE);
                    return false;
                }

                if (CurrentBull == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageBullMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
                    return false;
                }

                if ((CurrentCharge == null) || (CurrentCharge.Length == 0))
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageChargenumberMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
                    return false;
                }

                //fall 1: Vertreter und Vetretungsart nicht gesetzt
                //fall 2: beides gesetzt
                if ((CurrentRepresentative == null && CurrentRepresentativeType == null ) 
                    || (CurrentRepresentative != null && CurrentRepresentativeType != null))
                        {
                    if (CurrentFarm.PaymentMethod == null)
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageMethodOfPaymentMissing));
                        return false;
                    }

                    ValidationHasFailed = false;

                    _validatorComplex.ValidateAll();

                    return CreateInseminationObj(ref insemination, technician);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageRepresentativeTypeMissing));
                    _dataEntryInseminationView.SetControlFocus(UIControlsFocusable.REPRESENTATIONTYPE);
                    return false;
                    
                }
        }
            else
            {
                _logger.ErrorFormat("_dataEntryInseminationView == null");
                return false;
        }
        }

        /// <summary>
        /// Builds the record from the Current* properties. It needs no validation failure and a
        /// loaded process, and expects animal, bull, farm and payment method to be set. The complex
        /// validation paths check these before calling it, but the nocomplexValidations path relies
        /// on the caller.
        /// </summary>
        private bool CreateInseminationObj(ref Insemination insemination, User technician)
        {
            if (ValidationHasFailed == false && _currentProcess != null)
            {
                if (_viewMode == ViewMode.CREATE)
                {
                    // A new record gets a fresh dataset string. An edit reuses the original's
                    // dataset, so the replacement stays linked to it.
                    _currentDataset = DataEntryHelper.GetCurrentDataset();
                    _logger.InfoFormat("New Insemination, new Dataset String:" + _currentDataset);
                }
                else  // für das Update den vorhandenen Datunsatz wieder holen
                {
                    if (_currentInsemination != null)
                    {
                        _currentDataset = _currentInsemination.Dataset;
                        _logger.InfoFormat("Update Insemination, Dataset still same:" + _currentDataset);
                    } else
                    {
                        _logger.ErrorFormat("Der zu Ändernende Besamungssatz kann nicht gefunden werden!");
                        return false;
                    }
                }

                // An edit keeps the original technician number, while a new record gets the
                // logged-in user's number.
                string technicianNumber = _viewMode == ViewMode.UPDATE ? _originInsemination.TechnicianNumber : technician.PersonalNumber;
                insemination = new Insemination(_currentProcess.ProcessNumber,
                    _currentDataset,
                    _currentDate, 
                    technicianNumber,
                    CurrentFarm.Number);
            
                insemination.EarNumber = CurrentAnimal.EarNumber;

                insemination.AnimalType = CurrentAnimalType;
                insemination.Counter = CurrentLactationCounter;

                insemination.BullNumber = CurrentBull.Number;
                insemination.BarnNumber = CurrentAnimal.BarnNumber;
                insemination.AnimalName = CurrentAnimal.Name;

                insemination.Fee = CurrentFinalFee;

                insemination.Portion = CurrentPortion;

                insemination.RepresentationType = CurrentRepresentativeType;
                // A missing representative is stored as an empty string, a missing container as
                // null.
                insemination.Representative = (CurrentRepresentative != null) ? CurrentRepresentative.PersonalNumber : "";
                insemination.PaymentMethod = CurrentFarm.PaymentMethod;
                insemination.PaidBy = CurrentPaidBy;
                insemination.Container = (CurrentContainer != null) ? CurrentContainer.PersonalNumber : null;

                insemination.EmbryoTransfer = CurrentEmbryoTransfer;

                insemination.ChargeNumber = CurrentCharge;

                insemination.DatasetStatus = _currentDatasetStatus;

                insemination.Timestamp = DateTime.Now;
                insemination.Send = false;

                return true;

            }

            return false;
        }

        /// <summary>
        /// Clears the entry fields after a new save but keeps farm, date, process, representative
        /// and container. The old view is dropped, the representative is rechecked against the
        /// day's last insemination, and the insemination view is opened again. InitializeView then
        /// rebuilds it, with _afterSave set.
        /// </summary>
        private void ResetAfterSave()
        {
           if (_dataEntryInseminationView != null)
            {
                FlagPrepaidFieldChanged = false;

                _afterSave = true;

                CurrentAnimal = null;
                CurrentEmbryoTransfer = null;
                CurrentAnimalType = null;
                CurrentCharge = "";
                CurrentBull = null;
                CurrentCharge = "";
                CurrentPaidBy = null;
                CurrentPortion = null;
                CurrentLactationCounter = 0;
                CurrentFinalFee = 0.0M;

                // Only the type is cleared here; ResetRepresetativeFromLastInsemination below may
                // set it again from the last record.
                CurrentRepresentativeType = null;

                _dataEntryInseminationView = null;
                _dataEntryServiceView = null;
                
                ResetRepresetativeFromLastInsemination();

                _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
                
                _dataEntryInseminationView.MyViewCreated += () =>
                {
                    InitializeView();
                    if (DataEntryInseminationView != null)
                    {
                        DataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);

                    }
                };
            }
        }

        /// <summary>
        /// In CREATE, a confirmed reset reloads the mask, clears the saved entry arguments and
        /// makes the next SaveDataEntryArguments skip saving. In READ and UPDATE it returns to the
        /// overview.
        /// </summary>
        public void OnReset()
        {
            if ( _viewMode == ViewMode.CREATE)
            {
                _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExclamation),
                        R.GetString(Resource.String.MessageReallyReset),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        delegate {
                            _dataEntryInseminationView = null;
                            _dataEntryServiceView = null;
                            _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);
                            _viewHelper.ShowToastMessage("Die Eingabemaske wurde zurückgesetzt");
                            _viewHelper.SaveDataEntryArguments(null);
                            _resetAllFields = true;
                        },
                delegate { });
            }
            else
            {
                if (BackToOverviewAction != null)
                {
                    BackToOverviewAction();
                }
            }

        }

        /// <summary>
        /// After a save, the container follows the representative when the current user is not the
        /// farm's regular technician, when the representative is that technician, or when paid-by
        /// is KZ_VORAUSBEZAHLT_MITGLIED. In all other cases it is cleared. Nothing changes without
        /// representative, farm or regular technician.
        /// </summary>
        private void SetCurrentContainer()
        {
            if (CurrentRepresentative != null
                && CurrentFarm != null
                && CurrentFarm.RegularTechnician != null)
            {
                if (!CurrentFarm.RegularTechnician.PersonalNumber.Equals(_settingsHelper.GetCurrentUser()?.PersonalNumber))
                {
                    CurrentContainer = CurrentRepresentative;
                }
               else  if (CurrentFarm.RegularTechnician.PersonalNumber.Equals(CurrentRepresentative.PersonalNumber))
                {
                   CurrentContainer = CurrentRepresentative;
               }
                else if (CurrentPaidBy.Name == "KZ_VORAUSBEZAHLT_MITGLIED")
                {
                    CurrentContainer = CurrentRepresentative;
                }
                else
                {
                    CurrentContainer = null;
                }
            }
        }

        /// <summary>
        /// Compares the representative with the last insemination of CurrentDate. When that record
        /// names a different user by a four-character number, the current representative is
        /// dropped. Its representation type is taken over whenever it has one.
        /// </summary>
        private void ResetRepresetativeFromLastInsemination()
        {
            Insemination lastInsemination = _inseminationRep.GetLastInseminationWithDate(CurrentDate);

            if (lastInsemination != null && lastInsemination.Representative.Trim().Length == 4)
            {
                User representative = _userRep.GetUserWithPersonalNumber(lastInsemination.Representative);

                if (CurrentRepresentative != null && representative != null)
                {
                    if (representative.Id != CurrentRepresentative.Id)
                    {
                        CurrentRepresentative = null;
                    }
                }

                Codeset represetationType = lastInsemination.RepresentationType;

                if (represetationType != null)
                    CurrentRepresentativeType = represetationType;
            }
        }

        /// <summary>
        /// Raised with the process state so the surrounding layout can show or hide the running
        /// process.
        /// </summary>
        public event Action<ProcessRunning> RunningProcessChanged;


        /// <summary>
        /// Switches to service entry. The new presenter gets farm, date, process numbers,
        /// representative and type, and the animal when one is chosen. This view is dropped.
        /// </summary>
        public void SwitchToService()
        {
            _dataEntryInseminationView = null;
            _dataEntryServiceView = null;
            _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
            var dervPresenter = new DataEntryServicePresenter(_dataEntryServiceView, _viewHelper, _viewMode, null);

            dervPresenter.CurrentRepresentative = CurrentRepresentative;
            dervPresenter.CurrentRepresentativeType = CurrentRepresentativeType;
            dervPresenter.CurrentFarm = CurrentFarm;
            dervPresenter.CurrentDate = _currentDate;
            dervPresenter.CurrentSequenceNumber = _currentSequenceNumber;
            dervPresenter.CurrentProcessNumber = _currentProcessNumber;

            if (CurrentAnimal != null)
            {
                dervPresenter.CurrentAnimal = CurrentAnimal;
            }
        }

        /// <summary>
        /// Stores a snapshot of the Current* values so InitializeView can restore them once. Right
        /// after OnReset one call is skipped, so the cleared arguments stay cleared.
        /// </summary>
        public void SaveDataEntryArguments()
        {
            if (_resetAllFields == false)
            {
                DataEntryArguments args = new DataEntryArguments();

                args.Animal = CurrentAnimal;
                args.EmbryoTransferCodeset = CurrentEmbryoTransfer;
                args.LactationCounter = CurrentLactationCounter;
                args.AnimalTypeCodeset = CurrentAnimalType;
                args.Bull = CurrentBull;
                args.Charge = CurrentCharge;
                args.PortionCodeset = CurrentPortion;
                args.PaidByCodeset = CurrentPaidBy;
                args.FinalPrice = CurrentFinalFee;
                args.RepresentativeTypeCodeset = CurrentRepresentativeType;
                args.Representative = CurrentRepresentative;
                args.Container = CurrentContainer;

                _viewHelper.SaveDataEntryArguments(args);
            }
            else
            {
                _resetAllFields = false;
            }
        }

        /// <summary>
        /// For a new entry without a process, the date is moved to today when the last interaction
        /// was on an earlier calendar day. A gap of a full day or more is caught by span.Days; a
        /// shorter gap across midnight is caught by comparing the date parts.
        /// </summary>
        public void CheckDateTime()
        {
            if ( _viewMode == ViewMode.CREATE)
            {
                DateTime lastTouchAction = _settingsHelper.GetLastTouchAction();
            
                if (_isProcessRunning == false 
                    && _currentProcess == null)
                {
                    Console.WriteLine("Last User Interaction :" + lastTouchAction.ToString("dd.MM.yyyy"));

                    TimeSpan span = DateTime.Now.Subtract(lastTouchAction);
                    int days = span.Days;

                    if (days > 0)
                    {//Last inseminate Day is One more
                        Console.WriteLine("Last User Interaction Timespan Diff-days:" + days);
                        _currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        if (_dataEntryInseminationView != null)
                        {
                            _dataEntryInseminationView.Date = _currentDate;
                        }
                    }
                    else if (days == 0)
                    {//Last inseminate Day was Today, but may have been 11:50 pm yesterday and now its already ne day!
                        // Example: last touch on the 14th at 23:50 and now the 15th at 00:10 gives
                        // Days 0 but dayDiff 1, so the date moves to today. Across a month or year
                        // end, monthDiff or yearDiff does the same.
                        int dayDiff = DateTime.Now.Day -lastTouchAction.Day;
                        int monthDiff = DateTime.Now.Month - lastTouchAction.Month;
                        int yearDiff = DateTime.Now.Year - lastTouchAction.Year;
                        if (yearDiff > 0 || monthDiff > 0 || (monthDiff == 0 && dayDiff > 0))
                        {
                            _currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                            if (_dataEntryInseminationView != null)
                            {
                                _dataEntryInseminationView.Date = _currentDate;
                            }
                        }
                    }
                }
            }
        }

    }
}
