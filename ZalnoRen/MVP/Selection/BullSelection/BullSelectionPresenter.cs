/*
 * Drives a bull selection table screen. It loads bull rows from SQLite repositories on a
 * background thread, then hands them to the view on the UI thread together with the header layout
 * and sort mode. It also exports the rows to PDF and switches to the detail, stock and breed value
 * screens and back. The constructor only subscribes InitializeView to the view's MyViewCreated
 * event, and each creation event re-attaches the presenter and re-runs SetDefaultValues. The
 * cached rows, the headers, the sort mode, the show mode and the saved selection position carry
 * over across these re-creations.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using Android.OS;
using ZalnoRen.Domain;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;
using System.Data;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.BullsOverview;
using System.IO;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.BullDetails;
using ZalnoRen.MVP.BullStocksDetails;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Database;
using System.Threading;
using R = ZalnoRen.Helper.R;
using Environment = System.Environment;

namespace ZalnoRen.MVP.Selection.BullSelection
{
    public class BullSelectionPresenter : IBullSelection, IPresenter
    {
        /// <summary>
        /// Child presenters and views for the screens this presenter switches to. Each is set to
        /// null before a new one is built, and the return handlers clear them again.
        /// </summary>
        BullDetailsPresenter _bullDetailsPresenter;
        IBullDetailsView _bullDetailsView;

        IBreedValuesView _breedValuesView;
        BreedValuesPresenter _breedValuesPresenter;

        IBullSelectionView _bullSelectionView;
        BullStocksDetailsPresenter _bullStocksDetailsPresenter;
        IBullStocksDetailsView _bullStocksDetailsView;
        RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        RepositoryBreedValuesSqlite _breedValuesRep = new RepositoryBreedValuesSqlite();

        private Farm _currentFarm;

        public Farm CurrentFarm
        {
            get { return _currentFarm; }
            set { _currentFarm = value; }
        }

        /// <summary>
        /// Null until SetDefaultValues first chooses a mode. After that it is kept, so a re-created
        /// view reuses the user's sort column and filter text.
        /// </summary>
        private TableSortingMode _currentSortingType;

        /// <summary>
        /// Header and row caches. SetDefaultValues rebuilds them only when they are null or empty,
        /// so returning from another screen redraws the previous list without a new query.
        /// </summary>
        private List<TableHeaderColumn> _headerForBullsTable;
        private List<TableContentRow> _rowsForBullsTable;
        /// <summary>
        /// Starts as the constructor's mode. SetDefaultValues and OnShowAllBulls overwrite it when
        /// the show-all filter is enabled.
        /// </summary>
        private ShowBulls _mode;
        private bool _sortByRegionNumber;
        private IViewHelper _viewHelper;
        private IRepositorySettings _repositorySettings = new RepositorySettingsSqlite();

        private bool _inseminationMode;
        public bool InseminationMode
        {
            get { return _inseminationMode; }
            set { _inseminationMode = value; }
        }
        /// <summary>
        /// -1 until the view reports a position through OnSaveSelection. It is passed to
        /// RestoreSelection after every table refresh.
        /// </summary>
        private int currentSelectedPosition = -1;

        /// <summary>
        /// Enables the extra show-all filter in the view and lets _noFilterForBulls switch between
        /// the All and FreeAndPrepaidForCurrentFarm modes.
        /// </summary>
        private bool _enableShowAllBulls = false;
        private SettingsHelper _settingsHelper = new SettingsHelper();

        /// <summary>
        /// No data is loaded here. Loading starts when the view raises MyViewCreated, which calls
        /// InitializeView.
        /// </summary>
        public BullSelectionPresenter(IBullSelectionView bullSelectionView, IViewHelper viewHelper, bool sortByRegionNumber, ShowBulls mode, bool enableShowAllBulls = false)
        {
            _mode = mode;
            _bullSelectionView = bullSelectionView;
            _viewHelper = viewHelper;
            _sortByRegionNumber = sortByRegionNumber;

            _bullSelectionView.MyViewCreated += InitializeView;
            _enableShowAllBulls = enableShowAllBulls;
        }

        /// <summary>
        /// Toggled by OnShowAllBulls and pushed back into the view on every SetDefaultValues call,
        /// so the checkbox state survives view re-creation.
        /// </summary>
        private bool _noFilterForBulls = false;

        /// <summary>
        /// Runs on each view creation. It syncs the filter flags into the view, picks a sort mode
        /// once, then fills any empty cache on a worker thread before showing the table.
        /// </summary>
        private void SetDefaultValues()
        {
            _bullSelectionView.ShowAdditionalFilter = _enableShowAllBulls;
            _bullSelectionView.NoFilterForBulls = _noFilterForBulls;

            // For example, enabled with _noFilterForBulls false gives
            // FreeAndPrepaidForCurrentFarm, and the same with true gives All.
            if (_enableShowAllBulls)
            {
                _mode = _noFilterForBulls ? ShowBulls.All : ShowBulls.FreeAndPrepaidForCurrentFarm;
            }

            UserRole role = _settingsHelper.GetRoleForCurrentUserSession();

            // A sort mode is chosen only on the first initialization. Later calls keep whatever
            // OnTableSortingModeChanged stored.
            if (_currentSortingType == null)
            {
                TableSortingMode s = null;

                // In insemination mode, admins read the stored bull selection sort from repository
                // settings and other roles get column 0 ascending. Outside insemination mode, the
                // bulls overview sort is read through the settings helper.
                if (InseminationMode)
                {
                    if (role == UserRole.ADMIN) //winVet
                        s = _repositorySettings.GetSortingModeForBullSelection();
                    else //pelreniaVet
                        s = new TableSortingMode(ViewDefinitions.BullSelection, 0, true);

                }
                else
                {
                    s = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.BullsOverview);
                }

                // When nothing is stored, admins in insemination mode fall back to the
                // insemination view definition and everyone else to the plain bull selection one,
                // both sorting column 0 ascending.
                if (s != null)
                    _currentSortingType = s;
                else
                {
                    if (s == null && InseminationMode && role == UserRole.ADMIN)//winVet
                        _currentSortingType = new TableSortingMode(ViewDefinitions.BullSelectionForInsemination, 0, true);//winVet
                    else//pelreniaVet
                        _currentSortingType = new TableSortingMode(ViewDefinitions.BullSelection, 0, true);
                }
            }

            // The progress bar is started on the calling thread and stopped only inside the UI
            // callback below.
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            // Repository queries run off the UI thread. Every view call is marshalled back through
            // RunOnUiThread.
            new Thread(new ThreadStart(() =>
            {
                if (_headerForBullsTable == null || (_headerForBullsTable != null && _headerForBullsTable.Count == 0))
                {
                    PrepareNormalHeaders();
                }

                if (_rowsForBullsTable == null || (_rowsForBullsTable != null && _rowsForBullsTable.Count == 0))
                {
                    GetListOfBulls();
                }

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    // The view reference can be null here if the user switched screens while
                    // loading, because OnShowDetails and OnShowBreedValues clear it.
                    if (_bullSelectionView != null)
                    {
                        _bullSelectionView.ShowTableOfBulls(_rowsForBullsTable, _headerForBullsTable, _currentSortingType);
                        _bullSelectionView.RestoreSelection(currentSelectedPosition);
                    }
                });
            })).Start();
		}

        /// <summary>
        /// Fills _rowsForBullsTable from the repository query matching _mode. PROGRAMMART_TIERARZT
        /// users get veterinary-style cells and the veterinary-specific prepaid and free queries.
        /// All other roles get stock counts.
        /// </summary>
        private void GetListOfBulls()
        {
            UserRole role = _settingsHelper.GetRoleForCurrentUserSession();

            if (role == UserRole.PROGRAMMART_TIERARZT) //winVet
            {
                switch (_mode)
                {
                    case ShowBulls.All:
                        // The role is fetched a second time here instead of reusing the local
                        // variable, but both calls go to the same settings helper.
                        PrepareNormalBullsList(_bullRep.GetAllBulls(_settingsHelper.GetRoleForCurrentUserSession()), true);
                        break;
                    case ShowBulls.OnlyWithStocks:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithSomeBullStocks(role), true);
                        break;
                    case ShowBulls.OnlyWithPrepaidStocks:
                        PreparePrepaidBullsListVeterinaryMode();
                        break;
                    case ShowBulls.OnlyWithFreeStocks:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithFreeBullStocksVeterinaryMode(), true);
                        break;
                    case ShowBulls.FreeAndPrepaidForCurrentFarm:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithFreeAndPrepaidForFarm(_currentFarm, role), true);
                        break;
                }
            }
            else //pelreniaVet
            {
                switch (_mode)
                {
                    case ShowBulls.All:
                        PrepareNormalBullsList(_bullRep.GetAllBulls(role), false);
                        break;
                    case ShowBulls.OnlyWithStocks:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithSomeBullStocks(role), false);
                        break;
                    case ShowBulls.OnlyWithPrepaidStocks:
                        PreparePrepaidBullsList();
                        break;
                    case ShowBulls.OnlyWithFreeStocks:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithFreeBullStocks(), false);
                        break;
                    case ShowBulls.FreeAndPrepaidForCurrentFarm:
                        PrepareNormalBullsList(_bullRep.GetAllBullsWithFreeAndPrepaidForFarm(_currentFarm, role), false);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the five-column layout of name, number, S, free and prepaid. The widths
        /// 28+30+6+18+18 add up to 100.
        /// </summary>
        private void PrepareNormalHeaders()
        {
            _headerForBullsTable = new List<TableHeaderColumn>()
                {
                    new TableHeaderColumn(R.GetString(Resource.String.FieldName), 28, typeof(string), TextAlign.LEFT, true, 0),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT, true, 2),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldS), 6, typeof(string), TextAlign.LEFT, false),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldFree), 18, typeof(int), TextAlign.LEFT,false),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 18, typeof(int), TextAlign.LEFT,false),
                };
            // Marks the stored sort column only when its index exists. For example, NumberOfColumn
            // 1 flags the number column and copies AcsColumn into its ascending flag.
            if (_currentSortingType != null && _headerForBullsTable.Count > _currentSortingType.NumberOfColumn)
            {
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }

            // Free and prepaid cells are button columns. The view can use them to open stock
            // details.
            _headerForBullsTable[3].IsButtonColumn = true;
            _headerForBullsTable[4].IsButtonColumn = true;
        }

        /// <summary>
        /// Prepaid layout: the free column gets width 0 and the widths 30+30+10+0+30 still add up
        /// to 100. Only the prepaid column is a button.
        /// </summary>
        private void PreparePrepaidHeaders()
        {
            _headerForBullsTable = new List<TableHeaderColumn>()
                {
                    new TableHeaderColumn(R.GetString(Resource.String.FieldName), 30, typeof(string), TextAlign.LEFT, true, 0 ),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT,true, 2),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldS), 10, typeof(string), TextAlign.LEFT,false),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldFree), 0, typeof(int), TextAlign.LEFT,false),
                    new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 30, typeof(int), TextAlign.LEFT,false)
                };
            if (_currentSortingType != null && _headerForBullsTable.Count > _currentSortingType.NumberOfColumn)
            {
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }

            _headerForBullsTable[4].IsButtonColumn = true;
        }

        /// <summary>
        /// Each row's cell order matches PrepareNormalHeaders, and the row is tagged with the bull
        /// id. That tag is what GeneratePDF later uses to look the bull up again.
        /// </summary>
        private void PrepareNormalBullsList(List<Bull> bulls, bool veterinaryMode)
        {
            _rowsForBullsTable = new List<TableContentRow>();
            List<string> Celldata = new List<string>();

            foreach (Bull b in bulls)
            {
                // A fresh list per bull is required because each TableContentRow receives the list
                // instance itself.
                Celldata = null;
                Celldata = new List<string>();
                Celldata.Add(b.Name);
                Celldata.Add(b.Number);
                Celldata.Add(b.IsTestBull.Value);

                // Veterinary mode shows only presence marks. For example, a bull with free stocks
                // and no prepaid ones gets "-" and "X".
                if (veterinaryMode)
                {
                    Celldata.Add(b.HasFreeStocks ? "-" : "X");
                    Celldata.Add(b.HasPrepaidStocks ? "-" : "X");

                }
                else
                {

                    // Other roles see counts. For example, HasFreeStocks true with SumFree 4 gives
                    // "4", and HasFreeStocks false gives "X" whatever the sum.
                    string valueFreeStocks = b.HasFreeStocks ? b.SumFree.ToString() : "X";
                    string valuePrepaidStocks = b.HasPrepaidStocks ? b.SumPrepaid.ToString() : "X";
                    Celldata.Add(valueFreeStocks);
                    Celldata.Add(valuePrepaidStocks);
                }

                _rowsForBullsTable.Add(new TableContentRow(b.Id, Celldata));
            }

            // Headers are rebuilt after the rows, so a prepaid layout left by an earlier mode is
            // replaced by the normal one.
            PrepareNormalHeaders();
        }

        /// <summary>
        /// Builds prepaid rows for the current farm with presence marks and an empty free cell.
        /// With no farm set, the rows stay empty and the headers are left as they were.
        /// </summary>
        private void PreparePrepaidBullsListVeterinaryMode()
        {
            _rowsForBullsTable = new List<TableContentRow>();
            List<string> DataCells;
            if (_currentFarm != null)
            {
                List<Bull> bulls = _bullRep.GetAllBullsWithPrepaidBullStocksForFarm(_currentFarm.Id, _settingsHelper.GetRoleForCurrentUserSession());
                if (bulls.Count > 0)
                {
                    foreach (Bull b in bulls)
                    {
                        DataCells = null;
                        DataCells = new List<string>();
                        DataCells.Add(b.Name);
                        DataCells.Add(b.Number);
                        DataCells.Add(b.IsTestBull.Value);
                        DataCells.Add("");
                        DataCells.Add(b.HasPrepaidStocks ? "-" : "X");
                        _rowsForBullsTable.Add(new TableContentRow(b.Id, DataCells));
                    }
                }
                else
                {
                    // With no bulls found, the warning and cancel run on the UI thread. The
                    // caller's own UI callback still follows afterwards and shows the empty table.
                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNoStocks));
                        CancelSelection();
                    });
                }
                PreparePrepaidHeaders();
            }

        }

        /// <summary>
        /// Same flow as the veterinary variant, but the prepaid cell holds SumPrepaid as text, for
        /// example "3", instead of a "-" mark.
        /// </summary>
        private void PreparePrepaidBullsList()
        {
            _rowsForBullsTable = new List<TableContentRow>();
            List<string> DataCells;
            if (_currentFarm != null)
            {
                List<Bull> bulls = _bullRep.GetAllBullsWithPrepaidBullStocksForFarm(_currentFarm.Id, _settingsHelper.GetRoleForCurrentUserSession());
                if (bulls.Count > 0)
                {
                    foreach (Bull b in bulls)
                    {
                        DataCells = null;
                        DataCells = new List<string>();
                        DataCells.Add(b.Name);
                        DataCells.Add(b.Number);
                        DataCells.Add(b.IsTestBull.Value);
                        DataCells.Add("");
                        DataCells.Add(b.HasPrepaidStocks ? b.SumPrepaid.ToString() : "X");
                        _rowsForBullsTable.Add(new TableContentRow(b.Id, DataCells));
                    }
                }
                else
                {
                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNoStocks));
                        CancelSelection();
                    });
                }
                PreparePrepaidHeaders();
            }
        }

        /// <summary>
        /// Unsubscribes from the old view before replacing it, so only the new view triggers
        /// InitializeView. Its creation event then redraws from the cached rows.
        /// </summary>
        private void ReturnFromBullStocksDetailsView()
        {
            _bullSelectionView.MyViewCreated -= InitializeView;
            _bullSelectionView = null;
            _bullSelectionView = (IBullSelectionView)_viewHelper.SwitchView(ViewDefinitions.BullSelection, false) as IBullSelectionView;
            _bullSelectionView.MyViewCreated += InitializeView;
        }

        #region IBullSelection

        /// <summary>
        /// Exports the rows currently held by the view. Each row is re-read from the repository
        /// through its id tag, because the price, breed and insemination data are not in the table
        /// cells.
        /// </summary>
        private string GeneratePDF()
        {
            List<TableContentRow> TableRows = _bullSelectionView.TableContentRows;
            List<ColumnInfo> ClColumns = new List<ColumnInfo>();

            // The DataTable column order must match the ColumnIndex values below: 0 for name
            // through 8 for amount.
            DataTable table = new DataTable("Spermabestand");
            table.Columns.Add("Name", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Nummer", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Rasse", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Preis", typeof(decimal)).AllowDBNull = true;
            table.Columns.Add("PB", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Frei", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Vorbez", typeof(string)).AllowDBNull = true;
            table.Columns.Add("Datum", typeof(DateTime)).AllowDBNull = true;
            table.Columns.Add("Anzahl", typeof(int)).AllowDBNull = true;

            foreach (TableContentRow row in TableRows)
            {
                Bull b = _bullRep.GetBullWithId(row.Tag);
                DataRow dr = table.NewRow();
                dr["Name"] = b.Name;
                dr["Nummer"] = b.Number;
                dr["Rasse"] = b.Breed;
                dr["Preis"] = b.Price;
                dr["PB"] = b.IsTestBull.Value;
                // Free and prepaid values come from table cells 3 and 4 as text. They are "X" or
                // "-" marks, or numbers, depending on how the rows were built.
                dr["Frei"] = row.CellsData[3];
                dr["Vorbez"] = row.CellsData[4];
                dr["Datum"] = b.InseminationDate;
                dr["Anzahl"] = b.InseminationAmount;
                // A row is skipped only when both cells are "0". For example, "X" and "0" is kept,
                // while "0" and "0" is dropped. Mark-only cells are never "0", so every such row
                // is kept.
                if (row.CellsData[3] != "0" || row.CellsData[4] != "0")
                    table.Rows.Add(dr);
            }

            // With no rows left after filtering, a toast is shown and an empty path is returned,
            // so OnPrintCalled shows nothing.
            if (table.Rows.Count != 0)
            {
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 0, DisplayName = "Name", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.7 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 1, DisplayName = "HB-Nr.", HorizAlign = HorizontalAlignment.Center, ValueFormat = null, ProportionalDistribution = 2.5 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 2, DisplayName = "Ras.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.5 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 3, DisplayName = "Preis", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0.00", ProportionalDistribution = 1.9 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 4, DisplayName = "PB", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 5, DisplayName = "Best.\nfrei", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0", ProportionalDistribution = 1.6 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 6, DisplayName = "\nvorb.", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0", ProportionalDistribution = 1.6 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 7, DisplayName = "letz.B.\nDatum", HorizAlign = HorizontalAlignment.Center, ValueFormat = "dd.MM.yyyy", ProportionalDistribution = 3.0 });
                ClColumns.Add(new ColumnInfo() { ColumnIndex = 8, DisplayName = "Anz.\nBes.", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.5 });

                User u = _settingsHelper.GetCurrentUser();
                string fileName = "";
                string header = "";

                // FreeAndPrepaidForCurrentFarm has no case. The file name and header stay empty,
                // and the method returns an empty string without writing a file.
                switch (_mode)
                {
                    case ShowBulls.All:
                        // The timestamp makes each export unique to the second. For example, an
                        // export at 14:05:09 on the 3rd of March 2021 ends in
                        // -03032021-140509.pdf.
                        fileName = Path.Combine(_viewHelper.DirectoryDocuments, $"Bestände_Nach Bullen_Liste-Alle-{DateTime.Now:ddMMyyyy-HHmmss}.pdf");
                        header = $"Bullenbestand (Alle) vom {DateTime.Now.ToString("d")}" + Environment.NewLine + $"Techniker: {u.PersonalNumber} {u.Name}";
                        break;
                    case ShowBulls.OnlyWithStocks:
                        fileName = Path.Combine(_viewHelper.DirectoryDocuments, $"Bestände_Nach Bullen_Liste-Alle-{DateTime.Now:ddMMyyyy-HHmmss}.pdf");
                        header = $"Bullenbestand (Ohne leere) vom {DateTime.Now.ToString("d")}" + Environment.NewLine + $"Techniker: {u.PersonalNumber} {u.Name}";
                        break;
                    case ShowBulls.OnlyWithFreeStocks:
                        fileName = Path.Combine(_viewHelper.DirectoryDocuments, $"Bestände_Nach Bullen_Liste-Frei-{DateTime.Now:ddMMyyyy-HHmmss}.pdf");
                        header = $"Bullenbestand (Frei) vom {DateTime.Now.ToString("d")}" + Environment.NewLine + $"Techniker: {u.PersonalNumber} {u.Name}";
                        break;
                    case ShowBulls.OnlyWithPrepaidStocks:
                        // This case reads the farm's number and name, so it relies on _currentFarm
                        // being set, as the prepaid list builders do.
                        fileName = Path.Combine(_viewHelper.DirectoryDocuments, $"Bestände_Nach Betrieb_{_currentFarm.Number}-{DateTime.Now:ddMMyyyy-HHmmss}.pdf");
                        header = $"Betriebsbestand vom {DateTime.Now.ToString("d")}" + Environment.NewLine + $"Techniker: {u.PersonalNumber} {u.Name}" + Environment.NewLine + $"Betrieb: {_currentFarm.Number} {_currentFarm.Name}";
                        break;
                }

                if (fileName != "" && header != "")
                {
                    FileInfo file = new FileInfo(fileName);
                    PrintModules modules = new PrintModules();

                    modules.Add(new HeaderSimpleText(header, Color.Gray, Color.DarkBlue));
                    modules.Add(new FooterSimplePageNumber(Color.Gray, Color.DarkBlue));
                    // Columns 5 and 6, the free and prepaid stock counts, are the ones given
                    // subtotals.
                    modules.Add(new ContentTableWithSubtotal(table, ClColumns, new int[] { 5, 6 }));
                    Document doc = new Document();
                    doc.MarginLeft = 35;
                    doc.MarginRight = 35;
                    doc.MarginTop = 33;
                    doc.MarginBottom = 66;

                    // Returns the full path of the written file when the generator reports
                    // success, otherwise an empty string.
                    if (doc.Create(modules, file, Peltator.Pdf.Generator.Domain.FontFace.Arial, 10))
                        return file.FullName;
                    else
                        return string.Empty;
                }
                else
                    return string.Empty;
            }
            else
            {
                _viewHelper.ShowToastMessageMainUI("Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the current selection view, which is null while a details or breed values screen
        /// is shown.
        /// </summary>
        public object GUI
        {
            get
            {
                return _bullSelectionView;
            }
        }

        /// <summary>
        /// Setting this replaces the sort mode without persisting it. Only
        /// OnTableSortingModeChanged and SaveSortingType write it to storage.
        /// </summary>
        public TableSortingMode CurrentSortingType
        {
            get
            {
                return _currentSortingType;
            }
            set
            {
                _currentSortingType = value;
            }
        }

        public event Action<int> BullSelectedAction;

        public event Action BullSelectionCanceled;

        #endregion IBullSelection

        #region IPresenter

        /// <summary>
        /// The view is attached before SetDefaultValues so it already has its presenter when the
        /// table is delivered.
        /// </summary>
        public void InitializeView()
        {
            _bullSelectionView.onAttach(this);
            SetDefaultValues();
        }
        #endregion IPresenter

        public void CancelSelection()
        {
            if (BullSelectionCanceled != null)
                BullSelectionCanceled();
        }

        /// <summary>
        /// Ids of zero or less are ignored, and nothing is raised when no one subscribed.
        /// </summary>
        public void OnBullSelected(int bullID)
        {
            if (bullID > 0)
                if (BullSelectedAction != null)
                    BullSelectedAction(bullID);
        }


        /// <summary>
        /// Generates the PDF on a worker thread. Moving the file and opening it happen on the UI
        /// thread, and both are skipped when any step returns an empty path.
        /// </summary>
        public void OnPrintCalled()
        {

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));

            new Thread(new ThreadStart(() =>
            {
                string fileSrc = GeneratePDF();
                string fileDst = string.Empty;

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    if (fileSrc != string.Empty)
                        fileDst = new ImportDocumentsHelper(_viewHelper).MoveFileToDocuments(fileSrc);
                    if (fileDst != string.Empty)
                        _viewHelper.ShowPDF(fileDst);
                });
            })).Start();


        }

        /// <summary>
        /// Stored so the selection can be restored after the next table refresh or view
        /// re-creation.
        /// </summary>
        public void OnSaveSelection(int position)
        {
            currentSelectedPosition = position;
        }

        /// <summary>
        /// Unlike the details screens, this keeps _bullSelectionView and returns through
        /// ReturnFromBullStocksDetailsView, which unsubscribes the old view first.
        /// </summary>
        public void OnShowBullStocks(int bullId, bool prepaid)
        {
            _bullStocksDetailsPresenter = null;
            _bullStocksDetailsView = null;

            _bullStocksDetailsView = _viewHelper.SwitchView(ViewDefinitions.BullStocksDetails, false) as IBullStocksDetailsView;
            _bullStocksDetailsPresenter = new BullStocksDetailsPresenter(_bullStocksDetailsView, _viewHelper);
            _bullStocksDetailsPresenter.CurrentBullId = bullId;
            _bullStocksDetailsPresenter.Prepaid = prepaid;
            _bullStocksDetailsPresenter.ReturnFromBullStocksDetailsView += ReturnFromBullStocksDetailsView;
        }

        /// <summary>
        /// Switches only when the id is positive and the bull exists. The return handler builds a
        /// new selection view and subscribes InitializeView to it, so the cached list is shown
        /// again.
        /// </summary>
        public void OnShowDetails(int bullId)
        {
            Bull bull = null;
            if (bullId > 0)
                bull = _bullRep.GetBullWithId(bullId);

            if (bull != null)
            {
                _bullSelectionView = null;
                _bullDetailsView = null;
                _bullDetailsPresenter = null;

                _bullDetailsView = _viewHelper.SwitchView(ViewDefinitions.BullDetails, false) as IBullDetailsView;
                _bullDetailsPresenter = new BullDetailsPresenter(_bullDetailsView, _viewHelper);
                _bullDetailsPresenter.CurrentBull = bull;
                _bullDetailsPresenter.ReturnToListOfBulls += () =>
                {
                    _bullSelectionView = null;
                    _bullDetailsView = null;
                    _bullDetailsPresenter = null;
                    _bullSelectionView = _viewHelper.SwitchView(ViewDefinitions.BullSelection, false) as IBullSelectionView;
                    _bullSelectionView.MyViewCreated += InitializeView;
                };
            }
        }

        /// <summary>
        /// Persists to the same store SetDefaultValues reads from: repository settings in
        /// insemination mode and the settings helper otherwise.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            if (InseminationMode)
            {
                _repositorySettings.SaveSortingModeForBullSelection(_currentSortingType);
            }
            else
            {
                _settingsHelper.SaveListSortingType(_currentSortingType);
            }
        }

        /// <summary>
        /// The filter text lives on the sort mode object, so it is dropped when no sort mode has
        /// been chosen yet.
        /// </summary>
        public void SaveFilterText(string filter)
        {
            if (_currentSortingType != null)
                _currentSortingType.FilterText = filter;
        }

        /// <summary>
        /// The breed values screen opens only for a positive id of an existing bull with stored
        /// breed values. Otherwise a warning is shown. The second argument is true only for breed
        /// "RBT".
        /// </summary>
        public void OnShowBreedValues(int bullId)
        {
            Bull bull = null;
            if (bullId > 0)
                bull = _bullRep.GetBullWithId(bullId);

            if (bull != null)
            {
                if (_breedValuesRep.HasBreedValues(bull))
                {
                    _bullSelectionView = null;
                    _breedValuesView = null;
                    _breedValuesPresenter = null;

                    _breedValuesView = _viewHelper.ShowBreedValuesView(false, bull.Breed == "RBT");
                    _breedValuesPresenter = new BreedValuesPresenter(_breedValuesView, _viewHelper);
                    _breedValuesPresenter.SelectedBull = bull;
                    _breedValuesPresenter.ReturnToListOfBulls += () =>
                    {
                        _bullSelectionView = null;
                        _breedValuesView = null;
                        _breedValuesPresenter = null;
                        _bullSelectionView = _viewHelper.SwitchView(ViewDefinitions.BullSelection, false) as IBullSelectionView;
                        _bullSelectionView.MyViewCreated += InitializeView;
                    };
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMissingBreedValuesForSelectedBull));
                }
            }
        }

        /// <summary>
        /// Always writes to repository settings, whatever the value of InseminationMode.
        /// </summary>
        public void SaveSortingType()
        {
            _repositorySettings.SaveSortingModeForBullSelection(_currentSortingType);
        }

        /// <summary>
        /// Unlike SetDefaultValues, this always re-queries the rows. For example, noFilterForBulls
        /// true with the filter disabled still gives FreeAndPrepaidForCurrentFarm. Headers are
        /// updated by the list builders that GetListOfBulls calls.
        /// </summary>
        public void OnShowAllBulls(bool noFilterForBulls)
        {
            _noFilterForBulls = noFilterForBulls;
            _mode = _noFilterForBulls && _enableShowAllBulls ? ShowBulls.All : ShowBulls.FreeAndPrepaidForCurrentFarm;

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            new Thread(new ThreadStart(() =>
            {
                GetListOfBulls();

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    if (_bullSelectionView != null)
                    {
                        _bullSelectionView.ShowTableOfBulls(_rowsForBullsTable, _headerForBullsTable, _currentSortingType);
                        _bullSelectionView.RestoreSelection(currentSelectedPosition);
                    }
                });
            })).Start();
        }
    }

}
