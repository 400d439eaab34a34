/*
 * Presenter for the bull storage overview, a table listing where each bull's free and prepaid
 * stocks are kept by container and shelf. On view creation it loads the saved sort mode, or a
 * default for column 0. On a background thread it builds the rows from the storage entries, first
 * creating entries from existing stocks if there are none, and uses veterinary-specific queries
 * for that user role. Rows for bulls that have no stocks carry a highlight color in a seventh,
 * hidden cell. Edits to the four location cells are written into the cached rows and saved one row
 * at a time. The presenter also offers deletion of stale rows and prints the view's current rows
 * to a PDF that is then displayed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Android.Graphics;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.MvpInterfaces;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;
using log4net;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;

namespace ZalnoRen.MVP.BullStoragesOverview
{
    public class BullStoragesOverviewPresenter : IBullStoragesOverviewPresenter
    {
        #region Variables

        private readonly ILog _logger = LogManager.GetLogger("BullStoragesOverviewPresenter");
        /// <summary>
        /// Converted to an ARGB integer and stored as text in column 6 of rows whose bull has no
        /// stocks.
        /// </summary>
        private Color _currentHighlightColor = Color.DarkRed;
        private IBullStorageOverviewView _bullStoragesOverview;
        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private RepositoryBullStoragesSqlite _bullStorageRep = new RepositoryBullStoragesSqlite();
        private SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// -1 means no selection has been saved yet. ShowTable passes this value to
        /// RestoreSelection after each render.
        /// </summary>
        private int currentSelectedPosition = -1;
        private TableSortingMode _currentSortingType;
        private IViewHelper _viewHelper;
        private List<TableHeaderColumn> _headerForBullStoragesTable;
        private List<TableContentRow> _rowsForBullStoragesTable;

        #endregion Variables

        #region Constructor

        public BullStoragesOverviewPresenter(IBullStorageOverviewView view, IViewHelper viewManager)
        {
            _bullStoragesOverview = view;
            _viewHelper = viewManager;
            _bullStoragesOverview.MyViewCreated += InitializeView;
        }

        #endregion Constructor

        #region Methods

        private void SetDefaultValues()
        {
            TableSortingMode tableSortingMode = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.BullStoragesOverview);

            // A null result means no sort mode has been saved for this view yet, so a mode for
            // column 0 is created instead.
            if (tableSortingMode != null)
            {
                _currentSortingType = tableSortingMode;
            }
            else
            {
                _currentSortingType = new TableSortingMode(ViewDefinitions.BullStoragesOverview, 0, true);
            }

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            // Header and row building touch the database, so it runs off the UI thread. ShowTable
            // posts the display step back to the UI thread itself.
            new Thread(new ThreadStart(delegate
            {
                this.ShowTable();
            })).Start();
        }

        /// <summary>
        /// Passing true skips rebuilding and re-shows the cached lists; SetDefaultValues uses the
        /// default false.
        /// </summary>
        private void ShowTable(bool refreshTable = false)
        {
            if (!refreshTable)
            {
                PrepareHeadersForBullsTable();
                PrepareRowsForBullsTable();
            }

            _viewHelper.RunOnUiThread(() =>
            {
                // Navigation is reinitialized only when IsSdkOlderThenLolipop is false, the same
                // check used after storage updates.
                if (!_viewHelper.IsSdkOlderThenLolipop)
                {
                    _viewHelper.InitializeNavigation();
                }

                _viewHelper.ProgressBarStop();
                _bullStoragesOverview.ShowTableOfBulls(_rowsForBullStoragesTable, _headerForBullStoragesTable, _currentSortingType);
                // Reapplies the position last reported through OnSaveSelection, so re-rendering
                // keeps the user's place.
                _bullStoragesOverview.RestoreSelection(currentSelectedPosition);
            });
        }

        private void PrepareRowsForBullsTable()
        {
            // A fresh SettingsHelper is created so the role check below reads the current session.
            _settingsHelper = new SettingsHelper();
            _rowsForBullStoragesTable = new List<TableContentRow>();
            DataTable dbBullsWithStocks = null;
            List<BullStorage> allBullStoragesEntriesInDb = null;

            // The PROGRAMMART_TIERARZT role uses the veterinary variants of the create and query
            // calls, while every other role uses the standard ones.
            if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
            {
                allBullStoragesEntriesInDb = _bullStorageRep.GetAllStorages();

                // When no storage entries exist, they are created from the existing bull stocks.
                // The list is read again afterwards because the first read returned empty.
                if (allBullStoragesEntriesInDb.Count == 0)
                {
                    _bullStorageRep.CreateBullStoragesForExisitingBullStocksVeterinary();
                }

                allBullStoragesEntriesInDb = _bullStorageRep.GetAllStorages();
                dbBullsWithStocks = _bullStocksRep.GetDataTableWithBullsWithBullStocksVeterinary();
            }
            else
            {
                allBullStoragesEntriesInDb = _bullStorageRep.GetAllStorages();

                if (allBullStoragesEntriesInDb.Count == 0)
                {
                    _bullStorageRep.CreateBullStoragesForExisitingBullStocks();
                }

                allBullStoragesEntriesInDb = _bullStorageRep.GetAllStorages();
                dbBullsWithStocks = _bullStocksRep.GetDataTableWithBullsWithBullStocks();
            }

            // Each row holds seven cells: name, number, free container, free shelf, prepaid
            // container, prepaid shelf, and the highlight cell.
            List<string> rowData = new List<string>();

            foreach (BullStorage bullStorage in allBullStoragesEntriesInDb)
            {
                rowData = null;
                rowData = new List<string>();
                rowData.Add(bullStorage.BullName);
                rowData.Add(bullStorage.BullNumber);
                // Zero is shown as an empty cell: ContainerFree 0 becomes "" and 7 becomes "7".
                // The same rule applies to the next three cells.
                rowData.Add(bullStorage.ContainerFree.ToString().Equals("0") ? "" : bullStorage.ContainerFree.ToString());
                rowData.Add(bullStorage.ShelfFree.ToString().Equals("0") ? "" : bullStorage.ShelfFree.ToString());
                rowData.Add(bullStorage.ContainerPrepaid.ToString().Equals("0") ? "" : bullStorage.ContainerPrepaid.ToString());
                rowData.Add(bullStorage.ShelfPrepaid.ToString().Equals("0") ? "" : bullStorage.ShelfPrepaid.ToString());

                // The filter is built without quotes, so bull number 123 gives "BullNumber=123".
                // No matching row means the bull has no stocks, and the row gets the highlight
                // color.
                if (dbBullsWithStocks.Select("BullNumber=" + bullStorage.BullNumber).Length == 0)
                {
                    Color cl = _currentHighlightColor;
                    int argb = cl.ToArgb();

                    // The ARGB value is stored as decimal text. A non-empty column 6 is what
                    // ProveIfBullsfromStorageStillPresent checks to offer deletion.
                    rowData.Add(argb.ToString());
                }
                else
                {
                    rowData.Add("");
                }

                _rowsForBullStoragesTable.Add(new TableContentRow(bullStorage.Id, rowData));
            }
        }

        private void PrepareHeadersForBullsTable()
        {
            _headerForBullStoragesTable = new List<TableHeaderColumn>();
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull), 20, typeof(string), TextAlign.LEFT, true));
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 26, typeof(int), TextAlign.LEFT, true, 2));
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB), 12, typeof(int), TextAlign.LEFT, true));
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldFree), 14, typeof(int), TextAlign.LEFT, true));
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB), 12, typeof(int), TextAlign.LEFT, true));
            _headerForBullStoragesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 14, typeof(int), TextAlign.LEFT, true));
            // The seventh column has no title and zero width; it only carries the highlight value
            // for its row.
            _headerForBullStoragesTable.Add(new TableHeaderColumn("", 0, typeof(int), TextAlign.LEFT, true));

            // The saved column index is applied only if it lies within the seven columns;
            // otherwise no column is marked as sorted.
            if (_currentSortingType != null && _headerForBullStoragesTable.Count > _currentSortingType.NumberOfColumn)
            {
                _headerForBullStoragesTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForBullStoragesTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }

            // Columns 2 to 5 can be edited in the table, and their changes come back through the
            // four On...Changed methods.
            _headerForBullStoragesTable[2].IsEditTextColumn = true;
            _headerForBullStoragesTable[2].FormatErrorCurrentCell = true;

            _headerForBullStoragesTable[3].IsEditTextColumn = true;
            _headerForBullStoragesTable[3].FormatErrorCurrentCell = true;

            _headerForBullStoragesTable[4].IsEditTextColumn = true;
            _headerForBullStoragesTable[4].FormatErrorCurrentCell = true;

            _headerForBullStoragesTable[5].IsEditTextColumn = true;
            _headerForBullStoragesTable[5].FormatErrorCurrentCell = true;

            // Column 6 drives the highlighting of its row's text, using the ARGB value set in
            // PrepareRowsForBullsTable.
            _headerForBullStoragesTable[6].HighlightTextOfCurrentLine = true;
        }

        private void UpdateCurrentStorageAndRefreshView(int position)
        {
            // The -1 starting values never survive: int.TryParse sets its out value to 0 on
            // failure, so an empty cell such as "" is saved as 0. This matches how 0 is shown as
            // empty.
            int spaceInShelfForFreeBullStocks = -1;
            int spaceInShelfForPrepaidBullStocks = -1;
            int spaceInContainerForFreeBullStocks = -1;
            int spaceInContainerForPrepaidBullStocks = -1;

            int.TryParse(_rowsForBullStoragesTable[position].CellsData[2], out spaceInContainerForFreeBullStocks);
            int.TryParse(_rowsForBullStoragesTable[position].CellsData[3], out spaceInShelfForFreeBullStocks);
            int.TryParse(_rowsForBullStoragesTable[position].CellsData[4], out spaceInContainerForPrepaidBullStocks);
            int.TryParse(_rowsForBullStoragesTable[position].CellsData[5], out spaceInShelfForPrepaidBullStocks);

            // The row's Tag is the storage Id given when the row was built, and cells 0 and 1
            // supply the bull name and number.
            BullStorage storageToUpdate = new BullStorage(_rowsForBullStoragesTable[position].Tag, _rowsForBullStoragesTable[position].CellsData[0],
                                                          _rowsForBullStoragesTable[position].CellsData[1], spaceInContainerForFreeBullStocks,
                                                          spaceInShelfForFreeBullStocks, spaceInContainerForPrepaidBullStocks,
                                                          spaceInShelfForPrepaidBullStocks);

            // If the save fails, an error dialog is shown, but the cached row keeps the edited
            // value.
            if (!_bullStorageRep.UpdateBullStorage(storageToUpdate))
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageCantUpdateFarmStorage));
            }

            if (!_viewHelper.IsSdkOlderThenLolipop)
            {
                _viewHelper.InitializeNavigation();
            }
        }

        private string GeneratePDF()
        {
            // Uses the rows the view currently holds rather than the presenter's own list, so the
            // PDF follows what the view shows.
            List<TableContentRow> tableRows = _bullStoragesOverview.TableContentRows;

            List<ColumnInfo> cols = new List<ColumnInfo>();

            // All six exported columns are strings; the highlight column is left out of the
            // printout.
            DataTable dataTable = new DataTable("Lagerorte");

            dataTable.Columns.Add("Bulle", typeof(string)).AllowDBNull = true;
            dataTable.Columns.Add("Nummer", typeof(string)).AllowDBNull = true;
            dataTable.Columns.Add("BehälterF", typeof(string)).AllowDBNull = true;
            dataTable.Columns.Add("FachF", typeof(string)).AllowDBNull = true;
            dataTable.Columns.Add("BehälterP", typeof(string)).AllowDBNull = true;
            dataTable.Columns.Add("FachP", typeof(string)).AllowDBNull = true;

            foreach (TableContentRow tcr in tableRows)
            {
                DataRow dataRow = dataTable.NewRow();

                dataRow["Bulle"] = tcr.CellsData[0];
                dataRow["Nummer"] = tcr.CellsData[1];
                dataRow["BehälterF"] = tcr.CellsData[2];
                dataRow["FachF"] = tcr.CellsData[3];
                dataRow["BehälterP"] = tcr.CellsData[4];
                dataRow["FachP"] = tcr.CellsData[5];
                dataTable.Rows.Add(dataRow);
            }

            // An empty table produces no file. A toast is shown instead and an empty string is
            // returned, which OnPrintCalled treats as no result.
            if (dataTable.Rows.Count != 0)
            {
                // ProportionalDistribution splits the page width 4:3:1:1:1:1, and the numeric
                // location columns are right-aligned with the format "#0".
                cols.Add(new ColumnInfo { ColumnIndex = 0, DisplayName = "Bulle", HorizAlign = HorizontalAlignment.LEFT, ValueFormat = null, ProportionalDistribution = 4.0 });
                cols.Add(new ColumnInfo { ColumnIndex = 1, DisplayName = "Nr.", HorizAlign = HorizontalAlignment.LEFT, ValueFormat = null, ProportionalDistribution = 3.0 });
                cols.Add(new ColumnInfo { ColumnIndex = 2, DisplayName = "Beh.\nfrei", HorizAlign = HorizontalAlignment.RIGHT, ValueFormat = "#0", ProportionalDistribution = 1.0 });
                cols.Add(new ColumnInfo { ColumnIndex = 3, DisplayName = "Fach\nfrei", HorizAlign = HorizontalAlignment.RIGHT, ValueFormat = "#0", ProportionalDistribution = 1.0 });
                cols.Add(new ColumnInfo { ColumnIndex = 4, DisplayName = "Beh.\nvorbez.", HorizAlign = HorizontalAlignment.RIGHT, ValueFormat = "#0", ProportionalDistribution = 1.0 });
                cols.Add(new ColumnInfo { ColumnIndex = 5, DisplayName = "Fach\nvorbez.", HorizAlign = HorizontalAlignment.RIGHT, ValueFormat = "#0", ProportionalDistribution = 1.0 });

                Document doc = new Document
                {
                    MarginLeft = 35,
                    MarginRight = 35,
                    MarginTop = 33,
                    MarginBottom = 66
                };

                User user = _settingsHelper.GetCurrentUser();
                // The file goes into the helper's documents directory, and its name carries a
                // timestamp in the ddMMyyyy-HHmmss format so repeated prints do not collide.
                FileInfo fileName = new FileInfo(Path.Combine(_viewHelper.DirectoryDocuments, $"Lagerorte_Nach Bullen_Liste-{DateTime.Now:ddMMyyyy-HHmmss}.pdf"));
                // The header holds the title with today's short date, a line break, and the
                // current user's personal number and name.
                string textForHeader = "Lagerorte nach Bullen vom " + DateTime.Now.ToString("d") + Environment.NewLine + $"Techniker: {user.PersonalNumber} {user.Name}";
                PrintModules pm = new PrintModules();
                pm.Add(new HeaderSimpleText(textForHeader, Peltator.Pdf.Generator.Domain.Color.White, Peltator.Pdf.Generator.Domain.Color.Black));
                pm.Add(new FooterSimplePageNumber(Peltator.Pdf.Generator.Domain.Color.White, Peltator.Pdf.Generator.Domain.Color.Black));
                pm.Add(new ContentTable(dataTable, cols));

                bool printResult = doc.Create(pm, fileName, FontFace.Helvetica, 10.0);

                // Returns the full path only if creation succeeded; an empty string otherwise.
                return printResult ? fileName.FullName : string.Empty;
            }
            else
            {
                _viewHelper.ShowToastMessageMainUI("Es sind keine Lagerorte vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }
        }

        #endregion Methods

        #region IBullStoragesOverviewPresenter implementation

        public object GUI => _bullStoragesOverview;

        public void InitializeView()
        {
            _bullStoragesOverview.onAttach(this);
            SetDefaultValues();
        }

        /// <summary>
        /// The new value is written as text into the cached row before the whole row is saved. The
        /// table is not re-rendered here.
        /// </summary>
        public void OnFreeContainerChanged(int position, int value)
        {
            _rowsForBullStoragesTable[position].CellsData[2] = value.ToString();
            UpdateCurrentStorageAndRefreshView(position);
        }

        public void OnFreeShelfChanged(int position, int value)
        {
            _rowsForBullStoragesTable[position].CellsData[3] = value.ToString();
            UpdateCurrentStorageAndRefreshView(position);
        }

        public void OnPrepaidContainerChanged(int position, int value)
        {
            _rowsForBullStoragesTable[position].CellsData[4] = value.ToString();
            UpdateCurrentStorageAndRefreshView(position);
        }

        public void OnPrepaidShelfChanged(int position, int value)
        {
            _rowsForBullStoragesTable[position].CellsData[5] = value.ToString();
            UpdateCurrentStorageAndRefreshView(position);
        }

        public void ProveIfBullsfromStorageStillPresent()
        {
            _bullStorageRep.GetAllStorages();

            // Each row is checked on its own and may open its own confirmation dialog: first for a
            // bull number no longer found, otherwise for a row highlighted as having no stocks.
            foreach (TableContentRow tcr in _rowsForBullStoragesTable)
            {
                if (_bullRep.GetBullWithNumber(tcr.CellsData[1]) == null)
                {
                    _viewHelper.ShowDialogYesNo(
                        R.GetString(Resource.String.HeaderWarning),
                        string.Format(R.GetString(Resource.String.MessageDeleteBullFromStorage), tcr.CellsData[0], tcr.CellsData[1]),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        delegate
                        {
                            // Yes deletes every storage for that bull number. A failure is only
                            // logged, and on success navigation is reinitialized.
                            if (!_bullStorageRep.DeleteStorageWithBullNumber(tcr.CellsData[1]))
                            {
                                _logger.ErrorFormat(R.GetString(Resource.String.ErrorMessageCantDeleteBullStorage) + tcr.CellsData[1]);
                            }
                            else
                            {
                                if (!_viewHelper.IsSdkOlderThenLolipop)
                                {
                                    _viewHelper.InitializeNavigation();
                                }
                            }
                        },
                        delegate
                        {
                            // Choosing No leaves the storage entry in place.
                            return;
                        });
                }
                else if (tcr.CellsData[6].Length > 0)
                {
                    // This dialog is reached only when the bull still exists but its highlight
                    // cell is non-empty, meaning it has no stocks.
                    _viewHelper.ShowDialogYesNo(
                        R.GetString(Resource.String.HeaderWarning),
                        string.Format(R.GetString(Resource.String.MessageDeleteBullFromStorage), tcr.CellsData[0], tcr.CellsData[1]),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        delegate
                        {
                            if (!_bullStorageRep.DeleteStorageWithBullNumber(tcr.CellsData[1]))
                            {
                                _logger.ErrorFormat(R.GetString(Resource.String.ErrorMessageCantDeleteBullStorage) + tcr.CellsData[1]);
                            }
                            else
                            {
                                _viewHelper.InitializeNavigation();
                            }
                        },
                        delegate
                        {
                            return;
                        });
                }
            }
        }

        public void OnPrintCalled()
        {
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));

            // The PDF is generated off the UI thread. Stopping the progress bar, moving the file
            // and showing it all happen on the UI thread afterwards.
            new Thread(new ThreadStart(() =>
            {
                var fileSrc = GeneratePDF();
                string fileDst = string.Empty;

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();

                    if (fileSrc != string.Empty)
                    {
                        // The move is attempted only after generation produced a path, and the PDF
                        // is shown only if the move returned a non-empty destination.
                        fileDst = new ImportDocumentsHelper(_viewHelper).MoveFileToDocuments(fileSrc);
                    }

                    if (fileDst != string.Empty)
                    {
                        _viewHelper.ShowPDF(fileDst);
                    }
                });
            })).Start();
        }

        public void OnSaveSelection(int position)
        {
            // Only stored here; ShowTable reapplies it on the next render.
            currentSelectedPosition = position;
        }

        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            // Saved so that SetDefaultValues restores this sort mode the next time the view is
            // created.
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        #endregion IBullStoragesOverviewPresenter implementation
    }
}
