/*
 * Loads delivery orders for one movement type into a two-column table of order number and date,
 * and reports the user's pick or cancellation through events. The view's MyViewCreated event
 * starts the work: InitializeView attaches the presenter, and SetDefaultValues sets the title,
 * starts the progress bar and builds headers and rows on a background thread before handing them
 * to the view on the UI thread. The movement type picks the data source: the prepaid-destruction
 * type lists orders of CurrentFarm, and any other type lists free-stock destruction orders.
 * CurrentFarm and CurrentMovementType are read during that load, so they must be set before the
 * view raises MyViewCreated.
 */
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using System;

namespace ZalnoRen.MVP.Selection.DeliveryOrderSelection {

    public class DeliveryOrderSelectionPresenter : IDeliveryOrderSelection {
        #region Private variables

        private IDeliveryOrderSelectionView _deliveryOrderSelectionView;
        private IViewHelper _viewHelper;

        private TableSortingMode _currentSortingType;

        private Farm _currentFarm;
        private MovementType _currentMovementType;

        private List<TableHeaderColumn> _headerForDeliveryOrdersTable;
        /// <summary>
        /// Null after the current farm turns out to have no prepaid orders; the UI callback in
        /// SetDefaultValues then skips showing the table.
        /// </summary>
        private List<TableContentRow> _rowsForDeliveryOrdersTable;

        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        private RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();
        #endregion
        #region Events

        /// <summary>
        /// Raised with the chosen row's id, which is the delivery order's Id; only positive ids get
        /// through OnDeliveryOrderSelected.
        /// </summary>
        public event Action<int> DeliveryOrderSelectedAction;
        public event Action DeliveryOrderSelectionCanceled;

        #endregion
        #region Construcors

        /// <summary>
        /// Only stores the collaborators and subscribes InitializeView; no data is loaded until the
        /// view raises MyViewCreated.
        /// </summary>
        public DeliveryOrderSelectionPresenter(IDeliveryOrderSelectionView deliveryOrderSelectionView, IViewHelper viewHelper) {
            _deliveryOrderSelectionView = deliveryOrderSelectionView;
            _viewHelper = viewHelper;

            _deliveryOrderSelectionView.MyViewCreated += InitializeView;
        }

        #endregion
        #region Properties
        public Farm CurrentFarm {
            get {
                return _currentFarm;
            }

            set {
                _currentFarm = value;
            }
        }

        public MovementType CurrentMovementType {
            get {
                return _currentMovementType;
            }

            set {
                _currentMovementType = value;
            }
        }

        #endregion

        #region Private methods

        private void GetListOfDeliveryOrders() {
            // The prepaid-destruction movement type lists the current farm's prepaid orders; every
            // other movement type falls through to free-stock orders.
            if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ) {
                ShowDeliveryOrdersWithPrepaidBullStocksOfCurrentFarm();
            } else {
                ShowDeliveryOrdersWithFreeBullStocks();
            }

        }


        private void PrepareHeadersOfDeliveryOrdersTable() {
            _headerForDeliveryOrdersTable = new List<TableHeaderColumn>();
            // Column 0 holds the order number and column 1 the date, the column the default sort
            // in SetDefaultValues points at.
            _headerForDeliveryOrdersTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDeliveryOrder), 60, typeof(string), TextAlign.LEFT, true));
            _headerForDeliveryOrdersTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate), 40, typeof(DateTime), TextAlign.LEFT, true));
        }

        private void SetDefaultValues() {
            // The codeset is looked up by the enum member's name, so the title reads the
            // delivery-orders label, a space, then that codeset's description.
            Codeset movementCodeset = _codesetRep.GetCodesetWithName(_currentMovementType.ToString());
            string windowTitle =  R.GetString(Resource.String.FieldDeliveryOrders) + " " + movementCodeset.Description;
            _viewHelper.SetViewTitle(windowTitle);

            // Sorts by column 1 (the date) with the ascending flag false; no saved sort mode is
            // read for this list.
            _currentSortingType = new TableSortingMode(ViewDefinitions.DeliveryOrderSelection, 1, false);

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            // Headers and rows are built off the UI thread; the view is only touched inside
            // RunOnUiThread.
            new Thread(() => {
                PrepareHeadersOfDeliveryOrdersTable();
                GetListOfDeliveryOrders();

                _viewHelper.RunOnUiThread(() => {
                    _viewHelper.ProgressBarStop();
                    // A null row list means the no-orders dialog has taken over, so no table is
                    // drawn; the progress bar is stopped either way.
                    if (_deliveryOrderSelectionView != null && _rowsForDeliveryOrdersTable != null) {
                        _deliveryOrderSelectionView.ShowTableOfDeliveryOrders(_rowsForDeliveryOrdersTable, _headerForDeliveryOrdersTable, _currentSortingType);
                    }
                });
            }).Start();
        }

        private void ShowDeliveryOrdersWithFreeBullStocks() {
            _rowsForDeliveryOrdersTable = new List<TableContentRow>();

            List<MovementDestructionOfFreeBullStocks> allDeliveryOrders = _movementsRep.GetAllDestructionMovementOfFreeBullStocks(false);
            List<string> stringList = new List<string>();
            foreach (MovementDestructionOfFreeBullStocks deliveryOrder in allDeliveryOrders) {
                if (deliveryOrder != null) {
                    stringList = null;
                    stringList = new List<string>();
                    stringList.Add(deliveryOrder.NumberOfDeliveryOrder.ToString());
                    // Each non-null order becomes one row keyed by its Id, for example order
                    // number 17 gives the cells "17" and the date in the current culture's short
                    // date pattern.
                    stringList.Add(deliveryOrder.Date.ToString("d"));
                    _rowsForDeliveryOrdersTable.Add(new TableContentRow(deliveryOrder.Id, stringList));
                }
            }
            // Rebuilds the header list, replacing the one made earlier in the same background run.
            PrepareHeadersOfDeliveryOrdersTable();
        }

        private void ShowDeliveryOrdersWithPrepaidBullStocksOfCurrentFarm() {
            _rowsForDeliveryOrdersTable = new List<TableContentRow>();

            // Without a current farm the row list stays empty rather than null, so the view gets
            // an empty table.
            if (_currentFarm != null) {
                List<MovementDestructionOfPrepaidBullStocks> allDeliveryOrders = _movementsRep.GetAllDestructionMovementOfPrepaidBullStocks(_currentFarm);
                if (allDeliveryOrders.Count > 0) {
                    List<string> stringList = new List<string>();
                    foreach (MovementDestructionOfPrepaidBullStocks deliveryOrder in allDeliveryOrders) {
                        if (deliveryOrder != null) {
                            stringList = null;
                            stringList = new List<string>();
                            stringList.Add(deliveryOrder.NumberOfDeliveryOrder.ToString());
                            stringList.Add(deliveryOrder.Date.ToString("d"));
                            _rowsForDeliveryOrdersTable.Add(new TableContentRow(deliveryOrder.Id, stringList));
                        }
                    }
                } else {
                    // Setting rows to null rather than empty is what stops the later UI callback
                    // from showing a table; after the warning dialog, CancelSelection raises
                    // DeliveryOrderSelectionCanceled.
                    _rowsForDeliveryOrdersTable = null;
                    _viewHelper.RunOnUiThread(() => {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNoDeliveryOrders));
                        CancelSelection();
                    });
                    return;
                }
                PrepareHeadersOfDeliveryOrdersTable();

            }
        }
        #endregion
        #region IPresenter

        public object GUI {
            get {
                return _deliveryOrderSelectionView;
            }
        }

        /// <summary>
        /// Runs each time the view raises MyViewCreated, attaching this presenter before any data
        /// is loaded.
        /// </summary>
        public void InitializeView() {
            _deliveryOrderSelectionView.onAttach(this);
            SetDefaultValues();
        }

        #endregion

        #region IPresenterDeliveryOrderSelection

        public void CancelSelection() {
            if (DeliveryOrderSelectionCanceled != null) {
                DeliveryOrderSelectionCanceled();
            }
        }

        public void OnDeliveryOrderSelected(int deliveryOrderID) {
            // Ids of zero or below are ignored, and nothing happens when no handler is subscribed.
            if (deliveryOrderID > 0) {
                if (DeliveryOrderSelectedAction != null) {
                    DeliveryOrderSelectedAction(deliveryOrderID);
                }
            }
        }


        #endregion

    }
}
