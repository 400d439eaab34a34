/*
 * Presents the table of bulls that have stock, and handles sorting, filtering, selection, PDF
 * printing and navigation to the bull details, stock details and breed value screens.
 * Initialization runs when the view raises MyViewCreated. It takes the saved sort mode or a
 * default, builds the header and rows on a background thread, then shows them on the UI thread.
 * Header and rows are cached in fields and rebuilt only when null or empty. The sort mode and
 * selected position also live in fields, so they survive when the overview view is replaced.
 * Leaving the overview swaps in another view through viewHelper.SwitchView. Coming back stores the
 * new overview view and subscribes InitializeView to its MyViewCreated.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;

using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.BullDetails;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.BullStocksDetails;
using ZalnoRen.ImportCSV;

namespace ZalnoRen.MVP.BullsOverview
{
    public class BullStocksByBullPresenter : IBullsOverviewPresenter
    {
        /// <summary>
        /// Child presenters and views are held here while their screen is shown and are reset each
        /// time one is opened.
        /// </summary>
        BullDetailsPresenter bullDetailsPresenter;
        IBullDetailsView bullDetailsView;

        IBreedValuesView breedValuesView;
        BreedValuesPresenter breedValuesPresenter;

        BullStocksDetailsPresenter bullStocksDetailsPresenter;
        IBullStocksDetailsView bullStocksDetailsView;

        IBullsOverviewView _bullStocksByBullView;

        /// <summary>
        /// Null until the first SetDefaultValues; it is read when headers are built and replaced
        /// and saved by OnTableSortingModeChanged.
        /// </summary>
        TableSortingMode currentSortingType;

        RepositoryBullsSqlite bullRep = new RepositoryBullsSqlite();
        RepositoryBreedValuesSqlite breedValuesRep = new RepositoryBreedValuesSqlite();
        RepositoryBullStocksSqlite bullStocksRep = new RepositoryBullStocksSqlite();
        SettingsHelper settingsHelper = new SettingsHelper();
        IViewHelper viewHelper;

        /// <summary>
        /// -1 until OnSaveSelection stores a position; passed to RestoreSelection after every table
        /// display.
        /// </summary>
        int currentSelectedPosition = -1;

        public BullStocksByBullPresenter(IBullsOverviewView view, IViewHelper viewManager)
        {
            _bullStocksByBullView = view;
            viewHelper = viewManager;

            _bullStocksByBullView.MyViewCreated += InitializeView;
        }

        private void SetDefaultValues()
        {
            // The saved sort mode is loaded only on the first initialization; later calls keep the
            // mode already in memory.
            if (currentSortingType == null)
            {
                TableSortingMode currentSort = settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.BullsOverview);

                if (currentSort != null)
                {
                    currentSortingType = currentSort;
                }
                else
                {
                    // Fallback when nothing is saved: column 0, which is the name column of the
                    // header, with the flag set to true.
                    currentSortingType = new TableSortingMode(ViewDefinitions.BullsOverview, 0, true);
                }
            }

            // The progress bar starts on the calling thread and is stopped inside the UI thread
            // callback below.
            viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            // Repository reads run on a new thread; every view call is marshalled back through
            // RunOnUiThread.
            new Thread(new ThreadStart(delegate
            {
                // Headers are built only when missing or empty, so a later initialization reuses
                // the header objects, including the sort flags they were built with.
                if (this.headerForBullsTable == null || (this.headerForBullsTable != null && this.headerForBullsTable.Count == 0))
                {
                    PrepareHeadersForBullsTable();
                }

                // Rows are cached the same way; the repository is queried again only when the
                // cached list is null or empty.
                if (this.rowsForBullsTable == null || (this.rowsForBullsTable != null && this.rowsForBullsTable.Count == 0))
                {
                    PrepareRowsForBullsTable();
                }

                viewHelper.RunOnUiThread(delegate
                {
                    viewHelper.ProgressBarStop();
                    _bullStocksByBullView.ShowTableOfBulls(this.rowsForBullsTable, this.headerForBullsTable, currentSortingType);
                    // The selection is restored after the table is shown, so the stored position
                    // applies to the rows just displayed.
                    _bullStocksByBullView.RestoreSelection(currentSelectedPosition);
                });
            })).Start();
        }

        List<TableHeaderColumn> headerForBullsTable;
        /// <summary>
        /// Builds five columns in the order name, number, S, free and prepaid. Row cells and the
        /// indices read in GeneratePDF depend on this order.
        /// </summary>
        private void PrepareHeadersForBullsTable()
        {
            headerForBullsTable = new List<TableHeaderColumn>();

            headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldName), 28, typeof(string), TextAlign.LEFT, true, 0));
            headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT, true, 2));
            headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldS), 6, typeof(string), TextAlign.LEFT, false, 0));
            headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldFree), 18, typeof(int), TextAlign.LEFT, false, 0));
            headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 18, typeof(int), TextAlign.LEFT, false, 0));

            //if visible/saved sorting mode is set and the number of columns in the sorting mode matches the actual table
            if (currentSortingType != null && headerForBullsTable.Count > currentSortingType.NumberOfColumn)
            {
                //apply the sorting text/triangle and the asc/desc bool to the table header view
                headerForBullsTable[currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForBullsTable[currentSortingType.NumberOfColumn].IsSortAscending = currentSortingType.AcsColumn;
            }

            // Columns 3 and 4, the free and prepaid stock cells, are marked as button columns.
            headerForBullsTable[3].IsButtonColumn = true;
            headerForBullsTable[4].IsButtonColumn = true;
        }

        List<TableContentRow> rowsForBullsTable;
        /// <summary>
        /// Adds one row per bull returned for the current user role. Each row is tagged with
        /// bull.Id, which GeneratePDF and the navigation methods use to reload the bull.
        /// </summary>
        private void PrepareRowsForBullsTable()
        {
            rowsForBullsTable = new List<TableContentRow>();
            List<string> cells = new List<string>();
            UserRole currentUserRole = settingsHelper.GetRoleForCurrentUserSession();

            foreach (Bull bull in bullRep.GetAllBullsWithSomeBullStocks(currentUserRole))
            {
                cells = null;
                // Each bull gets a fresh list so that no row shares its cells with another.
                cells = new List<string>();

                cells.Add(bull.Name);
                cells.Add(bull.Number);
                cells.Add(bull.IsTestBull.Value);

                // For roles other than PROGRAMMART_TIERARZT the sums are shown, and "X" marks a
                // missing kind of stock. For example, HasFreeStocks true with SumFree 4 gives "4",
                // and HasFreeStocks false gives "X".
                if (currentUserRole != UserRole.PROGRAMMART_TIERARZT)
                {
                    string free = bull.HasFreeStocks ? bull.SumFree.ToString() : "X";
                    cells.Add(free);
                    string prepaid = bull.HasPrepaidStocks ? bull.SumPrepaid.ToString() : "X";
                    cells.Add(prepaid);
                }
                else
                {
                    // For PROGRAMMART_TIERARZT, amounts are hidden: "-" when stock of that kind
                    // exists, "X" when it does not.
                    cells.Add(bull.HasFreeStocks ? "-" : "X");
                    cells.Add(bull.HasPrepaidStocks ? "-" : "X");
                }

                rowsForBullsTable.Add(new TableContentRow(bull.Id, cells));
            }
        }

        /// <summary>
        /// Unsubscribes from the old overview view before requesting a new one, so InitializeView
        /// is bound only to the current view. The cached header and rows are reused when it runs.
        /// </summary>
        private void ReturnFromBullStocksDetailsView()
        {
            _bullStocksByBullView.MyViewCreated -= InitializeView;
            _bullStocksByBullView = null;

            _bullStocksByBullView = viewHelper.SwitchView(ViewDefinitions.StocksByBulls, false) as IBullsOverviewView;
            _bullStocksByBullView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Builds a DataTable from the rows the view reports in TableContentRows. Each bull is
        /// reloaded by its row tag for fields the table lacks. Stock cells are taken from the
        /// displayed row. Returns the full PDF path on success, and an empty string when creation
        /// fails or no row qualifies.
        /// </summary>
        private string GeneratePDF()
        {
            List<TableContentRow> rows = _bullStocksByBullView.TableContentRows;
            List<Bull> bulls = new List<Bull>();
            List<ColumnInfo> columnInfos = new List<ColumnInfo>();

            System.Data.DataTable tbl = new System.Data.DataTable("Spermabestand");
            tbl.Columns.Add("Name", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Nummer", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Rasse", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Preis", typeof(decimal)).AllowDBNull = true;
            tbl.Columns.Add("PB", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Frei", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Vorbez", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Datum", typeof(string)).AllowDBNull = true;
            tbl.Columns.Add("Anzahl", typeof(string)).AllowDBNull = true;

            foreach (TableContentRow tcRow in rows)
            {
                // One repository lookup per displayed row.
                Bull bull = bullRep.GetBullWithId(tcRow.Tag);

                System.Data.DataRow dRow = tbl.NewRow();
                dRow["Name"] = bull.Name;
                dRow["Nummer"] = bull.Number;
                dRow["Rasse"] = bull.Breed;
                dRow["Preis"] = bull.Price;
                dRow["PB"] = bull.IsTestBull.Value;
                // "X" becomes empty text; digits and "-" are copied as they are.
                dRow["Frei"] = tcRow.CellsData[3] == "X" ? "" : tcRow.CellsData[3];
                dRow["Vorbez"] = tcRow.CellsData[4] == "X" ? "" : tcRow.CellsData[4];
                dRow["Datum"] = bull.InseminationDate == DateTime.MinValue ? "" : bull.InseminationDate.ToString("dd.MM.yyyy");
                dRow["Anzahl"] = bull.InseminationAmount == 0 ? "" : bull.InseminationAmount.ToString();

                // A row is skipped only when both the free and prepaid cells are exactly "0". "X"
                // and "-" count as non-zero, so "0" with "X" is added and "0" with "0" is dropped.
                if (tcRow.CellsData[3] != "0" | tcRow.CellsData[4] != "0")
                {
                    tbl.Rows.Add(dRow);
                }

            }

            if (tbl.Rows.Count > 0)
            {

                // ColumnIndex values 0 to 8 follow the order in which the DataTable columns were
                // added above.
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 0, DisplayName = "Name", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.7 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 1, DisplayName = "HB-Nr.", HorizAlign = HorizontalAlignment.Center, ValueFormat = null, ProportionalDistribution = 2.5 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 2, DisplayName = "Ras.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.5 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 3, DisplayName = "Preis", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0.00", ProportionalDistribution = 1.9 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 4, DisplayName = "PB", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 5, DisplayName = "Best.\nfrei", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0", ProportionalDistribution = 1.6 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 6, DisplayName = "\nvorb.", HorizAlign = HorizontalAlignment.Right, ValueFormat = "#0", ProportionalDistribution = 1.6 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 7, DisplayName = "letz.B.\nDatum", HorizAlign = HorizontalAlignment.Center, ValueFormat = "dd.MM.yyyy", ProportionalDistribution = 3 });
                columnInfos.Add(new ColumnInfo() { ColumnIndex = 8, DisplayName = "Anz.\nBes.", HorizAlign = HorizontalAlignment.Right, ValueFormat = null, ProportionalDistribution = 1.5 });

                Domain.User user = settingsHelper.GetCurrentUser();

                // The file name carries the current time down to seconds and is placed in
                // viewHelper.DirectoryDocuments.
                string newFilePath = System.IO.Path.Combine(viewHelper.DirectoryDocuments, (string.Format("Bestände_Nach Bullen_Liste-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now)));

                // The header combines today's short date with the personal number and name of the
                // user returned by GetCurrentUser.
                string header = "Bullenbestand vom " + DateTime.Now.ToString("d") + Environment.NewLine + string.Format("Techniker: {0} {1}", user.PersonalNumber, user.Name);

                System.IO.FileInfo newFile = new System.IO.FileInfo(newFilePath);

                PrintModules printModules = new PrintModules();
                printModules.Add(new HeaderSimpleText(header, Color.Black, Color.White));
                printModules.Add(new FooterSimplePageNumber(Color.Black, Color.White));

                // Indices 5 and 6 pass the free and prepaid columns to the subtotal table module.
                printModules.Add(new ContentTableWithSubtotal(tbl, columnInfos, new int[2] { 5, 6 }));

                Document doc = new Document()
                {
                    MarginLeft = 35,
                    MarginRight = 35,
                    MarginTop = 33,
                    MarginBottom = 66,
                };

                // Create reports success as a bool; the path is returned only when it is true.
                bool pdfSuccessfullyCreated = doc.Create(printModules, newFile, FontFace.Helvetica, 10);

                if (pdfSuccessfullyCreated)
                    return newFile.FullName;
                return string.Empty;
            }

            // Reached when the view had no rows or every row was skipped; the empty return keeps
            // OnPrintCalled from moving or showing a file.
            viewHelper.ShowToastMessageMainUI("Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
            return string.Empty;
        }

        #region IPresenter Members
        public object GUI
        {
            get
            {
                return _bullStocksByBullView;
            }
        }

        /// <summary>
        /// Unlike the details presenters, the view is attached before data preparation, and the
        /// table arrives later from the background thread.
        /// </summary>
        public void InitializeView()
        {
            this._bullStocksByBullView.onAttach(this);
            SetDefaultValues();
        }

        #endregion

        /// <summary>
        /// Generates the PDF off the UI thread, then stops the progress bar, moves the file and
        /// shows it on the UI thread. An empty path at either step skips the steps after it.
        /// </summary>
        public void OnPrintCalled()
        {
            viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));

            new Thread(new ThreadStart(delegate
            {
                string fileSrc = GeneratePDF();

                string fileDst = string.Empty;

                viewHelper.RunOnUiThread(delegate
                {
                    viewHelper.ProgressBarStop();

                    //the emulator writes the pdf file into the directory where the database file is
                    //and not into Environment.SpecialFolder.DocumentsDirectory (whatever that is)
                    if (fileSrc != string.Empty)
                    {
                        // MoveFileToDocuments returns the destination path; an empty result means
                        // no PDF is shown.
                        fileDst = new ImportDocumentsHelper(viewHelper).MoveFileToDocuments(fileSrc);
                    }

                    if (fileDst != string.Empty)
                    {
                        viewHelper.ShowPDF(fileDst);
                    }
                });

            })).Start();
        }
        /// <summary>
        /// Only stores the position; it takes effect at the next table display in SetDefaultValues.
        /// </summary>
        public void OnSaveSelection(int position)
        {
            currentSelectedPosition = position;
        }

        /// <summary>
        /// Opens the stock details screen for one bull. The prepaid flag tells the new presenter
        /// which kind of stock to show. Returning is handled by ReturnFromBullStocksDetailsView.
        /// </summary>
        public void OnShowBullStocks(int bullId, bool prepaid)
        {
            bullStocksDetailsView = null;
            bullStocksDetailsPresenter = null;

            bullStocksDetailsView = viewHelper.SwitchView(ViewDefinitions.BullStocksDetails, false) as IBullStocksDetailsView;
            bullStocksDetailsPresenter = new BullStocksDetailsPresenter(bullStocksDetailsView, viewHelper);
            bullStocksDetailsPresenter.CurrentBullId = bullId;
            bullStocksDetailsPresenter.Prepaid = prepaid;

            bullStocksDetailsPresenter.ReturnFromBullStocksDetailsView += ReturnFromBullStocksDetailsView;
        }

        public void OnShowDetails(int bullId)
        {
            Bull bull = null;
            // Ids of zero or less are not looked up, and unknown bulls leave the current screen
            // unchanged.
            if (bullId > 0)
            {
                bull = bullRep.GetBullWithId(bullId);
            }

            if (bull != null)
            {
                _bullStocksByBullView = null;
                bullDetailsView = null;
                bullDetailsPresenter = null;
                bullDetailsView = viewHelper.SwitchView(ViewDefinitions.BullDetails, false) as IBullDetailsView;
                bullDetailsPresenter = new BullDetailsPresenter(bullDetailsView, viewHelper);
                // CurrentBull is set after construction; the details presenter reads it only when
                // its view raises MyViewCreated.
                bullDetailsPresenter.CurrentBull = bull;

                // On return the overview view is requested again and InitializeView is subscribed
                // to it, which rebuilds the table from the cached data.
                bullDetailsPresenter.ReturnToListOfBulls += () =>
                {
                    _bullStocksByBullView = null;
                    bullDetailsView = null;
                    bullDetailsPresenter = null;
                    _bullStocksByBullView = viewHelper.SwitchView(ViewDefinitions.StocksByBulls, false) as IBullsOverviewView;
                    _bullStocksByBullView.MyViewCreated += InitializeView;

                };
            }
        }

        /// <summary>
        /// The new mode is saved right away, so the next first initialization loads it.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            currentSortingType = sortingType;
            settingsHelper.SaveListSortingType(currentSortingType);
        }

        /// <summary>
        /// The filter text is kept only on the in-memory sort mode and is ignored while no mode
        /// exists; nothing is saved here.
        /// </summary>
        public void SaveFilterText(string filterText)
        {
            if (currentSortingType != null)
            {
                currentSortingType.FilterText = filterText;
            }
        }

        /// <summary>
        /// Opens the breed values screen only when the repository reports breed values for the
        /// bull; otherwise it shows a warning dialog. Ids of zero or less and unknown bulls do
        /// nothing.
        /// </summary>
        public void OnShowBreedValues(int bullId)
        {
            Bull bull = null;
            if (bullId > 0)
            {
                bull = bullRep.GetBullWithId(bullId);
            }

            if (bull != null)
            {
                if (breedValuesRep.HasBreedValues(bull))
                {
                    _bullStocksByBullView = null;
                    breedValuesView = null;
                    breedValuesPresenter = null;
                    // The second argument is true only when the bull's Breed equals "RBT".
                    breedValuesView = viewHelper.ShowBreedValuesView(false, bull.Breed == "RBT");
                    breedValuesPresenter = new BreedValuesPresenter(breedValuesView, viewHelper);
                    breedValuesPresenter.SelectedBull = bull;

                    breedValuesPresenter.ReturnToListOfBulls += () =>
                    {
                        // On return the overview view is requested again and InitializeView is
                        // subscribed, the same way as after the bull details screen.
                        _bullStocksByBullView = null;
                        bullDetailsView = null;
                        bullDetailsPresenter = null;
                        _bullStocksByBullView = viewHelper.SwitchView(ViewDefinitions.StocksByBulls, false) as IBullsOverviewView;
                        _bullStocksByBullView.MyViewCreated += InitializeView;
                    };
                }
                else
                {
                    viewHelper.ShowDialogMessage(ZalnoRen.Helper.R.GetString(ZalnoRen.Resource.String.HeaderWarning),
                        ZalnoRen.Helper.R.GetString(ZalnoRen.Resource.String.MessageMissingBreedValuesForSelectedBull));
                }
            }
        }
    }
}
