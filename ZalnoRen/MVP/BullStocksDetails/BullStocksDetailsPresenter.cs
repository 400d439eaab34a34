/*
 * Presenter for one bull's stock details. It waits for the view's MyViewCreated event, attaches
 * itself to the view, and sets the screen title from the bull's name and number. Depending on
 * Prepaid, it then builds one of two tables: free stocks with charge and count columns, or prepaid
 * stocks with farm, charge and count columns. Rows are loaded on a new background thread while a
 * progress bar is shown, and the finished rows and headers reach the view on the UI thread.
 * CurrentBullId and Prepaid are read when the view is created, so they must be set before that.
 * OnOkClicked raises ReturnFromBullStocksDetailsView so the owner can navigate back.
 */
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.BullsOverview;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.BullStocksDetails
{
    public class BullStocksDetailsPresenter : IBullStocksDetailsPresenter
    {
        #region Variables

        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private IBullStocksDetailsView _bullStocksDetails;
        private Bull _currentBull;
        private int _currentBullId;
        /// <summary>
        /// Replaced with a new list each time a table is built, so the view always receives headers
        /// that match the chosen mode.
        /// </summary>
        private List<TableHeaderColumn> _headersForTableBullStocks;
        private bool _prepaid;
        /// <summary>
        /// Holds the rows for both the free and the prepaid table. It is replaced on each build and
        /// filled by the background thread before being handed to the view.
        /// </summary>
        private List<TableContentRow> _rowsForTablePrepaidBullStocks;
        private SettingsHelper _settingHelper = new SettingsHelper();
        private IViewHelper _viewHelper;
        /// <summary>
        /// Read once in the constructor and passed to the prepaid stock query, so it reflects the
        /// session role at the time the presenter was created.
        /// </summary>
        private UserRole _currentUserRole;

        #endregion Variables

        #region Events

        public event System.Action ReturnFromBullStocksDetailsView;

        #endregion Events

        #region Properties

        /// <summary>
        /// Must be set before the view raises MyViewCreated, because SetTitleForView and both table
        /// builders read it at that point.
        /// </summary>
        public int CurrentBullId
        {
            get { return _currentBullId; }
            set { _currentBullId = value; }
        }

        /// <summary>
        /// True selects the three-column prepaid table and false the two-column free table; it is
        /// read only during initialization.
        /// </summary>
        public bool Prepaid
        {
            get { return _prepaid; }
            set { _prepaid = value; }
        }

        #endregion Properties

        #region Constructor

        public BullStocksDetailsPresenter(IBullStocksDetailsView bullStocksDetails, IViewHelper viewHelper)
        {
            _viewHelper = viewHelper;
            _bullStocksDetails = bullStocksDetails;
            _currentUserRole = _settingHelper.GetRoleForCurrentUserSession();
            // Defers all loading until the view reports it exists, since the title, progress bar
            // and table calls need a live view.
            _bullStocksDetails.MyViewCreated += InitializeView;
        }

        #endregion Constructor

        #region Methods

        private void SetDefaultValues()
        {
            SetTitleForView();

            if (_prepaid)
            {
                ShowPrepaidBullStocksForCurrentBull(_currentBullId);
            }
            else
            {
                ShowFreeBullStocksForCurrentBull(_currentBullId);
            }
        }

        private void SetTitleForView()
        {
            string title = "";

            // The bull is fetched only when nothing is cached and the id is positive. With an id
            // of 0 or less and no cached bull, the title stays empty.
            if (_currentBull == null && _currentBullId > 0)
            {
                _currentBull = _bullRep.GetBullWithId(_currentBullId);
            }

            if (_currentBull != null)
            {
                // No space is inserted, so name "Max" and number "123" give the title "Max(123)".
                title = _currentBull.Name + "(" + _currentBull.Number + ")";
            }

            _viewHelper.SetViewTitle(title);
        }

        private void ShowFreeBullStocksForCurrentBull(int bullId)
        {
            _headersForTableBullStocks = null;
            _headersForTableBullStocks = new List<TableHeaderColumn>();
            _headersForTableBullStocks.Add(new TableHeaderColumn(
                                                    R.GetString(Resource.String.FieldCharge),
                                                    50,
                                                    typeof(string),
                                                    TextAlign.LEFT, true));
            _headersForTableBullStocks.Add(new TableHeaderColumn(
                                                    R.GetString(Resource.String.FieldCount),
                                                    50,
                                                    typeof(int),
                                                    TextAlign.LEFT, true));
            // The charge column starts out as the selected sort column.
            _headersForTableBullStocks[0].IsSelectedSortColumn = true;

            _rowsForTablePrepaidBullStocks = null;
            _rowsForTablePrepaidBullStocks = new List<TableContentRow>();

            // The bull is reloaded on the calling thread before the worker starts, so the
            // background query always uses the bull for the given id.
            _currentBull = null;
            _currentBull = _bullRep.GetBullWithId(bullId);

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            // The loop fills the shared row list off the UI thread; the view only receives the
            // list after the whole loop has finished.
            new Thread(new ThreadStart(delegate
            {
                List<BullStocks> currentFreeBullStocks = _bullStocksRep.GetFreeBullStocksForCurrentBull(_currentBull);

                List<string> rowData = new List<string>();

                foreach (BullStocks bullStock in currentFreeBullStocks)
                {
                    rowData = new List<string>();
                    rowData.Add(bullStock.ChargeNumber);
                    rowData.Add(bullStock.Amount.ToString());

                    // The stock's Id becomes the row's identifier, and its cells are charge and
                    // amount in header order.
                    _rowsForTablePrepaidBullStocks.Add(new TableContentRow(bullStock.Id, rowData));
                    rowData = null;
                }

                // The progress bar and table are view operations, so they are posted to the UI
                // thread after loading ends.
                _viewHelper.RunOnUiThread(() =>
                                {
                                    _viewHelper.ProgressBarStop();
                                    _bullStocksDetails.ShowTableOfBullStocks(_rowsForTablePrepaidBullStocks, _headersForTableBullStocks);
                                });
            })).Start();
        }

        private void ShowPrepaidBullStocksForCurrentBull(int bullId)
        {
            _headersForTableBullStocks = null;
            _headersForTableBullStocks = new List<TableHeaderColumn>();
            // Column widths 40, 40 and 20 sum to 100, as do the 50 and 50 of the free table.
            _headersForTableBullStocks.Add(new TableHeaderColumn(
                                                    R.GetString(Resource.String.FieldFarm),
                                                    40,
                                                    typeof(string),
                                                    TextAlign.LEFT, true));
            _headersForTableBullStocks.Add(new TableHeaderColumn(
                                                    R.GetString(Resource.String.FieldCharge),
                                                    40,
                                                    typeof(string),
                                                    TextAlign.LEFT, true));
            _headersForTableBullStocks.Add(new TableHeaderColumn(
                                                    R.GetString(Resource.String.FieldCount),
                                                    20,
                                                    typeof(int),
                                                    TextAlign.LEFT, true));
            _headersForTableBullStocks[0].IsSelectedSortColumn = true;

            _rowsForTablePrepaidBullStocks = null;
            _rowsForTablePrepaidBullStocks = new List<TableContentRow>();

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));

            new System.Threading.Thread(new ThreadStart(delegate
{
    _currentBull = null;
    // Here the bull is loaded inside the worker thread. The prepaid query also receives the user
    // role captured in the constructor.
    _currentBull = _bullRep.GetBullWithId(bullId);

    List<BullStocks> currentPrepaidBullStocks = _bullStocksRep.GetPrepaidBullStocksForCurrentBullWithNegative(_currentBull, _currentUserRole);

    List<string> rowData = new List<string>();
    foreach (BullStocks bullStock in currentPrepaidBullStocks)
    {
        rowData = new List<string>();
        // Farm name comes first to match the header order farm, charge, count.
        rowData.Add(bullStock.Farm.Name);
        rowData.Add(bullStock.ChargeNumber);
        rowData.Add(bullStock.Amount.ToString());

        _rowsForTablePrepaidBullStocks.Add(new TableContentRow(bullStock.Id, rowData));
        rowData = null;
    }

    _viewHelper.RunOnUiThread(() =>
    {
        _viewHelper.ProgressBarStop();
        _bullStocksDetails.ShowTableOfBullStocks(_rowsForTablePrepaidBullStocks, _headersForTableBullStocks);
    });
})).Start();
        }

        #endregion Methods

        #region IBullStockDetailsPresenter Implementation

        public object GUI
        {
            get { return _bullStocksDetails; }
        }

        public void InitializeView()
        {
            // The view gets its presenter before SetDefaultValues starts pushing the title and
            // table to it.
            _bullStocksDetails.onAttach(this);
            SetDefaultValues();
        }

        public void OnOkClicked()
        {
            // With no subscriber, pressing OK does nothing.
            if (ReturnFromBullStocksDetailsView != null)
            {
                ReturnFromBullStocksDetailsView();
            }
        }

        #endregion IBullStockDetailsPresenter Implementation
    }
}
