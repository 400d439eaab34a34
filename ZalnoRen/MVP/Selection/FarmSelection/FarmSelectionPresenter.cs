/*
 * Shows farms in a sortable three-column table of name, number and city, and reports a chosen farm
 * id or a cancellation through events. The view's MyViewCreated event runs InitializeView;
 * SetDefaultValues then reads the saved sort mode once, builds headers and rows on a background
 * thread, and gives them together with the saved row position to the view on the UI thread. The
 * farm list comes from a region filter, from all farms, or, when showPrepaidFarms is set, from the
 * prepaid-stock query. OnShowDetails swaps this view for a farm details view and, on return,
 * subscribes to the new selection view so the cached rows and position are shown again. Sort
 * changes are saved through SettingsHelper.
 */
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Helper;
using ZalnoRen.MVP.FarmDetails;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using System;

namespace ZalnoRen.MVP.Selection.FarmSelection {
    public class FarmSelectionPresenter : IFarmSelection {
        #region Private variables
        private IFarmSelectionView _farmSelectionView;
        /// <summary>
        /// Set only while the details view is shown, and cleared on both switches in OnShowDetails.
        /// </summary>
        private FarmDetailsPresenter _farmDetailsPresenter;
        private IFarmDetailsView _farmDetailsView;
        private IViewHelper _viewHelper;
        private bool _showPrepaidFarms;

        private TableSortingMode _currentSortingType;

        //Initialize as null to load list of items on first call
        private List<TableHeaderColumn> _headerForFarmsTable;
        private List<TableContentRow> _rowsForFarmsTable;
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private string _regionNumber = "";
        private SettingsHelper _settingsHelper = new SettingsHelper();

        /// <summary>
        /// -1 means no row position has been saved yet; OnSaveSelection overwrites it and
        /// SetDefaultValues passes it to RestoreSelection after the table is shown.
        /// </summary>
        private int _currentSelectedPosition = -1;
        #endregion
        #region Events

        public event System.Action<int> FarmSelectedAction;
        public event System.Action FarmSelectionCanceled;

        #endregion
        #region Construcors

        /// <summary>
        /// regionToFilterFarms must not be null, because GetListOfFarms reads its Length; an empty
        /// string means no region filter.
        /// </summary>
        public FarmSelectionPresenter(IFarmSelectionView farmSelectionView, IViewHelper viewHelper, string regionToFilterFarms, bool showPrepaidFarms = false) {
            _farmSelectionView = farmSelectionView;
            _showPrepaidFarms = showPrepaidFarms;
            _viewHelper = viewHelper;
            _regionNumber = regionToFilterFarms;

            _farmSelectionView.MyViewCreated += InitializeView;
        }
        #endregion
        #region Private methods

        private void GetListOfFarms() {
            _rowsForFarmsTable = new List<TableContentRow>();
            List<Farm> farmList = null;

            // Example: region "12" loads the farms of that region, while an empty region string
            // loads every farm for selection.
            if (_regionNumber.Length > 0) {
                farmList = _farmRep.GetAllFarmsSortedByRegionForFarmSelection(_regionNumber);
            } else {
                farmList = _farmRep.GetAllFarmsForFarmSelection();
            }

            //Check whether to display all farms or show only farms with prepayments
            if(_showPrepaidFarms) {
                // Replaces whichever list was loaded above, so in prepaid mode the region filter
                // has no effect on the rows.
                farmList = _farmRep.GetFarmsWithPrepaidBullStocksWithNegative();
            }
            // With no farms the row list stays empty, and SetDefaultValues queries again on the
            // next view creation because it reloads an empty list.
            if (farmList.Count > 0) {

                List<string> farmDisplayList = new List<string>();

                foreach (Farm farm in farmList) {
                    farmDisplayList = null;
                    farmDisplayList = new List<string>();
                    farmDisplayList.Add(farm.Name);
                    farmDisplayList.Add(farm.Number);
                    farmDisplayList.Add(farm.City);
                    // Rows are keyed by farm Id, the same id OnShowDetails uses to look the farm
                    // up.
                    _rowsForFarmsTable.Add(new TableContentRow(farm.Id, farmDisplayList));
                }
            }
        }

        private void PrepareHeadersOfFarmTable() {
            _headerForFarmsTable = null;
            _headerForFarmsTable = new List<TableHeaderColumn>();
            _headerForFarmsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldName), 40, typeof(string), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 30, typeof(int), TextAlign.LEFT, true));
            _headerForFarmsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldCity), 30, typeof(string), TextAlign.LEFT, true));

            // Marks the sort column on its header, for example a mode with column 2 and ascending
            // false flags City as the sorted column in descending order; a column index of 3 or
            // more marks nothing.
            if (_currentSortingType != null) {
                if (_headerForFarmsTable.Count > _currentSortingType.NumberOfColumn) {
                    _headerForFarmsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                    _headerForFarmsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
                }
            }
        }

        private void SetDefaultValues() {
            // The sort mode is loaded only on the first run; after a return from farm details the
            // in-memory mode, including any filter text, is kept.
            if (_currentSortingType == null) {
                //Get the old sorting mode or set it with a default sort type, column 0 and acs sorting 
                TableSortingMode listSortingType = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.FarmsOverview);
                if (listSortingType != null) {
                    _currentSortingType = listSortingType;
                } else {
                    _currentSortingType = new TableSortingMode(ViewDefinitions.FarmsOverview, 0, true);
                }
            }
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            new Thread(() => {
                // Headers and rows are cached across view switches and rebuilt only when null or
                // empty, so a return from the details view reuses the earlier list.
                if (_headerForFarmsTable == null || (_headerForFarmsTable != null && _headerForFarmsTable.Count == 0)) {
                    PrepareHeadersOfFarmTable();
                }
                if (_rowsForFarmsTable == null || (_rowsForFarmsTable != null && _rowsForFarmsTable.Count == 0)) {
                    GetListOfFarms();
                }

                _viewHelper.RunOnUiThread(() => {
                    _viewHelper.ProgressBarStop();
                    if (_farmSelectionView != null) {
                        _farmSelectionView.ShowTableOfFarms(_rowsForFarmsTable, _headerForFarmsTable, _currentSortingType);
                        _farmSelectionView.RestoreSelection(_currentSelectedPosition);
                    }
                });
            }).Start();
        }

        #endregion
        #region IPresenter
        public object GUI {
            get {
                return _farmSelectionView;
            }
        }

        public void InitializeView() {
            _farmSelectionView.onAttach(this);
            SetDefaultValues();
        }
        #endregion
        #region IPresenterFarmSelection

        public void CancelSelection() {
            if (FarmSelectionCanceled != null) {
                FarmSelectionCanceled();
            }
        }

        public void OnFarmSelected(int farmID) {
            if (farmID > 0) {
                if (FarmSelectedAction != null) {
                    FarmSelectedAction(farmID);
                }
            }
        }

        public void OnSaveSelection(int position) {
            _currentSelectedPosition = position;
        }

        /// <summary>
        /// Non-positive ids, and ids with no matching farm, leave the current view unchanged.
        /// </summary>
        public void OnShowDetails(int farmId) {
            Farm clickedFarm = null;
            if (farmId > 0) {
                clickedFarm = _farmRep.GetFarmWithId(farmId);
            }
            if (clickedFarm != null) {
                // With the reference null, a load still running in SetDefaultValues skips showing
                // the table when it finishes.
                _farmSelectionView = null;
                _farmDetailsView = null;
                _farmDetailsPresenter = null;

                //Switch from Farm list to farm details
                _farmDetailsView = (IFarmDetailsView)_viewHelper.SwitchView(ViewDefinitions.FarmDetails, false);
                _farmDetailsPresenter = new FarmDetailsPresenter(_farmDetailsView, _viewHelper);
                _farmDetailsPresenter.CurrentFarm = clickedFarm;

                //Set the method to be called if return from farm detail is clicked
                _farmDetailsPresenter.ReturnToListOfFarms += delegate {
                    _farmSelectionView = null;
                    _farmDetailsView = null;
                    _farmDetailsPresenter = null;

                    //Switch back from farm detail list to farm list
                    _farmSelectionView = (IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false);
                    _farmSelectionView.MyViewCreated += InitializeView;
                };
            }
        }

        public void OnTableSortingModeChanged(TableSortingMode sortingType) {
            // Kept in memory for the next view creation and saved at once through SettingsHelper.
            _currentSortingType = sortingType;
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        /// <summary>
        /// The filter text is stored on the current sort mode object and dropped when there is
        /// none; this method does not save the mode.
        /// </summary>
        public void SaveFilterText(string filterText) {
            if (_currentSortingType != null) {
                _currentSortingType.FilterText = filterText;
            }
        }
        #endregion
        
    }
}
