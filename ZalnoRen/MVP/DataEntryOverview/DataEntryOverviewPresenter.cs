/*
 * Presenter for a combined list of inseminations and services. It keeps the current filter (type,
 * farm, animal, bull and date range) in its own fields, loads matching records from the SQLite
 * repositories, turns them into table rows and hands them to the view. Every filter change ends in
 * OnSetFilter, which checks the date range, builds headers and rows on a worker thread and then
 * shows the table on the UI thread. Choosing a farm, animal or bull, or opening a record, replaces
 * the overview with a child view; on return the presenter gets a new overview view and runs
 * InitializeView again when that view raises MyViewCreated, so the filter fields are refilled from
 * presenter state. Deleting only sets a deleted status and never removes rows, and an insemination
 * may first be turned into a new service record. Printing reloads every row the view currently
 * holds and writes the records into a PDF table.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;
using ZalnoRen.MVP.Selection.BullSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZalnoRen.MVP.DataEntryOverview
{
    /// <summary>
    /// The presenter creates all of its repositories and the settings helper itself in field
    /// initializers; only the view and the view helper are passed in from outside.
    /// </summary>
    public class DataEntryOverviewPresenter : IDataEntryOverviewPresenter, IPresenter
    {
        /// <summary>
        /// The farm, bull, user and log repositories are not used to build the list itself; they
        /// serve PDF output, delete permissions and log entries.
        /// </summary>
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        /// <summary>
        /// The codeset repository is reached through its interface and is asked by codeset name for
        /// status and service-type values each time one is needed.
        /// </summary>
        private IRepositoryCodesets _codesetRep = new RepositoryCodesetsPoolSqlite();
        private RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
        private RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite();
        private RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite();
        private RepositoryUsersSqlite _userRep = new RepositoryUsersSqlite();
        private SettingsHelper _settingsHelper = new SettingsHelper();
        private RepositoryDataEntryLogSqlite _dataEntryLogRep = new RepositoryDataEntryLogSqlite();

        /// <summary>
        /// The view helper switches views, shows dialogs, toasts and the progress bar, and marshals
        /// work back onto the UI thread.
        /// </summary>
        private IViewHelper _viewHelper;
        /// <summary>
        /// This is set to null whenever a child view takes over and replaced by the view that
        /// SwitchView returns on the way back, which is why several handlers check it for null
        /// before use.
        /// </summary>
        private IDataEntryOverviewView _dataEntryOverviewView;

        /// <summary>
        /// Starts at -1 with an empty type, meaning no row has been chosen yet; OnSaveSelection
        /// overwrites both on each selection.
        /// </summary>
        private int currentSelectedPosition = -1;
        private string currentSelectedRowType = "";

        private bool _isComingFromChildView;
        /// <summary>
        /// Guards SearchFarmByNumberAndRegion and SearchBullByNumber against being re-entered while
        /// a search runs; both methods reset it on every path that leaves them.
        /// </summary>
        private bool _searching;
        private TableSortingMode _currentSortingType;
        /// <summary>
        /// Holds the chosen list type: 0 loads inseminations and services, 1 only inseminations and
        /// 2 only services, as PrepareRowsForTable branches on it.
        /// </summary>
        private int _currentType;
        /// <summary>
        /// Replaced by the region from settings in SetDefaultValues and OnResetView, and by
        /// whatever the user typed into the region field.
        /// </summary>
        private string _currentRegionNumber = "7*";
        /// <summary>
        /// The farm, animal, bull and both dates form the filter; null means that criterion is not
        /// set, and ShowOnlyNotSendData treats all of them null together with type 0 as an
        /// unfiltered view.
        /// </summary>
        private Farm _currentFarm;
        private Animal _currentAnimal;
        private Bull _currentBull;
        private DateTime? _currentDateMax;
        private DateTime? _currentDateMin;

        /// <summary>
        /// Headers and rows are rebuilt from scratch by the Prepare methods on the worker thread in
        /// OnSetFilter and then passed to ShowTable.
        /// </summary>
        private List<TableHeaderColumn> headerForTable;
        private List<TableContentRow> rowsForTable = new List<TableContentRow>();
        /// <summary>
        /// True when a running process exists and the session role is not the EBB role; it feeds
        /// the edit lock set in SetDefaultValues.
        /// </summary>
        private bool _anyProcessActive;

        /// <summary>
        /// Setup is deferred: the constructor only stores its dependencies and waits for the view
        /// to raise MyViewCreated before any data is read or shown.
        /// </summary>
        public DataEntryOverviewPresenter(IDataEntryOverviewView view, IViewHelper viewHelper)
        {
            _dataEntryOverviewView = view;
            _viewHelper = viewHelper;

            _dataEntryOverviewView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Builds the three type choices with ids 0, 1 and 2, the same ids PrepareRowsForTable
        /// branches on, and passes the current type along so the view can show it as chosen.
        /// </summary>
        private void GetTypesAndShow()
        {
            List<KeyValuePair<int, string[]>> types = new List<KeyValuePair<int, string[]>>();

            types.Add(new KeyValuePair<int, string[]>(0, new string[] { "Alle" }));
            types.Add(new KeyValuePair<int, string[]>(1, new string[] { "BS" }));
            types.Add(new KeyValuePair<int, string[]>(2, new string[] { "DL" }));

            _dataEntryOverviewView.ShowTypes(types, _currentType);
        }

        /// <summary>
        /// Used when a farm, animal or bull selection is canceled: the old view reference is
        /// dropped, a fresh overview view is requested, and InitializeView is hooked to it so the
        /// unchanged filter state is written back into the new view.
        /// </summary>
        private void ReturnFromChildView()
        {
            _isComingFromChildView = false;
            _dataEntryOverviewView = null;

            _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);

            _dataEntryOverviewView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Restores all view state from presenter fields. The order matters: process state and sort
        /// mode are read first, the region is read before the farm fields may fall back to it, and
        /// OnSetFilter runs last so the table is loaded with the restored filter.
        /// </summary>
        private void SetDefaultValues()
        {
            Process proc = null;
            // proc stays null when no process is running, which the check below turns into false.
            _processRep.GetRunningProcess(out proc);

            // For the EBB role a running process never locks editing here; that role's lock is
            // decided by RefuseChangeForEBB instead, and both results are combined further down.
            if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_EBB)
            {
                _anyProcessActive = false;
            }
            else
            {
                _anyProcessActive = proc != null ? true : false;
            }

            // A sorting mode saved earlier by OnTableSortingModeChanged wins over the default.
            TableSortingMode savedSortingType = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.DataEntryOverview);
            if (savedSortingType != null)
            {
                // Without a saved mode the list is sorted by column 0, the farm column, with the
                // ascending flag set to true.
                _currentSortingType = savedSortingType;
            }
            else
            {
                // Standard Sortierung
                _currentSortingType = new TableSortingMode(ViewDefinitions.DataEntryOverview, 0, true);
            }

            GetTypesAndShow();

            // The region comes from settings every time the view is initialized, but the region
            // field shows it only when no farm is chosen.
            _currentRegionNumber = _settingsHelper.GetCurrentRegion();

            if (_dataEntryOverviewView != null)
            {
                // Editing is blocked when a process is running or when RefuseChangeForEBB objects;
                // OnSaveSelection can later change this per selected row for other roles.
                _dataEntryOverviewView.RefuseInseminationsAndServicesChanges(_anyProcessActive || RefuseChangeForEBB());

                if (_currentFarm != null)
                {
                    // The farm number is split into a two-character region and the six characters
                    // after it; for example "12345678" gives region "12" and number "345678". The
                    // number must have at least eight characters or Substring throws.
                    var currentRegion = _currentFarm.Number.Substring(0, 2);
                    var currentFarmNumber = _currentFarm.Number.Substring(2, 6);
                    _dataEntryOverviewView.FarmRegion = currentRegion;
                    _dataEntryOverviewView.FarmNumber = currentFarmNumber;
                    _dataEntryOverviewView.FarmName = _currentFarm.Name;
                }
                else
                {
                    _dataEntryOverviewView.FarmRegion = _currentRegionNumber;
                    _dataEntryOverviewView.FarmNumber = "";
                    _dataEntryOverviewView.FarmName = "";
                }

                if (_currentAnimal != null)
                {
                    _dataEntryOverviewView.AnimalName = _currentAnimal.Name;
                    // Shows five characters starting at index 2 of the seven-position ear number,
                    // so "AB12345" appears as "12345".
                    _dataEntryOverviewView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber.Substring(2, 5);
                    _dataEntryOverviewView.AnimalNumber2 = _currentAnimal.FivePositionsEarNumber;
                }

                if (_currentBull != null)
                {
                    _dataEntryOverviewView.BullName = _currentBull.Name;
                    _dataEntryOverviewView.BullNumber = _currentBull.Number;
                }

                _dataEntryOverviewView.DateMin = _currentDateMin;
                _dataEntryOverviewView.DateMax = _currentDateMax;

                // Reloads the table with the restored filter, so returning from a child view shows
                // the same selection as before.
                OnSetFilter();
            }
        }

        /// <summary>
        /// Returns true only for the EBB role when the configured regular technician's personal
        /// number differs from the current user's. With no regular technician set, the
        /// null-conditional yields null, which differs from any non-null personal number, so
        /// changes are refused.
        /// </summary>
        private bool RefuseChangeForEBB()
        {
            var usertype = _settingsHelper.GetRoleForCurrentUserSession();
            var technician = _settingsHelper.GetRegularTechnician();
            var user = _settingsHelper.GetCurrentUser();

            //Wenn der anstehende Prozess ein EBB-Prozess ist, die Sicht auf die Besamungen auf dem Service aber nicht von dem eingestellten Regular-Technicianzusammenhängt, soll die Funktionalität verboten werden.
            if (usertype == UserRole.PROGRAMMART_EBB)
            {
                if (technician?.PersonalNumber != user.PersonalNumber)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// True only when no filter is set at all and the type is 0. The result is passed to both
        /// repository queries and, negated, decides whether the reset-filter option is shown;
        /// choosing only a bull, for instance, makes it false.
        /// </summary>
        private bool ShowOnlyNotSendData()
        {
            return _currentFarm == null && _currentAnimal == null && _currentBull == null &&
                   _currentDateMin == null && _currentDateMax == null && _currentType == 0;
        }

        /// <summary>
        /// Opens the insemination detail view. Read mode is always allowed; update mode only when
        /// the record still has one of the two new statuses, otherwise a warning is shown and the
        /// overview stays open.
        /// </summary>
        private void ShowInseminationView(Insemination insemination, ViewMode mode)
        {
            if (insemination.DatasetStatus.Id == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Id ||
                insemination.DatasetStatus.Id == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT").Id ||
                mode == ViewMode.READ)
            {
                // The view reference is cleared before switching so nothing writes to the overview
                // while the detail view is on screen.
                _dataEntryOverviewView = null;
                var view = (IDataEntryInseminationView)_viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, false);
                var presenter = new DataEntryInseminationPresenter(view, _viewHelper, mode, insemination);
                // When the detail view is left, the overview is recreated and InitializeView is
                // hooked to it, which reloads the list so edits made in the detail view appear.
                presenter.BackToOverviewAction += () =>
                {
                    _isComingFromChildView = true;
                    view = null;
                    presenter = null;
                    _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);
                    _dataEntryOverviewView.MyViewCreated += InitializeView;
                    _isComingFromChildView = false;
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageImpossibleToEditInsemination));
            }
        }

        /// <summary>
        /// Same rule as for inseminations: any status may be viewed, but only records with one of
        /// the two new statuses may be edited.
        /// </summary>
        private void ShowServiceView(Service service, ViewMode mode)
        {
            if (service.DatasetStatus.Id == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Id ||
                service.DatasetStatus.Id == _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT").Id ||
                mode == ViewMode.READ)
            {
                _dataEntryOverviewView = null;
                var view = (IDataEntryServiceView)_viewHelper.SwitchView(ViewDefinitions.DataEntryService, false);
                var presenter = new DataEntryServicePresenter(view, _viewHelper, mode, service);
                // Returning from the service view recreates the overview the same way as after the
                // insemination view, so the list is rebuilt with the unchanged filter.
                presenter.BackToOverviewAction += () =>
                {
                    _isComingFromChildView = true;
                    view = null;
                    presenter = null;
                    _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);
                    _dataEntryOverviewView.MyViewCreated += InitializeView;
                    _isComingFromChildView = false;
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageImpossibleToEditService));
            }
        }

        /// <summary>
        /// Builds seven header columns matching the seven cells that AddInseminationCell and
        /// AddServiceCell write, in the same order. Only the date column is typed DateTime and the
        /// S column int, and the S column and the trailing type column have their last flag set to
        /// false.
        /// </summary>
        private void PrepareHeadersForTable()
        {
            headerForTable = new List<TableHeaderColumn>();

            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldFarm), 31, typeof(string), TextAlign.LEFT, true, 0));
            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldEarNumber), 22, typeof(string), TextAlign.LEFT, true, 0));
            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB), 4, typeof(string), TextAlign.LEFT, true, 0));
            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull), 33, typeof(string), TextAlign.LEFT, true, 0));
            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate), 21, typeof(DateTime), TextAlign.LEFT, true, 0));
            headerForTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldS), 4, typeof(int), TextAlign.LEFT, false, 0));
            headerForTable.Add(new TableHeaderColumn("", 0, typeof(string), TextAlign.LEFT, false, 0));   // Um Typ-Dataset in Rows zu übergeben

            // The saved column index is applied only when it lies inside the header list, so a
            // stored index of 7 or more leaves every header unmarked; an index of 4, for example,
            // marks the date column.
            if (_currentSortingType != null && headerForTable.Count > _currentSortingType.NumberOfColumn)
            {
                headerForTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
        }

        /// <summary>
        /// Collects the records for the current filter and turns them into rows. Inseminations load
        /// for types 0 and 1, services for types 0 and 2, but services are left out whenever a bull
        /// is chosen because the service query takes no bull.
        /// </summary>
        private void PrepareRowsForTable()
        {
            rowsForTable = new List<TableContentRow>();

            string DetailsSync = "";
            var insemination_service_list = new List<ServiceBase>();

            if (_currentType == 0 || _currentType == 1)
            {
                var insemList = _inseminationRep.GetInseminationsWithFilter(_currentFarm, _currentAnimal,
                                                                          _currentBull,
                                                                          _currentDateMin,
                                                                          _currentDateMax, out DetailsSync, ShowOnlyNotSendData());
                insemination_service_list.AddRange(insemList);
            }

            if ((_currentType == 0 || _currentType == 2) && _currentBull == null)
            {
                var servList = _serviceRep.GetServicesWithFilter(_currentFarm, _currentAnimal,
                                                               _currentDateMin,
                                                               _currentDateMax, out DetailsSync, ShowOnlyNotSendData());
                insemination_service_list.AddRange(servList);
            }

            // Merging and sorting by Timestamp newest first interleaves both record kinds; a
            // service saved after an insemination appears above it regardless of their dates.
            var sortedList = insemination_service_list.OrderByDescending(el => el.Timestamp).ToList();
            foreach (var item in sortedList)
            {
                // Exact type comparison is used, so an object whose runtime type is a subclass of
                // Service or Insemination gets no row.
                if (item.GetType() == typeof(Service))
                {
                    AddServiceCell(item as Service);
                }
                else if (item.GetType() == typeof(Insemination))
                {
                    AddInseminationCell(item as Insemination);
                }
            }
        }

        /// <summary>
        /// Writes two cell lists that differ only in the date format, full year for the normal
        /// layout and day and month only for the mobile layout. The seventh cell holds the record
        /// kind that GeneratePDF reads back from CellsData[6].
        /// </summary>
        private void AddInseminationCell(Insemination insemination)
        {
            List<string> cellData = new List<string>();
            cellData.Add(insemination.FarmNumber);
            // Shows the last five characters of the ear number, so "DE0123456789" becomes "56789";
            // an ear number shorter than five characters makes Substring throw.
            cellData.Add(insemination.EarNumber.Substring(insemination.EarNumber.Length - 5, 5));
            cellData.Add(insemination.Counter.ToString());
            cellData.Add(insemination.BullNumber);
            cellData.Add(insemination.Date.ToString("dd.MM.yyyy"));
            cellData.Add(insemination.DatasetStatus.Value);
            cellData.Add("Insemination");

            List<string> cellDataMobile = new List<string>();
            cellDataMobile.Add(insemination.FarmNumber);
            cellDataMobile.Add(insemination.EarNumber.Substring(insemination.EarNumber.Length - 5, 5));
            cellDataMobile.Add(insemination.Counter.ToString());
            cellDataMobile.Add(insemination.BullNumber);
            cellDataMobile.Add(insemination.Date.ToString("dd.MM"));
            cellDataMobile.Add(insemination.DatasetStatus.Value);
            cellDataMobile.Add("Insemination");

            // The record id is stored with the row, and GeneratePDF reloads each record through
            // the row's Tag.
            rowsForTable.Add(new TableContentRow(insemination.Id, cellData, cellDataMobile));
        }

        /// <summary>
        /// Fills the same seven columns as an insemination row, reusing them for service data: the
        /// ear-number column shows amount and time unit, the counter column a fixed "0" and the
        /// bull column the service's order codeset value.
        /// </summary>
        private void AddServiceCell(Service service)
        {
            // Amount 3 and time unit 2, for example, give the text "3/2".
            string counter = service.Amount.ToString() + "/" + service.TimeUnit.ToString();
            string bullText = service.OrderNumberService.Value;

            List<string> cellData = new List<string>();
            cellData.Add(service.FarmNumber);
            cellData.Add(counter);
            cellData.Add("0");
            cellData.Add(bullText);
            cellData.Add(service.Date.ToString("dd.MM.yyyy"));
            cellData.Add(service.DatasetStatus.Value);
            cellData.Add("Service");

            List<string> cellDataMobile = new List<string>();
            cellDataMobile.Add(service.FarmNumber);
            cellDataMobile.Add(counter);
            cellDataMobile.Add("0");
            cellDataMobile.Add(bullText);
            cellDataMobile.Add(service.Date.ToString("dd.MM"));
            cellDataMobile.Add(service.DatasetStatus.Value);
            cellDataMobile.Add("Service");

            rowsForTable.Add(new TableContentRow(service.Id, cellData, cellDataMobile));
        }

        /// <summary>
        /// Creates a new unsent service of the KZ_DL_RU type from an insemination, copying process
        /// number, dataset, date, technician, farm, ear number, payment and representation fields.
        /// The new service gets the new-unknown status and the current time as timestamp. A log
        /// entry is written after the save attempt whether or not it succeeded, and the save result
        /// is returned so the caller decides whether to delete the insemination.
        /// </summary>
        private bool TransformInseminationIntoServiceRU(Insemination selectedInsemination)
        {
            var cs_serviceType_ru = _codesetRep.GetCodesetWithName("KZ_DL_RU");

            Service service = new Service(selectedInsemination.ProcessNumber, selectedInsemination.Dataset,
                selectedInsemination.Date, selectedInsemination.TechnicianNumber, selectedInsemination.FarmNumber);
            service.EarNumber = selectedInsemination.EarNumber;
            service.OrderNumberService = cs_serviceType_ru;
            service.DatasetStatus = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
            service.PaymentMethod = selectedInsemination.PaymentMethod;
            service.RepresentationType = selectedInsemination.RepresentationType;
            service.Representative = selectedInsemination.Representative;
            service.Timestamp = DateTime.Now;
            service.Send = false;

            int specialValue = 0;
            // TryParse leaves 0 when the codeset's special value is not an integer, so "12"
            // becomes 12 while an empty or non-numeric value becomes 0.
            int.TryParse(cs_serviceType_ru.SpecialValue, out specialValue);

            service.SpecialValue = specialValue;

            bool success = _serviceRep.SaveNewService(service);
            _dataEntryLogRep.InsertServiceLogEntry(service);

            return success;
        }

        /// <summary>
        /// Marks an insemination as deleted instead of removing it: already sent records get the
        /// deleted-known status, unsent ones the deleted-unknown status, and Send is reset to false
        /// in both cases.
        /// </summary>
        private void DeleteSelectedInsemination(Insemination selectedInsemination, Codeset cs_deleted_unknown, Codeset cs_deleted_known, bool showToastMessage = true)
        {
            if (selectedInsemination.Send)
            {
                selectedInsemination.DatasetStatus = cs_deleted_known;
            }
            else
            {
                selectedInsemination.DatasetStatus = cs_deleted_unknown;
            }
            selectedInsemination.Send = false;

            // Only after the update succeeds are the toast, the movement update and the reload
            // done; on failure just a warning dialog appears and no movement change is made.
            if (_inseminationRep.UpdateExisitingInsemination(selectedInsemination))
            {
                if (showToastMessage)
                {
                    _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageDeleteInseminationSuccess));
                }

                // The movements helper runs in delete mode with the insemination as its record and
                // only after the status change was stored.
                MovementsHelper movementHelper = new MovementsHelper(MovementEditMode.Delete, null, selectedInsemination, false);
                movementHelper.Execute();

                // Reloads the list so the new deleted status is shown.
                OnSetFilter();
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantDeleteInsemination));
            }
        }

        /// <summary>
        /// Runs on the worker thread started by OnPrintCalled. It walks the rows the view currently
        /// holds, reloads each record by its Tag, fills sixteen DataTable columns, adds up the fees
        /// and collects the dataset numbers. The full PDF path is returned on success; an empty
        /// string is returned when there are no rows or the document could not be created, and
        /// OnPrintCalled stops at that empty string.
        /// </summary>
        private string GeneratePDF()
        {
            DataTable dt = new DataTable("Besamungen");

           var lines = _dataEntryOverviewView.TableContentRows; ;
            
            List<ColumnInfo> columnInfos = new List<ColumnInfo>();
            decimal sum = 0;
            List<string> idList = new List<string>();

            dt.Columns.Add("Beleg", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Datum", typeof(DateTime)).AllowDBNull = true;
            dt.Columns.Add("Betrieb", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Ohr-Nummer", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("ET", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("BNr", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("TA", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Bulle", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Portion", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("bez", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Gebühr", typeof(decimal)).AllowDBNull = true;
            dt.Columns.Add("ZA", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("VA", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Vertreter", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Container", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("Status", typeof(string)).AllowDBNull = true;

            foreach (var line in lines)
            {
                var row = dt.NewRow();

                // The hidden seventh cell decides which repository is asked; a row whose cell
                // matches neither kind is still added, with every field left empty.
                if (line.CellsData[6] == "Insemination")
                {
                    var ins = _inseminationRep.GetInseminationWithId(line.Tag);
                    var farm = _farmRep.GetFarmWithFarmNumber(ins.FarmNumber);
                    var bull = _bullRep.GetBullWithNumber(ins.BullNumber);

                    // Fees of inseminations and services go into one sum, which appears in the
                    // footer.
                    sum += ins.Fee;
                    idList.Add(ins.Dataset);

                    row["Beleg"] = ins.Dataset;
                    row["Datum"] = ins.Timestamp;
                    // The farm cell holds two lines, number and name, with a fixed placeholder
                    // text when the farm number is not found.
                    row["Betrieb"] = farm != null ? ins.FarmNumber + "\n" + farm.Name : ins.FarmNumber + "\nUnbekannter Betrieb";
                    row["Ohr-Nummer"] = ins.EarNumber;
                    // Missing optional codesets are printed as "0" so the cell is never empty.
                    row["ET"] = ins.EmbryoTransfer != null ? ins.EmbryoTransfer.Value : "0";
                    row["BNr"] = ins.Counter;
                    row["TA"] = ins.AnimalType.Value;
                    row["Bulle"] = bull != null ? ins.BullNumber + "\n" + bull.Name : ins.BullNumber + "\nUnbekannter Bulle";
                    row["Portion"] = ins.Portion != null ? ins.Portion.Value : "0";
                    row["bez"] = ins.PaidBy != null ? ins.PaidBy.Value : "0";
                    row["Gebühr"] = ins.Fee;
                    row["ZA"] = ins.PaymentMethod.Value;
                    row["VA"] = ins.RepresentationType != null ? ins.RepresentationType.Value : "0";
                    // Representative and container are compared with the empty string; an empty
                    // value prints as "0".
                    row["Vertreter"] = ins.Representative != String.Empty ? ins.Representative : "0";
                    row["Container"] = ins.Container != String.Empty ? ins.Container : "0";
                    row["Status"] = ins.DatasetStatus.Value;
                }

                if (line.CellsData[6] == "Service")
                {
                    var ser = _serviceRep.GetServiceWithId(line.Tag);
                    var farm = _farmRep.GetFarmWithFarmNumber(ser.FarmNumber);

                    sum += ser.Fee;
                    idList.Add(ser.Dataset);

                    row["Beleg"] = ser.Dataset;
                    row["Datum"] = ser.Timestamp;
                    row["Betrieb"] = farm != null ? ser.FarmNumber + "\n" + farm.Name : ser.FarmNumber + "\nUnbekannter Betrieb";
                    row["Ohr-Nummer"] = ser.EarNumber;
                    // Services have no embryo transfer, counter, portion, payer, representation
                    // type or representative, so those columns hold "0".
                    row["ET"] = "0";
                    row["BNr"] = "0";
                    // For services the TA column carries the order codeset's special value and the
                    // bull column its value and description on two lines.
                    row["TA"] = ser.OrderNumberService.SpecialValue;
                    row["Bulle"] = ser.OrderNumberService.Value + "\n" + ser.OrderNumberService.Description;
                    row["Portion"] = "0";
                    row["bez"] = "0";
                    row["Gebühr"] = ser.Fee;
                    row["ZA"] = ser.PaymentMethod.Value;
                    row["VA"] = "0";
                    row["Vertreter"] = "0";
                    // The container column holds the service's reason value for service rows.
                    row["Container"] = ser.Reason != null ? ser.Reason.Value : "0";
                    row["Status"] = ser.DatasetStatus.Value;
                }

                dt.Rows.Add(row);
            }

            // The PDF columns are only set up when at least one row was produced; ColumnIndex
            // follows the DataTable column order, and ProportionalDistribution sets each column's
            // relative width.
            if (dt.Rows.Count != 0)
            {
                columnInfos.Add(new ColumnInfo { ColumnIndex = 0, DisplayName = "Beleg", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 2.7 });
                // The date prints as day and month only, and the fee column below uses two decimal
                // places.
                columnInfos.Add(new ColumnInfo { ColumnIndex = 1, DisplayName = "Datum", HorizAlign = HorizontalAlignment.Left, ValueFormat = "dd.MM", ProportionalDistribution = 1.7 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 2, DisplayName = "Betrieb", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 2.5 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 3, DisplayName = "Ohr-Nummer", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 4.1 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 4, DisplayName = "ET", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 5, DisplayName = "B", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 6, DisplayName = "TA", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 7, DisplayName = "Bulle", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 2.0 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 8, DisplayName = "Port.", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 9, DisplayName = "Bez.", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 10, DisplayName = "Geb.", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0.00", ProportionalDistribution = 1.7 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 11, DisplayName = "ZA", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 12, DisplayName = "VA", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.8 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 13, DisplayName = "Vert", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.4 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 14, DisplayName = "Cont", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.4 });
                columnInfos.Add(new ColumnInfo { ColumnIndex = 15, DisplayName = "S", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 0.6 });

                var user = _settingsHelper.GetCurrentUser();

                // The file name carries the day-month-year and hour-minute-second of creation, so
                // two prints within the same second produce the same name.
                var file = new FileInfo(Path.Combine(_viewHelper.DirectoryDocuments, string.Format("Besamungen-Dienstleistungen_Liste-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now)));
                // The title has three lines: creation date, the current user's personal number and
                // name, and the filter text from GetFilterText.
                var title = "Besamungen/Dienstleistungen vom " + DateTime.Now.ToString("d") + Environment.NewLine + string.Format("Techniker: {0} {1}", user.PersonalNumber, user.Name) + Environment.NewLine + GetFilterText();
                // Dataset numbers are parsed as long and compared numerically, so of "1005", "998"
                // and "1012" the footer shows 998 to 1012; each dataset must be a whole number or
                // the parse throws.
                var min = idList.Select(v => long.Parse(v)).Min().ToString();
                var max = idList.Select(v => long.Parse(v)).Max().ToString();
                // The sum is formatted with the current culture's currency format.
                var contentFooter = "Lfd. Nr. von " + min + " bis " + max + Environment.NewLine + "SUMME: " + sum.ToString("C");
                PrintModules printModules = new PrintModules();

                printModules.Add(new HeaderSimpleText(title, Color.Black));
                printModules.Add(new FooterSimplePageNumber());
                // The table module gets column index 10, the fee column, as the column to
                // subtotal.
                printModules.Add(new ContentTableWithSubtotal(dt, columnInfos, new[] { 10 }));
                printModules.Add(new ContentTextMultiline(contentFooter));

                var p = new Document()
                {
                    MarginLeft = 30,
                    MarginRight = 30,
                    MarginTop = 33,
                    MarginBottom = 66,
                };

                // The path is returned only when Create reports success.
                if (p.Create(printModules, file))
                {
                    return file.FullName;
                }

                return string.Empty;
            }

            // This path runs on the worker thread, so the main-UI variant of the toast is used.
            _viewHelper.ShowToastMessageMainUI("Es sind keine Besamungen/Dienstleistungen vorhanden, die ausgedruckt werden können!");
            return string.Empty;
        }

        /// <summary>
        /// Builds the filter line for the PDF title from farm, bull and the date range; the date
        /// range appears only when both ends are set, and animal and type are not included.
        /// Choosing only a bull gives "Filter: Bulle: " plus number and name, and nothing chosen
        /// gives "Filter: nicht gesetzt".
        /// </summary>
        private string GetFilterText()
        {
            var filter = "Filter: ";

            if (_currentFarm != null)
            {
                filter += "Betrieb: " + _currentFarm.Number + " " + _currentFarm.Name + " ";
            }

            if (_currentBull != null)
            {
                filter += "Bulle: " + _currentBull.Number + " " + _currentBull.Name + " ";
            }

            if (_currentDateMin != null && _currentDateMax != null)
            {
                filter += "Datum: " + _currentDateMin.Value.ToString("d") + " - " + _currentDateMax.Value.ToString("d") + " ";
            }

            if (filter == "Filter: ")
            {
                filter += "nicht gesetzt";
            }

            return filter;
        }

        /// <summary>
        /// Returns the current overview view, which is null while a child view is shown.
        /// </summary>
        public object GUI
        {
            get
            {
                return _dataEntryOverviewView;
            }
        }

        /// <summary>
        /// Runs on each MyViewCreated: SetDefaultValues fills the fields and starts loading the
        /// table before the view receives the presenter through onAttach.
        /// </summary>
        public void InitializeView()
        {
            SetDefaultValues();
            _dataEntryOverviewView.onAttach(this);
        }

        /// <summary>
        /// The list reloads only when the type actually changes, so choosing the current type again
        /// does nothing.
        /// </summary>
        public void OnTypeSelected(int id)
        {
            if (id != _currentType)
            {
                _currentType = id;
                OnSetFilter();
            }
        }

        /// <summary>
        /// Only stores the typed region; the farm is searched later by SearchFarmByNumberAndRegion.
        /// </summary>
        public void OnRegionOfFarmChanged()
        {
            if (_dataEntryOverviewView != null)
            { 
                _currentRegionNumber = _dataEntryOverviewView.FarmRegion; 
            }
        }

        /// <summary>
        /// Opens farm selection for the current region. InitializeView is unhooked from the old
        /// view first so it does not fire again for it. On selection a new overview view is
        /// obtained, and the farm is loaded inside its MyViewCreated handler so it is set before
        /// SetDefaultValues writes the farm fields; canceling goes through ReturnFromChildView.
        /// </summary>
        public void OnSearchFarm()
        {
            _dataEntryOverviewView.MyViewCreated -= InitializeView;
            _dataEntryOverviewView = null;
            _isComingFromChildView = true;
            var presenter = new FarmSelectionPresenter((IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false), _viewHelper, _currentRegionNumber, false);
            presenter.FarmSelectedAction += (farmId) =>
            {
                _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);
                _dataEntryOverviewView.MyViewCreated += () =>
                {
                    _currentFarm = _farmRep.GetFarmWithId(farmId);
                    InitializeView();
                };
            };
            presenter.FarmSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Searches only when the number has exactly six characters and the region two, for example
        /// region "12" and number "345678"; other lengths leave the filter unchanged without a
        /// message. A farm that is not found shows a warning and keeps the previous farm.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;
                if (_dataEntryOverviewView != null)
                {
                    var number = _dataEntryOverviewView.FarmNumber;
                    _currentRegionNumber = _dataEntryOverviewView.FarmRegion;

                    if (number.Length == 6)
                    {
                        Farm foundFarm = null;
                        if (_currentRegionNumber.Length == 2)
                        {
                            foundFarm = _farmRep.GetFarmWithNumberAndRegion(number, _currentRegionNumber);
                        }
                        if (foundFarm != null)
                        {
                            _currentFarm = foundFarm;
                            _dataEntryOverviewView.FarmName = _currentFarm.Name;
                            OnSetFilter();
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
        /// Animal selection needs a chosen farm and is limited to its animals; without a farm only
        /// a warning is shown. The chosen animal is loaded inside the new view's MyViewCreated
        /// handler before InitializeView, as for farms.
        /// </summary>
        public void OnSearchAnimal()
        {
            if (_currentFarm != null)
            {
                var presenter = new AnimalSelectionPresenter((IAnimalSelectionView)_viewHelper.SwitchView(ViewDefinitions.AnimalSelection, false), _viewHelper, _currentFarm);
                presenter.AnimalSelectedAction += (animalId) =>
                {
                    _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);
                    _dataEntryOverviewView.MyViewCreated += () =>
                    {
                        _currentAnimal = _animalRep.GetAnimalWithId(animalId);
                        InitializeView();
                    };
                };
                presenter.AnimalSelectionCanceled += () =>
                {
                    ReturnFromChildView();
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
        }

        /// <summary>
        /// Looks for animals of the current farm whose five-position ear number equals the typed
        /// text using string.Compare. No match clears the animal and its fields; exactly one match
        /// is taken directly; several matches open a selection dialog listing their full ear
        /// numbers.
        /// </summary>
        public void SearchAnimalByFivePositionsEarNumber()
        {

            if (_currentFarm != null)
            {
                var earNumber = _dataEntryOverviewView.AnimalNumber2;
                var animals = _animalRep.GetAnimalsForCurrentFarm(_currentFarm).Where(v => string.Compare(v.FivePositionsEarNumber, earNumber) == 0).ToList();
                if (animals == null || animals.Count() == 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageAnimalNotPresent));
                    _currentAnimal = null;
                    _dataEntryOverviewView.AnimalName = string.Empty;
                    _dataEntryOverviewView.AnimalNumber1 = string.Empty;
                    _dataEntryOverviewView.AnimalNumber2 = string.Empty;
                }
                else if (animals != null && animals.Count() > 1)
                {
                    // selectedIndex is captured by both callbacks: the selection callback updates
                    // it as the user picks an entry, and the positive button reads it, so without
                    // any pick the first animal is used.
                    int selectedIndex = 0;
                    _viewHelper.ShowDialogSelection(R.GetString(Resource.String.MessageSelectEarNumber), animals.Select(v => v.EarNumber).ToArray(), selectedIndex,
                    SelPositive: () =>
                        {
                            _currentAnimal = animals[selectedIndex];
                            _dataEntryOverviewView.AnimalName = _currentAnimal.Name;
                            _dataEntryOverviewView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;
                            OnSetFilter();
                        },
                    action: (e) =>
                        {
                            selectedIndex = e;
                        });
                }
                else if (animals != null && animals.Count > 0)
                {
                    _currentAnimal = animals[0];
                    _dataEntryOverviewView.AnimalName = _currentAnimal.Name;
                    _dataEntryOverviewView.AnimalNumber1 = _currentAnimal.SevenPositionsEarNumber;
                    OnSetFilter();
                }
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
        }

        /// <summary>
        /// Opens bull selection with the current farm passed on, in the same pattern as
        /// OnSearchFarm: the old view is unhooked and dropped, the bull is loaded in the new view's
        /// MyViewCreated handler, and canceling goes through ReturnFromChildView.
        /// </summary>
        public void OnSearchBull()
        {
            _dataEntryOverviewView.MyViewCreated -= InitializeView;
            _dataEntryOverviewView = null;
            _isComingFromChildView = true;
            var presenter = new BullSelectionPresenter((IBullSelectionView)_viewHelper.SwitchView(ViewDefinitions.BullSelection, false), _viewHelper, false, ShowBulls.All, false);
            presenter.CurrentFarm = _currentFarm;
            presenter.BullSelectedAction += (bullId) =>
            {
                _dataEntryOverviewView = (IDataEntryOverviewView)_viewHelper.SwitchView(ViewDefinitions.DataEntryOverview, false);
                _dataEntryOverviewView.MyViewCreated += () =>
                {
                    _currentBull = _bullRep.GetBullWithId(bullId);
                    InitializeView();
                };
            };
            presenter.BullSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Searches only when the typed bull number has exactly eight characters; a bull that is
        /// not found shows a warning and keeps the previous bull.
        /// </summary>
        public void SearchBullByNumber()
        {
            if (!_searching)
            {
                _searching = true;
                if (_dataEntryOverviewView != null)
                {
                    var number = _dataEntryOverviewView.BullNumber;

                    if (number.Length == 8)
                    {
                        Bull foundBull = null;

                        foundBull = _bullRep.GetBullWithNumber(number);

                        if (foundBull != null)
                        {
                            _currentBull = foundBull;
                            _dataEntryOverviewView.BullName = _currentBull.Name;
                            OnSetFilter();
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotPresent));
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// The list reloads only once the other end of the range is set, so picking just one date
        /// changes nothing shown. Setting this end back to null while the start date is set still
        /// reloads, and the range check in OnSetFilter is then skipped.
        /// </summary>
        public void OnDateMaxSelected(DateTime? date)
        {
            _currentDateMax = date;
            _dataEntryOverviewView.DateMax = date;

            if (_currentDateMin != null)
            {
                OnSetFilter();
            }
        }

        /// <summary>
        /// Mirror of OnDateMaxSelected: reloads only when the end date is already set.
        /// </summary>
        public void OnDateMinSelected(DateTime? date)
        {
            _currentDateMin = date;
            _dataEntryOverviewView.DateMin = date;

            if (_currentDateMax != null)
            {
                OnSetFilter();
            }
        }

        /// <summary>
        /// Only mode 0 does anything: it clears every filter, resets the region to the one from
        /// settings and, when the view is attached, empties its fields, hides the reset option and
        /// reloads the list.
        /// </summary>
        public void OnResetView(int mode)
        {
            Console.WriteLine("call me********************************************");
            if (mode == 0)
            {
                // reset filters
                _currentType = 0;
                _currentFarm = null;
                _currentRegionNumber = _settingsHelper.GetCurrentRegion();
                _currentAnimal = null;
                _currentBull = null;
                _currentDateMax = null;
                _currentDateMin = null;

                if (_dataEntryOverviewView != null)
                {
                    GetTypesAndShow();
                    _dataEntryOverviewView.FarmName = "";
                    _dataEntryOverviewView.FarmNumber = "";
                    _dataEntryOverviewView.FarmRegion = _currentRegionNumber;
                    _dataEntryOverviewView.AnimalName = "";
                    _dataEntryOverviewView.AnimalNumber1 = "";
                    _dataEntryOverviewView.AnimalNumber2 = "";
                    _dataEntryOverviewView.BullName = "";
                    _dataEntryOverviewView.BullNumber = "";
                    _dataEntryOverviewView.DateMin = null;
                    _dataEntryOverviewView.DateMax = null;

                    _dataEntryOverviewView.ShowResetFilterOption(false);

                    OnSetFilter();
                }
            }
        }

        /// <summary>
        /// Checks the date range only when both ends are set. A start date in the future is
        /// replaced by the current time and the method returns without reloading; an end date in
        /// the future is treated the same way; a start after the end only shows a warning. The
        /// start is checked first, so when both lie in the future only the start is corrected on
        /// this call.
        /// </summary>
        public void OnSetFilter()
        {
            bool wrong = false;

            if (_currentDateMin != null && _currentDateMax != null)
            {
                if (_currentDateMin.Value > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Startdatum darf nicht in der Zukunft liegen.");

                    _currentDateMin = DateTime.Now;
                    _dataEntryOverviewView.DateMin = DateTime.Now;

                    wrong = true;
                    return;
                }
                else if (_currentDateMax.Value > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht in der Zukunft liegen.");

                    _currentDateMax = DateTime.Now;
                    _dataEntryOverviewView.DateMax = DateTime.Now;

                    wrong = true;
                    return;
                }
                else if (_currentDateMin.Value > _currentDateMax.Value)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht vor dem Startdatum liegen.");
                    wrong = true;
                }
            }

            if (!wrong && _dataEntryOverviewView != null)
            {
                // The reset option is shown whenever any filter differs from the unfiltered state.
                _dataEntryOverviewView.ShowResetFilterOption(!ShowOnlyNotSendData());
                _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
                // Headers and rows are built off the UI thread because the repository queries may
                // take time; only the progress bar and ShowTable run back on the UI thread.
                new Thread(() =>
                {
                    PrepareHeadersForTable();

                    PrepareRowsForTable();
                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                        _dataEntryOverviewView.ShowTable(rowsForTable, headerForTable, _currentSortingType, true);
                    });
                }).Start();
            }
        }

        /// <summary>
        /// For roles other than EBB the edit lock is re-evaluated for the chosen row; the EBB role
        /// keeps the lock set in SetDefaultValues. The row position and kind are stored afterwards
        /// in either case.
        /// </summary>
        public void OnSaveSelection(int rowId, string type, int rowTag)
        {
            if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_EBB)
            {
                ProveEditPermissionsForEBBTechnician(type, rowTag);
            }

            currentSelectedPosition = rowId;
            currentSelectedRowType = type;
        }

        /// <summary>
        /// Locks editing when the chosen record's technician number differs from the regular
        /// technician's personal number and unlocks it when they are equal. Any kind other than
        /// "Insemination" is looked up as a service. A non-positive tag or a record that cannot be
        /// found leaves the lock unchanged, and with no regular technician set the null-conditional
        /// gives null, so only a record without technician number unlocks.
        /// </summary>
        private void ProveEditPermissionsForEBBTechnician(string type, int rowTag)
        {
            if (type == "Insemination")
            {
                Insemination selectedInsemination = null;
                if (rowTag > 0)
                {
                    selectedInsemination = _inseminationRep.GetInseminationWithId(rowTag);
                }
                if (selectedInsemination != null)
                {
                    if (selectedInsemination.TechnicianNumber != _settingsHelper.GetRegularTechnician()?.PersonalNumber)
                    {
                        _dataEntryOverviewView.RefuseInseminationsAndServicesChanges(true);
                    }
                    if (selectedInsemination.TechnicianNumber == _settingsHelper.GetRegularTechnician()?.PersonalNumber)
                    {
                        _dataEntryOverviewView.RefuseInseminationsAndServicesChanges(false);
                        return;
                    }
                }
            }
            else
            {
                Service selectedService = null;
                if (rowTag > 0)
                {
                    selectedService = _serviceRep.GetServiceWithId(rowTag);
                }
                if (selectedService != null)
                {
                    if (selectedService.TechnicianNumber != _settingsHelper.GetRegularTechnician()?.PersonalNumber)
                    {
                        _dataEntryOverviewView.RefuseInseminationsAndServicesChanges(true);
                    }
                    if (selectedService.TechnicianNumber == _settingsHelper.GetRegularTechnician()?.PersonalNumber)
                    {
                        _dataEntryOverviewView.RefuseInseminationsAndServicesChanges(false);
                    }
                }
            }
        }

        /// <summary>
        /// Saving the mode to settings lets SetDefaultValues restore it the next time the overview
        /// is initialized.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        /// <summary>
        /// The PDF is generated on a worker thread. Back on the UI thread the progress bar stops,
        /// the file is moved by ImportDocumentsHelper and shown only if the move returned a
        /// non-empty path; an empty result from GeneratePDF skips both steps.
        /// </summary>
        public void OnPrintCalled()
        {
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));
            new Thread(() =>
            {
                var fileSrc = GeneratePDF();
                var fileDst = string.Empty;
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    if (fileSrc != string.Empty)
                    {
                        fileDst = new ImportDocumentsHelper(_viewHelper).MoveFileToDocuments(fileSrc);
                    }
                    if (fileDst != string.Empty)
                    {
                        _viewHelper.ShowPDF(fileDst);
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Ids of zero or below are not looked up, and an id without a record is ignored without a
        /// message.
        /// </summary>
        public void OnViewInsemination(int inseminationId)
        {
            Insemination selectedInsemination = null;
            if (inseminationId > 0)
            {
                selectedInsemination = _inseminationRep.GetInseminationWithId(inseminationId);
            }
            if (selectedInsemination != null)
            {
                ShowInseminationView(selectedInsemination, ViewMode.READ);
            }
        }

        /// <summary>
        /// Same lookup as OnViewInsemination; whether editing is allowed is decided by
        /// ShowInseminationView from the record's status.
        /// </summary>
        public void OnEditInsemination(int inseminationId)
        {
            Insemination selectedInsemination = null;
            if (inseminationId > 0)
            {
                selectedInsemination = _inseminationRep.GetInseminationWithId(inseminationId);
            }
            if (selectedInsemination != null)
            {
                ShowInseminationView(selectedInsemination, ViewMode.UPDATE);
            }
        }

        /// <summary>
        /// Only inseminations with one of the two new statuses can be deleted. When the farm is
        /// known, the role is not the TIERARZT role and the user is allowed, the user is first
        /// asked whether to turn the insemination into an RU service; answering no leads to the
        /// plain delete question. In every other case only the plain delete question is shown.
        /// </summary>
        public void OnDeleteInsemination(int inseminationId)
        {
            Insemination selectedInsemination = null;
            if (inseminationId > 0)
            {
                selectedInsemination = _inseminationRep.GetInseminationWithId(inseminationId);
            }
            if (selectedInsemination != null)
            {
                // Status BEKANNT-NEU, BEKANNT-UNBEKANNT -> KZ_STATUSBEWSATZ_NEU

                var cs_bekannt_neu = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                var cs_unbekannt_neu = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");

                var cs_deleted_known = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT");
                var cs_deleted_unknown = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_UNBEKANNT");

                if (selectedInsemination.DatasetStatus.Id == cs_bekannt_neu.Id ||
                    selectedInsemination.DatasetStatus.Id == cs_unbekannt_neu.Id)
                {
                    var farm = _farmRep.GetFarmWithFarmNumber(selectedInsemination.FarmNumber);
                    var userIsAllowed = true;
                    // A user must exist for the insemination's technician number, since its
                    // inseminator type is read without a null check.
                    var owntechnicantype = _userRep.GetUserWithPersonalNumber(selectedInsemination.TechnicianNumber).InseminatorType;
                    // When the technician's type is not an allowed type, the user is allowed only
                    // if the farm belongs to the current user's own farms; otherwise the flag
                    // stays true.
                    if (!DataEntryHelper.AllowedTechnicianType(owntechnicantype))
                    {
                        if (DataEntryHelper.IsOwnFarm(_settingsHelper.GetCurrentUser(), farm))
                            userIsAllowed = true;
                        else
                            userIsAllowed = false;
                    }
                    if (farm != null && _settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT
                        && userIsAllowed)
                    {
                        _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageAskUserToTransformInseminationIntoServiceRU),
                                                    R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
                                                    {
                                                        // The insemination is deleted only after the new
                                                        // service was saved, and its own success toast is
                                                        // suppressed so just the conversion message appears;
                                                        // if the save fails the insemination keeps its
                                                        // status and an error is shown.
                                                        if (TransformInseminationIntoServiceRU(selectedInsemination))
                                                        {
                                                            DeleteSelectedInsemination(selectedInsemination, cs_deleted_unknown, cs_deleted_known, showToastMessage: false);
                                                            _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSuccessfullTranformationOfInseminationToRuService));
                                                        }
                                                        else
                                                        {
                                                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorByTranformationOfInseminationToRuService));
                                                        }
                                                    },
                                                    () =>
                                                    {
                                                        _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageDeleteInsemination),
                                                                                    R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
                                                                                    {
                                                                                        DeleteSelectedInsemination(selectedInsemination, cs_deleted_unknown, cs_deleted_known);
                                                                                    },
                                                                                    () =>
                                                                                    { });
                                                    });
                    }
                    else
                    {
                        _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageDeleteInsemination),
                                                   R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
                                                   {
                                                       DeleteSelectedInsemination(selectedInsemination, cs_deleted_unknown, cs_deleted_known);
                                                   },
                                                   () =>
                                                   { });
                    }
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageImpossibleToDeleteInsemination));
                }
            }
        }

        /// <summary>
        /// Same guard as OnViewInsemination: non-positive or unknown ids are ignored.
        /// </summary>
        public void OnViewService(int serviceId)
        {
            Service selectedService = null;
            if (serviceId > 0)
            {
                selectedService = _serviceRep.GetServiceWithId(serviceId);
            }
            if (selectedService != null)
            {
                ShowServiceView(selectedService, ViewMode.READ);
            }
        }

        /// <summary>
        /// Whether the service may be edited is decided by ShowServiceView from its status.
        /// </summary>
        public void OnEditService(int serviceId)
        {
            Service selectedService = null;
            if (serviceId > 0)
            {
                selectedService = _serviceRep.GetServiceWithId(serviceId);
            }
            if (selectedService != null)
            {
                ShowServiceView(selectedService, ViewMode.UPDATE);
            }
        }

        /// <summary>
        /// Only services with one of the two new statuses can be deleted, and only after
        /// confirmation. The status becomes deleted-known for already sent services and
        /// deleted-unknown otherwise, Send is reset, and a successful update shows a toast and
        /// reloads the list.
        /// </summary>
        public void OnDeleteService(int serviceId)
        {
            Service selectedService = null;
            if (serviceId > 0)
            {
                selectedService = _serviceRep.GetServiceWithId(serviceId);
            }
            if (selectedService != null)
            {
                // Status BEKANNT-NEU, BEKANNT-UNBEKANNT -> KZ_STATUSBEWSATZ_NEU

                var cs_bekannt_neu = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                var cs_unbekannt_neu = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");

                var cs_deleted_known = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT");
                var cs_deleted_unknown = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_UNBEKANNT");

                if (selectedService.DatasetStatus.Id == cs_bekannt_neu.Id ||
                    selectedService.DatasetStatus.Id == cs_unbekannt_neu.Id)
                {
                    _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageDeleteService),
                                                R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
                                                {
                                                    if (selectedService.Send)
                                                    {
                                                        selectedService.DatasetStatus = cs_deleted_known;
                                                    }
                                                    else
                                                    {
                                                        selectedService.DatasetStatus = cs_deleted_unknown;
                                                    }
                                                    selectedService.Send = false;

                                                    if (_serviceRep.UpdateExisitingService(selectedService))
                                                    {
                                                        _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageDeleteServiceSuccess));
                                                        OnSetFilter();
                                                    }
                                                    else
                                                    {
                                                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCantDeleteService));
                                                    }
                                                    // The log entry is written after the update attempt
                                                    // whether or not it succeeded.
                                                    _dataEntryLogRep.InsertServiceLogEntry(selectedService);
                                                },
                                                () =>
                                                { });
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageImpossibleToDeleteService));
                }
            }
        }
    }
}
