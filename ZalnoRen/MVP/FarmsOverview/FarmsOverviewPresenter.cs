/*
 * Shows a read-only table of farms (name, number and city) and navigates to a farm's details and
 * back. InitializeView attaches the presenter and calls SetDefaultValues, which builds the headers
 * and rows on a background thread only if they do not exist yet. They are therefore reused when
 * the list is shown again. OnShowDetails switches to the details view with a new
 * FarmDetailsPresenter, and that presenter's ReturnToListOfFarms handler switches back and
 * re-hooks InitializeView. The table then reappears with the saved selection, filter text and sort
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.FarmDetails;
using ZalnoRen.MVP.MvpInterfaces;
using Environment = System.Environment;

namespace ZalnoRen.MVP.FarmsOverview
{
	public class FarmsOverviewPresenter : IFarmsOverviewPresenter
    {
	    private IFarmsOverviewView _farmsOverviewView;
        private IViewHelper _viewHelper;

	    private List<TableHeaderColumn> headerForFarmsTable;
	    private List<TableContentRow> rowsForFarmsTable;
	    private TableSortingMode _currentSortingType;

	    private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
		private SettingsHelper _settingsHelper = new SettingsHelper();

	    /// <summary>
	    /// Row index restored after the table is shown; -1 means no row is selected.
	    /// </summary>
	    private int currentSelectedPosition = -1;
	    /// <summary>
	    /// Filter text saved when leaving for the details view and written back into the view in
	    /// SetDefaultValues.
	    /// </summary>
	    private string currentFilterText = "";

	    private FarmDetailsPresenter _farmDetailsPresenter;
	    private IFarmDetailsView _farmDetailsView;


        public FarmsOverviewPresenter(IFarmsOverviewView view, IViewHelper viewManager)
	    {
            _farmsOverviewView = view;
	        _viewHelper = viewManager;
            _farmsOverviewView.MyViewCreated += InitializeView;		   
        }
        
        private void PrepareHeadersForFarmsTable()
        {
            headerForFarmsTable = new List<TableHeaderColumn>();

            headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldName), 50, typeof(string), TextAlign.LEFT, true));
            headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldNumber), 25, typeof(int), TextAlign.LEFT, true));
            headerForFarmsTable.Add(new TableHeaderColumn(Helper.R.GetString(Resource.String.FieldCity), 25, typeof(string), TextAlign.LEFT, true));

            // A stored sort column index at or above the header count (3) marks no column.
            if (_currentSortingType != null && headerForFarmsTable.Count > _currentSortingType.NumberOfColumn)
            {
                headerForFarmsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForFarmsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
			}
        }

        private void PrepareRowsForFarmsTable()
        {
            rowsForFarmsTable = new List<TableContentRow>();

            List<Farm> farms = _farmRep.GetAllFarmsForFarmSelection();
			List<string> cellsData = new List<string>();

			foreach (var farm in farms)
            {
                cellsData = null;
                cellsData = new List<string>();
				cellsData.Add(farm.Name);
				cellsData.Add(farm.Number);
				cellsData.Add(farm.City);

				// The farm Id is the row tag; OnShowDetails looks farms up by Id.
				rowsForFarmsTable.Add(new TableContentRow(farm.Id, cellsData));
			}
        }

        /// <summary>
        /// Unhooks the old view before replacing it, so the discarded view can no longer call
        /// InitializeView.
        /// </summary>
        private void ReturnFromFarmDetailsView()
        {
            _farmsOverviewView.MyViewCreated -= InitializeView;
			_farmsOverviewView = null;

			//get the view
			_farmsOverviewView = (IFarmsOverviewView)_viewHelper.SwitchView(ViewDefinitions.FarmsOverview, false);
			_farmsOverviewView.MyViewCreated += InitializeView;
        }

        private void SetDefaultValues()
		{
            TableSortingMode currentSortingMode =_settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.FarmsOverview);
			if (currentSortingMode != null)
            {
				_currentSortingType = currentSortingMode;
            }else
            {
                _currentSortingType = new TableSortingMode(ViewDefinitions.FarmsOverview, 0, true);
            }

			_viewHelper.ProgressBarStart(Helper.R.GetString(Resource.String.MessagePreparingData));

            Thread dataThread = new Thread(() =>
            {
                // Headers and rows are rebuilt only when missing or empty, so returning from the
                // details view keeps the earlier lists.
                if (headerForFarmsTable == null || headerForFarmsTable.Count == 0) PrepareHeadersForFarmsTable();
                if (rowsForFarmsTable == null || rowsForFarmsTable.Count == 0) PrepareRowsForFarmsTable();

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();

                    _farmsOverviewView.ShowTableOfFarms(rowsForFarmsTable, headerForFarmsTable, _currentSortingType);
                    _farmsOverviewView.RestoreSelection(currentSelectedPosition);
                    _farmsOverviewView.FilterText = currentFilterText;                   
                });
            });

            dataThread.Start();
        }

        #region IPresenter

        public object GUI => _farmsOverviewView;

	    public void InitializeView()
	    {
	        _farmsOverviewView.onAttach(this);
            SetDefaultValues();		   
        }

      

        #endregion

        public void OnSaveSelection(int position)
        {
            this.currentSelectedPosition = position;
        }

        public void OnShowDetails(int farmId)
        {
            Farm farm = null;

            // An id of 0 or less skips the lookup, so only the filter text is saved and the view
            // does not change.
            if (farmId > 0)
            {
                farm = _farmRep.GetFarmWithId(farmId);
            }

            // Captured while the overview view is still referenced, because the field is cleared
            // just below.
            this.currentFilterText = _farmsOverviewView.FilterText;

			if (farm != null)
			{
				_farmsOverviewView = null;
				_farmDetailsView = null;
				_farmDetailsPresenter = null;

				//get the view
				_farmDetailsView = (IFarmDetailsView)_viewHelper.SwitchView(ViewDefinitions.FarmDetails, false);
                _farmDetailsPresenter = new FarmDetailsPresenter(_farmDetailsView, _viewHelper);
                // Must be set before the details view raises MyViewCreated, since the details
                // presenter's InitializeView reads it then.
                _farmDetailsPresenter.CurrentFarm = farm;

                // The handler creates a new overview view and hooks InitializeView to it, so the
                // cached table is shown again when that view is created.
                _farmDetailsPresenter.ReturnToListOfFarms += () => 
                {
					_farmsOverviewView = null;
					_farmDetailsView = null;
					_farmDetailsPresenter = null;

					//get the view
					_farmsOverviewView = (IFarmsOverviewView)_viewHelper.SwitchView(ViewDefinitions.FarmsOverview, false);
					_farmsOverviewView.MyViewCreated += InitializeView;
                };
			}
        }

        /// <summary>
        /// The mode is persisted and passed to ShowTableOfFarms on the next display.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }
    }
}
