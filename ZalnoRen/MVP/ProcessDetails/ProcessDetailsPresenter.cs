/*
 * Shows one process record with the inseminations and services filed under it, and lets the user
 * move the process to another farm or date. Each time the view is created it raises MyViewCreated,
 * which runs InitializeView and SetDefaultValues to fill the farm and date fields. OnShowTable
 * then builds the table rows and the status counters on a worker thread and hands them to the view
 * on the UI thread. Opening an insemination, service or farm-selection screen replaces the view
 * through the view helper, and callbacks from the child presenter switch back and subscribe
 * InitializeView again. Saving an edit updates the process and then re-files each new child record
 * under the new farm and date before the _oldProcess snapshot is refreshed.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.FarmSelection;
using R = ZalnoRen.Helper.R;

namespace ZalnoRen.MVP.ProcessDetails
{
	/// <summary>
	/// One instance outlives several view instances, so its fields hold the state that each newly
	/// created view is refilled from.
	/// </summary>
	public class ProcessDetailsPresenter : IProcessDetailsPresenter, IPresenter
	{
		#region Object References

		#region Views

		private IViewHelper _viewHelper;
		/// <summary>
		/// Set to null when a child screen is opened and replaced when the user comes back, so
		/// child callbacks always work on the newest view.
		/// </summary>
		private IProcessDetailsView _processDetailsView;

		#endregion

		#region Database

		/// <summary>
		/// Each presenter creates its own repository instances when it is constructed.
		/// </summary>
		private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite ();
		private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite ();
		private RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite ();
		private RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite ();
		private RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite ();
		private RepositoryDataEntryLogSqlite _dataEntryLogRep = new RepositoryDataEntryLogSqlite();

		#endregion

		#region Helpers

		private SettingsHelper _settingsHelper = new SettingsHelper ();

		#endregion

		#endregion

		#region Internal Variables

		private ViewMode _viewMode;
		/// <summary>
		/// _editMode is passed straight to EnableEditMode, while _editModeEnabled is true only
		/// between OnSwitchToEditMode and the end of a save.
		/// </summary>
		private bool _editMode;
		private bool _editModeEnabled;
		private bool _isComingFromChildView;
		/// <summary>
		/// While true, PrepareRowsForTable leaves out rows still stored under _oldProcess; a farm
		/// search or selection sets it and picking a different date clears it.
		/// </summary>
		private bool _farmWasChanged;
		/// <summary>
		/// Guards SearchFarmByNumberAndRegion against re-entry; OnCancelEdit holds it true while
		/// SetDefaultValues refills the fields, so any search call made meanwhile returns at once.
		/// </summary>
		private bool _searching = false;

		/// <summary>
		/// -1 means no row is selected; after every rebuild of the table the value is passed to
		/// RestoreSelection.
		/// </summary>
		private int currentSelectedPosition = -1;
		private string currentSelectedRowType = "";
		private TableSortingMode _currentSortingType;

		#endregion

		#region Model

		private Farm _currentFarm;
		/// <summary>
		/// DateTime.MinValue marks that no date has been chosen yet, and SetDefaultValues then
		/// takes the process date.
		/// </summary>
		private DateTime _currentDate = DateTime.MinValue;
		private Process _currentProcess;
		/// <summary>
		/// A snapshot of the process as it was last stored; children are still looked up with it
		/// until a save succeeds.
		/// </summary>
		private Process _oldProcess;
		/// <summary>
		/// Holds the first two characters of the farm number.
		/// </summary>
		private string _currentRegionNumber;

		#endregion

		#region TableStuff

		private List<TableHeaderColumn> headerForTable = new List<TableHeaderColumn>();
		private List<TableContentRow> rowsForTable = new List<TableContentRow>();

		/// <summary>
		/// PrepareRowsForTable writes these on the worker thread, and OnShowTable reads them on the
		/// UI thread once the rows are ready.
		/// </summary>
		int countInseminations = 0;
		int countRU = 0;
		int countRUAmount = 0;
		int countTUPositive = 0;
		int countTUNegative = 0;
		int countTUUnsafe = 0;
		int countTUAmount = 0;

		#endregion

		#region Constructors
		/// <summary>
		/// Only stores its arguments; the view is filled later, when it raises MyViewCreated.
		/// </summary>
		public ProcessDetailsPresenter (IProcessDetailsView view, IViewHelper viewHelper, ViewMode viewMode, bool editMode, Process process)
		{
			_processDetailsView = view;
			_viewHelper = viewHelper;
			_viewMode = viewMode;
			_editMode = editMode;
			// Copies the fields into a separate Process object, so that setting the farm or date
			// on _currentProcess leaves the snapshot as it was.
			_oldProcess = new Process (process.Id, process.ProcessNumber, process.FarmNumber, process.Date, process.Status);
			_currentProcess = process;

			_processDetailsView.MyViewCreated += InitializeView;
		}
		#endregion

		#region Preparation methods

		/// <summary>
		/// Used when farm selection is cancelled: it switches back to this screen and subscribes
		/// InitializeView, so the new view is filled once it has been created.
		/// </summary>
		private void ReturnFromChildView()
		{
			_isComingFromChildView = false;
			_processDetailsView = null;

			_processDetailsView = (IProcessDetailsView)_viewHelper.SwitchView (ViewDefinitions.ProcessDetails, false);
			_processDetailsView.MyViewCreated += InitializeView;
		}

		/// <summary>
		/// Loads the farm and date only when they are not set yet, so a farm picked in farm
		/// selection or a date the user chose survives the view being recreated; OnCancelEdit
		/// clears both to force a reload from the process.
		/// </summary>
		private void SetDefaultValues ()
		{
			_viewHelper.SetViewTitle ("Vorgang " + _currentProcess.ProcessNumber);

			// With no saved sorting mode, it falls back to column 0 with the flag true.
			TableSortingMode tableSortingMode = _settingsHelper.GetListSortingTypeForViewDefinition (ViewDefinitions.ProcessDetails);
			if (tableSortingMode != null) {
				_currentSortingType = tableSortingMode;
			} else {
				_currentSortingType = new TableSortingMode (ViewDefinitions.ProcessDetails, 0, true);
			}

			if (_currentFarm == null)
			{
				_currentFarm = _farmRep.GetFarmWithFarmNumber (_currentProcess.FarmNumber);

				// If no farm in the repository has this number, it uses a placeholder Farm that
				// carries only the number, and the name field shows whatever Farm.Name holds by
				// default.
				if (_currentFarm == null) 
				{
					_currentFarm = new Farm();
					_currentFarm.Number = _currentProcess.FarmNumber;
				}
			}

			if (_currentDate == DateTime.MinValue)
			{
				_currentDate = _currentProcess.Date;
			}				

			if (_processDetailsView != null)
			{
				// Expects a farm number of at least eight characters and splits it, e.g.
				// "12345678" becomes region "12" and farm "345678".
				_currentRegionNumber = _currentFarm.Number.Substring (0, 2);
				string farmOnlyNumber = _currentFarm.Number.Substring (2, 6);

				_processDetailsView.FarmRegion = _currentRegionNumber;
				_processDetailsView.FarmNumber = farmOnlyNumber;
				_processDetailsView.FarmName = _currentFarm.Name;
				_processDetailsView.Date = _currentDate;
				// Only in UPDATE mode are the elements switched: false while edit mode is active,
				// true otherwise.
				if (_viewMode == ViewMode.UPDATE)
				{
					if (_editModeEnabled)
					{
						_processDetailsView.EnableViewElements ((int)ViewMode.UPDATE, false);
					}
					else
					{
						_processDetailsView.EnableViewElements ((int)ViewMode.UPDATE, true);
					}
				}
				_processDetailsView.EnableEditMode (_editMode);

				SettingsHelper settingsHelper = new SettingsHelper ();
				UserRole loggedInUserRole = settingsHelper.GetRoleForCurrentUserSession ();
				// Users with the PROGRAMMART_EBB role cannot pick a different farm.
				if (loggedInUserRole == UserRole.PROGRAMMART_EBB)
				{
					_processDetailsView.EnableFarmSelection (false);
				}

				// The table is rebuilt every time the view values are set.
				OnShowTable ();
			}
		}

		/// <summary>
		/// Builds seven columns. The last one has an empty title and a width of 0 and holds the row
		/// type, and each row's cells follow this column order.
		/// </summary>
		private void PrepareHeadersForTable ()
		{
			headerForTable = new List<TableHeaderColumn> ();

			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldFarm), 31, typeof(string), TextAlign.LEFT, true));
			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldEarNumber), 22, typeof(string), TextAlign.LEFT, true));
			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldB), 4, typeof(string), TextAlign.LEFT, true));
			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldBull), 33, typeof(string), TextAlign.LEFT, true));
			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldDate), 21, typeof(DateTime), TextAlign.LEFT, true));
			headerForTable.Add (new TableHeaderColumn (R.GetString (Resource.String.FieldS), 4, typeof(int), TextAlign.LEFT, false));
			headerForTable.Add (new TableHeaderColumn ("", 0, typeof(string), TextAlign.LEFT, false));

			if (_currentSortingType != null) {
				// The saved sort column is marked only if its index lies within the header list.
				if (headerForTable.Count > _currentSortingType.NumberOfColumn) {
					headerForTable [_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
					headerForTable [_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
				}
			}
		}

		/// <summary>
		/// Resets the counters and lists the children of _currentProcess. When the farm or date of
		/// the snapshot differ from the current process, it also lists the children still stored
		/// under _oldProcess, unless the farm was changed.
		/// </summary>
		private void PrepareRowsForTable ()
		{
			rowsForTable = new List<TableContentRow> ();

			countInseminations = 0;
			countRU = 0;
			countRUAmount = 0;
			countTUPositive = 0;
			countTUNegative = 0;
			countTUUnsafe = 0;
			countTUAmount = 0;

			List<Insemination> _inseminations = _inseminationRep.GetInseminationsWithProcessNumber (_currentProcess);
			// Stays null unless the snapshot's farm or date differ from the current process.
			List<Insemination> _inseminationsOldUntilNewDate = null;
			if (_oldProcess != null && _oldProcess.FarmNumber != _currentProcess.FarmNumber || _oldProcess.Date != _currentProcess.Date)
			{
				_inseminationsOldUntilNewDate = _inseminationRep.GetInseminationsWithProcessNumber (_oldProcess);
			}

			foreach (Insemination insemination in _inseminations)
			{
				// Holds the seven cell strings in header order. The last one, "Insemination" or
				// "Service", is the text the edit-permission check compares the row type against.
				List<string> dates = new List<string> ();

				dates.Add (insemination.FarmNumber);
				// Shows only the last five characters of the ear number, e.g. "AB12345678" becomes
				// "45678", so ear numbers need at least five characters.
				dates.Add (insemination.EarNumber.Substring (insemination.EarNumber.Length - 5, 5));
				dates.Add (insemination.Counter.ToString ());
				dates.Add (insemination.BullNumber);
				dates.Add (insemination.Date.ToString ("dd.MM"));
				dates.Add (insemination.DatasetStatus.Value);
				dates.Add ("Insemination");

				rowsForTable.Add (new TableContentRow (insemination.Id, dates));

				// Counts only records in one of the two NEU status codesets; the non-short-circuit
				// | evaluates both comparisons, which gives the same result.
				if (insemination.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | insemination.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT") {
					countInseminations += 1;
				}
			}

			if (_inseminationsOldUntilNewDate != null) {
				if (_inseminationsOldUntilNewDate.Count > 0 && !_farmWasChanged) {
					foreach (Insemination insemination in _inseminationsOldUntilNewDate) {
						List<string> dates = new List<string> ();

						dates.Add (insemination.FarmNumber);
						dates.Add (insemination.EarNumber.Substring (insemination.EarNumber.Length - 5, 5));
						dates.Add (insemination.Counter.ToString ());
						dates.Add (insemination.BullNumber);
						dates.Add (insemination.Date.ToString ("dd.MM"));
						dates.Add (insemination.DatasetStatus.Value);
						dates.Add ("Insemination");

						rowsForTable.Add (new TableContentRow (insemination.Id, dates));

						if (insemination.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | insemination.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT") {
							countInseminations += 1;
						}
					}
				}
			}

			List<Service> services = _serviceRep.GetServicesWithProcessNumber (_currentProcess);
			List<Service> servicesOldUntilNewDate = null;
			if (_oldProcess.FarmNumber != _currentProcess.FarmNumber || _oldProcess.Date != _currentProcess.Date)
            {
				servicesOldUntilNewDate = _serviceRep.GetServicesWithProcessNumber(_oldProcess);
			}

			foreach (Service service in services)
			{
				// Shows the amount as "Amount/TimeUnit", e.g. 3 and 15 give "3/15"; services put
				// "0" in the counter column.
				string amount = String.Format("{0}/{1}", service.Amount, service.TimeUnit);
				string service_name = service.OrderNumberService.Value;

				List<string> dates = new List<string> ();

                dates.Add (service.FarmNumber);
				dates.Add (amount);
				dates.Add ("0");
				dates.Add (service_name);
				dates.Add (service.Date.ToString ("dd.MM"));
				dates.Add (service.DatasetStatus.Value);
				dates.Add ("Service");

				rowsForTable.Add (new TableContentRow (service.Id, dates));

                // The six names are distinct literals, so each service in a NEU status raises at
                // most one counter.
                if (service.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | service.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT")
                {
                    if (service.OrderNumberService.Name == "KZ_DL_RU")
                    {
                        countRU += 1;
                    }
                    if (service.OrderNumberService.Name == "KZ_DL_RUGESAMT")
                    {
                        countRUAmount += 1;
                    }
                    if (service.OrderNumberService.Name == "KZ_DL_TUTRAGEND")
                    {
                        countTUPositive += 1;
                    }
                    if (service.OrderNumberService.Name == "KZ_DL_TUNICHTTRAGEND")
                    {
                        countTUNegative += 1;
                    }
                    if (service.OrderNumberService.Name == "KZ_DL_TUUNSICHER")
                    {
                        countTUUnsafe += 1;
                    }
                    if (service.OrderNumberService.Name == "KZ_DL_TUGESAMT")
                    {
                        countTUAmount += 1;
                    }
                }
			}

			if (servicesOldUntilNewDate != null) {
				if (servicesOldUntilNewDate.Count > 0 && !_farmWasChanged) {
					// Builds the same cells and counts as the loop over services of the current
					// process.
					foreach (Service service in servicesOldUntilNewDate) {
						string amount = String.Format ("{0}/{1}", service.Amount, service.TimeUnit);
						string service_name = service.OrderNumberService.Value;

						List<string> dates = new List<string> ();

						dates.Add (service.FarmNumber);
						dates.Add (amount);
						dates.Add ("0");
						dates.Add (service_name);
						dates.Add (service.Date.ToString ("dd.MM"));
						dates.Add (service.DatasetStatus.Value);
						dates.Add ("Service");

						rowsForTable.Add (new TableContentRow (service.Id, dates));

						if (service.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | service.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT") {
							if (service.OrderNumberService.Name == "KZ_DL_RU") {
								countRU += 1;
							}
							if (service.OrderNumberService.Name == "KZ_DL_RUGESAMT") {
								countRUAmount += 1;
							}
							if (service.OrderNumberService.Name == "KZ_DL_TUTRAGEND") {
								countTUPositive += 1;
							}
							if (service.OrderNumberService.Name == "KZ_DL_TUNICHTTRAGEND") {
								countTUNegative += 1;
							}
							if (service.OrderNumberService.Name == "KZ_DL_TUUNSICHER") {
								countTUUnsafe += 1;
							}
							if (service.OrderNumberService.Name == "KZ_DL_TUGESAMT") {
								countTUAmount += 1;
							}
						}
					}
				}
			}
        }
		#endregion

		#region Navigation methods
		/// <summary>
		/// Drops the reference to this view, opens the insemination screen in the given mode and
		/// lets its presenter call back when it is done.
		/// </summary>
		private void ShowInseminationView (Insemination insemination, ViewMode mode)
		{
			_processDetailsView = null;

			IDataEntryInseminationView view = (IDataEntryInseminationView)_viewHelper.SwitchView (ViewDefinitions.DataEntryInsemination, false);
			DataEntryInseminationPresenter presenter = new DataEntryInseminationPresenter (view, _viewHelper, mode, insemination);
			presenter.LoadOldState = false;
			// Switches back to this screen and subscribes InitializeView again, so the new view is
			// filled from the presenter's fields.
			presenter.BackToOverviewAction += () =>
			{
				_isComingFromChildView = true;
				view = null;
				presenter = null;

				_processDetailsView = (IProcessDetailsView)_viewHelper.SwitchView (ViewDefinitions.ProcessDetails, false);
				_processDetailsView.MyViewCreated += InitializeView;
				_isComingFromChildView = false;
			};
		}

		private void ShowServiceView (Service service, ViewMode mode)
		{
			_processDetailsView = null;

			// Opens the service screen in the given mode; its back action returns the same way as
			// the insemination screen does.
			IDataEntryServiceView view = (IDataEntryServiceView)_viewHelper.SwitchView (ViewDefinitions.DataEntryService, false);
			DataEntryServicePresenter presenter = new DataEntryServicePresenter (view, _viewHelper, mode, service);
			presenter.BackToOverviewAction += () =>
			{
				_isComingFromChildView = true;
				view = null;
				presenter = null;

				_processDetailsView = (IProcessDetailsView)_viewHelper.SwitchView (ViewDefinitions.ProcessDetails, false);
				_processDetailsView.MyViewCreated += InitializeView;
				_isComingFromChildView = false;
			};
		}
		#endregion

		#region Update methods
		/// <summary>
		/// Reads the children under _oldProcess, so it has to run before the snapshot is refreshed.
		/// Each insemination in a NEU state is set to a STORNO status and updated, and a copy with
		/// the current farm, date and a NEU status is saved. For example, a sent record becomes
		/// STORNO_BEKANNT and its copy NEU_BEKANNT, while an unsent NEU_UNBEKANNT record becomes
		/// STORNO_UNBEKANNT and its copy NEU_UNBEKANNT.
		/// </summary>
		private void UpdateProcessChilds()
		{
			List<Insemination> inseminations = _inseminationRep.GetInseminationsWithProcessNumber (_oldProcess);
			List<Service> services = _serviceRep.GetServicesWithProcessNumber (_oldProcess);

			foreach (Insemination insemination in inseminations) {
				Codeset state = insemination.DatasetStatus;
				if (state.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | state.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT") {
					Insemination cancelled_insemination = insemination;
					bool send = cancelled_insemination.Send;
					// True when the record was sent, or when it was not sent and is NEU_BEKANNT;
					// both status choices below use the same test.
					if (send == true || send == false && state.Name == _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name) {
						cancelled_insemination.DatasetStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_STORNO_BEKANNT");
					} else {
						cancelled_insemination.DatasetStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_STORNO_UNBEKANNT");
					}
					// Both the cancelled record and the replacement are stored with Send false.
					cancelled_insemination.Send = false;

					_inseminationRep.UpdateExisitingInsemination (cancelled_insemination);

					Codeset newStatus = null;
					if (send == true || send == false && state.Name == _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name) {
						newStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_BEKANNT");
					} else {
						newStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
					}

					// The replacement keeps every field of the original except date, farm number,
					// status and the Send flag.
					Insemination newInsemination = new Insemination (
							insemination.ProcessNumber,
                            insemination.Dataset,
                            _currentProcess.Date,				
							insemination.TechnicianNumber,
							_currentProcess.FarmNumber,
							insemination.EarNumber,
							insemination.AnimalType,
							insemination.Counter,
							insemination.BullNumber,
							insemination.BarnNumber,
							insemination.AnimalName,
							insemination.Fee,
							insemination.Portion,
							insemination.RepresentationType,
							insemination.Representative,
							insemination.PaymentMethod,
							insemination.PaidBy,
							insemination.Container,
							insemination.EmbryoTransfer,
							insemination.ChargeNumber,							
							newStatus,
							insemination.Timestamp,
							false);

					_inseminationRep.SaveNewInsemination(newInsemination);

					// The movements helper gets the new and the cancelled record in Update mode,
					// and its result is written to the log entry.
					MovementsHelper movementsHelper = new MovementsHelper (MovementEditMode.Update, newInsemination, cancelled_insemination, false);

					bool movementsUpdated = movementsHelper.Execute();

					_dataEntryLogRep.InsertInseminationLogEntry(newInsemination, movementsUpdated);
				}
			}
            // Services take a different route. The loaded object itself gets the NEU status, the
            // current date and farm and goes to SaveNewService. A record fetched again by Id gets
            // the STORNO status, but only when that save succeeded and the fetch found it.
            foreach (Service service in services)
            {
                Codeset state = service.DatasetStatus;
                if (state.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | state.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT")
                {
                    bool send = service.Send;
                    // Fetched by Id before the loaded service is changed; this is the record that
                    // receives the STORNO status.
                    Service cancelledService = _serviceRep.GetServiceWithId(service.Id);
                    if (send == true || send == false && state.Name == _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name) {
                        service.DatasetStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                    } else {
                        service.DatasetStatus = _codesetRep.GetCodesetWithName ("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                    }

                    service.Send = false;

                    service.Date = _currentProcess.Date;
					service.FarmNumber = _currentProcess.FarmNumber;

                    bool newServiceSaved = _serviceRep.SaveNewService(service);

                    if (newServiceSaved && cancelledService != null) 
                    {
                        if (send == true || send == false && state.Name == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Name) 
                        {
                            cancelledService.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_BEKANNT");
                        } 
						else 
						{
                            cancelledService.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_UNBEKANNT");
                        }

                        cancelledService.Send = false;
                        _serviceRep.UpdateExisitingService(cancelledService);
                    }

                    // A log entry is written whether or not the save succeeded.
                    _dataEntryLogRep.InsertServiceLogEntry(service);
                }
            }
		}
		#endregion

		#region IProcessDetailsPresenter implementation
		/// <summary>
		/// OnNavigateBack invokes this directly, so the creator must subscribe before the user can
		/// navigate back.
		/// </summary>
		public event Action BackToOverviewAction;
		#endregion

		#region IPresenter implementation
		public object GUI
		{
			get { return _processDetailsView; }
		}

		/// <summary>
		/// Subscribed to MyViewCreated: it fills the view, which also starts a table rebuild, and
		/// then attaches this presenter.
		/// </summary>
		public void InitializeView ()
		{
			SetDefaultValues ();
			_processDetailsView.onAttach (this);
		}

		/// <summary>
		/// Only records the region; the farm itself is looked up later by search or selection.
		/// </summary>
		public void OnRegionOfFarmChanged ()
		{
			if (_processDetailsView != null)
            {
				_currentRegionNumber = _processDetailsView.FarmRegion;
			}
		}

        /// <summary>
        /// Unsubscribes and drops the current view, then opens farm selection filtered by the
        /// current region. After a farm is selected, the new view loads that farm before
        /// InitializeView runs, so SetDefaultValues keeps it rather than reloading the process
        /// farm.
        /// </summary>
        public void OnSearchFarm()
        {
            _processDetailsView.MyViewCreated -= InitializeView;
            _processDetailsView = null;
            _isComingFromChildView = true;

            IFarmSelectionView view = (IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false);
            FarmSelectionPresenter presenter = new FarmSelectionPresenter(view, _viewHelper, _currentRegionNumber, false);
            presenter.FarmSelectedAction += (int farmId) =>
            {
                _processDetailsView = (IProcessDetailsView)_viewHelper.SwitchView(ViewDefinitions.ProcessDetails, false);
                _processDetailsView.MyViewCreated += () =>
                {
                    _currentFarm = _farmRep.GetFarmWithId(farmId);
                    InitializeView();
                    _farmWasChanged = true;
                };
            };
            presenter.FarmSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Searches only when exactly six digits were typed, and the repository is queried only
        /// when the region has two characters. Any other region length leaves foundFarm null and
        /// shows the warning, and _searching is reset on every path out.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;

                if (_processDetailsView != null)
                {
                    string farmNumberOfView = _processDetailsView.FarmNumber;
                    _currentRegionNumber = _processDetailsView.FarmRegion;

                    if (farmNumberOfView.Length == 6)
                    {
                        Farm foundFarm = null;

                        if (_currentRegionNumber.Length == 2)
                        {
                            foundFarm = _farmRep.GetFarmWithNumberAndRegion (farmNumberOfView, _currentRegionNumber);
							_farmWasChanged = true;
                        }

                        if (foundFarm != null)
                        {
                            _currentFarm = foundFarm;
                            _processDetailsView.FarmName = _currentFarm.Name;
                            _farmWasChanged = true;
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
        /// Picking a different date clears _farmWasChanged, so rows under the old snapshot can be
        /// listed again; the table is not rebuilt here.
        /// </summary>
        public void OnDateSelected (DateTime date)
		{
			if (_currentDate != date) 
			{
				_farmWasChanged = false;
			}

			_currentDate = date;
			_processDetailsView.Date = date;
		}

		/// <summary>
		/// Each call starts a new thread that rewrites the shared row list and counters, then hands
		/// them to the view on the UI thread and restores the saved selection.
		/// </summary>
		public void OnShowTable ()
		{
			_viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

			new System.Threading.Thread ( new System.Threading.ThreadStart(() => 
			{
				PrepareHeadersForTable ();
				PrepareRowsForTable();

				_viewHelper.RunOnUiThread (() => 
				{
					_viewHelper.ProgressBarStop();

					_processDetailsView.ShowTable (rowsForTable, headerForTable, _currentSortingType);
					_processDetailsView.CountInseminations = countInseminations.ToString();
					_processDetailsView.CountRU = countRU.ToString();
					_processDetailsView.CountRUAmount = countRUAmount.ToString();
					_processDetailsView.CountTUPositive = countTUPositive.ToString();
					_processDetailsView.CountTUNegative = countTUNegative.ToString();
					_processDetailsView.CountTUUnsafe = countTUUnsafe.ToString();
					_processDetailsView.CountTUAmount = countTUAmount.ToString();
					_processDetailsView.RestoreSelection(currentSelectedPosition);;
				});
			})).Start();
        }

		/// <summary>
		/// For every role except BETRIEB the edit permission is checked per row; the position is
		/// stored for RestoreSelection.
		/// </summary>
		public void OnSaveSelection(int position, string type, int selectedRowTag)
        {
            if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.BETRIEB)
			{
				ProveEditPermissionsForEBBTechnician (type, selectedRowTag);
			}

			currentSelectedPosition = position;
			currentSelectedRowType = type;
        }

        /// <summary>
        /// Any type other than "Insemination" is treated as a service. Row tags of 0 or less, or
        /// records that cannot be found, leave edit mode unchanged.
        /// </summary>
        private void ProveEditPermissionsForEBBTechnician (string type, int rowTag) 
		{
			// if is *EBB-TECHNICIAN*, check if the row has been created
			// by the logged-in user, if not, disable the edit/delete-button
			// in the action bar (in GUI).

			if (type == "Insemination")
			{
				Insemination inseminationToCheck = null;

				if (rowTag > 0) 
				{
					inseminationToCheck = _inseminationRep.GetInseminationWithId (rowTag);
				}

				if (inseminationToCheck != null)
				{
					// Edit mode is turned off unless the record's technician number matches the
					// PersonalNumber of the regular technician.
					if (inseminationToCheck.TechnicianNumber != _settingsHelper.GetRegularTechnician()?.PersonalNumber)
					{
						_processDetailsView.EnableEditMode(false);
					}

					if (inseminationToCheck.TechnicianNumber == _settingsHelper.GetRegularTechnician()?.PersonalNumber)
					{
						_processDetailsView.EnableEditMode(true);	
					}
				}
			}
			else 
			{
				Service serviceToCheck = null;

				if (rowTag > 0)
				{
					serviceToCheck = _serviceRep.GetServiceWithId (rowTag);
				}

				if (serviceToCheck != null)
				{
					if (serviceToCheck.TechnicianNumber != _settingsHelper.GetRegularTechnician()?.PersonalNumber)
					{
						_processDetailsView.EnableEditMode (false);
					}

					if (serviceToCheck.TechnicianNumber == _settingsHelper.GetRegularTechnician()?.PersonalNumber)
					{
						_processDetailsView.EnableEditMode (true);
					}
				}
			}
		}

		/// <summary>
		/// Saves the new mode for later views; the current table is not rebuilt.
		/// </summary>
		public void OnTableSortingModeChanged (TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;

            // Save List sorting type
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

		/// <summary>
		/// Ids of 0 or less are ignored, and the record opens in READ mode.
		/// </summary>
		public void OnViewInsemination(int inseminationId)
        {
			Insemination tmpInsemination = null;

			if (inseminationId > 0)
            {
				tmpInsemination = _inseminationRep.GetInseminationWithId(inseminationId);
            }

			if (tmpInsemination != null)
            {
				ShowInseminationView(tmpInsemination, ViewMode.READ);
			}
        }

        public void OnViewService(int serviceId)
        {
			Service tmpService = null;

			if (serviceId > 0)
            {
				tmpService = _serviceRep.GetServiceWithId(serviceId);
            }

			if (tmpService != null)
            {
				ShowServiceView(tmpService, ViewMode.READ);
            }
        }

		public void OnNavigateBack ()
		{
			BackToOverviewAction ();
		}

		/// <summary>
		/// Marks edit mode as active, so SetDefaultValues keeps the update elements switched the
		/// same way when the view is refilled.
		/// </summary>
		public void OnSwitchToEditMode ()
		{
			_editModeEnabled = true;
			_viewMode = ViewMode.UPDATE;
			_processDetailsView.EnableViewElements ((int)_viewMode, false);
		}

		/// <summary>
		/// Asks for confirmation first. Yes writes the chosen farm and date into the process and
		/// updates it, No runs OnCancelEdit. Either way the screen returns to READ mode and the
		/// table is rebuilt.
		/// </summary>
		public void OnSaveEdit ()
		{
			_viewHelper.ShowDialogYesNo (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.MessageReallyChangeProcess), R.GetString (Resource.String.ButtonTextYes), R.GetString (Resource.String.ButtonTextNo),
				() => 
				{
					// YES
					_currentProcess.FarmNumber = _currentFarm.Number;
					// The process has to be updated before UpdateProcessChilds runs, because the
					// replacement children take their farm and date from _currentProcess.
					_currentProcess.Date = _currentDate;

					bool processUpdated = _processRep.UpdateProcessWithId(_currentProcess);

				    if (processUpdated)
				    {
                        UpdateProcessChilds();
						// Refreshed after the children have been moved; with the farm and date
						// equal again, PrepareRowsForTable stops listing old-process rows.
						_oldProcess = new Process (_currentProcess.Id, _currentProcess.ProcessNumber, _currentProcess.FarmNumber, _currentProcess.Date, _currentProcess.Status);
					}
					else
					{
						// When the update fails, the view fields are reset to the snapshot values
						// and a warning is shown.
						_processDetailsView.FarmNumber = _oldProcess.FarmNumber;
						_processDetailsView.Date = _oldProcess.Date;
						_viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantUpdateProcessesIntheDatabase));
					}

					_viewMode = ViewMode.READ;
					_processDetailsView.EnableViewElements((int)ViewMode.UPDATE, true);
					_editModeEnabled = false;

					OnShowTable();
				}, 
				() => 
				{
					// NO
					OnCancelEdit();
				});
		}

		/// <summary>
		/// Clears the farm and date so SetDefaultValues reloads both from the process, and holds
		/// _searching true so that no search runs while the fields are refilled.
		/// </summary>
		public void OnCancelEdit ()
		{
			_viewMode = ViewMode.READ;
			_currentFarm = null;
			_currentDate = DateTime.MinValue;

			_searching = true;
			SetDefaultValues ();
			_searching = false;

			_processDetailsView.EnableViewElements ((int)ViewMode.UPDATE, true);
		}
		#endregion
	}
}
