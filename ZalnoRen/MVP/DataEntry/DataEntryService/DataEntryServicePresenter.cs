/*
 * Drives the screen for recording a farm service inside a process, moving data from the view and
 * several SQLite repositories into a Service record. The constructor looks up the nine
 * service-type codesets by name, preloads state from an existing service when one is passed, and
 * hooks InitializeView to the view's MyViewCreated event, which attaches the presenter and fills
 * the view through SetDefaultValues. A process must be started through OnStartProcess before
 * saving. OnSave then builds the record with ValidateServiceFields and its type-specific builders,
 * prices it, sends some types through the biological plausibility validator, and stores and logs
 * it. Screens opened from here drop the current view, and their callbacks take a fresh view from
 * SwitchView and subscribe again, while all entry state stays in the shared _current fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.AnimalsInspection;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Validation.BiologicalPlausibility;
using log4net;

namespace ZalnoRen.MVP.DataEntry.DataEntryService
{
    /// <summary>
    /// Works in three view modes. CREATE records a new service, UPDATE stores the edited data and
    /// gives the loaded original a KZ_STATUSBEWSATZ_STORNO status, and READ only displays. The mode
    /// decides the title, the disabled element group, the reset behaviour and which previous
    /// service is looked up for RU.
    /// </summary>
    public class DataEntryServicePresenter : IDataEntryServicePresenter

    {
        /// <summary>
        /// The view this presenter writes to. Navigation methods set it to null and later replace
        /// it with whatever SwitchView returns, so writes after navigation belong inside a
        /// MyViewCreated callback on the new view.
        /// </summary>
        private IDataEntryServiceView _dataEntryServiceView;

        /// <summary>
        /// Gets a non-null view only in SwitchToInsemination. SetDefaultRepresentative and
        /// CheckDateTime act on it only while it is set, and most navigation paths reset it to
        /// null.
        /// </summary>
        private IDataEntryInseminationView _dataEntryInseminationView;
        private IViewHelper _viewHelper;
        /// <summary>
        /// Re-entry guard: SearchFarmByNumberAndRegion returns at once while it is true.
        /// SetDefaultValues holds it true while it writes farm, animal and date values into the
        /// view, so those writes do not start a farm lookup through that method.
        /// </summary>
        private bool _searching;

        private Farm _currentFarm;
        private int _currentSequenceNumber;
        private string _currentProcessNumber;
        /// <summary>
        /// Decides whether OnProcessChanged stops or starts a process, and is passed to
        /// SwitchServicePanels. LoadProcessPropertiesToUi sets it directly, while
        /// RaiseRunningProcessChanged sets it only when the event has subscribers.
        /// </summary>
        private bool _isProcessRunning;
        private Process _currentProcess;
        private Codeset _currentServiceType;
        private Codeset _currentReason;
        /// <summary>
        /// Each presenter instance creates its own repository objects here; none are passed in, so
        /// these fields are the presenter's only route to stored farms, animals, processes,
        /// services, fees and codesets.
        /// </summary>
        private readonly RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
        private readonly IRepositoryCodesets _codesetRep = new RepositoryCodesetsPoolSqlite();
        private readonly RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite();
        private readonly RepositoryUsersSqlite _userRep = new RepositoryUsersSqlite();
        private readonly RepositoryServiceFeeSqlite _serviceFeeRep = new RepositoryServiceFeeSqlite();
        private readonly RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
        private readonly RepositoryDataEntryLogSqlite _dataEntryLogRep = new RepositoryDataEntryLogSqlite();
        private readonly IRepositoryProcess _processRep = new RepositoryProcessSqlite();
        private readonly RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private readonly SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// Starts at the current time but is replaced by the process date in
        /// LoadProcessPropertiesToUi, by OnDateSelected and by CheckDateTime. DateTime.MinValue
        /// counts as "no date" in ValidateInput and SetDefaultValues.
        /// </summary>
        private DateTime _currentDate = DateTime.Now;
        private string _currentRegionNumber = "";
        private int _currentAmount;
        private int _currentTime;
        /// <summary>
        /// Id passed into every new Service: -1 when no service was given to the constructor, the
        /// loaded service's Id otherwise.
        /// </summary>
        private int _currentId = -1;
        /// <summary>
        /// Filled by ValidateServiceFields, from DataEntryHelper in CREATE mode and from the loaded
        /// service otherwise. After a successful create, OnSave passes it to
        /// UpdateSequenceNumberOfBaseServices.
        /// </summary>
        private string _currentDataset = "";
        private Animal _currentAnimal;
        /// <summary>
        /// Copied into each built Service by the builders. OnSave assigns DatasetStatus again on
        /// the built service before storing it.
        /// </summary>
        private Codeset _currentDatasetStatus;
        private ViewMode _viewMode = ViewMode.CREATE;
        private Service _currentService;
        /// <summary>
        /// Holds the service built by the first OnSave call, so a later OnSave call with
        /// biologicalPlusibilityValidationsWereExecuted true can store it without rebuilding. It is
        /// cleared after each successful save.
        /// </summary>
        private Service _validatedServiceToSave = null;

        /// <summary>
        /// OnSave hands it this presenter and the built service. OnSave then reads the public
        /// ValidationOfBiologicalPlausibilityWasSuccessfull property to decide whether the held
        /// service may be stored.
        /// </summary>
        private BioPlausibilityValidator _bioPlausibilityValdator = null;

        private ILog _logger = log4net.LogManager.GetLogger("DataEntryServicePresenter");

        /// <summary>
        /// Set from outside or by SetDefaultRepresentative. Its PersonalNumber is copied into
        /// Service.Representative, and ResetRepresetativeFromLastInsemination may set it back to
        /// null after a save.
        /// </summary>
        public User CurrentRepresentative { get; set; }

        /// <summary>
        /// Copied into Service.RepresentationType. GetRepresentativeType and
        /// ResetRepresetativeFromLastInsemination take it from the last stored insemination of
        /// CurrentDate.
        /// </summary>
        public Codeset CurrentRepresentativeType { get; set; }
        /// <summary>
        /// Written by CalculateServiceFeeForCurrentService and read right after by
        /// ValidateServiceFields into Service.Fee. It holds -1 when the service type matches none
        /// of the priced groups.
        /// </summary>
        private decimal _currentFinalFee = 0;

        #region Services
        /// <summary>
        /// Service-type codesets fetched by name in the constructor. Any of them can be null when
        /// no codeset has that name, so every test against the current type checks for null first
        /// and compares by Id.
        /// </summary>
        private Codeset _kzDlTUTragend;
        private Codeset _kzDlTUNichtTragend;
        private Codeset _kzDlTUUnsicher;
        private Codeset _kzDlTUGesamt;
        private Codeset _kzDlFrAnzahl;
        private Codeset _kzDlUsAnzahl;
        private Codeset _kzDlRU;
        private Codeset _kzDlRUGesamt;
        private Codeset _kzTierNichtAngbunden;
        #endregion

        /// <summary>
        ///     Weiterleitung zur nächsten Ansicht abhängig vom aktuellen View-Status.
        /// </summary>
        public event Action BackToOverviewAction;


        public Service CurrentService
        {
            get { return _currentService; }
            set { _currentService = value; }
        }

        public DateTime CurrentDate
        {
            get { return _currentDate; }
            set { _currentDate = value; }
        }

        public Farm CurrentFarm
        {
            get { return _currentFarm; }
            set { _currentFarm = value; }
        }

        /// <summary>
        /// SwitchToInsemination hands this number and CurrentSequenceNumber to the insemination
        /// presenter. CreateNewProcess overwrites both fields by reference through
        /// DataEntryHelper.CreateNewProcessNumber.
        /// </summary>
        public string CurrentProcessNumber
        {
            get { return _currentProcessNumber; }
            set { _currentProcessNumber = value; }
        }

        public int CurrentSequenceNumber
        {
            get { return _currentSequenceNumber; }
            set { _currentSequenceNumber = value; }
        }

        /// <summary>
        /// The animal that TU and RU records refer to. SwitchToInsemination passes it on only when
        /// it is set.
        /// </summary>
        public Animal CurrentAnimal
        {
            get { return _currentAnimal; }
            set { _currentAnimal = value; }
        }

        public Codeset CurrentServiceType
        {
            get { return _currentServiceType; }
            set { _currentServiceType = value; }
        }

        /// <summary>
        /// Read by OnSave to decide whether a service that needs plausibility checking may be
        /// stored. It has a public setter, and OnSave resets it to false after each successful save
        /// so the next record is checked again.
        /// </summary>
        public bool ValidationOfBiologicalPlausibilityWasSuccessfull { get; set; }

        /// <summary>
        /// A non-null service is the record to show or edit. The READ and UPDATE branches of
        /// SetDefaultValues rely on it, and on its process having been found here.
        /// </summary>
        public DataEntryServicePresenter(IDataEntryServiceView view, IViewHelper viewManager, ViewMode viewMode, Service service)
        {
            _dataEntryServiceView = view;
            _viewHelper = viewManager;
            _viewMode = viewMode;
            _bioPlausibilityValdator = new BioPlausibilityValidator(_viewHelper);

            #region Initialize Service Codesets
            // Each lookup may return null. GetServicesAndShow lists only the codesets found, in
            // this same order.
            _kzDlTUTragend = _codesetRep.GetCodesetWithName("KZ_DL_TUTRAGEND");
            _kzDlTUNichtTragend = _codesetRep.GetCodesetWithName("KZ_DL_TUNICHTTRAGEND");
            _kzDlTUUnsicher = _codesetRep.GetCodesetWithName("KZ_DL_TUUNSICHER");
            _kzDlTUGesamt = _codesetRep.GetCodesetWithName("KZ_DL_TUGESAMT");
            _kzDlFrAnzahl = _codesetRep.GetCodesetWithName("KZ_DL_FRANZAHL");
            _kzDlUsAnzahl = _codesetRep.GetCodesetWithName("KZ_DL_USANZAHL");
            _kzDlRU = _codesetRep.GetCodesetWithName("KZ_DL_RU");
            _kzDlRUGesamt = _codesetRep.GetCodesetWithName("KZ_DL_RUGESAMT");
            _kzTierNichtAngbunden = _codesetRep.GetCodesetWithName("KZ_DL_TIERENICHTANGEBUNDEN");
            #endregion

            if (service != null)
            {
                _currentService = service;
                // The process must match both the service's process number and its date.
                _currentProcess = _processRep.GetProcessWithNumber(_currentService.ProcessNumber, _currentService.Date);
                _currentId = _currentService.Id;
                // The animal is searched by ear number within the service's farm. When none is
                // found but the ear number is not empty, a bare Animal carrying just that number
                // is created so the number can still be shown; an empty ear number leaves the
                // animal null.
                _currentAnimal = _animalRep.GetAnimalWithEarNumber(_currentService.EarNumber, _currentService.FarmNumber);

                if (_currentAnimal == null && _currentService.EarNumber != "")
                {
                    _currentAnimal = new Animal(_currentService.EarNumber);
                }

                // These values preselect the service type and reason lists and fill Amount and
                // Time when SetDefaultValues runs.
                _currentServiceType = _currentService.OrderNumberService;               
                _currentReason = _currentService.Reason;
                _currentAmount = _currentService.Amount;
                _currentTime = _currentService.TimeUnit;
            }
           
            // Zwingend: EventHandler an View binden
            _dataEntryServiceView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Runs on every InitializeView. It takes the region from settings, then the process (which
        /// can replace farm and date), then the representative, and only then fills the view from
        /// the current fields. The farm and date written below therefore come from the process when
        /// one exists.
        /// </summary>
        private void SetDefaultValues()
        {
            _currentRegionNumber = _settingsHelper.GetCurrentRegion();
            SearchForExisitingProcess();

            SetDefaultRepresentative();
            
            if (_dataEntryServiceView != null)
            {
                _searching = true;

                if (_currentFarm != null)
                {
                    // The stored farm number must hold at least eight characters: the first two go
                    // to the region field and the next six to the farm number, so "09123456" shows
                    // region "09" and number "123456".
                    _dataEntryServiceView.FarmRegion = _currentFarm.Number.Substring(0, 2);
                    _dataEntryServiceView.FarmNumber = _currentFarm.Number.Substring(2, 6);
                    _dataEntryServiceView.FarmName = _currentFarm.Name;
                }
                else
                {
                    _dataEntryServiceView.FarmRegion = _currentRegionNumber;
                    _dataEntryServiceView.FarmNumber = "";
                    _dataEntryServiceView.FarmName = "";
                }

                // Service types are loaded before the animal block because GetServicesAndShow may
                // set _currentServiceType to the first available type, which the RU test below
                // reads.
                GetServicesAndShow();
                GetReasonsAndShow();

                // Nicht vom letzen Tag weitermachen
                CheckDateTime();

                if (_currentAnimal != null)
                {
                    _dataEntryServiceView.AnimalName = _currentAnimal.Name;
                    _dataEntryServiceView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;
                    _dataEntryServiceView.AnimalNumber2 = _currentAnimal.FivePositionsEarNumber;

                    // Only the RU service type shows the animal's previous service. The
                    // null-conditional covers the case where no service codeset was found and
                    // _currentServiceType stayed null.
                    if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType?.Id)
                    {
                        ProveLastRUServiceForCurrentAnimal(_currentAnimal);    
                    }
                    
                }
                else
                {
                    _dataEntryServiceView.AnimalName = string.Empty;
                    _dataEntryServiceView.AnimalNumber1 = string.Empty;
                    _dataEntryServiceView.AnimalNumber2 = string.Empty;
                }

                // A MinValue date counts as unset, and the view shows the current time instead.
                _dataEntryServiceView.Date = _currentDate == DateTime.MinValue ? DateTime.Now : _currentDate;
                _dataEntryServiceView.Amount = _currentAmount;
                _dataEntryServiceView.Time = _currentTime;

                // Default title. READ and UPDATE overwrite it with the technician number and the
                // process number.
                _viewHelper.SetViewTitle("Erfassen");
                if (_viewMode == ViewMode.READ)
                {
                    // READ and UPDATE read _currentService and _currentProcess here; the
                    // constructor sets both from the passed service, so these modes need a service
                    // whose process was found.
                    _viewHelper.SetViewTitle("Ansehen " + _currentService.TechnicianNumber + "/" + _currentProcess.ProcessNumber);
                    // Element groups are view-defined indexes. Groups 0 and 1 follow the process
                    // state, group 3 is disabled in READ mode and group 2 in UPDATE mode.
                    _dataEntryServiceView.EnableViewElements(3, false);
                    _dataEntryServiceView.DatasetNumber = _currentService.Dataset;
                    _dataEntryServiceView.ShowDatasetNumber(true);
                }
                else if (_viewMode == ViewMode.UPDATE)
                {
                    _viewHelper.SetViewTitle("Bearbeiten " + _currentService.TechnicianNumber + "/" + _currentProcess.ProcessNumber);
                    _dataEntryServiceView.EnableViewElements(2, false);
                    _dataEntryServiceView.DatasetNumber = _currentService.Dataset;
                    _dataEntryServiceView.ShowDatasetNumber(true);
                }
                else
                {
                    _dataEntryServiceView.ShowDatasetNumber(false);
                }

                // Here a missing user or inseminator type only produces a message and a log line.
                // ValidateInput and ValidateServiceFields are where a missing user stops the work.
                var user = _settingsHelper.GetCurrentUser();
                if (user != null)
                {
                    _logger.InfoFormat("CurrentUser: Name" + user.Name + ", Number:" + user.PersonalNumber);
                    if (user.InseminatorType != null)
                    {
                        _logger.InfoFormat("CurrentUser.InseminatorType.Name:" + user.InseminatorType.Name + "value:" + user.InseminatorType.Value);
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

                // Cleared only after all view writes above have run.
                _searching = false;
            }
        }

        /// <summary>
        /// A process loaded by the constructor is kept; otherwise the repository's running process,
        /// if any, comes back through the out parameter. LoadProcessPropertiesToUi runs in both
        /// cases, so the element groups and the running state match the result even when there is
        /// no process.
        /// </summary>
        private void SearchForExisitingProcess()
        {
            //Suche nach bereits gestarteten Vorgang
            if (_currentProcess  == null)
            {
                _processRep.GetRunningProcess(out _currentProcess);    
            }
            
            LoadProcessPropertiesToUi();
        }

        private void LoadProcessPropertiesToUi()
        {
            if (_currentProcess != null)
            {
                // Process number, date and farm are taken from the process, so they replace any
                // farm or date chosen on the screen while a process is set.
                _currentProcessNumber = _currentProcess.ProcessNumber;
                _currentDate = _currentProcess.Date;
                _currentFarm = _farmRep.GetFarmWithFarmNumber(_currentProcess.FarmNumber);

                // Status true marks a running process: group 0 is enabled and group 1 disabled. A
                // stopped or missing process gives the reverse layout.
                if (_currentProcess.Status)
                {
                    _isProcessRunning = true;
                    _dataEntryServiceView.EnableViewElements(0, true);
                    _dataEntryServiceView.EnableViewElements(1, false);
                    RaiseRunningProcessChanged(ProcessRunning.Started);
                }
                else
                {
                    _isProcessRunning = false;
                    _dataEntryServiceView.EnableViewElements(0, false);
                    _dataEntryServiceView.EnableViewElements(1, true);
                    RaiseRunningProcessChanged(ProcessRunning.Stopped);
                }
            }
            else
            {
                _dataEntryServiceView.EnableViewElements(0, false);
                _dataEntryServiceView.EnableViewElements(1, true);
                RaiseRunningProcessChanged(ProcessRunning.Stopped);
            }
        }

        /// <summary>
        ///     Der EventHandler für die Überwachung der laufenden Vorgänge.
        /// </summary>
        public event Action<ProcessRunning> RunningProcessChanged;

        /// <summary>
        /// Sets _isProcessRunning and forwards the state, but both happen only when
        /// RunningProcessChanged has subscribers. LoadProcessPropertiesToUi needs the flag
        /// regardless, so it sets the flag itself.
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
        ///     Prüft ob die Eingabe valide ist.
        /// </summary>
        /// <returns>Wenn true</returns>
        private bool ValidateInput()
        {
            // Prüfen ob aktueller Betrieb vorhanden ist
            if (_currentFarm == null)
            {
                // Checks run in a fixed order and stop at the first failure: farm, date set, date
                // not in the future, logged-in user, then technician type or own farm. Each
                // failure shows its own message.
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageFarmNotSelected));
                return false;
            }

            // Datum prüfen
            if (DateTime.MinValue.Equals(_currentDate))
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageDateNoSelected));
                return false;
            }

            // Datum prüfen ob aktuelles Datum
            if (DateTime.Now.Date.Subtract(_currentDate).Days < 0)
            {
                // The test above subtracts the chosen date from today's midnight and takes whole
                // days, which truncate toward zero. A date later today gives 0 days and passes;
                // tomorrow at 00:00 gives -1 and is rejected.
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageDateNotBeInFuture));
                return false;
            }

            // Prüfen ob Landesbesamer angemeldet ist
            var user = _settingsHelper.GetCurrentUser();
            if (user == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));
                return false;
            }
            // Permission comes from the inseminator type through
            // DataEntryHelper.AllowedTechnicianType. Failing that, DataEntryHelper.IsOwnFarm must
            // accept the current farm for this user.
            var allow = false;
            allow = DataEntryHelper.AllowedTechnicianType(user.InseminatorType);
            if (!allow)
            {
                allow = DataEntryHelper.IsOwnFarm(user, CurrentFarm);
            }
            if (!allow)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageTechnicianIsEBB));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Produces a new process number and sequence number by reference, then builds a running
        /// Process for the current farm and date and stores it. The repository also receives the
        /// process by reference, so it can replace the object held in _currentProcess.
        /// </summary>
        private void CreateNewProcess()
        {
            DataEntryHelper.CreateNewProcessNumber(ref _currentProcessNumber, ref _currentSequenceNumber);
            _currentProcess = new Process(_currentProcessNumber, CurrentFarm.Number, _currentDate, true);
            // Lege einen neuen Vorgang an
            var procNumberCreated = _processRep.CreateNewProcess(ref _currentProcess, _currentProcessNumber);
            // Vorgangsnummer und Laufende Nummer wurden aktuallisiert

            if (!procNumberCreated)
            {
                // When creation fails, the screen switches to insemination entry and subscribers
                // are told the process is stopped.
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), "Vorgang kann nicht gestartet werden. Evtl. ein Vorgang mit aktueller Vorgangsnummer und Datum existiert bereits!");
                _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);
                RunningProcessChanged(ProcessRunning.Stopped);
                return;
            }

            // On success, groups 0 and 1 switch to the running layout before the visitor fee is
            // booked.
            _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageNewProcessWasStarted));
            _dataEntryServiceView.EnableViewElements(0, true);
            _dataEntryServiceView.EnableViewElements(1, false);

            // A visitor fee that cannot be stored is only logged. The process stays started, and
            // RaiseRunningProcessChanged still runs.
            if (!DataEntryHelper.CreateVisitorFee(_currentProcess, CurrentRepresentative, CurrentRepresentativeType , _currentFarm, CurrentDate, _viewHelper))
            {
                _logger.Info("Besuchergebühr konnte nicht gespeichert werden!");
            }
            
            RaiseRunningProcessChanged(ProcessRunning.Started);
        }

        /// <summary>
        /// Asks for confirmation, showing farm number and name. On Yes: the process is stopped in
        /// the repository, both views are released, subscribers get Stopped, and
        /// ManageProcessStopQuestions receives the process before _currentProcess is cleared, so
        /// that call must stay ahead of the clearing line. No leaves everything as it was.
        /// </summary>
        private void AskToReallyStopProcess()
        {
            _viewHelper.ShowDialogYesNo(
                       R.GetString(Resource.String.HeaderExclamation),
                       string.Format(R.GetString(Resource.String.MessageReallyStopProcess),
                                     _currentFarm.Number, _currentFarm.Name),
                                     R.GetString(Resource.String.ButtonTextYes),
                                     R.GetString(Resource.String.ButtonTextNo),
                       () =>
                       {
                           var onlyStop = _processRep.StopRunningProcessWithId(_currentProcess.Id);
                           _dataEntryServiceView.EnableViewElements(0, false);
                           _dataEntryServiceView.EnableViewElements(1, true);
                           _dataEntryInseminationView = null;
                           _dataEntryServiceView = null;
                           RunningProcessChanged(ProcessRunning.Stopped);
                           DataEntryHelper.ManageProcessStopQuestions(_currentProcess, _viewHelper);
                           _currentProcess = null;
                       }, () => { /* Do Nothing */ });
        }

        /// <summary>
        /// Opens the animal details screen in CREATE mode with an animal prefilled for the farm.
        /// Saving there returns to this screen with the new animal; cancelling returns with no
        /// animal.
        /// </summary>
        private void CreateNewAnimal(Farm CurrentFarm, string fiveFigureEarNumber)
        {
            var animalLkz = _codesetRep.GetCodesetWithGroupAndValue("KZ_LKZ", "DE");
            // The provisional seven-position number is the country codeset's special value, then
            // seven zeros, then the five-position number from the view. With special value S and
            // view number 12345 it reads S000000012345.
            var sevenFigureEarNumberWithoutControlNumber = animalLkz.SpecialValue + "0000000" + _dataEntryServiceView.AnimalNumber2;
            var animalDetails = new AnimalDetailsPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalDetails, false) as IAnimalDetailsView, _viewHelper, ViewMode.CREATE, false);
            animalDetails.CurrentAnimal = new Animal(CurrentFarm, sevenFigureEarNumberWithoutControlNumber, animalLkz, string.Empty, string.Empty, "10", string.Empty, string.Empty, null, null);
            animalDetails.CurrentAnimal.BicNumberOfFather = "10";
            animalDetails.AnimalDetailsAction += animal =>
            {
                // The view is recreated and InitializeView runs first. The animal from the details
                // screen is applied afterwards, so it replaces whatever SetDefaultValues wrote for
                // the previous animal.
                _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                _dataEntryServiceView.MyViewCreated += () => {
                    InitializeView();
                    _currentAnimal = animal;
                    if (_currentAnimal != null)
                    {
                        _dataEntryServiceView.AnimalName = _currentAnimal.Name;
                        _dataEntryServiceView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;
                        _dataEntryServiceView.AnimalNumber2 = _currentAnimal.FivePositionsEarNumber;

                        if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
                        {
                            ProveLastRUServiceForCurrentAnimal(_currentAnimal);
                        }
                        
                    }
                    else
                    {
                        _currentAnimal = null;
                        _dataEntryServiceView.AnimalName = string.Empty;
                        _dataEntryServiceView.AnimalNumber1 = string.Empty;
                        _dataEntryServiceView.AnimalNumber2 = string.Empty;
                    }
                };
            };
            // Cancelling still reinitialises the screen, but clears the animal and its three view
            // fields.
            animalDetails.AnimalDetailsCanceled += () =>
            {
                _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                _dataEntryServiceView.MyViewCreated += () => {
                    InitializeView();
                    _currentAnimal = null;
                    _dataEntryServiceView.AnimalName = string.Empty;
                    _dataEntryServiceView.AnimalNumber1 = string.Empty;
                    _dataEntryServiceView.AnimalNumber2 = string.Empty; 
                };
            };
        }

        /// <summary>
        /// Holt die Dienstleistungen aus der Datenbank und zeigt sie an.
        /// </summary>
        private void GetServicesAndShow()
        {
            #region Codesets in Liste laden falls sie existieren!
            // The list order fixes the order shown in the view. Codesets that were not found are
            // left out.
            var codesetList = new List<Codeset>();

            if (_kzDlTUTragend != null)
            {
                codesetList.Add(_kzDlTUTragend);
            }

            if (_kzDlTUNichtTragend != null)
            {
                codesetList.Add(_kzDlTUNichtTragend);
            }

            if (_kzDlTUUnsicher != null)
            {
                codesetList.Add(_kzDlTUUnsicher);
            }

            if (_kzDlTUGesamt != null)
            {
                codesetList.Add(_kzDlTUGesamt);
            }

            if (_kzDlFrAnzahl != null)
            {
                codesetList.Add(_kzDlFrAnzahl);
            }

            if (_kzDlUsAnzahl != null)
            {
                codesetList.Add(_kzDlUsAnzahl);
            }

            if (_kzDlRU != null)
            {
                codesetList.Add(_kzDlRU);
            }

            if (_kzDlRUGesamt != null)
            {
                codesetList.Add(_kzDlRUGesamt);
            }

            if (_kzTierNichtAngbunden != null)
            {
                codesetList.Add(_kzTierNichtAngbunden);
            }

            #endregion

            var serviceRepresentations = new List<KeyValuePair<int, string[]>>();
            int selectedIndex = 0;

            // With no chosen type, the first available one becomes current. When no codeset was
            // found, the list stays empty, the loop does not run, and the view gets an empty list
            // with index 0.
            if (_currentServiceType == null && codesetList.Count > 0)
            {
                _currentServiceType = codesetList[0];
            }

            foreach (var cs in codesetList)
            {
                serviceRepresentations.Add(new KeyValuePair<int, string[]>(cs.Id, new[] { cs.Description }));
                // Matching is by Name. The index stays 0 when the current type is not in the list,
                // so the view preselects the first entry while _currentServiceType keeps its own
                // value.
                if (_currentServiceType.Name == cs.Name)
                {
                    selectedIndex = serviceRepresentations.Count - 1;
                }
            }

            _dataEntryServiceView.ShowServices(serviceRepresentations, selectedIndex);
        }

        private void GetReasonsAndShow()
        {
            // Reasons come from codeset group KZ_GRUNDRU. With none found, nothing is sent to the
            // view and _currentReason is left unchanged.
            var codesetsWithReasons = _codesetRep.GetCodesetsWithGroup("KZ_GRUNDRU");
            var reasonRepresentations = new List<KeyValuePair<int, string[]>>();
            int selectedIndex = 0;
            if (codesetsWithReasons.Count > 0)
            {
                if (_currentReason == null)
                {
                    // The first reason of the group becomes the default when none is chosen. An
                    // existing reason is matched by Name for the preselection.
                    _currentReason = codesetsWithReasons[0];
                }

                foreach (var rs in codesetsWithReasons)
                {
                    reasonRepresentations.Add(new KeyValuePair<int, string[]>(rs.Id, new[] { rs.Description }));

                    if (_currentReason.Name == rs.Name)
                    {
                        selectedIndex = reasonRepresentations.Count - 1;
                    }
                }

                _dataEntryServiceView.ShowReasons(reasonRepresentations, selectedIndex);
            }
        }
        /// <summary>
        /// Exposes the current view, which is null between navigation steps.
        /// </summary>
        public object GUI
        {
            get { return _dataEntryServiceView; }
        }

        /// <summary>
        ///     Methode wird vom Start mit dem EventHandler View.ViewCreated aufgerufen.
        /// </summary>
        public void InitializeView()
        {
            // onAttach hands this presenter to the view before any value is written to it.
            _dataEntryServiceView.onAttach(this);
            SetDefaultValues();
        }

        public void OnDateSelected(DateTime date)
        {
            // The comparison uses the full current time, so even a later hour of today is replaced
            // by now. ValidateInput applies a looser whole-day test.
            if (date > DateTime.Now)
            {
                _viewHelper.ShowDialogMessage("Warnung", "Das Datum darf nicht in der Zukunft liegen!");
                _currentDate = DateTime.Now;
                _dataEntryServiceView.Date = DateTime.Now;
            }
            else
            {
                _currentDate = date;
                _dataEntryServiceView.Date = date;
            }
        }

        public void OnSearchFarm()
        {
            // The old view is detached from InitializeView and dropped before switching, so it no
            // longer runs this presenter's setup.
            _dataEntryServiceView.MyViewCreated -= InitializeView;
            _dataEntryServiceView = null;
            // Zeige den Betrieb    
            var farmSelection = new Selection.FarmSelection.FarmSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false) as Selection.FarmSelection.IFarmSelectionView, _viewHelper, _currentRegionNumber, false);
            // An id of 0 or less, or an id not found, keeps the previous farm. The chosen farm is
            // set before InitializeView, but while a process is set SetDefaultValues replaces it
            // with the process's farm.
            farmSelection.FarmSelectedAction += farmId =>
            {
                _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                _dataEntryServiceView.MyViewCreated += () => {
                    if (farmId > 0)
                    {
                        var ccFarm = _farmRep.GetFarmWithId(farmId);
                        if (ccFarm != null)
                        {
                            DataEntryHelper.ValidateCodesetsOfSelectedFarm(ccFarm, _viewHelper);
                            _currentFarm = ccFarm;
                        }
                    }
                    InitializeView();
                };
            };
            // Cancelling rebuilds this screen with the unchanged state.
            farmSelection.FarmSelectionCanceled += () =>
            {
                _dataEntryServiceView = null;
                _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                _dataEntryServiceView.MyViewCreated += InitializeView;
            };
        }

        /// <summary>
        /// Keeps the region typed into the view; OnSearchFarm and SearchFarmByNumberAndRegion use
        /// it.
        /// </summary>
        public void OnRegionOfFarmChanged()
        {
            if (_dataEntryServiceView != null)
            {
                _currentRegionNumber = _dataEntryServiceView.FarmRegion;
            }
        }

        /// <summary>
        /// A lookup runs only when the farm number has six characters, and it also needs a
        /// two-character region: "123456" with region "9" finds nothing and shows the not-present
        /// warning. A farm number of any other length leaves the farm unchanged and shows no
        /// message.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;

                if (_dataEntryServiceView != null)
                {
                    string farmNumber = _dataEntryServiceView.FarmNumber;
                    _currentRegionNumber = _dataEntryServiceView.FarmRegion;

                    if (farmNumber.Length == 6)
                    {
                        Farm ccFarm = null;
                        if (_currentRegionNumber.Length == 2)
                        {
                            ccFarm = _farmRep.GetFarmWithNumberAndRegion(farmNumber, _currentRegionNumber);
                        }
                        //Weiter machen wenn, Betrieb gefunden
                        if (ccFarm != null)
                        {
                            // ValidateCodesetsOfSelectedFarm runs before the farm becomes current
                            // and its name is shown.
                            DataEntryHelper.ValidateCodesetsOfSelectedFarm(ccFarm, _viewHelper);
                            _currentFarm = ccFarm;
                            _dataEntryServiceView.FarmName = _currentFarm.Name;
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotPresent));
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Collects notes about the farm's IsMemberOfMlp and UseTestBulls codesets and its deleted
        /// status into one message, shown only when at least one note applies. Each codeset is
        /// looked up again by group and value, and a missing one gives the matching unknown-entry
        /// text instead of the value check.
        /// </summary>
        private void ShowFarmInformation(Farm farm)
        {
            var message = string.Empty;

            var mlpCodeset = _codesetRep.GetCodesetWithGroupAndValue(farm.IsMemberOfMlp.Group, farm.IsMemberOfMlp.Value);
            var tbeCodeset = _codesetRep.GetCodesetWithGroupAndValue(farm.UseTestBulls.Group, farm.UseTestBulls.Value);

            if (mlpCodeset == null)
            {
                // Notes are separated by CRLF. The deleted-status text is appended last, without a
                // line break.
                message += R.GetString(Resource.String.MessageFarmUnknownMLPEntry) + "\r\n";
            }
            else if (farm.IsMemberOfMlp.Name == "KZ_MITGLIEDMLP_NEIN")
            {
                message += R.GetString(Resource.String.MessageFarmNoMLP) + "\r\n";
            }

            if (tbeCodeset == null)
            {
                message += R.GetString(Resource.String.MessageFarmUnknownTBEEntry) + "\r\n";
            }
            else if (farm.UseTestBulls.Name == "KZ_TESTBULLENEINSATZ_NEIN")
            {
                message += R.GetString(Resource.String.MessageFarmNoTBE) + "\r\n";
            }
            else if (farm.UseTestBulls.Name == "KZ_TESTBULLENEINSATZ_ROTBUNT")
            {
                message += R.GetString(Resource.String.MessageFarmRotbuntTBE) + "\r\n";
            }

            if (farm.Status.Name == "KZ_BETRIEBSSTATUS_GELOESCHT")
            {
                message += R.GetString(Resource.String.MessageFarmDeleted);
            }

            if (message != string.Empty)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExclamation), message);
            }
        }

        /// <summary>
        /// A single toggle: a running process is stopped, otherwise a process is started.
        /// </summary>
        public void OnProcessChanged()
        {
            if (_isProcessRunning)
            {
                OnStopProcess();
            }
            else
            {
                OnStartProcess();
            }
        }

        /// <summary>
        ///     Start des Vorgangs.
        /// </summary>
        public void OnStartProcess()
        {
            // Starts only after ValidateInput passes and only when no process is set. With a
            // process already present, the call has no effect.
            if (ValidateInput())
            {
                // Wenn kein vorhandener Laufender Vorgang vorhanden ist, prüfe ob ein alter startbarer Vorgang vorhanden ist
                if (_currentProcess == null)
                {
                    // An older process for this date and farm is offered for reuse in two
                    // questions. Yes then Yes restarts it; No at either question creates a new
                    // process instead.
                    var oldProcess = DataEntryHelper.ProveIfProcessOldProcessExisiting(_currentDate, _currentFarm);
                    if (oldProcess != null)
                    {
                        _viewHelper.ShowDialogYesNo(
                            R.GetString(Resource.String.HeaderInfo),
                            String.Format(R.GetString(Resource.String.MessageOldProcessFound), _currentDate.ToString("dd.MM.yyyy"), _currentFarm.Number, _currentFarm.Name),   
                                          R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                     () =>
                                     {
                                         _viewHelper.ShowDialogYesNo(
                                             R.GetString(Resource.String.HeaderWarning),
                                             R.GetString(Resource.String.MessageAskUserToStartOldProcess),
                                             R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                             () =>
                                             {
                                                 if (_processRep.StartProcessWithId(oldProcess.Id))
                                                 {
                                                     // Status is set locally so LoadProcessPropertiesToUi
                                                     // takes the running branch and enables the running
                                                     // layout. A failed restart only shows an error, and
                                                     // no process is set.
                                                     oldProcess.Status = true;
                                                     _currentProcess = oldProcess;
                                                     LoadProcessPropertiesToUi();
                                                     _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageOldProcessWasStarted));
                                                 }
                                                 else
                                                 {
                                                     _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageCantStartOldProcess));
                                                 }
                                             },
                                             () =>
                                             {
                                                 CreateNewProcess();
                                             });
                                     },
                                     () =>
                                     {
                                         CreateNewProcess();
                                     });
                    }
                    else
                    {
                        CreateNewProcess();
                    }
                }
            }
        }

        /// <summary>
        ///     Stopp des Vorgangs.
        /// </summary>
        public void OnStopProcess()
        {
            //Anhalten eines Vorgangs abfangen, falls eine nicht gültiges UI vorliegt!
            if (_dataEntryServiceView.AnimalNumber2.Length == 5)
            {
                // A full five-character number in the animal field means entry is under way. The
                // user first confirms discarding it, and then AskToReallyStopProcess asks about
                // stopping; otherwise only the stop question appears.
                _viewHelper.ShowDialogYesNo(
                    R.GetString(Resource.String.HeaderExclamation),
                    R.GetString(Resource.String.MessageReallyDiscardProcess),
                    R.GetString(Resource.String.ButtonTextYes),
                    R.GetString(Resource.String.ButtonTextNo), () =>
                    {
                        AskToReallyStopProcess();
                    }, () => { });
                return;
            }

            AskToReallyStopProcess();
        }


        /// <summary>
        /// Needs a current farm; without one, only a warning is shown. Both callbacks of the
        /// selection screen rebuild this screen and subscribe to the new view.
        /// </summary>
        public void OnSearchAnimal()
        {
            if (CurrentFarm != null)
            {
                var selectionPresenter = new Selection.AnimalSelection.AnimalSelectionPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalSelection, false) as Selection.AnimalSelection.IAnimalSelectionView, _viewHelper, CurrentFarm);

                selectionPresenter.AnimalSelectedAction += animalId =>
                {
                    _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;

                    _dataEntryServiceView.MyViewCreated += () =>
                    {
                        // The selected animal is set, and for RU its previous service is written
                        // to the view before InitializeView. SetDefaultValues then writes the
                        // animal's fields and repeats the RU lookup.
                        var animal = _animalRep.GetAnimalWithId(animalId);

                        if (animal != null)
                        {
                            _currentAnimal = animal;

                            if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
                            {
                                ProveLastRUServiceForCurrentAnimal(_currentAnimal);
                            }

                        }
                        else
                        {
                            _currentAnimal = null;
                            _dataEntryServiceView.AnimalName = string.Empty;
                            _dataEntryServiceView.AnimalNumber1 = string.Empty;
                            _dataEntryServiceView.AnimalNumber2 = string.Empty;
                        }

                        InitializeView();
                    };

                };
                selectionPresenter.AnimalSelectionCanceled += () =>
                {

                    _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                    _dataEntryServiceView.MyViewCreated += InitializeView;
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
        }

        /// <summary>
        /// Compares the typed five-position number with each animal of the current farm using
        /// string.Compare, then branches on the number of matches. No match asks whether to create
        /// an animal, several matches open a selection, and exactly one is taken directly.
        /// </summary>
        public void SearchAnimalByFivePositionsEarNumber()
        {
            if (_currentFarm != null)
            {
                var earNumber = _dataEntryServiceView.AnimalNumber2;
                var animals = _animalRep.GetAnimalsForCurrentFarm(_currentFarm).Where(v => string.Compare(v.FivePositionsEarNumber, earNumber) == 0).ToList();

                if (animals == null || animals.Count() == 0)
                {
                    _viewHelper.ShowDialogYesNo(
                        R.GetString(Resource.String.HeaderExclamation),
                        R.GetString(Resource.String.MessageCreateNewAnimalBecauseNotFound),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        () =>
                        {
                            // Yes opens CreateNewAnimal with the typed number; No clears the
                            // animal and all its fields.
                            CreateNewAnimal(_currentFarm, _dataEntryServiceView.AnimalNumber2);
                        },
                        () =>
                        {
                            _currentAnimal = null;
                            _dataEntryServiceView.AnimalName = string.Empty;
                            _dataEntryServiceView.AnimalNumber1 = string.Empty;
                            _dataEntryServiceView.AnimalNumber2 = string.Empty;
                        });
                }
                else if (animals != null && animals.Count() > 1)
                {
                    // Auswahl des entsprechenden Tieres bei mehreren Tieren
                    int selectedIndex = 0;
                    // selectedIndex is captured by both lambdas. The Action<int> updates it as the
                    // user picks an ear number, and the confirm action reads it; it stays 0 if
                    // nothing is picked.
                    _viewHelper.ShowDialogSelection(R.GetString(Resource.String.MessageSelectEarNumber), animals.Select(v => v.EarNumber).ToArray(), selectedIndex,
                        () =>
                        {
                            if (animals != null && animals.Count > 0)
                            {
                                // AnimalNumber2 is left as typed, since every match shares that
                                // five-position number.
                                _currentAnimal = animals[selectedIndex];
                                _dataEntryServiceView.AnimalName = _currentAnimal.Name;
                                _dataEntryServiceView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;

                                if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
                                {
                                    ProveLastRUServiceForCurrentAnimal(_currentAnimal);
                                }
                            }
                        },
                        new Action<int>((e) => { selectedIndex = e; }));
                }
                else if (animals != null && animals.Count > 0)
                {
                    _currentAnimal = animals[0];
                    _dataEntryServiceView.AnimalName = _currentAnimal.Name;
                    _dataEntryServiceView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;

                    if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
                    {
                        ProveLastRUServiceForCurrentAnimal(_currentAnimal);
                    }
                }
                
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }

        }

        /// <summary>
        /// Hands the farm and both representative fields to the inspection presenter. Only its
        /// SelectionCancel is handled here, rebuilding the view with a plain InitializeView.
        /// </summary>
        public void OnShowAnimalsInspection()
        {
            if (CurrentFarm != null)
            {
                var presenter = new AnimalsInspection.AnimalsInspectionPresenter(_viewHelper.SwitchView(ViewDefinitions.AnimalsInspection, false) as IAnimalsInspectionView, _viewHelper, CurrentFarm);
                presenter.CurrentRepresentativeType = CurrentRepresentativeType;
                presenter.CurrentRepresentative = CurrentRepresentative;
                presenter.SelectionCancel += () =>
                {
                    _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
                    _dataEntryServiceView.MyViewCreated += InitializeView;
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
        }

        ///     <summary>
        /// Auswahl der Dienstleistung anstoßen de Oberfläsche anzupassen.
        ///     </summary>
        /// <param name="codesetId">Index des Codesets</param>
        public void OnServiceSelected(int codesetId)
        {
            // The type is fetched again by id, and the view switches its panels for that type and
            // the running state before any animal data is touched.
            _currentServiceType = _codesetRep.GetCodesetWithId(codesetId);
            _dataEntryServiceView.SwitchServicePanels(_currentServiceType.Name, _isProcessRunning);
                        
            // Choosing RU shows the current animal's previous service, or a warning when no animal
            // is selected.
            if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
            {
                ProveLastRUServiceForCurrentAnimal(_currentAnimal);
            }

            // The builders for these five types store no ear number, so selecting one clears the
            // animal, its fields and the last reason.
            if ((_kzDlTUGesamt != null && _kzDlTUGesamt.Id == _currentServiceType.Id) || (_kzDlFrAnzahl != null && _kzDlFrAnzahl.Id == _currentServiceType.Id) || (_kzDlUsAnzahl != null && _kzDlUsAnzahl.Id == _currentServiceType.Id)
                || (_kzDlRUGesamt != null && _kzDlRUGesamt.Id == _currentServiceType.Id) || (_kzTierNichtAngbunden != null && _kzTierNichtAngbunden.Id == _currentServiceType.Id))
            {
                _currentAnimal = null;
                _dataEntryServiceView.AnimalName = string.Empty;
                _dataEntryServiceView.AnimalNumber1 = string.Empty;
                _dataEntryServiceView.AnimalNumber2 = string.Empty;
                _dataEntryServiceView.LastReason = string.Empty;                    
            }
         
        }

        /// <summary>
        /// The parameter shadows the field of the same name. CREATE shows the last service of this
        /// type for the animal; UPDATE and READ ask GetPenaltimateServiceForAnimal instead. A
        /// missing animal gives a warning and resets the panels, and when no service is found the
        /// Last fields keep their values.
        /// </summary>
        private void ProveLastRUServiceForCurrentAnimal(Animal _currentAnimal)
        {
            if(_viewMode == ViewMode.CREATE)
            {
                if(_currentAnimal == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                    _dataEntryServiceView.SwitchServicePanels(_currentServiceType.Name, _isProcessRunning);
                    return;
                }

                var service = _serviceRep.GetLastServiceForAnimal(_currentAnimal, _currentServiceType.Id);
                if (service != null)
                {
                    _dataEntryServiceView.LastDate = service.Date;
                    _dataEntryServiceView.LastService = service.OrderNumberService.Description;
                    _dataEntryServiceView.LastReason = service.Reason != null ? service.Reason.Description : string.Empty;
                }
            }
            else if (_viewMode == ViewMode.UPDATE || _viewMode == ViewMode.READ)
            {
                if (_currentAnimal == null)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                    _dataEntryServiceView.SwitchServicePanels(_currentServiceType.Name, _isProcessRunning);
                    return;
                }

                var service = _serviceRep.GetPenaltimateServiceForAnimal(_currentAnimal, _currentServiceType.Id);
                if (service != null)
                {
                    _dataEntryServiceView.LastDate = service.Date;
                    _dataEntryServiceView.LastService = service.OrderNumberService.Description;
                    _dataEntryServiceView.LastReason = service.Reason != null ? service.Reason.Description : string.Empty;
                }
            }
        }

        /// <summary>
        /// Caches the reason picked in the view. The RU builder reads only this cached codeset.
        /// </summary>
        public void OnReasonSelected(int codesetId)
        {
            _currentReason = _codesetRep.GetCodesetWithId(codesetId);
        }

        /// <summary>
        /// Reads the amount back from the view, as OnTimeSelected does for the time. Builders and
        /// fee calculation use only these cached values, never the view.
        /// </summary>
        public void OnAmountSelected()
        {
            _currentAmount = _dataEntryServiceView.Amount;
        }

        public void OnTimeSelected()
        {
            _currentTime = _dataEntryServiceView.Time;
        }

        /// <summary>
        /// For types TUTragend, TUNichtTragend, TUUnsicher and RU, the first call with the flag
        /// false builds the service, holds it in _validatedServiceToSave, hands it to the validator
        /// and stores nothing. A later call with the flag true stores the held service only if
        /// ValidationOfBiologicalPlausibilityWasSuccessfull is true. Other types are stored in the
        /// first call.
        /// </summary>
        public void OnSave(bool biologicalPlusibilityValidationsWereExecuted = false)
        {
            Service service = null;
            var save = true;

            // For PROGRAMMART_TIERARZT no service is built in this call, so only a service already
            // held in _validatedServiceToSave can be stored.
            var role = _settingsHelper.GetRoleForCurrentUserSession();

            switch (_viewMode)
            {
                case ViewMode.CREATE:
                    // Equivalent to: validation has not run yet, or it ran and succeeded. A run
                    // that failed skips the whole create branch.
                    if (!biologicalPlusibilityValidationsWereExecuted || (biologicalPlusibilityValidationsWereExecuted && ValidationOfBiologicalPlausibilityWasSuccessfull))
                    {
                        if (role != UserRole.PROGRAMMART_TIERARZT && !biologicalPlusibilityValidationsWereExecuted)
                        {
                            ValidateServiceFields(out service);
                            _validatedServiceToSave = service;

                            if ((_kzDlTUTragend != null && _kzDlTUTragend.Id == _currentServiceType.Id) || (_kzDlTUNichtTragend != null && _kzDlTUNichtTragend.Id == _currentServiceType.Id) || (_kzDlTUUnsicher != null && _kzDlTUUnsicher.Id == _currentServiceType.Id) || (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id))
                            {
                                // Postpones storing to the call after validation. The validator is
                                // skipped when the success flag is already true.
                                save = false;

                                if (!ValidationOfBiologicalPlausibilityWasSuccessfull)
                                {
                                    _bioPlausibilityValdator.ProveCurrentService(this, service);
                                }

                            }
                        }

                        // Trace: a first call for RU with the success flag false gives save false,
                        // so nothing is stored. A later call with true and the flag true leaves
                        // save true and stores the held service. A KZ_DL_TUGESAMT type in the
                        // first call keeps save true and is stored at once if its builder produced
                        // a service.
                        if ((!save && ValidationOfBiologicalPlausibilityWasSuccessfull && _validatedServiceToSave != null) || ((save && _validatedServiceToSave != null)))
                        {
                            // New records get KZ_STATUSBEWSATZ_NEU_UNBEKANNT and Send false,
                            // replacing the status the builder copied.
                            _validatedServiceToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                            _validatedServiceToSave.Send = false;
                            var isSaved = _serviceRep.SaveNewService(_validatedServiceToSave);

                            if (isSaved)
                            {
                                // After a successful save, the log entry is written and the
                                // plausibility state is cleared so the next record is validated
                                // anew. The base-service sequence number is then updated for this
                                // dataset, and the screen is reset with the process kept.
                                _dataEntryLogRep.InsertServiceLogEntry(_validatedServiceToSave);

                                ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                _validatedServiceToSave = null;

                                _logger.InfoFormat("Update Dataset:" + _currentDataset);
                                _settingsHelper.UpdateSequenceNumberOfBaseServices(_currentDataset);
                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSaveServiceSuccess));
                                ResetAfterSave();
                            }
                            else
                            {
                                // On failure, _validatedServiceToSave and the success flag keep
                                // their values.
                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.ErrorMessageCantSaveService));
                            }
                        }
                    }
                    
                    break;
                case ViewMode.READ:
                    // READ mode has nothing to store; OnReset calls BackToOverviewAction in this
                    // mode.
                    OnReset();
                    break;
                case ViewMode.UPDATE:
                    // A validation that ran and failed blocks the save. Otherwise the same build
                    // and plausibility steps as in CREATE follow.
                    if (biologicalPlusibilityValidationsWereExecuted && !ValidationOfBiologicalPlausibilityWasSuccessfull)
                    {
                        save = false;
                    }
                    if (role != UserRole.PROGRAMMART_TIERARZT && !biologicalPlusibilityValidationsWereExecuted)
                    {
                        ValidateServiceFields(out service);
                        _validatedServiceToSave = service;

                        if ((_kzDlTUTragend != null && _kzDlTUTragend.Id == _currentServiceType.Id) || (_kzDlTUNichtTragend != null && _kzDlTUNichtTragend.Id == _currentServiceType.Id) || (_kzDlTUUnsicher != null && _kzDlTUUnsicher.Id == _currentServiceType.Id) || (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id))
                        {
                            save = false;

                            if (!ValidationOfBiologicalPlausibilityWasSuccessfull)
                            {
                                _bioPlausibilityValdator.ProveCurrentService(this, service);
                            }

                        }

                    }

                    // The edited data is stored through SaveNewService, and only afterwards is the
                    // loaded original given a KZ_STATUSBEWSATZ_STORNO status through
                    // UpdateExisitingService.
                    if ((!save && ValidationOfBiologicalPlausibilityWasSuccessfull && _validatedServiceToSave != null) || ((save && _validatedServiceToSave != null)))
                    {
                        // Wenn der Datensatz gesendet wurde
                        bool wasSent = _currentService.Send;

                        // oder
                        // Wenn der Datensatz nicht gesendet wurde und pürft ob der Datensatz Status = KZ_STATUSBEWSATZ_NEU_BEKANNT ist
                        Codeset status = _currentService.DatasetStatus;
                        
                        // Status rule: an original that was sent, or is unsent but already
                        // KZ_STATUSBEWSATZ_NEU_BEKANNT, makes the new record NEU_BEKANNT and the
                        // original STORNO_BEKANNT. Any other original gives NEU_UNBEKANNT and
                        // STORNO_UNBEKANNT; for example, an unsent NEU_UNBEKANNT original yields
                        // NEU_UNBEKANNT and STORNO_UNBEKANNT. Statuses are compared by Name.
                        if (wasSent || (!wasSent && status.Name == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name))
                        {
                            _validatedServiceToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");                            
                        }
                        else
                        {
                            _validatedServiceToSave.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");                            
                        }

                        _validatedServiceToSave.Send = false;
                        var isSaved = _serviceRep.SaveNewService(_validatedServiceToSave);

                        if (isSaved)
                        {
                            _dataEntryLogRep.InsertServiceLogEntry(_validatedServiceToSave);

                            ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                            _validatedServiceToSave = null;
                            _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSaveServiceSuccess));

                            // Repeats the test above using wasSent and status, which were read
                            // from the original before anything was saved.
                            if (wasSent || (!wasSent && status.Name == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name))
                            {
                                _currentService.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_BEKANNT");                                
                            }
                            else
                            {
                                _currentService.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_UNBEKANNT");
                            }

                            _currentService.Send = false;
                            // Both records end with Send false. The overview is reached only when
                            // this update succeeds.
                            var saved = _serviceRep.UpdateExisitingService(_currentService);

                            if (saved)
                            {
                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageUpdateServiceSuccess));
                                if (BackToOverviewAction != null) BackToOverviewAction();
                            }
                            else
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantUpdateService));
                            }

                            // The original's log entry is written whether or not its update
                            // succeeded.
                            _dataEntryLogRep.InsertServiceLogEntry(_currentService);
                        }
                        else
                        {
                            _viewHelper.ShowToastMessage(R.GetString(Resource.String.ErrorMessageCantSaveService));
                        }

                    }

                    break;
            }
        }

        /// <summary>
        /// Adopts the representation type of the last insemination on CurrentDate for
        /// CurrentRepresentative. This needs that record's representative number to have four
        /// characters after trimming and to equal the current representative's personal number, for
        /// example "1234" and "1234". Otherwise the type stays unchanged.
        /// </summary>
        private void GetRepresentativeType()
        {
            var inseminationDateAndRepresentative = _inseminationRep.GetLastInseminationWithDateAndRepresentative(CurrentDate, CurrentRepresentative);

            if (inseminationDateAndRepresentative != null)
            {
                if (inseminationDateAndRepresentative.Representative.Trim().Length == 4 && CurrentRepresentative != null)
                {
                    if (inseminationDateAndRepresentative.Representative == CurrentRepresentative?.PersonalNumber)
                    {
                        if (inseminationDateAndRepresentative.RepresentationType != null)
                        {
                            CurrentRepresentativeType = inseminationDateAndRepresentative.RepresentationType;
                        }
                    }
                }
            }                
        }

        /// <summary>
        /// Acts only while an insemination view is set. An existing representative just gets its
        /// type refreshed. In CREATE mode with no representative, a farm whose regular technician
        /// is not the logged-in user makes that technician the representative.
        /// </summary>
        private void SetDefaultRepresentative()
        {
            if (_dataEntryInseminationView != null)
            {
                if (CurrentRepresentative != null)
                {
                    GetRepresentativeType();                    
                }
                else if (CurrentFarm != null && _viewMode == ViewMode.CREATE && _settingsHelper.GetCurrentUser().PersonalNumber != CurrentFarm.RegularTechnician.PersonalNumber)
                {
                    CurrentRepresentative = CurrentFarm.RegularTechnician;
                    GetRepresentativeType();
                }
            }
        }

        /// <summary>
        /// Looks at the last insemination on CurrentDate. When its representative number has four
        /// characters and names a different user than CurrentRepresentative, the representative is
        /// cleared; any representation type on that record is adopted even then. No record, or a
        /// number of another length, leaves both fields unchanged.
        /// </summary>
        private void ResetRepresetativeFromLastInsemination()
        {
            var repForSelectedDate = _inseminationRep.GetLastInseminationWithDate(CurrentDate);

            if (repForSelectedDate != null)
            {
                if (repForSelectedDate.Representative.Trim().Length == 4)
                {
                    var representative = _userRep.GetUserWithPersonalNumber(repForSelectedDate.Representative);

                    if (CurrentRepresentative != null && representative != null)
                    {
                        if (representative.Id != CurrentRepresentative.Id)
                        {
                            CurrentRepresentative = null;
                        }
                    }

                    var type = repForSelectedDate.RepresentationType;

                    if (type != null)
                    {
                        CurrentRepresentativeType = type;
                    }
                }
            }
        }

        /// <summary>
        /// Prüfen aller Felder und Rückgabe eines Dienstleistungsdatensatzes
        /// </summary>
        private bool ValidateServiceFields(out Service service)
        {
            // Returns false when the dataset source, process, farm, user or a known type is
            // missing. A true result does not mean a service was built: the type builders show
            // their own messages and leave service null, so OnSave tests the service rather than
            // the result.
            service = null;
            var currentTechnician = _settingsHelper.GetCurrentUser();

            if (_viewMode == ViewMode.CREATE)
            {
                // CREATE takes a new dataset number from DataEntryHelper; the other modes reuse
                // the loaded service's number.
                _currentDataset = DataEntryHelper.GetCurrentDataset();
            }
            else
            {
                if (_currentService != null)
                {
                    _currentDataset = _currentService.Dataset;
                }
                else
                {
                    _logger.ErrorFormat("Der zu Ändernende Besamungssatz kann nicht gefunden werden!");
                    return false;
                }
                
            }
            // Prüfe ob der Vorgang gefunden wurde
            if (_currentProcess == null || _currentFarm == null || _currentDate.ToString("ddMMyyyy") == null)
            {
                // Without an active process, farm and date the record has nothing to attach to, so
                // building stops here.
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                return false;
            }

            if (currentTechnician == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));
                return false;
            }

            if (_currentServiceType == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceMissing));
                return false;
            }

            // Dispatch by type group. The three TU types need an animal. KZ_DL_TUGESAMT,
            // KZ_DL_RUGESAMT and KZ_DL_TIERENICHTANGEBUNDEN need an amount. KZ_DL_FRANZAHL and
            // KZ_DL_USANZAHL need amount and time, and KZ_DL_RU needs reason and animal. Any other
            // id shows the missing-codeset message.
            if ((_kzDlTUTragend != null && _kzDlTUTragend.Id == _currentServiceType.Id) || (_kzDlTUNichtTragend != null && _kzDlTUNichtTragend.Id == _currentServiceType.Id) || (_kzDlTUUnsicher != null && _kzDlTUUnsicher.Id == _currentServiceType.Id))
            {
                ValidateFieldsOf_TURr_TUNtr_TUUnsicher(out service, _currentDataset, currentTechnician);
            }
            else if ((_kzDlTUGesamt != null && _kzDlTUGesamt.Id == _currentServiceType.Id) || (_kzDlRUGesamt != null && _kzDlRUGesamt.Id == _currentServiceType.Id) || (_kzTierNichtAngbunden != null && _kzTierNichtAngbunden.Id == _currentServiceType.Id))
            {
                ValidateFieldsOf_TUGesamt_RUGesamt(out service, _currentDataset, currentTechnician);
            }
            else if ((_kzDlFrAnzahl != null && _kzDlFrAnzahl.Id == _currentServiceType.Id) || (_kzDlUsAnzahl != null && _kzDlUsAnzahl.Id == _currentServiceType.Id))
            {
                ValidateFieldsOf_FRAnzahl_USAnzahl(out service, _currentDataset, currentTechnician);
            }
            else if (_kzDlRU != null && _kzDlRU.Id == _currentServiceType.Id)
            {
                ValidateFieldsOf_RU(out service, _currentDataset, currentTechnician);
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeCodesetIsMissing));
                return false;
            }

            if (service != null)
            {
                // The fee is computed only for a built service and copied into it. The calculation
                // reads the same cached amount and time the builder used.
                CalculateServiceFeeForCurrentService();
                service.Fee = _currentFinalFee;
            }

            return true;
        }

        /// <summary>
        /// Requires a reason and an animal. Without a representative it stores a null
        /// representative number, where the TU builders store an empty string.
        /// </summary>
        private void ValidateFieldsOf_RU(out Service service, string dataSetOfService, User currentTechnician)
        {
            service = null;

            if (_currentReason == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageReasonForServiceMissing));
                return;
            }

            if (_currentAnimal == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                return;
            }

            // Every builder uses the same constructor inputs (current id, process number, dataset,
            // date, technician personal number, farm number) and takes the payment method from the
            // farm.
            service = new Service(_currentId, _currentProcess.ProcessNumber, dataSetOfService, _currentDate, currentTechnician.PersonalNumber, _currentFarm.Number);
            service.OrderNumberService = _currentServiceType;
            service.EarNumber = _currentAnimal.EarNumber;            
            service.Reason = _currentReason;
            service.PaymentMethod = _currentFarm.PaymentMethod;
            service.DatasetStatus = _currentDatasetStatus;
            service.Timestamp = DateTime.Now;
            service.Representative = CurrentRepresentative?.PersonalNumber;
            service.RepresentationType = CurrentRepresentativeType;

            int specialValue = 0;
            // A SpecialValue that is null or not an integer leaves 0, because TryParse sets the
            // out value to 0 on failure; "12" gives 12.
            int.TryParse(_currentServiceType.SpecialValue, out specialValue);
            service.SpecialValue = specialValue;
        }

        /// <summary>
        /// Routes to the matching builder by id. The else branch shows the missing-codeset message
        /// and leaves service null.
        /// </summary>
        private void ValidateFieldsOf_FRAnzahl_USAnzahl(out Service service, string dataSetOfService, User currentTechnician)
        {
            service = null;

            if (_currentServiceType.Id == _kzDlFrAnzahl.Id)
            {
                FruchtbarkeitErfassen(out service, dataSetOfService, currentTechnician);
            }
            else if (_currentServiceType.Id == _kzDlUsAnzahl.Id)
            {
                UltraschalErfassen(out service, dataSetOfService, currentTechnician);
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeCodesetIsMissing));
            }
        }

        /// <summary>
        /// Needs the KZ_DL_FRZEIT codeset plus a positive amount and time; zero or negative input
        /// shows a message and leaves service null. The record carries no base-price codeset and
        /// uses KZ_DL_FRZEIT as its time-unit codeset.
        /// </summary>
        private void FruchtbarkeitErfassen(out Service service, string dataSetOfService, User currentTechnician)
        {
            var kzDlFrZeit = _codesetRep.GetCodesetWithName("KZ_DL_FRZEIT");

            if (kzDlFrZeit != null)
            {
                if (_currentAmount <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAmountForServiceMissing));
                    service = null;
                    return;
                }

                if (_currentTime <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageTimeUnitForServiceMissing));
                    service = null;
                    return;
                }

                service = new Service(_currentId, _currentProcess.ProcessNumber, dataSetOfService, _currentDate, currentTechnician.PersonalNumber, _currentFarm.Number);
                service.OrderNumberBasePrice = null;
                service.OrderNumberService = _currentServiceType;
                service.OrderNumberTimeUnit = kzDlFrZeit;
                service.TimeUnit = _currentTime;
                service.DatasetStatus = _currentDatasetStatus;
                service.PaymentMethod = _currentFarm.PaymentMethod;
                service.Timestamp = DateTime.Now;
                service.Amount = _currentAmount;
                service.Representative = CurrentRepresentative?.PersonalNumber;
                service.RepresentationType = CurrentRepresentativeType;

                int specialValue = 0;
                int.TryParse(_currentServiceType.SpecialValue, out specialValue);
                service.SpecialValue = specialValue;
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeCodesetIsMissing));
                service = null;
            }
        }


        /// <summary>
        /// Needs both KZ_DL_USGRUND and KZ_DL_USZEIT. Unlike FruchtbarkeitErfassen, the record
        /// carries KZ_DL_USGRUND as its base-price codeset, which the fee calculation also prices.
        /// </summary>
        private void UltraschalErfassen(out Service service, string dataSetOfService, User currentTechnician)
        {
            var kzDlUsGrund = _codesetRep.GetCodesetWithName("KZ_DL_USGRUND");
            var kzDlUsZeit = _codesetRep.GetCodesetWithName("KZ_DL_USZEIT");

            // Prüfung ob gültiges Grund und Zeitenund Kodesets holen
            if (kzDlUsGrund != null && kzDlUsZeit != null)
            {
                if (_currentAmount <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAmountForServiceMissing));
                    service = null;
                    return;
                }

                if (_currentTime <= 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageTimeUnitForServiceMissing));
                    service = null;
                    return;
                }

                service = new Service(_currentId, _currentProcess.ProcessNumber, dataSetOfService, _currentDate, currentTechnician.PersonalNumber, _currentFarm.Number);
                service.OrderNumberBasePrice = kzDlUsGrund;
                service.OrderNumberService = _currentServiceType;
                service.OrderNumberTimeUnit = kzDlUsZeit;
                service.TimeUnit = _currentTime;
                service.DatasetStatus = _currentDatasetStatus;
                service.PaymentMethod = _currentFarm.PaymentMethod;
                service.Timestamp = DateTime.Now;
                service.Amount = _currentAmount;
                service.Representative = CurrentRepresentative?.PersonalNumber;
                service.RepresentationType = CurrentRepresentativeType;

                int specialValue = 0;
                int.TryParse(_currentServiceType.SpecialValue, out specialValue);
                service.SpecialValue = specialValue;
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeCodesetIsMissing));
                service = null;
            }
        }

        /// <summary>
        /// Only an animal is required. The record takes the animal's ear number and stores no
        /// amount, time or reason.
        /// </summary>
        private void ValidateFieldsOf_TURr_TUNtr_TUUnsicher(out Service service, string dataSetOfService, User currentTechnician)
        {
            service = null;

            if (_currentAnimal == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                return;
            }


            service = new Service(_currentId, _currentProcess.ProcessNumber, dataSetOfService, _currentDate, currentTechnician.PersonalNumber, _currentFarm.Number);
            service.EarNumber = _currentAnimal.EarNumber;
            service.OrderNumberService = _currentServiceType;
            service.DatasetStatus = _currentDatasetStatus;
            service.PaymentMethod = _currentFarm.PaymentMethod;
            service.Representative =  CurrentRepresentative != null ? CurrentRepresentative.PersonalNumber : "";
            service.RepresentationType = CurrentRepresentativeType;
            service.Timestamp = DateTime.Now;

            int specialValue = 0;
            int.TryParse(_currentServiceType.SpecialValue, out specialValue);
            service.SpecialValue = specialValue;


        }

        /// <summary>
        /// Only the amount is checked. No animal, reason or time is stored for these types.
        /// </summary>
        private void ValidateFieldsOf_TUGesamt_RUGesamt(out Service service, string dataSetOfService, User currentTechnician)
        {
            service = null;

            if (_currentAmount <= 0)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAmountForServiceMissing));
                service = null;
                return;
            }

            service = new Service(_currentId, _currentProcess.ProcessNumber, dataSetOfService, _currentDate, currentTechnician.PersonalNumber, _currentFarm.Number);
            service.OrderNumberService = _currentServiceType;
            service.DatasetStatus = _currentDatasetStatus;
            service.PaymentMethod = _currentFarm.PaymentMethod;
            service.Timestamp = DateTime.Now;
            service.Amount = _currentAmount;
            service.Representative = CurrentRepresentative != null ? CurrentRepresentative.PersonalNumber : "";
            service.RepresentationType = CurrentRepresentativeType;

            int specialValue = 0;
            int.TryParse(_currentServiceType.SpecialValue, out specialValue);
            service.SpecialValue = specialValue;
        }

        /// <summary>
        /// Berechnet die Leistungsgebühr für die gewählte Dienstleistung und speichert sie als Kommazahl in der Variable _currentFinalFee ab
        /// </summary>
        private void CalculateServiceFeeForCurrentService()
        {
            // feeToUse starts at -1 and keeps that value when no group matches. Each group reads
            // fees by codeset id from the fee repository, and any missing fee shows a warning and
            // yields 0.
            ServiceFee serviceFee = null;
            decimal feeToUse = (decimal)(-1);

            if ((_kzDlTUTragend != null && _kzDlTUTragend.Id == CurrentServiceType.Id) || (_kzDlTUNichtTragend != null && _kzDlTUNichtTragend.Id == CurrentServiceType.Id) || (_kzDlTUUnsicher != null && _kzDlTUUnsicher.Id == CurrentServiceType.Id) || (_kzDlRU != null && _kzDlRU.Id == CurrentServiceType.Id))
            {
                // Holt diagnosegebühren
                serviceFee = _serviceFeeRep.GetServiceFeeForServiceWithId(CurrentServiceType.Id);

                if (serviceFee != null)
                {
                    feeToUse = serviceFee.Amount;
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeForServiceIsMissing));
                    feeToUse = 0;
                }

            }
            else if ((_kzDlTUGesamt != null && _kzDlTUGesamt.Id == CurrentServiceType.Id) || (_kzDlRUGesamt != null && _kzDlRUGesamt.Id == CurrentServiceType.Id) || (_kzTierNichtAngbunden != null && _kzTierNichtAngbunden.Id == CurrentServiceType.Id))
            {
                // Multipliziert aufwendungsschlüssel mit Anzahl
                serviceFee = _serviceFeeRep.GetServiceFeeForServiceWithId(CurrentServiceType.Id);

                if (serviceFee != null)
                {
                    // A fee of 2.50 with amount 4 gives 10.00.
                    feeToUse = serviceFee.Amount * _currentAmount;
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeForServiceIsMissing));
                    feeToUse = 0;
                }
            }
            else if (_kzDlFrAnzahl != null && _kzDlFrAnzahl.Id == CurrentServiceType.Id)
            {
                var timeUnitKeySelectedTimeUnit = _codesetRep.GetCodesetWithName("KZ_DL_FRZEIT");

                // Holle Aufwendungsschlüssel des Baseservices und multipliziere Anzahl
                var serviceFeeForServiceFr = _serviceFeeRep.GetServiceFeeForServiceWithId(CurrentServiceType.Id);
                // FruchtbarkeitErfassen already required KZ_DL_FRZEIT to exist before any fee is
                // calculated. The fee is type fee × amount + time-unit fee × time: 3.00 × 5 and
                // 1.20 × 2 give 15.00 + 2.40 = 17.40.
                var serviceFeeForServiceTimeUnit = _serviceFeeRep.GetServiceFeeForServiceWithId(timeUnitKeySelectedTimeUnit.Id);

                decimal fee = 0;
                if (serviceFeeForServiceTimeUnit != null && serviceFeeForServiceFr != null)
                {
                    fee = serviceFeeForServiceTimeUnit.Amount;
                    feeToUse = (serviceFeeForServiceFr.Amount * _currentAmount) + (fee * _currentTime);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeForServiceIsMissing));
                    feeToUse = 0;
                }
            }
            else if (_kzDlUsAnzahl != null && _kzDlUsAnzahl.Id == CurrentServiceType.Id)
            {
                var timeUnitKeySelectedTimeUnit = _codesetRep.GetCodesetWithName("KZ_DL_USZEIT");
                var timeUnitKeySelectedBasePrice = _codesetRep.GetCodesetWithName("KZ_DL_USGRUND");

                // Holle Grundpauschale und Zeitpauschale und multipliziere beide wenn nicht -1 ist
                var serviceFeeForTimeUnit = _serviceFeeRep.GetServiceFeeForServiceWithId(timeUnitKeySelectedTimeUnit.Id);
                var serviceFeeForServiceUs = _serviceFeeRep.GetServiceFeeForServiceWithId(CurrentServiceType.Id);
                var serviceFeeForReason = _serviceFeeRep.GetServiceFeeForServiceWithId(timeUnitKeySelectedBasePrice.Id);

                decimal fee = 0;
                decimal screenBillingTimeUnitFeeResult = 0;
                if (serviceFeeForTimeUnit != null && serviceFeeForServiceUs != null && serviceFeeForReason != null)
                {
                    fee = serviceFeeForTimeUnit.Amount;
                    decimal screenBillingBasePriceFeeResult = serviceFeeForReason.Amount;
                    screenBillingTimeUnitFeeResult = serviceFeeForServiceUs.Amount;
                    // Base-price fee + type fee × amount + time-unit fee × time: base 10.00, type
                    // 4.00 × 3 and time 0.50 × 6 give 10.00 + 12.00 + 3.00 = 25.00.
                    feeToUse = screenBillingBasePriceFeeResult + (screenBillingTimeUnitFeeResult * _currentAmount) + (fee * _currentTime);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceFeeForServiceIsMissing));
                    feeToUse = 0;
                }

            }

            // ValidateServiceFields reads this field directly after the call, and the next
            // calculation overwrites it.
            _currentFinalFee = feeToUse;
        }

        /// <summary>
        ///     Setzt nach Speichern alle Felder zurück und behält den Vorgang offen.
        /// </summary>
        private void ResetAfterSave()
        {
            // Process, farm and date survive, so the next record continues in the same process.
            // Clearing _currentServiceType makes GetServicesAndShow preselect the first type
            // again, and the stored entry arguments are cleared.
            _currentAnimal = null;
            _currentTime = 0;
            _currentReason = null;
            _currentAmount = 0;
            _currentServiceType = null;
            _viewHelper.SaveDataEntryArguments(null);
            _dataEntryInseminationView = null;
            _dataEntryServiceView = null;

            // Runs before the view is rebuilt, so the representative fields are already settled
            // when InitializeView fires on the new view.
            ResetRepresetativeFromLastInsemination();

            _dataEntryServiceView = _viewHelper.SwitchView(ViewDefinitions.DataEntryService, false) as IDataEntryServiceView;
            _dataEntryServiceView.MyViewCreated += () => { InitializeView(); };
        }


        /// <summary>
        /// In CREATE mode, a confirmed reset drops both views and switches to the service screen
        /// with the second SwitchView argument true; this method attaches no handler to it. Other
        /// modes call BackToOverviewAction when it has subscribers.
        /// </summary>
        public void OnReset()
        {
            if (_viewMode == ViewMode.CREATE)
            {
                _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExclamation), R.GetString(Resource.String.MessageReallyReset),
                   R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
                   {
                       _dataEntryServiceView = null;
                       _dataEntryInseminationView = null;
                       _viewHelper.SwitchView(ViewDefinitions.DataEntryService, true);
                       _viewHelper.ShowToastMessage("Die Eingabemaske wurde zurückgesetzt");
                   }, () => { /* Do Nothing */});
            }
            else
            {
                if (BackToOverviewAction != null) BackToOverviewAction();                
            }
        }


        /// <summary>
        /// Opens the insemination screen with a new presenter in the same mode and no service. It
        /// hands over farm, date, sequence number, process number and, when set, the animal, and
        /// keeps the new view in _dataEntryInseminationView.
        /// </summary>
        public void SwitchToInsemination()
        {
            _dataEntryInseminationView = null;
            _dataEntryServiceView = null;
            _dataEntryInseminationView = _viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false) as IDataEntryInseminationView;
            var presenter = new DataEntryInsemination.DataEntryInseminationPresenter(_dataEntryInseminationView, _viewHelper, _viewMode, null);
            presenter.CurrentFarm = _currentFarm;
            presenter.CurrentDate = _currentDate;
            presenter.CurrentSequenceNumber = _currentSequenceNumber;
            presenter.CurrentProcessNumber = _currentProcessNumber;

            // Animal
            if (CurrentAnimal != null)
            {
                presenter.CurrentAnimal = CurrentAnimal;
            }
        }
        /// <summary>
        /// Applies only when no process is set and none is running. Whole days since the last touch
        /// action are counted, and any positive count moves _currentDate to now: a last touch
        /// yesterday at 18:00 checked today at 09:00 is 15 hours, 0 days, so the date stays, while
        /// two days earlier gives 2 and resets it. The service view receives the date later in
        /// SetDefaultValues.
        /// </summary>
        public void CheckDateTime()
        {
            var ccDateTime = _settingsHelper.GetLastTouchAction();

            if (!_isProcessRunning && _currentProcess == null)
            {
                Console.WriteLine("Last User Interaction :" + ccDateTime.ToString("dd.MM.yyyy"));
                var diffDateTime = DateTime.Now.Subtract(ccDateTime);
                int days = diffDateTime.Days;

                if (days > 0)
                {
                    Console.WriteLine("Last User Interaction Timespan Diff-days:" + days);
                    _currentDate = DateTime.Now;

                    if (_dataEntryInseminationView != null)
                    {
                        _dataEntryInseminationView.Date = _currentDate;
                    }
                }
            }
        }
    }
}
