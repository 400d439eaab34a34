/*
 * Shows the bulls with prepaid semen stocks for one farm, lets the user pick that farm, and prints
 * the stocks of that farm or of all farms as PDF. The constructor only subscribes InitializeView
 * to the view's MyViewCreated event. Setup then runs when the view exists: attach the presenter,
 * fill the farm header fields, and open farm selection if no farm is set yet. A farm found by
 * number and region is loaded on a worker thread, which builds the table rows and hands them back
 * to the UI thread. Navigating to bull details, breed values or stock details drops the view
 * reference, and the return handlers switch back and subscribe InitializeView again. The shared
 * state (_currentFarm, _currentSortingType, the selected row) lives in this presenter and so
 * survives those view switches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.BullDetails;
using ZalnoRen.MVP.BullsOverview;
using ZalnoRen.MVP.BullStocksDetails;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.FarmSelection;
using log4net;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;

namespace ZalnoRen.MVP.BullStocksByFarm
{
    /// <summary>
    /// Presenter that outlives its views: each switch to another screen replaces the view instance,
    /// and the fields below carry the farm, the sorting and the selection across those switches.
    /// </summary>
    public class BullStocksByFarmPresenter : IBullStocksByFarmPresenter, IPresenter
    {

        /// <summary>
        /// Repositories are created once per presenter and are used both from the UI thread and
        /// from the worker threads started by searching and printing.
        /// </summary>
        private readonly RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private readonly RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private readonly RepositoryBreedValuesSqlite _breedValuesRep = new RepositoryBreedValuesSqlite();
        private readonly RepositoryFarmStoragesSqlite _farmStorageRep = new RepositoryFarmStoragesSqlite();
     
        /// <summary>
        /// Child presenters and views for screens opened from this list; each navigation method
        /// clears and reassigns them.
        /// </summary>
        private BullDetailsPresenter _bullDetailsPresenter;
        private IBullDetailsView _bullDetailsView;
        private IBreedValuesView _breedValuesView;
        private BreedValuesPresenter _breedValuesPresenter;
        /// <summary>
        /// Null while another screen is shown, and reassigned from SwitchView on return; code that
        /// runs after a possible switch checks it for null.
        /// </summary>
        private IBullStocksByFarmView _bullStocksByFarmView;
        private BullStocksDetailsPresenter _bullStocksDetailsPresenter;
        private IBullStocksDetailsView _bullStocksDetailsView;
        /// <summary>
        /// Empty until SetDefaultValues reads the region from settings; later updated from the
        /// view's region field and passed on to farm selection.
        /// </summary>
        private string _currentRegionNumber = "";

        private Farm _currentFarm;
        /// <summary>
        /// Loaded together with _currentFarm by farm number; null when the farm has no storage,
        /// which ShelfOfCurrentFarm turns into an empty string.
        /// </summary>
        private FarmStorage _currentFarmStorage;
        private readonly RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        /// <summary>
        /// Holds column index, direction and filter text; it marks the header's sort column and
        /// produces the ORDER BY and WHERE fragments for the single-farm PDF.
        /// </summary>
        private TableSortingMode _currentSortingType;
        /// <summary>
        /// Once set by a cancelled farm selection, InitializeView stops opening farm selection on
        /// its own, so coming back without a farm does not reopen the selection screen.
        /// </summary>
        private bool _farmSelectionCanceled;
        private List<TableHeaderColumn> _headerForBullsTable;
        private readonly ILog _logger = LogManager.GetLogger("BullStocksByFarmPresenter");

        /// <summary>
        /// -1 means no row selected; it is reset to -1 whenever a farm is picked from the selection
        /// list.
        /// </summary>
        private int _currentSelectedPosition = -1;

        private List<TableContentRow> _rowsForBullsTable;
        private readonly SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// Guards SearchFarmByNumberAndRegion against reentry; it is cleared when that method
        /// returns, not when its worker thread finishes.
        /// </summary>
        private bool _searching;
        private IViewHelper _viewHelper;
        /// <summary>
        /// While true, SaveFilterText ignores filter text from the view; it is set before switching
        /// to stock details and cleared in the UI callback that shows the table again.
        /// </summary>
        private bool _blockFilterEvent;
        /// <summary>
        /// Last worker thread started by a farm search; only assigned in
        /// SearchFarmByNumberAndRegion.
        /// </summary>
        private Thread currentThread;

        /// <summary>
        /// All setup waits for MyViewCreated, because InitializeView writes to view fields that may
        /// not exist yet when the constructor runs.
        /// </summary>
        public BullStocksByFarmPresenter(IBullStocksByFarmView bullStocksByFarm, IViewHelper viewHelper)
        {
            _viewHelper = viewHelper;
            _bullStocksByFarmView = bullStocksByFarm;
            _bullStocksByFarmView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Rebuilds the four header columns (name, number, S, prepaid) on each call and marks the
        /// current sort column and its direction.
        /// </summary>
        private void PrepareHeadersForBullsTable()
        {
            _headerForBullsTable = new List<TableHeaderColumn>();

            _headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldName), 30,
                                                           typeof (string), TextAlign.LEFT, true, 0));
            _headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30,
                                                           typeof (int), TextAlign.LEFT, true, 2));
            _headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldS), 10, typeof (string),
                                                           TextAlign.LEFT, false, 0));
            _headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 30, typeof (int),
                                                           TextAlign.LEFT, false, 0));

            // The bounds check skips the highlight when the stored mode points past this table,
            // e.g. a column index of 4 when only 0–3 exist.
            if ((_currentSortingType != null) && _headerForBullsTable.Count > _currentSortingType.NumberOfColumn)
            {
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForBullsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
            // Column 3, the prepaid sum, is always flagged as a button column, whatever the
            // sorting.
            _headerForBullsTable[3].IsButtonColumn = true;
        }

        /// <summary>
        /// Runs on the worker thread started by the farm search. It fills _rowsForBullsTable from
        /// the repository and always ends by posting the table to the UI thread, even when there is
        /// no farm or no bull, in which case the table is empty.
        /// </summary>
        private void ShowBullsWithPrepaidBullStocksOfCurrentFarm()
        {
            _rowsForBullsTable = null;
            _rowsForBullsTable = new List<TableContentRow>();

            PrepareHeadersForBullsTable();

            if (_currentFarm != null)
            {
                // The bull list depends on both the farm id and the role of the current user
                // session.
                List<Bull> bullsWithBullStocks = _bullRep.GetAllBullsWithPrepaidBullStocksForFarm(_currentFarm.Id,
                                                                                                  _settingsHelper.
                                                                                                      GetRoleForCurrentUserSession
                                                                                                      ());
                if (bullsWithBullStocks.Count > 0)
                {
                    List<string> columnValues = new List<string>();

                    foreach (Bull bull in bullsWithBullStocks)
                    {
                        // A fresh list per bull, so that no two rows share the same column values.
                        columnValues = null;
                        columnValues = new List<string>();

                        columnValues.Add(bull.Name);
                        columnValues.Add(bull.Number);
                        columnValues.Add(bull.IsTestBull.Value);
                        // The prepaid column shows the sum, e.g. SumPrepaid 12 gives "12"; bulls
                        // without prepaid stocks show "X".
                        columnValues.Add(bull.HasPrepaidStocks ? bull.SumPrepaid.ToString() : "X");
                        // Each row is keyed by the bull's id, the same kind of id that
                        // OnShowDetails, OnShowBreedValues and OnShowBullStocks take.
                        _rowsForBullsTable.Add(new TableContentRow(bull.Id, columnValues));
                    }
                }
                else
                {
                    // The warning is posted to the UI thread because this method runs on a worker
                    // thread; the empty table is still shown afterwards.
                    _viewHelper.RunOnUiThread(
                        () =>
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning),
                                                      R.GetString(Resource.String.MessageFarmNoStocks)));
                }
            }

            // Stops the progress bar started by the search. The view may have been dropped by
            // navigation in the meantime, hence the null check. Filter events are unblocked before
            // the table and the saved selection are restored.
            _viewHelper.RunOnUiThread(() =>
                                          {
                                              _viewHelper.ProgressBarStop();

                                              if (_bullStocksByFarmView != null)
                                              {
                                                  _blockFilterEvent = false;

                                                  _bullStocksByFarmView.ShowTableOfBulls(_rowsForBullsTable,
                                                                                         _headerForBullsTable,
                                                                                         _currentSortingType);
                                                  _bullStocksByFarmView.RestoreSelection(_currentSelectedPosition);
                                              }
                                          });
        }

        private string GetRegionNumberFromSettings()
        {
            return _settingsHelper.GetCurrentRegion();
        }

        /// <summary>
        /// Also used after a cancelled farm selection: switches back to the stocks-by-farm view and
        /// subscribes InitializeView again, so setup repeats on the new view instance.
        /// </summary>
        private void ReturnFromBullStocksDetailsView()
        {
            _bullStocksByFarmView = null;
            _bullStocksByFarmView =
                (IBullStocksByFarmView) _viewHelper.SwitchView(ViewDefinitions.StocksByFarm, false);
            _bullStocksByFarmView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Fills in defaults only where nothing is set yet: the region from settings while it is
        /// still empty, and the sorting mode while it is null. The farm header fields are then
        /// written from the current farm, or cleared.
        /// </summary>
        private void SetDefaultValues()
        {
            if (_currentRegionNumber.Length == 0)
            {
                _currentRegionNumber = GetRegionNumberFromSettings();
            }

            if (_currentSortingType == null)
            {
                // Looks up the sorting saved under ViewDefinitions.BullsOverview, so a mode stored
                // for that key is reused here.
                TableSortingMode defaultSortingMode =
                    _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.BullsOverview);

                if (defaultSortingMode != null)
                {
                    _currentSortingType = defaultSortingMode;
                }
                else
                {
                    // Fallback is column 0 (name) ascending, under the same view definition key as
                    // the lookup above.
                    _currentSortingType = new TableSortingMode(ViewDefinitions.BullsOverview, 0, true);
                }
            }

            if (_currentFarm != null)
            {
                // The farm number has to be at least 8 characters: the first two are the region
                // and the next six the farm number, e.g. "0912345678" gives "09" and "123456".
                // Substring throws on a shorter value.
                string regionFromFarmNumber = _currentFarm.Number.Substring(0, 2);
                string numberFromFarmNumber = _currentFarm.Number.Substring(2, 6);

                _bullStocksByFarmView.FarmRegion = regionFromFarmNumber;
                _bullStocksByFarmView.FarmNumber = numberFromFarmNumber;
                _bullStocksByFarmView.FarmName = _currentFarm.Name;
                _bullStocksByFarmView.FarmShelf = ShelfOfCurrentFarm();
            }
            else
            {
                _bullStocksByFarmView.FarmRegion = _currentRegionNumber;
                _bullStocksByFarmView.FarmNumber = string.Empty;
                _bullStocksByFarmView.FarmName = string.Empty;
                _bullStocksByFarmView.FarmShelf = string.Empty;
            }
        }


        /// <summary>
        /// Container and shelf of the current farm's storage ("container/shelf"), or empty without a storage.
        /// </summary>
        private string ShelfOfCurrentFarm()
        {
            // Joins container and shelf with a slash, e.g. Container 3 and Shelf 12 give "3/12".
            return _currentFarmStorage != null
                       ? _currentFarmStorage.Container.ToString() + "/" + _currentFarmStorage.Shelf.ToString()
                       : string.Empty;
        }

        /// <summary>
        /// Ids of zero or below and unknown ids leave the previous farm and storage in place; a
        /// found farm also reloads its storage by farm number.
        /// </summary>
        private void SetSelectedFarmToCurrent(int farmId)
        {
            if (farmId > 0)
            {
                Farm farm = _farmRep.GetFarmWithId(farmId);

                if (farm != null)
                {
                    _currentFarm = farm;
                    _currentFarmStorage = _farmStorageRep.GetStorageByFarmNumber(farm.Number);
                }
            }
        }

        /// <summary>
        /// Runs on the print worker thread. It queries the current farm's stocks with sort and
        /// filter fragments built from the sorting mode and the view's filter, then writes a PDF
        /// into the view helper's documents directory. It returns the file's full path, or an empty
        /// string when the query fails, returns no rows, or the document cannot be created.
        /// </summary>
        private string GenerateBullStocksByFarmPDF()
        {
            DataTable dataTable;
            string orderBy = GetOrderByTerm();
            string whereString = GetWhereTerm();

            // A false result shows an error toast and returns an empty string, which OnPrintCalled
            // treats as nothing to show.
            if (!_bullStocksRep.GetStocksForFarmDT(orderBy, whereString, out dataTable, _currentFarm))
            {
                _viewHelper.ShowToastMessageMainUI("Fehler beim Erstellen der auszudruckenden Tabelle!");
                return string.Empty;
            }

            // A null table and a table without rows are handled the same way as a failed query,
            // but with a different toast.
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                _viewHelper.ShowToastMessageMainUI("Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }

            // Column indexes 0–5 address dataTable columns by position. The price uses the .NET
            // custom format "#0.00", which prints two decimals, e.g. 7.5 as 7.50.
            var columns = new List<ColumnInfo>();
            columns.Add(new ColumnInfo { ColumnIndex = 0, DisplayName = "Name", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.7 });
            columns.Add(new ColumnInfo { ColumnIndex = 1, DisplayName = "HB-Nr.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3});
            columns.Add(new ColumnInfo { ColumnIndex = 2, DisplayName = "PB", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1 });
            columns.Add(new ColumnInfo { ColumnIndex = 3, DisplayName = "Preis", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0.00", ProportionalDistribution = 2 });
            columns.Add(new ColumnInfo { ColumnIndex = 4, DisplayName = "Ras.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.7 });
            columns.Add(new ColumnInfo { ColumnIndex = 5, DisplayName = "Bestand", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.5 });

            User currentUser = _settingsHelper.GetCurrentUser();
            // The file name holds the farm number and a timestamp to the second in ddMMyyyy-HHmmss
            // form, e.g. 14:07:09 appears as 140709.
            string filePath = Path.Combine(_viewHelper.DirectoryDocuments, string.Format("Bestände_Nach Betrieb_{0}-{1:ddMMyyyy-HHmmss}.pdf", _currentFarm.Number, DateTime.Now));
            FileInfo protocolFile = new FileInfo(filePath);
            // Three header lines: today's date in the current culture's short date format ("d"),
            // the technician's personal number and name, and the farm number and name.
            string header = "Betriebsbestand vom " + DateTime.Now.ToString("d") + Environment.NewLine +
                            string.Format("Techniker: {0} {1}", currentUser.PersonalNumber, currentUser.Name) +
                            Environment.NewLine +
                            string.Format("Betrieb: {0} {1}", _currentFarm.Number, _currentFarm.Name);
            
            var modules = new PrintModules();
            modules.Add(new HeaderSimpleText(header, Color.Black, Color.White));
            modules.Add(new FooterSimplePageNumber(Color.Black, Color.White));
            modules.Add(new ContentTableWithSubtotal(dataTable, columns, 5));

            var doc = new Document
            {
                MarginLeft = 35,
                MarginRight = 35,
                MarginTop = 33, 
                MarginBottom = 66
            };

            // Only a successful Create yields a path; otherwise the caller gets an empty string
            // and shows nothing.
            if (doc.Create(modules, protocolFile, FontFace.Helvetica, 10))
            {
                return protocolFile.FullName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Used by OnPrintCalled when no farm is current. It follows the same steps as the
        /// single-farm PDF but without sort or filter fragments, with seven columns (an untitled
        /// first one) and a grouped table.
        /// </summary>
        private string GenerateBullStocksForAllFarmsPDF()
        {
            DataTable dataTable;
            if (!_bullStocksRep.GetStocksForFarmsDT(out dataTable))
            {
                _viewHelper.ShowToastMessageMainUI("Fehler beim Erstellen der auszudruckenden Tabelle!");
                return string.Empty;
            }

            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                _viewHelper.ShowToastMessageMainUI("Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }


            var columns = new List<ColumnInfo>();
            columns.Add(new ColumnInfo { ColumnIndex = 0, DisplayName = "", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 0.3 });
            columns.Add(new ColumnInfo { ColumnIndex = 1, DisplayName = "Name", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.7 });
            columns.Add(new ColumnInfo { ColumnIndex = 2, DisplayName = "HB-Nr.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3 });
            columns.Add(new ColumnInfo { ColumnIndex = 3, DisplayName = "PB", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1});
            columns.Add(new ColumnInfo { ColumnIndex = 4, DisplayName = "Preis", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0.00", ProportionalDistribution = 2 });
            columns.Add(new ColumnInfo { ColumnIndex = 5, DisplayName = "Ras.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.7 });
            columns.Add(new ColumnInfo { ColumnIndex = 6, DisplayName = "Bestand", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.5 });

            User currentUser = _settingsHelper.GetCurrentUser();
            // Same timestamp pattern as the single-farm file, but with a fixed overview name
            // instead of a farm number.
            string filePath = Path.Combine(_viewHelper.DirectoryDocuments, string.Format("Bestände_Nach Betrieb_Übersicht-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now));
            FileInfo protocolFile = new FileInfo(filePath);
            // The header has two lines only, because there is no single farm to name.
            string header = "Vorbezahlte Bestände nach Betrieb vom " + DateTime.Now.ToString("d") + Environment.NewLine +
                            string.Format("Techniker: {0} {1}", currentUser.PersonalNumber, currentUser.Name);
            
            var modules = new PrintModules();
            modules.Add(new HeaderSimpleText(header, Color.Black, Color.White));
            modules.Add(new FooterSimplePageNumber(Color.Black, Color.White));
            modules.Add(new ContentTableGroupedWithSubtotal(dataTable, columns, 0, 6));

            var doc = new Document
            {
                MarginLeft = 35,
                MarginRight = 35,
                MarginTop = 33,
                MarginBottom = 66
            };

            if (doc.Create(modules, protocolFile, FontFace.Helvetica, 10))
            {
                return protocolFile.FullName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a prefix-match condition on the column the table is sorted by: column 0 matches
        /// the bull name, column 1 the bull number. Any other column, an empty filter or a missing
        /// sorting mode gives null. The fragment begins with AND, so it can only narrow a condition
        /// the repository query already has.
        /// </summary>
        private string GetWhereTerm()
        {
            string filterTxt = _bullStocksByFarmView.FilterText();
            
            if (_currentSortingType == null || string.IsNullOrEmpty(filterTxt))
            {
                return null;
            }

            // Single quotes are doubled as in SQL string literals, e.g. filter O'Ne gives "AND
            // Bulls.nameOfBull LIKE 'O''Ne%' ".
            filterTxt = filterTxt.Replace("'", "''");

            if (_currentSortingType.NumberOfColumn == 0)
            {
                return string.Format("AND Bulls.nameOfBull LIKE '{0}%' ",filterTxt);
            }

            if (_currentSortingType.NumberOfColumn == 1)
            {
                return string.Format("AND Bulls.numberOfBull LIKE '{0}%' ",filterTxt);
            }

            return null;
        }

        /// <summary>
        /// Maps the sorting mode to a SQL ordering, e.g. column 1 descending gives "ORDER BY
        /// Bulls.numberOfBull DESC". Columns 2 and 3 and a missing mode give null, which leaves the
        /// order to the repository.
        /// </summary>
        private string GetOrderByTerm()
        {
            if (_currentSortingType == null)
            {
                return null;
            }

            if (_currentSortingType.NumberOfColumn == 0)
            {
                return string.Format("ORDER BY Bulls.nameOfBull {0}", _currentSortingType.AcsColumn ? "ASC" : "DESC");
            }

            if (_currentSortingType.NumberOfColumn == 1)
            {
                return string.Format("ORDER BY Bulls.numberOfBull {0}", _currentSortingType.AcsColumn ? "ASC" : "DESC");
            }

            return null;
        }

        #region MvpImplementations

        /// <summary>
        /// Returns the current view, or null while another screen is shown.
        /// </summary>
        public object GUI
        {
            get { return _bullStocksByFarmView; }
        }

        /// <summary>
        /// Handler for MyViewCreated. The presenter attaches to the view first, and only then are
        /// the fields filled, so the view already knows the presenter when its fields change. The
        /// bull table is not loaded here: it is only filled through SearchFarmByNumberAndRegion.
        /// </summary>
        public void InitializeView()
        {
            _bullStocksByFarmView.onAttach(this);

            SetDefaultValues();
        
            // Automatic farm selection happens only while no farm is set and the user has not
            // cancelled a selection before.
            if (_currentFarm == null && !_farmSelectionCanceled)
            {
                SelectFarmFromListOfFarms();
            }
        }

        /// <summary>
        /// Starts the progress bar on the calling thread, builds the PDF on a new thread, then
        /// moves and shows it on the UI thread. Whether a single-farm or all-farms PDF is built
        /// depends on _currentFarm at the moment the thread runs.
        /// </summary>
        public void OnPrintCalled()
        {
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));
            new Thread(() =>
                           {
                               string fileSrc = _currentFarm != null ? this.GenerateBullStocksByFarmPDF() : this.GenerateBullStocksForAllFarmsPDF();
                               string fileDst = string.Empty;
                               _viewHelper.RunOnUiThread(
                                   () =>
                                       {
                                           _viewHelper.ProgressBarStop();

                                           // An empty source path leaves fileDst empty, so nothing
                                           // is moved or shown after a failed generation.
                                           if (fileSrc != string.Empty)
                                           {
                                               // The generated file is moved by
                                               // ImportDocumentsHelper, and only the path it
                                               // returns is opened; an empty result skips ShowPDF.
                                               fileDst =
                                                   new ImportDocumentsHelper(this._viewHelper).MoveFileToDocuments(
                                                       fileSrc);
                                           }
                                           if (fileDst != string.Empty)
                                           {
                                               _viewHelper.ShowPDF(fileDst);
                                           }
                                       });
                           }).Start();
        }

        /// <summary>
        /// Stored position is restored by ShowBullsWithPrepaidBullStocksOfCurrentFarm after the
        /// next table load.
        /// </summary>
        public void OnSaveSelection(int position)
        {
            _currentSelectedPosition = position;
        }

        /// <summary>
        /// Blocks filter events before dropping the view, then opens the stock details for the bull
        /// with the requested prepaid flag. ReturnFromBullStocksDetailsView brings the user back
        /// and resubscribes setup.
        /// </summary>
        public void OnShowBullStocks(int bullId, bool prepaid)
        {
            _blockFilterEvent = true;
            _bullStocksByFarmView = null;
            _bullStocksDetailsPresenter = null;
            _bullStocksDetailsView = null;
            _bullStocksDetailsView = (IBullStocksDetailsView)_viewHelper.SwitchView(ViewDefinitions.BullStocksDetails, false);
            _bullStocksDetailsPresenter = new BullStocksDetailsPresenter(_bullStocksDetailsView, _viewHelper);
            _bullStocksDetailsPresenter.CurrentBullId = bullId;
            _bullStocksDetailsPresenter.Prepaid = prepaid;
            _bullStocksDetailsPresenter.ReturnFromBullStocksDetailsView -= this.ReturnFromBullStocksDetailsView;
            _bullStocksDetailsPresenter.ReturnFromBullStocksDetailsView += this.ReturnFromBullStocksDetailsView;
        }

        /// <summary>
        /// The new mode is saved to settings right away; the table itself is not reloaded here.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;

            _settingsHelper.SaveListSortingType(_currentSortingType);
        }


        /// <summary>
        /// Copies the view's region field; ignored while no view is attached.
        /// </summary>
        public void RegionNumberChanged()
        {
            if (_bullStocksByFarmView != null)
            {
                _currentRegionNumber = _bullStocksByFarmView.FarmRegion;
            }
        }

        /// <summary>
        /// Looks up a farm from the view's number and region fields and, if found, loads its bulls
        /// on a background thread. The number must have exactly 6 characters (checked before
        /// trimming), otherwise nothing happens. The region must have exactly 2, otherwise the
        /// lookup is skipped and the "farm not present" warning appears, e.g. number "123456" with
        /// region "9".
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;

                if (_bullStocksByFarmView != null)
                {
                    string farmNumber = _bullStocksByFarmView.FarmNumber;
                    _currentRegionNumber = _bullStocksByFarmView.FarmRegion;

                    string farmNumberWithRegionNumber = _currentRegionNumber.Trim() + farmNumber.Trim();

                    // Example: "12345" has 5 characters, so the search ends silently with no
                    // warning and no table change.
                    if (farmNumber.Length == 6)
                    {
                        Farm farm = null;

                        if (_currentRegionNumber.Length == 2)
                        {
                            farm = _farmRep.GetFarmWithNumberAndRegion(farmNumber, _currentRegionNumber);
                        }

                        if (farm != null)
                        {
                            // Farm, storage, name and shelf are updated on the UI thread before
                            // the worker starts, so the header already shows the new farm while
                            // its bulls load.
                            _currentFarm = farm;
                            _currentFarmStorage = _farmStorageRep.GetStorageByFarmNumber(farm.Number);
                            _bullStocksByFarmView.FarmName = _currentFarm.Name;
                            _bullStocksByFarmView.FarmShelf = ShelfOfCurrentFarm();

                            // This progress bar is stopped in the UI callback at the end of
                            // ShowBullsWithPrepaidBullStocksOfCurrentFarm.
                            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));


                            // A background thread does not keep the process alive on exit; the
                            // table reaches the view later through RunOnUiThread.
                            Thread thr = new Thread(() =>
                            {
                                ShowBullsWithPrepaidBullStocksOfCurrentFarm();
                            })
                            {
                                IsBackground = true,
                                Name = "UploadFiles"
                            };

                            thr.Start();

                            Thread.MemoryBarrier();
                            currentThread = thr;
                        }
                        else
                        {
                            // When the farm is not found, a warning appears and the table is
                            // replaced by an empty one with fresh headers. _currentFarm keeps its
                            // previous value.
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning),
                                                          R.GetString(Resource.String.MessageFarmNotPresent));

                            if (_bullStocksByFarmView != null)
                            {
                                _rowsForBullsTable = new List<TableContentRow>();
                                PrepareHeadersForBullsTable();

                                _bullStocksByFarmView.ShowTableOfBulls(_rowsForBullsTable, _headerForBullsTable,
                                                                       _currentSortingType);
                            }
                            // The guard is reset before the early return, otherwise later searches
                            // would be ignored.
                            _searching = false;

                            return;
                        }
                    }
                }
                // Also reached when the number has the wrong length or no view is attached, so the
                // guard is always released.
                _searching = false;
            }
        }

        /// <summary>
        /// Leaves the current view, unsubscribing InitializeView first so the old instance no
        /// longer triggers setup, and opens farm selection for the current region. Both outcomes
        /// return to a new stocks-by-farm view.
        /// </summary>
        public void SelectFarmFromListOfFarms()
        {
            _bullStocksByFarmView.MyViewCreated -= InitializeView;
            _bullStocksByFarmView = null;

            FarmSelectionPresenter farmSelectionPresenter = new FarmSelectionPresenter(
                (IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false), _viewHelper, _currentRegionNumber, true);

            // After a pick, setup on the new view resets the selection, loads the chosen farm, and
            // then runs InitializeView. At that point a farm is set, so the selection screen does
            // not open again.
            farmSelectionPresenter.FarmSelectedAction += (farmId) =>
                                                             {
                                                                 _bullStocksByFarmView =
                                                                     (IBullStocksByFarmView)
                                                                     _viewHelper.SwitchView(
                                                                         ViewDefinitions.StocksByFarm, false);
                                                                 _bullStocksByFarmView.MyViewCreated += () =>
                                                                                                            {
                                                                                                                this._currentSelectedPosition = -1;
                                                                                                                SetSelectedFarmToCurrent(farmId);
                                                                                                                InitializeView();
                                                                                                            };
                                                             };

            // On cancel the flag is set before switching back, so the InitializeView subscribed by
            // ReturnFromBullStocksDetailsView does not reopen the selection.
            farmSelectionPresenter.FarmSelectionCanceled += () =>
                                                                {
                                                                    _farmSelectionCanceled = true;
                                                                    ReturnFromBullStocksDetailsView();
                                                                };
        }

        /// <summary>
        /// Keeps the filter text in the shared sorting mode object. The text is dropped while
        /// events are blocked during navigation, or when no sorting mode exists yet.
        /// </summary>
        public void SaveFilterText(string filterText)
        {
            if (_blockFilterEvent == false)
            {
                if (_currentSortingType != null)
                {
                    _currentSortingType.FilterText = filterText;
                }
            }
        }

        /// <summary>
        /// Opens the bull details only for a positive id that resolves to a bull; otherwise nothing
        /// happens. On return, the farm and sorting kept in this presenter let InitializeView
        /// refill the header without opening farm selection.
        /// </summary>
        public void OnShowDetails(int bullId)
        {
            Bull selectedBull = null;
            if (bullId > 0)
            {
                selectedBull = _bullRep.GetBullWithId(bullId);
            }

            if (selectedBull != null)
            {
                _bullStocksByFarmView = null;
                _bullDetailsView = null;
                _bullDetailsPresenter = null;

                _bullDetailsView = (IBullDetailsView)_viewHelper.SwitchView(ViewDefinitions.BullDetails, false);
                _bullDetailsPresenter = new BullDetailsPresenter(_bullDetailsView, _viewHelper);
                _bullDetailsPresenter.CurrentBull = selectedBull;
                // The return handler clears the detail references, switches back, and subscribes
                // InitializeView on the new view instance.
                _bullDetailsPresenter.ReturnToListOfBulls += () =>
                                                                 {
                                                                     _bullStocksByFarmView = null;
                                                                     _bullDetailsView = null;
                                                                     _bullDetailsPresenter = null;

                                                                     _bullStocksByFarmView =
                                                                         (IBullStocksByFarmView)
                                                                         _viewHelper.SwitchView(
                                                                             ViewDefinitions.StocksByFarm, false);
                                                                     _bullStocksByFarmView.MyViewCreated += InitializeView;
                                                                 };
            }
        }

        /// <summary>
        /// Like OnShowDetails, but the view opens only when the repository reports breed values for
        /// the bull; otherwise a warning is shown and the list stays. The second argument to
        /// ShowBreedValuesView is true only for the exact breed string "RBT".
        /// </summary>
        public void OnShowBreedValues(int bullId)
        {
            Bull selectedBull = null;
            if (bullId > 0)
            {
                selectedBull = _bullRep.GetBullWithId(bullId);
            }

            if (selectedBull != null)
            {
                if (_breedValuesRep.HasBreedValues(selectedBull))
                {
                    _bullStocksByFarmView = null;
                    _breedValuesView = null;
                    _breedValuesPresenter = null;

                    _breedValuesView = _viewHelper.ShowBreedValuesView(false, selectedBull.Breed == "RBT");
                    _breedValuesPresenter = new BreedValuesPresenter(_breedValuesView, _viewHelper);
                    _breedValuesPresenter.SelectedBull = selectedBull;
                    // Return path mirrors OnShowDetails: switch back to the stocks-by-farm view
                    // and subscribe InitializeView so setup runs on the new instance.
                    _breedValuesPresenter.ReturnToListOfBulls += () =>
                                                                     {
                                                                         _bullStocksByFarmView = null;
                                                                         _bullDetailsView = null;
                                                                         _bullDetailsPresenter = null;

                                                                         _bullStocksByFarmView =
                                                                             (IBullStocksByFarmView)
                                                                             _viewHelper.SwitchView(
                                                                                 ViewDefinitions.StocksByFarm, false);
                                                                         _bullStocksByFarmView.MyViewCreated +=
                                                                             InitializeView;
                                                                     };
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning),
                                                  R.GetString(Resource.String.MessageMissingBreedValuesForSelectedBull));
                }
            }
        }

        #endregion
    }
}
