/*
 * Lists movements matching a filter held in the Current* properties, and lets the user sort the
 * list, open details and print it as a PDF. The view's MyViewCreated event runs InitializeView,
 * which loads the saved sort mode or a default, builds headers and rows from the repository and
 * restores the last selected row. Sort changes are saved to settings and used by both the table
 * and the PDF, which is built on a worker thread and shown on the UI thread. Opening details swaps
 * views; on return a new overview view is rebuilt from the same filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.MovementDetails;
using ZalnoRen.MVP.MvpInterfaces;
using Peltator.Pdf.Generator;
using Peltator.Pdf.Generator.Domain;
using Peltator.Pdf.Generator.Modules;
using Color = Peltator.Pdf.Generator.Domain.Color;

namespace ZalnoRen.MVP.MovementsOverview
{
    public class MovementsOverviewPresenter : IMovementsOverviewPresenter
    {
        #region VAR

        /// <summary>
        /// Filter values passed unchanged to both repository queries. They are set through the
        /// properties below and stay set across visits to the details screen.
        /// </summary>
        private Codeset _currentBookingType;
        private Bull _currentBull;
        private DateTime? _currentDateMax;
        private DateTime? _currentDateMin;
        private string _currentDeliveryOrderMax = "";
        private string _currentDeliveryOrderMin = "";
        private Farm _currentFarm;
        private User _currentRecipient;
        private User _currentSupplier;
        /// <summary>
        /// Created on each visit to the details screen and cleared again on return.
        /// </summary>
        private MovementDetailsPresenter _movementDetailsPresenter;
        private IMovementDetailsView _movementDetailsView;
        private RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();
        private IMovementsOverviewView _movementsOverview;
        private SettingsHelper _settingsHelper = new SettingsHelper();
        private IViewHelper _viewHelper;

        /// <summary>
        /// Row position from OnSaveSelection. It is -1 until a row is selected and is handed to
        /// RestoreSelection whenever the table is rebuilt.
        /// </summary>
        private int currentSelectedPosition = -1;
        /// <summary>
        /// Shared by header marking, the table view and the PDF sort order. SetDefaultValues loads
        /// it from settings, and OnTableSortingModeChanged replaces it.
        /// </summary>
        private TableSortingMode _currentSortingType;
        private List<TableHeaderColumn> headerForMovementsTable;
        private List<TableContentRow> rowsForMovementsTable;

        #endregion VAR

        #region CONSTRUCTORS

        public MovementsOverviewPresenter(IMovementsOverviewView view, IViewHelper viewManager)
        {
            _movementsOverview = view;
            _viewHelper = viewManager;

            // Building the table waits for MyViewCreated, so filter properties set after
            // construction still take effect.
            _movementsOverview.MyViewCreated += InitializeView; 
        }

        #endregion CONSTRUCTORS

        #region EVENTHANDLER

        /// <summary>
        /// Raised by OnBackToMovements; the subscriber handles navigation away from this list.
        /// </summary>
        public event Action ReturnToMovements;

        #endregion EVENTHANDLER

        #region PROPERTIES

        public Codeset CurrentBookingType
        {
            get { return _currentBookingType; }
            set { _currentBookingType = value; }
        }

        public Bull CurrentBull
        {
            get { return _currentBull; }
            set { _currentBull = value; }
        }

        public DateTime? CurrentDateMax
        {
            get { return _currentDateMax; }
            set { _currentDateMax = value; }
        }

        public DateTime? CurrentDateMin
        {
            get { return _currentDateMin; }
            set { _currentDateMin = value; }
        }

        public string CurrentDeliveryOrderMax
        {
            get { return _currentDeliveryOrderMax; }
            set { _currentDeliveryOrderMax = value; }
        }

        public string CurrentDeliveryOrderMin
        {
            get { return _currentDeliveryOrderMin; }
            set { _currentDeliveryOrderMin = value; }
        }

        public Farm CurrentFarm
        {
            get { return _currentFarm; }
            set { _currentFarm = value; }
        }

        public User CurrentRecipient
        {
            get { return _currentRecipient; }
            set { _currentRecipient = value; }
        }

        public User CurrentSupplier
        {
            get { return _currentSupplier; }
            set { _currentSupplier = value; }
        }

        #endregion PROPERTIES

        #region HELPER

        private void PrepareHeadersForMovementsTable()
        {
            headerForMovementsTable = new List<TableHeaderColumn>();
            // Five columns with widths 28+25+5+27+15 = 100. Their order must match the value order
            // in PrepareRowsForMovementsTable.
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 28, typeof(string), TextAlign.LEFT, true, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate), 25, typeof(DateTime), TextAlign.LEFT, true, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB), 5, typeof(string), TextAlign.LEFT, false, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull), 27, typeof(string), TextAlign.LEFT, false, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldCount), 15, typeof(int), TextAlign.LEFT, false, 0));

            // Marks the saved sort column only if its index fits the five columns. For example, a
            // stored column 3 marks the bull column with the saved direction, while a stored
            // column 5 marks nothing.
            if (_currentSortingType != null && headerForMovementsTable.Count > _currentSortingType.NumberOfColumn)
            {
                headerForMovementsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForMovementsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
        }

        private void PrepareRowsForMovementsTable()
        {
            rowsForMovementsTable = new List<TableContentRow>();
            // The repository's extra out text is not used for the table; GeneratePDF puts the same
            // output into the PDF header.
            var ignore = "";
            var movements = _movementsRep.GetMovementsWithFilter(_currentBookingType, _currentDeliveryOrderMin, _currentDeliveryOrderMax, _currentDateMin, _currentDateMax, _currentBull, _currentFarm, _currentRecipient, _currentSupplier, out ignore);

            List<string> values = new List<string>();
            foreach (var movement in movements)
            {
                if (movement != null)
                {
                    values = null;
                    values = new List<string>();
                    values.Add(movement.NumberOfDeliveryOrder);
                    // Two-digit day, month and year separated by dots.
                    values.Add(movement.Date.ToString("dd.MM.yy"));
                    values.Add(movement.BookingType.ShortDescription);
                    values.Add(movement.Bull.Name);
                    values.Add(movement.Portions.ToString());

                    rowsForMovementsTable.Add(new TableContentRow(movement.Id, values));
                }
            }
        }

        private void SetDefaultValues()
        {
            // A saved mode for this view wins; otherwise column 0 in ascending order is used.
            TableSortingMode tmpTableSortingType = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.MovementsOverview);
            if (tmpTableSortingType != null)
            {
                _currentSortingType = tmpTableSortingType;
            } else
            {
                _currentSortingType = new TableSortingMode(ViewDefinitions.MovementsOverview, 0, true);
            }

            // Headers are built after the sort mode is resolved, because they mark the sort column
            // from it.
            PrepareHeadersForMovementsTable();
            PrepareRowsForMovementsTable();

            _movementsOverview.ShowTableOfMovements(rowsForMovementsTable, headerForMovementsTable, _currentSortingType);
            // Restores the row remembered by OnSaveSelection, so returning from details keeps the
            // earlier selection; -1 is passed when none was saved.
            _movementsOverview.RestoreSelection(currentSelectedPosition);
        }


        /// <summary>
        /// Returns the full path of the created PDF. It returns an empty string when the query
        /// fails, no rows match or the document cannot be created, and the first two cases also
        /// show a toast.
        /// </summary>
        private string GeneratePDF()
        {
            var ignore = "";
            System.Data.DataTable movementsTable = new System.Data.DataTable();
            if (!_movementsRep.GetMovementsWithFilterDT(out movementsTable, _currentBookingType, _currentDeliveryOrderMin, _currentDeliveryOrderMax, _currentDateMin, _currentDateMax, _currentBull, _currentFarm, _currentRecipient, _currentSupplier, out ignore))
            {
                _viewHelper.ShowToastMessageMainUI("Fehler beim Erstellen der auszudruckenden Tabelle!");
                return string.Empty;
            }
            if (movementsTable == null || movementsTable.Rows == null || movementsTable.Rows.Count == 0)
            {
                _viewHelper.ShowToastMessageMainUI("Es sind keine Bestände vorhanden, die ausgedruckt werden können!");
                return string.Empty;
            }

            //Sort Table
            string sortColumn = movementsTable.Columns[_currentSortingType.NumberOfColumn + 1].ColumnName;
            // DataTable column indices are one higher than on-screen ones because column 0 holds
            // the booking type: on-screen column 0 (number) maps to column 1 and column 1 (date)
            // to column 2.
            string sortOrder = _currentSortingType.AcsColumn ? "ASC" : "DESC";
            // Sorting by booking type first keeps each booking type together; within it, rows
            // follow the chosen column and direction.
            movementsTable.DefaultView.Sort = "Buchungsart ASC, " + sortColumn + " " + sortOrder;
            // Setting DefaultView.Sort does not reorder the table's rows; ToTable copies them into
            // a new table in sorted order, which the PDF module then reads.
            movementsTable = movementsTable.DefaultView.ToTable();

            List<ColumnInfo> columnConfig = new List<ColumnInfo>();
            // ColumnIndex values 0 to 9 refer to the DataTable columns in order; columns 0 and 4
            // have no header text.
            columnConfig.Add(new ColumnInfo { ColumnIndex = 0, DisplayName = "", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 0.3 }); //Buchungsart
            columnConfig.Add(new ColumnInfo { ColumnIndex = 1, DisplayName = "Lief.", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.8 }); //Lieferschein
            columnConfig.Add(new ColumnInfo { ColumnIndex = 2, DisplayName = "Datum", HorizAlign = HorizontalAlignment.Left, ValueFormat = "dd.MM.yyyy", ProportionalDistribution = 2.1 }); //Datum
            columnConfig.Add(new ColumnInfo { ColumnIndex = 3, DisplayName = "Bulle", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.8 }); //Bulle
            columnConfig.Add(new ColumnInfo { ColumnIndex = 4, DisplayName = "", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 2.5 }); //Rasse
            columnConfig.Add(new ColumnInfo { ColumnIndex = 5, DisplayName = "Port.", HorizAlign = HorizontalAlignment.Center, ValueFormat = null, ProportionalDistribution = 1 }); //Portionen
            columnConfig.Add(new ColumnInfo { ColumnIndex = 6, DisplayName = "Betrieb", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.7 }); //Betrieb Zugang
            columnConfig.Add(new ColumnInfo { ColumnIndex = 7, DisplayName = "Zugang", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.3 }); //Zugang
            columnConfig.Add(new ColumnInfo { ColumnIndex = 8, DisplayName = "Betrieb", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 1.7 }); //Betrieb Abgang
            columnConfig.Add(new ColumnInfo { ColumnIndex = 9, DisplayName = "Abgang", HorizAlign = HorizontalAlignment.Left, ValueFormat = null, ProportionalDistribution = 3.3 }); //Abgang

            // The current user's personal number and name go into the header text below.
            User user = _settingsHelper.GetCurrentUser();

            // Placed in the documents directory and named with the current time to the second;
            // OnPrintCalled moves the file afterwards.
            FileInfo pdfFile = new FileInfo(System.IO.Path.Combine(_viewHelper.DirectoryDocuments, string.Format("Bewegungen_Liste-{0:ddMMyyyy-HHmmss}.pdf", DateTime.Now)));
            // The header holds the print date in short date format, the technician line and the
            // out text from the filter query.
            string headerText = "Bewegungen vom " + DateTime.Now.ToString("d") + Environment.NewLine + string.Format("Techniker: {0} {1}", user.PersonalNumber, user.Name) + Environment.NewLine + ignore;

            var modules = new PrintModules();
            modules.Add(new HeaderSimpleText(headerText, Color.Black));
            modules.Add(new FooterSimplePageNumber());
            // The rows are grouped on column 0, the booking type they were first sorted by, and
            // column 5, the portions, is passed as the subtotal column.
            modules.Add(new ContentTableGroupedWithSubtotal(movementsTable, columnConfig, 0, new[] { 5 }));

            var generator = new Document { MarginLeft = 35, MarginRight = 35, MarginTop = 33, MarginBottom = 66 };
            var createResult = generator.Create(modules, pdfFile, FontFace.Helvetica);

            // Only a successful Create returns the path; the empty string otherwise tells
            // OnPrintCalled to skip the move and the viewer.
            if (createResult)
            {
              return pdfFile.FullName;
            }

            return string.Empty;
        }

        #endregion HELPER

        #region LOGIC

        public object GUI
        {
            get { return _movementsOverview; }
        }

        public void InitializeView()
        {
            // The presenter is attached before the table is filled.
            _movementsOverview.onAttach(this);

            SetDefaultValues();
        }

        public void OnBackToMovements()
        {
            if (ReturnToMovements != null)
            {
                ReturnToMovements();
            }
        }

        public void OnPrintCalled()
        {
            // The progress bar starts on the calling thread and stops inside the UI-thread
            // callback after GeneratePDF has run on a separate thread.
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingPDF));

            System.Threading.Thread LongRunning = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // The database query and PDF creation run off the UI thread.
                string fileSrc = GeneratePDF();

                // View work is handed back to the UI thread.
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();

                    string fileDst = string.Empty;
                    // An empty path from GeneratePDF skips the move and the viewer.
                    if (fileSrc != string.Empty)
                    {
                        ImportDocumentsHelper _importDocumentsHelper = new ImportDocumentsHelper(_viewHelper);
                        // The viewer opens the path returned by the move; an empty result from the
                        // move also skips it.
                        fileDst = _importDocumentsHelper.MoveFileToDocuments(fileSrc);
                    }

                    if (fileDst != string.Empty)
                    {
                        _viewHelper.ShowPDF(fileDst);
                    }
                });
            }));

            LongRunning.Start();
        }

        public void OnSaveSelection(int position)
        {
            // Only stores the position; the next rebuild in SetDefaultValues uses it.
            currentSelectedPosition = position;
        }

        public void OnShowDetails(int movementId)
        {
            MovementBase movement = null;
            // Ids of zero or below, and ids with no stored movement, leave the current screen
            // unchanged.
            if (movementId > 0)
            {
                movement = _movementsRep.GetMovementWithId(movementId);
            }

            if (movement != null)
            {
                //Hack to break the reference to the show Movements overview
                _movementsOverview = null;
                _movementDetailsView = null;
                _movementDetailsPresenter = null;

                // SwitchView returns the new view, which is cast to the details interface; a view
                // of another type throws InvalidCastException.
                _movementDetailsView = (IMovementDetailsView)_viewHelper.SwitchView(ViewDefinitions.MovementDetails, false);
                _movementDetailsPresenter = new MovementDetailsPresenter(_movementDetailsView, _viewHelper);
                // Must follow construction and come before the details view raises MyViewCreated,
                // because the details presenter fills its view only when CurrentMovement is set.
                _movementDetailsPresenter.CurrentMovement = movement;

                _movementDetailsPresenter.ReturnToListOfMovements += () =>
                {
                    //Break the reference to  the MovementDetails 
                    _movementsOverview = null;
                    _movementDetailsView = null;
                    _movementDetailsPresenter = null;

                    // A new overview view is created and InitializeView re-subscribed. The table
                    // is then rebuilt with this presenter's unchanged filter and
                    // currentSelectedPosition, and the sort mode is reloaded from settings.
                    _movementsOverview = (IMovementsOverviewView)_viewHelper.SwitchView(ViewDefinitions.MovementsOverview, false);
                    _movementsOverview.MyViewCreated += InitializeView;
                };
            }
        }

        /// <summary>
        /// If Any Table Head Column is pressed this function give feedback with current selected column number and the sorted size
        /// </summary>
        /// <param name="sortingType">Selected column and sort direction</param>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            // Does not rebuild the table. The new mode is persisted and used by the next PDF and
            // by the next SetDefaultValues, which reloads it from settings.
            _currentSortingType = sortingType;
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        #endregion LOGIC
    }
}
