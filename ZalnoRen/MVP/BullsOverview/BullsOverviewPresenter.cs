/*
 * Drives the bulls overview screen. It builds a header-and-row table of bulls from the SQLite
 * repositories on a background thread, then hands it to the view on the UI thread. From that
 * screen it routes the user to detail, stock and breed-value screens or to a PDF printout. The
 * constructor only subscribes InitializeView to the view's MyViewCreated event, and all loading
 * starts from that callback, which attaches the presenter and calls SetDefaultValues. The header
 * list, row list, sorting mode and saved selection are kept in fields across navigations, so
 * returning to the overview reuses them while they are non-empty. Each navigation switches views
 * through the view helper, and on return InitializeView is subscribed again on the newly switched
 * overview view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.BullDetails;
using ZalnoRen.MVP.BullStocksDetails;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;
using Environment = System.Environment;
using Exception = System.Exception;

namespace ZalnoRen.MVP.BullsOverview
{
    /// <summary>
    /// Serves both the overview contract and the general presenter contract. GUI exposes whatever
    /// overview view is currently held, which is null while the detail or breed-value screen is
    /// shown.
    /// </summary>
    public class BullsOverviewPresenter : IBullsOverviewPresenter, IPresenter
    {
        /// <summary>
        /// The repositories and the settings helper are created with the presenter and live as long
        /// as it does. The bull repository feeds row building, the per-row lookups in GeneratePDF
        /// and the navigation handlers.
        /// </summary>
        private readonly RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private readonly RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private readonly RepositoryBreedValuesSqlite _breedValuesRep = new RepositoryBreedValuesSqlite();
        private readonly SettingsHelper _settingsHelper = new SettingsHelper();

        /// <summary>
        /// Child presenters and views for the detail and breed-value screens are held here so their
        /// return callbacks can clear them when switching back.
        /// </summary>
        private BullDetailsPresenter _bullDetailsPresenter = null;
        private IBullDetailsView _bullDetailsView = null;
        private IBreedValuesView _breedValuesView = null;
        private BreedValuesPresenter _breedValuesPresenter = null;

        /// <summary>
        /// Last row index reported through OnSaveSelection. It stays -1 until the view saves one,
        /// and it is passed to RestoreSelection after each table display so the selection survives
        /// navigation.
        /// </summary>
        private int currentSelectedPosition = -1;
        private readonly ILog _logger = LogManager.GetLogger(nameof(BullsOverviewPresenter));

        private IBullsOverviewView _bullsOverviewView;
        

        private BullStocksDetailsPresenter _bullStocksDetailsPresenter;
        private IBullStocksDetailsView _bullStocksDetailsView;
        

        /// <summary>
        /// Sort column, direction and filter text for this list. It is loaded from settings on
        /// first display, replaced by OnTableSortingModeChanged, and read while headers are built
        /// to flag the sort column.
        /// </summary>
        private TableSortingMode _currentSortingType;

         /*
         * -----------------------------------------------------------------------------------------------
         * Private memebers
         * -----------------------------------------------------------------------------------------------
         */
        private IViewHelper _viewHelper;

        /// <summary>
        /// Table model built by the Prepare methods. Each list is rebuilt only when it is null or
        /// empty, so on later displays a filled list is shown again as it is.
        /// </summary>
        private List<TableHeaderColumn> headerForBullsTable;
        private List<TableContentRow> rowsForBullsTable;

        /*
         * -----------------------------------------------------------------------------------------------
         * Constructors
         * -----------------------------------------------------------------------------------------------
         */

        /**
         * Constructor for the BullOverview
         * 
         * @param view The view which is controlled by the presenter
         * @param viewHelper The viewHelper incoporates all neccessary control parameters
         */

        public BullsOverviewPresenter(IBullsOverviewView view, IViewHelper viewManager)
        {
            _bullsOverviewView = view;
            _viewHelper = viewManager;

            // Loading waits until the view reports it was created, since InitializeView attaches
            // to and fills that view.
            _bullsOverviewView.MyViewCreated += InitializeView;

        }

        /*
        * -----------------------------------------------------------------------------------------------
        * Private methods
        * -----------------------------------------------------------------------------------------------
        */

        /// <summary>
        /// sets default view values to get 
        /// </summary>
        private void SetDefaultValues()
        {
            //set default sorting mode
            if (_currentSortingType == null)
            {
                // Settings are read only while no sorting mode is held, so a mode set during this
                // presenter's life is kept over the stored one.
                var savedSortingMode = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.BullsOverview);
                if (savedSortingMode != null)
                {
                    _currentSortingType = savedSortingMode;
                }
                else
                {
                    // With nothing stored, the sort targets column 0, the name column added first
                    // in PrepareHeadersForBullsTable.
                    _currentSortingType = new TableSortingMode(ViewDefinitions.BullsOverview, 0, true);
                }             
            }

            //show a progressbar dialog and hide the later again
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            // Headers and rows are built on a new thread so the repository query runs while the
            // progress bar shows. All view calls wait for the UI-thread delegate below.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
              
                //filling header for table
                if (this.headerForBullsTable == null || this.headerForBullsTable != null && this.headerForBullsTable.Count == 0)
                {
                    // Headers are built before rows, and header building reads
                    // _currentSortingType, which is already set above, to mark the sort column.
                    PrepareHeadersForBullsTable();
                }

                //filling rows for table
                if (this.rowsForBullsTable == null || this.rowsForBullsTable != null && this.rowsForBullsTable.Count == 0)
                {
                    // Rows come from the bull repository. If the query returns no bulls the list
                    // stays empty, so the next display queries again.
                    PrepareRowsForBullsTable();
                }
               
                // View calls must run on the UI thread, so stopping the progress bar, showing the
                // table and restoring the selection happen there, once both lists are ready.
                _viewHelper.RunOnUiThread(delegate ()
                {
                    _viewHelper.ProgressBarStop();
                    _bullsOverviewView.ShowTableOfBulls(rowsForBullsTable, headerForBullsTable, _currentSortingType);
                    _bullsOverviewView.RestoreSelection(currentSelectedPosition);
                });
            })).Start();

        }

        /// <summary>
        /// Sums Amount over the given stock list by a plain running total. An empty list gives 0.
        /// </summary>
        private int GetAmountOfBullStocks(List<BullStocks> freeBullStocks)
        {
            int sum = 0;
            foreach (BullStocks bullStocks in freeBullStocks)
            {
                sum = sum + bullStocks.Amount;
            }

            return sum;
        }

        private void PrepareHeadersForBullsTable()
        {
            this.headerForBullsTable = new List<TableHeaderColumn>();

            // Column order here fixes the cell indices used elsewhere. Indices 3 and 4 are the
            // free and prepaid stock columns, which rows fill in that order and which GeneratePDF
            // reads through CellsData.
            this.headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldName), 28, typeof(string), TextAlign.LEFT, true, 0));
            this.headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT, true, 2));
            this.headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldS), 6, typeof(string), TextAlign.LEFT, false, 0));
            this.headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldFree), 18, typeof(int), TextAlign.LEFT, false, 0));
            this.headerForBullsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrepaid), 18, typeof(int), TextAlign.LEFT, false, 0));
            // The saved column index is applied only when it lies inside the five columns. For
            // example, an index of 7 from settings leaves every column unflagged instead of going
            // out of range.
            if (_currentSortingType != null && headerForBullsTable.Count > _currentSortingType.NumberOfColumn)
            {
                this.headerForBullsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                this.headerForBullsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
            // The free and prepaid columns are flagged as button columns. These indices must stay
            // in step with the cell order in PrepareRowsForBullsTable.
            this.headerForBullsTable[3].IsButtonColumn = true;
            this.headerForBullsTable[4].IsButtonColumn = true;

        }

        private void PrepareRowsForBullsTable()
        {
            this.rowsForBullsTable = new List<TableContentRow>();
            List<string> rowsData = new List<string>();

            //get list of all bulls
            List<Bull> bulls = null;
            // The session role is passed to the repository query and is read again below to choose
            // how the stock cells are written.
            bulls = _bullRep.GetAllBulls(_settingsHelper.GetRoleForCurrentUserSession());

            //fill rows based on bulls
            if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT)
            {
                foreach (var bull in bulls)
                {
                    rowsData = null;
                    rowsData = new List<string>();
                    rowsData.Add(bull.Name);
                    rowsData.Add(bull.Number);
                    rowsData.Add(bull.IsTestBull.Value);

                    // X marks a bull without stock of that kind; otherwise the sum is written. For
                    // example, free stock summing to 12 gives "12", and no free stock gives "X".
                    string free = bull.HasFreeStocks ? bull.SumFree.ToString() : "X";
                    rowsData.Add(free);

                    string prepaid = bull.HasPrepaidStocks ? bull.SumPrepaid.ToString() : "X";
                    rowsData.Add(prepaid);

                    //add the row to the rows list
                    this.rowsForBullsTable.Add(new TableContentRow(bull.Id, rowsData));
                }
            }
            else
            {
                foreach (var bull in bulls)
                {
                    rowsData = null;
                    rowsData = new List<string>();
                    rowsData.Add(bull.Name);
                    rowsData.Add(bull.Number);
                    rowsData.Add(bull.IsTestBull.Value);

                    //add the rows data depending wether bullStocks are available or not
                    string free = bull.HasFreeStocks ? "-" : "X";
                    // Here a dash means stock of that kind exists without giving its amount, and X
                    // means there is none.
                    rowsData.Add(free);

                    string prepaid = bull.HasPrepaidStocks ? "-" : "X";
                    rowsData.Add(prepaid);

                    //add the row to the rows list
                    this.rowsForBullsTable.Add(new TableContentRow(bull.Id, rowsData));
                }
            }
            
        }

        /// <summary>
        /// Runs when the stock details screen signals return. InitializeView is detached from the
        /// old view before switching so that view's event no longer calls it, then attached to the
        /// new overview view so the table is shown again once that view is created.
        /// </summary>
        private void ReturnFromBullStocksDetailsView()
        {
            _bullsOverviewView.MyViewCreated -= InitializeView;
            _bullsOverviewView = null;

            // Like every switch in this class, this passes createPresenter false. The link back to
            // this presenter comes from the MyViewCreated subscription that follows.
            _bullsOverviewView = (IBullsOverviewView)_viewHelper.SwitchView(ViewDefinitions.BullsOverview, createPresenter: false);
            _bullsOverviewView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Generates list of bulls as pdf
        /// </summary>
        /// <returns> File path of generated pdf file, empty if error, OR empty list of bulls </returns>
        private String GeneratePDF()
        {
            //get list of bulls as CVS from the view
            List<TableContentRow> cvs = this._bullsOverviewView.TableContentRows;
            List<Bull> bullList = new List<Bull>();

            //set channels for PDF!
            List<ColumnInfo> _printTableChannelColumns = new List<ColumnInfo>();

            //create a new table
            DataTable documentTable = new DataTable("Spermabestand");
            // One variable holds each newly added column so AllowDBNull can be set on it. All nine
            // columns accept null.
            DataColumn column;

            // Create columns
            column = documentTable.Columns.Add("Name", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Nummer", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Rasse", typeof(System.String));
            column.AllowDBNull = true;
            // Price is the only decimal column, matching the "#0.00" format on its PDF column. The
            // other values are stored as text already shaped here.
            column = documentTable.Columns.Add("Preis", typeof(System.Decimal));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("PB", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Frei", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Vorbez", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Datum", typeof(System.String));
            column.AllowDBNull = true;
            column = documentTable.Columns.Add("Anzahl", typeof(System.String));
            column.AllowDBNull = true;
            

            //fill table
            foreach (var bullRow in cvs)
            {
                // Each row the view currently holds is reloaded from the repository by its tag.
                // This is how the PDF gets breed, price and insemination data that the on-screen
                // table does not carry.
                Bull b = _bullRep.GetBullWithId(bullRow.Tag);

                // Create new data row
                DataRow newRow = documentTable.NewRow();
                newRow["Name"] = b.Name;
                newRow["Nummer"] = b.Number;
                newRow["Rasse"] = b.Breed;
                newRow["Preis"] = b.Price;
                newRow["PB"] = b.IsTestBull.Value;
                // Free and prepaid come from the table cells, not from the bull. An X becomes an
                // empty cell, while a dash or a number is copied unchanged.
                newRow["Frei"] = bullRow.CellsData[3] == "X" ? "" : bullRow.CellsData[3];
                newRow["Vorbez"] = bullRow.CellsData[4] == "X" ? "" : bullRow.CellsData[4];
                // DateTime.MinValue and a zero amount both print as empty. Any other date is
                // written as day.month.year with two-digit day and month.
                newRow["Datum"] = b.InseminationDate == DateTime.MinValue ? "" : b.InseminationDate.ToString("dd.MM.yyyy");
                newRow["Anzahl"] = b.InseminationAmount == 0 ? "" : b.InseminationAmount.ToString();

                //only add row in table if there is free or prepaid stock (otherwise it should no be visible
                if ((bullRow.CellsData[3] != "0" && bullRow.CellsData[3] != "X") | (bullRow.CellsData[4] != "0" && bullRow.CellsData[4] != "X"))
                {
                    // Add row to table
                    documentTable.Rows.Add(newRow);
                }
            }

            // With no printable rows, the user gets a toast saying there is no stock to print and
            // an empty path is returned. OnPrintCalled treats an empty path as nothing to show.
            if(documentTable.Rows.Count == 0)
            {
                //keine Bestände vorhanden >> message to user
                _viewHelper.ShowToastMessageMainUI(
                    "Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }


            //channels of PDF-Table
            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 0,
                DisplayName = "Name",
                HorizAlign = HorizontalAlignment.Left,
                ValueFormat = null,
                ProportionalDistribution = 3.7
            });
            // Each ColumnIndex refers to a DataTable column by the order it was added above, from
            // 0 for Name to 8 for Anzahl, so both lists must change together.
            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 1,
                DisplayName = "HB-Nr.",
                HorizAlign = HorizontalAlignment.Center,
                ValueFormat = null,
                ProportionalDistribution = (float)2.5
            });
            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 2,
                DisplayName = "Ras.",
                HorizAlign = HorizontalAlignment.Left,
                ValueFormat = null,
                ProportionalDistribution = (float)1.5
            });
            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 3,
                DisplayName = "Preis",
                HorizAlign = HorizontalAlignment.Right,
                ValueFormat = "#0.00",
                ProportionalDistribution = 1.9
            });

            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 4,
                DisplayName = "PB",
                HorizAlign = HorizontalAlignment.Right,
                ValueFormat = null,
                ProportionalDistribution = 1
            });

            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 5,
                DisplayName = "Best.\nfrei",
                HorizAlign = HorizontalAlignment.Right,
                ValueFormat = "#0",
                ProportionalDistribution = 1.6
            });

            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 6,
                DisplayName = "\nvorb.",
                HorizAlign = HorizontalAlignment.Right,
                ValueFormat = "#0",
                ProportionalDistribution = 1.6
            });

            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 7,
                DisplayName = "letz.B.\nDatum",
                HorizAlign = HorizontalAlignment.Center,
                ValueFormat = "dd.MM.yyyy",
                ProportionalDistribution = 3
            });

            _printTableChannelColumns.Add(new ColumnInfo()
            {
                ColumnIndex = 8,
                DisplayName = "Anz.\nBes.",
                HorizAlign = HorizontalAlignment.Right,
                ValueFormat = null,
                ProportionalDistribution = 1.5
            });

     

            // The current user's personal number and name go into the page header text, so this
            // call must return a user before the header can be built.
            User currentUser = _settingsHelper.GetCurrentUser();

            // The file name carries the current time down to the second, so prints started in
            // different seconds get distinct files in the documents directory.
            String fileName = Path.Combine(_viewHelper.DirectoryDocuments, String.Format("Bestände_Nach Bullen_Liste-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now));

            //block with input text an pdf-settings for create new file
            String fileHeaderText = "Bullenbestand vom " + DateTime.Now.ToString("d") + Environment.NewLine + String.Format("Techniker: {0} {1}", currentUser.PersonalNumber, currentUser.Name);
            
            // The same FileInfo is handed to Create as the target and supplies the full path
            // returned on success.
            FileInfo result = new FileInfo(fileName);
           
            PrintModules modules = new PrintModules();
            modules.Add(new HeaderSimpleText(fileHeaderText, Peltator.Pdf.Generator.Domain.Color.Black, Peltator.Pdf.Generator.Domain.Color.White));
            modules.Add(new FooterSimplePageNumber(Peltator.Pdf.Generator.Domain.Color.Black, Peltator.Pdf.Generator.Domain.Color.White));
            // Header, footer and table are added as modules. Indices 5 and 6, the free and prepaid
            // columns, are passed to the table module as its subtotal columns.
            modules.Add(new ContentTableWithSubtotal(documentTable, _printTableChannelColumns, new int[] { 5, 6 }));

            //create document and save on device
            var printDocument = new Document();
            // Margins are set before Create, which lays out all modules using the Verdana font at
            // size 10.
            printDocument.MarginLeft = 35.0;
            printDocument.MarginRight = 35.0;
            printDocument.MarginTop = 33.0;
            printDocument.MarginBottom = 66.0;
            // If Create returns false, the result is the empty string, the same value as the
            // no-rows case, so callers cannot tell the two apart.
            if (printDocument.Create(modules, result, FontFace.Verdana, 10.0))
            {
                return result.FullName;
            }
            
            return string.Empty;
        }




        /*
        * -----------------------------------------------------------------------------------------------
        * Interface methods
        * -----------------------------------------------------------------------------------------------
        */

        public object GUI => this._bullsOverviewView;

        /// <summary>
        /// Initializes the BullOverview
        /// </summary>
        public void InitializeView()
        {
            // The view is attached to this presenter before loading starts, so its callbacks reach
            // this instance.
            this._bullsOverviewView.onAttach(this);
            SetDefaultValues();
        }

        /// <summary>
        /// Called if print button is clicked, contains logic of what to do when clicked
        /// </summary>
        public void OnPrintCalled()
        {

            //show a progressbar dialog and hide the later again
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));
            // PDF generation, including the repository lookups, runs off the UI thread. Its result
            // is handled only inside the UI-thread delegate.
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {

                String fileSrc = GeneratePDF();
                String fileDst = string.Empty;

                _viewHelper.RunOnUiThread(delegate ()
                {
                    _viewHelper.ProgressBarStop();

                    // The generated file is moved into documents through ImportDocumentsHelper,
                    // and only the moved path is opened. If either step yields an empty string
                    // nothing opens, but the progress bar is still stopped.
                    if (fileSrc != string.Empty)
                    {
                        ImportDocumentsHelper importDocumentsHelper = new ImportDocumentsHelper(_viewHelper);
                        fileDst = importDocumentsHelper.MoveFileToDocuments(fileSrc);
                    }

                    if (fileDst != string.Empty)
                    {
                        _viewHelper.ShowPDF(fileDst);
                    }
                });
            })).Start();
        }

        /// <summary>
        /// Only stores the index. SetDefaultValues applies it through RestoreSelection after the
        /// next table display.
        /// </summary>
        public void OnSaveSelection(int position)
        {
            this.currentSelectedPosition = position;
        }

        public void OnShowBullStocks(int bullId, bool prepaid)
        {
            //activate Bullstocks overview
            _bullStocksDetailsPresenter = null;
            _bullStocksDetailsView = null;
            // The stock view is switched in first, then a new presenter is built for it and given
            // the bull id and the prepaid flag. The overview view stays referenced until
            // ReturnFromBullStocksDetailsView replaces it.
            _bullStocksDetailsView = (IBullStocksDetailsView)_viewHelper.SwitchView(ViewDefinitions.BullStocksDetails, createPresenter: false);
            _bullStocksDetailsPresenter = new BullStocksDetailsPresenter(_bullStocksDetailsView, _viewHelper);
            _bullStocksDetailsPresenter.CurrentBullId = bullId;
            _bullStocksDetailsPresenter.Prepaid = prepaid;
            // This subscription is the way back: the handler swaps in a new overview view and
            // resubscribes InitializeView.
            _bullStocksDetailsPresenter.ReturnFromBullStocksDetailsView += ReturnFromBullStocksDetailsView;
        }

        public void OnShowDetails(int bullId)
        {
            Bull currentBull = null;
            // Ids of 0 or less are not looked up, and a null result from the repository is ignored
            // the same way. In both cases the overview stays as it is.
            if (bullId > 0)
            {
                currentBull = _bullRep.GetBullWithId(bullId);
            }

            if (currentBull != null)
            {
                //hide current view
                _bullsOverviewView = null;

                //create bullDetailsView
                _bullDetailsView = null;
                _bullDetailsPresenter = null;
                // The detail view is switched in, then its presenter is created and handed the
                // bull already loaded here.
                _bullDetailsView = (IBullDetailsView)this._viewHelper.SwitchView(ViewDefinitions.BullDetails, createPresenter: false);
                _bullDetailsPresenter = new BullDetailsPresenter(_bullDetailsView, _viewHelper);
                _bullDetailsPresenter.CurrentBull = currentBull;
                // On return, every detail reference is dropped and a fresh overview view is
                // switched in. Subscribing InitializeView shows the cached table again with the
                // saved selection.
                _bullDetailsPresenter.ReturnToListOfBulls += () =>
                {
                    _bullsOverviewView = null;
                    _bullDetailsView = null;
                    _bullDetailsPresenter = null;
                    _bullsOverviewView = (IBullsOverviewView)_viewHelper.SwitchView(ViewDefinitions.BullsOverview, createPresenter: false);
                    _bullsOverviewView.MyViewCreated += InitializeView;
                };
            }

        }


        /// <summary>
        /// Called when the user changed the sorting of the table
        /// </summary>
        /// <param name="sortingType">The new sortingType</param>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            // The new mode replaces the held one and is saved to settings at once, so a later
            // presenter loads it in SetDefaultValues.
            _currentSortingType = sortingType;

            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        /// <summary>
        /// save filter text on sorting mode
        /// </summary>
        /// <param name="filterText">filter criteria</param>
        public void SaveFilterText(string filterText)
        {
            // The filter text is held on the in-memory sorting mode object. Text arriving before
            // any mode exists is dropped.
            if (_currentSortingType != null)
                _currentSortingType.FilterText = filterText;
        }


        public void OnShowBreedValues(int bullId)
        {
            // Log messages are written in German and record the action and the selected bull's
            // number.
            _logger.InfoFormat("Zuchtwerte anzeigen, OnShowBreedValues()");

            Bull currentBull = null;
            if (bullId > 0)
            {
                currentBull = _bullRep.GetBullWithId(bullId);
                _logger.InfoFormat("Ausgewählte Bulle:" + currentBull.Number);
            }

            if (currentBull != null)
            {
                // The breed-value screen opens only when the repository reports breed values for
                // the bull. Otherwise a warning dialog about missing breed values is shown and the
                // overview stays.
                if (_breedValuesRep.HasBreedValues(currentBull))
                {


                    //hide current currentView
                    _bullsOverviewView = null;


                    //create breedValueView
                    _breedValuesView = null;
                    _breedValuesPresenter = null;

                    // The first argument is false, and the second is true only when the bull's
                    // Breed equals "RBT". The helper returns the view the new presenter controls.
                    _breedValuesView = _viewHelper.ShowBreedValuesView(false, currentBull.Breed == "RBT");

                    _breedValuesPresenter = new BreedValuesPresenter(_breedValuesView, _viewHelper);
                    _breedValuesPresenter.SelectedBull = currentBull;
                    // Return works as in OnShowDetails: the references are cleared, a new overview
                    // view is switched in, and InitializeView is subscribed to it.
                    _breedValuesPresenter.ReturnToListOfBulls += () =>
                {
                    _bullsOverviewView = null;
                    _breedValuesView = null;
                    _breedValuesPresenter = null;
                    _bullsOverviewView = (IBullsOverviewView)_viewHelper.SwitchView(ViewDefinitions.BullsOverview, createPresenter: false);
                    _bullsOverviewView.MyViewCreated += InitializeView;
                };


                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMissingBreedValuesForSelectedBull));

                }



            }
        }
    }
}
