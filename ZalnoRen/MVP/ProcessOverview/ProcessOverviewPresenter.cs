/*
 * Drives a screen that lists processes in a three-column table, filtered by farm and date range,
 * and hands off to farm selection, process details and insemination entry. The view raises
 * MyViewCreated, and its InitializeView handler loads the saved sorting and region, fills the farm
 * fields and calls OnSetFilter. OnSetFilter checks the dates, builds headers and rows on a
 * background thread and shows them on the UI thread. Before switching screens the presenter drops
 * its view reference. Each return path switches back to the overview and resubscribes
 * InitializeView, so the screen is rebuilt from the fields this presenter keeps. Resuming a
 * process first checks the user role, any running process and the process's inseminations and
 * visitor fee.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.FarmSelection;
using System.Threading;
using ZalnoRen.MVP.ProcessDetails;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;

namespace ZalnoRen.MVP.ProcessOverview
{
    public class ProcessOverviewPresenter : IProcessOverviewPresenter, IPresenter
    {
		#region attribute
		private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
		private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
		private RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite();
		private RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
		private RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite();
		private SettingsHelper _settingsHelper = new SettingsHelper();
		private IViewHelper _viewHelper;
		IProcessOverviewView _processOverviewView;
		private bool _isComingFromChildView = false;
		/// <summary>
		/// Saved table position; OnSetFilter and the details back action reset it to -1, meaning no
		/// selection.
		/// </summary>
		private int currentSelectedPosition = -1;
		/// <summary>
		/// Re-entry guard for SearchFarmByNumberAndRegion, cleared again on every exit path of that
		/// method.
		/// </summary>
		private bool _searching;

		private TableSortingMode _currentSortingType;
		private Farm _currentFarm;

		/// <summary>
		/// Starting value only; SetDefaultValues and OnResetView replace it with the region from
		/// settings, and the view's region field can update it.
		/// </summary>
		private string _currentRegionNumber = "7*";
		/// <summary>
		/// Date filter bounds. A date pick reloads the list only once both are set.
		/// </summary>
		private DateTime? _currentDateMax;
		private DateTime? _currentDateMin;

		private List<TableHeaderColumn> headerForTable;
		private List<TableContentRow> rowsForTable = new List<TableContentRow>();
		#endregion attribute

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ZalnoRen.MVP.ProcessOverview.ProcessOverviewPresenter"/> class.
		/// </summary>
		/// <param name="view">View.</param>
		/// <param name="viewHelper">View helper.</param>
		public ProcessOverviewPresenter (IProcessOverviewView view, IViewHelper viewHelper)
		{
			// The presenter does no work until the view reports it was created; InitializeView
			// then fills it.
			_processOverviewView = view;
			_viewHelper = viewHelper;
			_processOverviewView.MyViewCreated += InitializeView;
		}
		#endregion constructor

		#region private methods
		/// <summary>
		/// Returns from farm selection without a choice. It switches back to the overview and
		/// resubscribes InitializeView, so the new view is filled from the state still held here,
		/// including any farm chosen earlier.
		/// </summary>
		private void ReturnFromChildView ()
		{
			_isComingFromChildView = false;
			_processOverviewView = null;
			_processOverviewView = (IProcessOverviewView)_viewHelper.SwitchView (ViewDefinitions.ProcessOverview, false);
			_processOverviewView.MyViewCreated += InitializeView;
		}

        private void SetDefaultValues()
        {
			// Falls back to sorting by column 0 ascending when no sorting was saved for this
			// screen.
			TableSortingMode tableSortingType = _settingsHelper.GetListSortingTypeForViewDefinition (ViewDefinitions.ProcessOverview);
			if (tableSortingType != null) {
				_currentSortingType = tableSortingType;
			} else {
				_currentSortingType = new TableSortingMode (ViewDefinitions.ProcessOverview, 0, true);
			}

			// The region always comes from settings here, replacing any region typed before the
			// view was recreated.
			_currentRegionNumber = _settingsHelper.GetCurrentRegion ();

			if (_processOverviewView != null) {
				if (_currentFarm != null) {
					// The farm number is split into a two-character region and a six-character
					// number, so Number needs at least eight characters; for example "12345678"
					// gives region "12" and number "345678".
					string FarmRegion = _currentFarm.Number.Substring (0, 2);
					string FarmNumber = _currentFarm.Number.Substring (2, 6);
					_processOverviewView.FarmRegion = FarmRegion;
					_processOverviewView.FarmNumber = FarmNumber;
					_processOverviewView.FarmName = _currentFarm.Name;
				} else {
					_processOverviewView.FarmRegion = _currentRegionNumber;
					_processOverviewView.FarmNumber = "";
					_processOverviewView.FarmName = "";
				}
				_processOverviewView.DateMin = _currentDateMin;
				_processOverviewView.DateMax = _currentDateMax;
				// Loads the table for the restored filters; skipped when no view is attached.
				OnSetFilter ();
			}

        }

		/// <summary>
		/// True only when no farm and neither date is set, so no filter is active. It is passed to
		/// the repository and, negated, decides whether the reset-filter option is shown.
		/// </summary>
		private bool ShowOnlyNotSendData()
		{
			return (_currentFarm == null && _currentDateMin == null && _currentDateMax == null);
		}

		private void PrepareHeadersForTable ()
		{
			// Column widths 34 + 33 + 33 add up to 100.
			headerForTable = new List<TableHeaderColumn> () {
				new TableHeaderColumn (R.GetString (Resource.String.FieldProcess), 34, typeof(string), TextAlign.LEFT, true),
				new TableHeaderColumn (R.GetString (Resource.String.FieldDate), 33, typeof(DateTime), TextAlign.LEFT, true),
				new TableHeaderColumn (R.GetString (Resource.String.FieldFarm), 33, typeof(string), TextAlign.LEFT, true)
			};
			if (_currentSortingType != null)
			{
				// A saved column index beyond the three columns leaves no column marked as the
				// sort column.
				if (headerForTable.Count > _currentSortingType.NumberOfColumn) {
					headerForTable [_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
					headerForTable [_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
				}
			}
		}

		private void PrepareRowsForTable ()
		{
			rowsForTable = new List<TableContentRow> ();

            List<Process> listOfProcesses = null;
			// Any role other than the enum's default value uses
			// GetProcessesWithFilterEBB_Tierarzt; the default role uses GetProcessesWithFilter,
			// both with the same filter arguments.
			if (_settingsHelper.GetRoleForCurrentUserSession() != default(UserRole))
				listOfProcesses = _processRep.GetProcessesWithFilterEBB_Tierarzt(_currentFarm, _currentDateMin, _currentDateMax, ShowOnlyNotSendData());
			else
				listOfProcesses = _processRep.GetProcessesWithFilter(_currentFarm, _currentDateMin, _currentDateMax, ShowOnlyNotSendData());
			
            // Each row holds the process number, the date as two-digit day, month and year joined
            // by dots, and the farm number, keyed by the process Id.
            foreach (Process process in listOfProcesses)
            {
                List<string> row = new List<string>();
				row.Add(process.ProcessNumber);
				row.Add(process.Date.ToString("dd.MM.yy"));
				row.Add(process.FarmNumber);
				rowsForTable.Add(new TableContentRow(process.Id, row));
            }
		}
		#endregion private methods

		#region implementation IPresenter
		#region properties

		public object GUI { get { return _processOverviewView; } }

		#endregion properties
		#region methods
		public void InitializeView()
		{
			// Filters are applied to the view before onAttach hands it this presenter.
			SetDefaultValues ();
			_processOverviewView.onAttach (this);
		}
		#endregion methods
		#endregion implementation IPresenter

		#region implementation IProcessOverviewPresenter
		/// <summary>
		/// Only records the typed region; nothing is reloaded until a farm search or filter runs.
		/// </summary>
		public void OnRegionOfFarmChanged()
		{
			if (_processOverviewView != null) {
				_currentRegionNumber = _processOverviewView.FarmRegion;
			}
		}

		public void OnSearchFarm ()
		{
			// Unsubscribes and drops the overview view before switching, so its events are no
			// longer handled while farm selection is shown.
			_processOverviewView.MyViewCreated -= InitializeView;
			_processOverviewView = null;
			_isComingFromChildView = true;
			FarmSelectionPresenter farmSelectionPresenter = new FarmSelectionPresenter ((IFarmSelectionView)_viewHelper.SwitchView (ViewDefinitions.FarmSelection, false), _viewHelper, _currentRegionNumber, false);
			// On a choice the overview is recreated. The farm is loaded by id only when the new
			// view reports creation, and InitializeView then shows that farm and reloads.
			farmSelectionPresenter.FarmSelectedAction += (int farmId) => { 
				_processOverviewView = (IProcessOverviewView)_viewHelper.SwitchView (ViewDefinitions.ProcessOverview, false);
				_processOverviewView.MyViewCreated += () => { 
					_currentFarm = _farmRep.GetFarmWithId(farmId);
					InitializeView();
				};};
			// Cancelling keeps the previous farm and filters.
			farmSelectionPresenter.FarmSelectionCanceled += () => {
				ReturnFromChildView ();
			};
		}

		public void SearchFarmByNumberAndRegion ()
		{
			// Calls made while a search is running are ignored.
			if (!_searching) {
				_searching = true;
				if (_processOverviewView != null) {
					string farmNumber = _processOverviewView.FarmNumber;
					_currentRegionNumber = _processOverviewView.FarmRegion;
					// Looks a farm up only when the number has exactly six characters and the
					// region exactly two. A six-character number with another region length
					// reports the farm as not present, and other number lengths do nothing.
					if (farmNumber.Length == 6) {
						Farm farm = null;
						if (_currentRegionNumber.Length == 2) {
							farm = _farmRep.GetFarmWithNumberAndRegion (farmNumber, _currentRegionNumber);
						}
						if (farm != null) {
							_currentFarm = farm;
							_processOverviewView.FarmName = _currentFarm.Name;
							this.OnSetFilter ();
						} else {
							_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.MessageFarmNotPresent));
							_searching = false;
							return;
						}
					}
				}
				_searching = false;
			}
		}

		public void OnDateMaxSelected (DateTime? date)
		{
			_currentDateMax = date;
			_processOverviewView.DateMax = date;
			// Picking only the upper date leaves the list unchanged until a lower date is also
			// set.
			if (_currentDateMin != null) {
				this.OnSetFilter ();
			}
		}

		public void OnDateMinSelected (DateTime? date)
		{
			_currentDateMin = date;
			_processOverviewView.DateMin = date;
			if (_currentDateMax != null) {
				this.OnSetFilter ();
			}
		}

		public void OnResetView (int mode)
		{
			// Only mode 0 resets: farm and dates are cleared, the region comes from settings, the
			// reset option is hidden and the unfiltered list is reloaded.
			if (mode == 0) {
				_currentFarm = null;
				_currentRegionNumber = _settingsHelper.GetCurrentRegion ();
				_currentDateMax = null;
				_currentDateMin = null;
				if (_processOverviewView != null) {
					_processOverviewView.FarmName = "";
					_processOverviewView.FarmNumber = "";
					_processOverviewView.FarmRegion = _currentRegionNumber;
					_processOverviewView.DateMin = null;
					_processOverviewView.DateMax = null;
					_processOverviewView.ShowResetFilterOption (false);
				}
				OnSetFilter ();
			}
		}

		public void OnSetFilter()
		{
			// Any new filter invalidates the saved row position.
			currentSelectedPosition = -1;
			bool validationFails = false;
			// Dates are checked only when both are set, and a failed check shows a warning and
			// returns without reloading. A future start or end date is also replaced by the
			// current time, in the field and the view, so it passes that check next time.
			if (_currentDateMin != null && _currentDateMax != null)
			{
				if(_currentDateMin.Value > DateTime.Now)
				{
					_viewHelper.ShowDialogMessage("Warnung", "Das Startdatum darf nicht in der Zukunft liegen.");
					_currentDateMin = DateTime.Now;
					_processOverviewView.DateMin = DateTime.Now;
					validationFails = true;
					return;
				}
				if(_currentDateMax.Value > DateTime.Now)
				{
					_viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht in der Zukunft liegen.");
					_currentDateMax = DateTime.Now;
					_processOverviewView.DateMax = DateTime.Now;
					validationFails = true;
					return;
				}
				// Equal dates pass; only a start after the end is rejected, and both dates are
				// left for the user to correct.
				if (_currentDateMin.Value > _currentDateMax.Value) {
					_viewHelper.ShowDialogMessage ("Warnung", "Das Enddatum darf nicht vor dem Startdatum liegen.");
					validationFails = true;
					return;
				}
			}
			if (!validationFails)
			{
				_processOverviewView.ShowResetFilterOption (!ShowOnlyNotSendData());
				_viewHelper.ProgressBarStart (R.GetString (Resource.String.MessagePreparingData));
				// Headers and rows are built off the UI thread. The filled fields are then handed
				// to the view inside RunOnUiThread, which also stops the progress bar started
				// above.
				Thread th = new Thread (() => {
					PrepareHeadersForTable ();
					PrepareRowsForTable ();
					_viewHelper.RunOnUiThread (() => {
						_viewHelper.ProgressBarStop ();
						_processOverviewView.ShowTable (rowsForTable, headerForTable, _currentSortingType);
						_processOverviewView.RemovePreviousSelection ();
					});
				});
				th.Start ();
			}
		}

		public void OnSaveSelection (int position)
		{
			currentSelectedPosition = position;
		}
        
        /// <summary>
        /// Stores and persists the new sorting without reloading; it is used the next time headers
        /// are built.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;

	        _settingsHelper.SaveListSortingType(_currentSortingType);
        }

		/// <summary>
		/// Called when user click on the view detail button.
		/// </summary>
		public void OnViewDetails(int processId)
		{
			Process currentProcess = null;
			// An id of zero or less, or an id with no stored process, shows the select-a-process
			// warning.
			if (processId > 0) {
				currentProcess = _processRep.GetProcessWithId (processId);
			}
			if (currentProcess != null) {
				_processOverviewView = null;


				Process runningProcess = null;
				_processRep.GetRunningProcess (out runningProcess);
				// Details allow editing only when no process is currently running.
				bool view_Edit_Mode = runningProcess == null ? true : false;

				IProcessDetailsView view = (IProcessDetailsView)_viewHelper.SwitchView (ViewDefinitions.ProcessDetails, false);
				ProcessDetailsPresenter presenter = new ProcessDetailsPresenter (view, _viewHelper, ViewMode.READ, view_Edit_Mode, currentProcess);
				// Going back from details resets the selection and recreates the overview, whose
				// InitializeView reloads it with the filters kept here.
				presenter.BackToOverviewAction += () => {
					_isComingFromChildView = true; 
					view = null; presenter = null; 
					currentSelectedPosition = -1;
					_processOverviewView = (IProcessOverviewView)_viewHelper.SwitchView (ViewDefinitions.ProcessOverview, false);
					_processOverviewView.MyViewCreated += InitializeView; 
					_isComingFromChildView = false;
				};
			} else {
				_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.PleaseFirstSelectProcess));
			}
		}

		/// <summary>
		/// Called when user clicked on the resume process button.
		/// </summary>
		public void OnResumeProcess(int processId)
		{
			Process selectedProcess = null;
			Process runningProcess = null;
            if (processId > 0)
            {
                selectedProcess = _processRep.GetProcessWithId(processId);
            }

			// Users with the PROGRAMMART_EBB role skip the running-process check and resume with
			// no running process passed.
			if (_settingsHelper.GetRoleForCurrentUserSession () == UserRole.PROGRAMMART_EBB) {
				ResumeSelectedProcess (selectedProcess, runningProcess);
			} else {
				// Other roles may resume only when no process is running; otherwise the warning
				// names the running process number.
				if (_processRep.GetRunningProcess (out runningProcess)) {
					_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), 
						String.Format (R.GetString (Resource.String.MessageStopRunningProcessFirst), runningProcess.ProcessNumber));
				} else {
					this.ResumeSelectedProcess (selectedProcess, runningProcess);
				}
			}
		}

		private void ResumeSelectedProcess(Process selectedProcess, Process runningProcess)
		{
			// A null process, from an id of zero or less or an unknown id, shows the
			// select-a-process warning.
			if (selectedProcess != null) {
				Farm farm = _farmRep.GetFarmWithFarmNumber (selectedProcess.FarmNumber);
				// The process's farm must exist in the farm repository; otherwise resuming is
				// refused and the farm number is shown.
				if (farm == null) {
					_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), 
						String.Format (R.GetString (Resource.String.MessageCantResumeProcess), selectedProcess.FarmNumber));
				} else {
					// Choosing the process that is already running, matched by process number and
					// date, only switches to the insemination entry view and starts nothing.
					if (runningProcess != null && selectedProcess.ProcessNumber == runningProcess.ProcessNumber && selectedProcess.Date == runningProcess.Date) {
						_viewHelper.SwitchView (ViewDefinitions.DataEntryInsemination, true);
					} else {
						var hasInseminations = _inseminationRep.GetInseminationsCountInProcess (selectedProcess) > 0;
						var visitorFeeCanceled = _serviceRep.ProcessHasOnlyCanceledVisitorFee (selectedProcess);
						// A process with no inseminations whose visitor fee is only cancelled
						// cannot be resumed.
						if (!hasInseminations && visitorFeeCanceled) {
							_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantResumeProcess));
							return;
						}
						
						// Users with the default role must confirm before the old process starts;
						// other roles start it directly. Either way the process is started by id,
						// and a new insemination entry presenter is created in CREATE mode with
						// LoadOldState false.
						if (_settingsHelper.GetRoleForCurrentUserSession () == default(UserRole)) {
							_viewHelper.ShowDialogYesNo (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.MessageAskUserToStartOldProcess),
								R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), delegate {
								_processRep.StartProcessWithId(selectedProcess.Id);
									DataEntryInseminationPresenter presenter = new DataEntryInseminationPresenter((IDataEntryInseminationView)_viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false), _viewHelper, ViewMode.CREATE, null);
									presenter.LoadOldState = false;
								}, 
								delegate { 
									// nothing 
								});
						} else {
									_processRep.StartProcessWithId(selectedProcess.Id);
									DataEntryInseminationPresenter presenter = new DataEntryInseminationPresenter((IDataEntryInseminationView)_viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false), _viewHelper, ViewMode.CREATE, null);
									presenter.LoadOldState = false;
						}
					}
				}
			} else {
				_viewHelper.ShowDialogMessage (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.PleaseFirstSelectProcess));
			}
		}
		#endregion implementation IProcessOverviewPresenter
    }
}
