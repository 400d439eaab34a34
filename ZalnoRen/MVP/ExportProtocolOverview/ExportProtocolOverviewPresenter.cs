/*
 * Shows stored export protocols as a one-column table of timestamps and opens a detail dialog for
 * a chosen row. The view's MyViewCreated event runs InitializeView, which attaches the presenter.
 * SetDefaultValues then loads the saved sort mode, builds the headers and rows, and hands them to
 * the view. Each row carries its protocol's Id, which OnShowDetails uses to reload that protocol
 * from the repository. Sort changes are persisted through the settings helper, and
 * OnReturnBackToDatatransfer raises ReturnToDataTransfer for any subscriber.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.ExportProtocolOverview
{
    public class ExportProtocolOverviewPresenter : IExportProtocolOverviewPresenter, IPresenter
    {
        private RepositoryExportProtocolSqlite _exportProtocolRepo = new RepositoryExportProtocolSqlite();
        private SettingsHelper _settingsHelper = new SettingsHelper();

        private IViewHelper _viewHelper;
        private IExportProtocolOverviewView _exportProtocolOverviewView;
        private List<ExportProtocol> _listOfExisitingExportProtocols;
        private ExportProtocol _selectedExportProtocol;

        private List<TableHeaderColumn> _headerForExportProtocolTable;
        private List<TableContentRow> _rowsForExportProtocolTable;
        /// <summary>
        /// Set by SetDefaultValues before the headers are built, and replaced whenever the view
        /// reports a new sort mode.
        /// </summary>
        private TableSortingMode _currentSortingType;

        public event Action ReturnToDataTransfer;

        public ExportProtocolOverviewPresenter(IExportProtocolOverviewView exportProtocolOverviewView, IViewHelper viewHelper)
        {
            _exportProtocolOverviewView = exportProtocolOverviewView;
            _viewHelper = viewHelper;

            _exportProtocolOverviewView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Fetches the protocol again by Id rather than from the loaded list, and formats its
        /// timestamp the same way as the table rows.
        /// </summary>
        public void OnShowDetails(int selectedExportProtocolId)
        {
            _selectedExportProtocol = _exportProtocolRepo.GetExportProtocolWithId(selectedExportProtocolId);
            _viewHelper.ShowDialogExport(
                _selectedExportProtocol.TimeStamp.ToString("dd.MM.yyyy HH:mm"),
                _selectedExportProtocol.AmountOfInseminations.ToString(),
                _selectedExportProtocol.AmountOfServices.ToString(),
                _selectedExportProtocol.AmountOfMovements.ToString(),
                _selectedExportProtocol.PersonalNumberOfTechnician,
                _selectedExportProtocol.SmallestDataset,
                _selectedExportProtocol.BiggestDataset);
        }
        /// <summary>
        /// Only stores and saves the new mode; the table is not rebuilt here.
        /// </summary>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;

            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        public void OnReturnBackToDatatransfer()
        {
            // The event is raised only if something has subscribed; otherwise the call does
            // nothing.
            if (ReturnToDataTransfer != null)
            {
                ReturnToDataTransfer();
            }
        }
        #region Private-Function

        /// <summary>
        /// Creates the header-column for the given Table everytime new because language can be switched at runtime.
        /// SortingType was loaded at InitializeView().
        /// </summary>
        private void PrepareHeadersForFarmsTable()
        {
            _headerForExportProtocolTable = new List<TableHeaderColumn>();
            _headerForExportProtocolTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate), 50, typeof(DateTime), Domain.Enums.TextAlign.LEFT, true, 0));

            // Only column 0 exists, so a saved mode that points at any other column leaves the
            // header unmarked.
            if (_currentSortingType != null && _headerForExportProtocolTable.Count > _currentSortingType.NumberOfColumn)
            {
                _headerForExportProtocolTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                _headerForExportProtocolTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
        }

        /// <summary>
        /// Creates all rows for the given Table.
        /// </summary>
        private void PrepareRowsForFarmsTable()
        {
            _rowsForExportProtocolTable = null;
            _rowsForExportProtocolTable = new List<TableContentRow>();
            List<string> currentRow = new List<string>();

            // Protocols are reloaded from the repository on every build, and an empty result
            // leaves an empty row list rather than null.
            _listOfExisitingExportProtocols = _exportProtocolRepo.GetAllExportProtocols();

            if (_listOfExisitingExportProtocols.Count > 0)
            {
                foreach (ExportProtocol currentExportProtocol in _listOfExisitingExportProtocols)
                {
                    currentRow = null;
                    currentRow = new List<string>();
                    currentRow.Add(currentExportProtocol.TimeStamp.ToString("dd.MM.yyyy HH:mm"));


                    // The row id is the protocol Id, the value OnShowDetails expects as
                    // selectedExportProtocolId.
                    _rowsForExportProtocolTable.Add(new TableContentRow(currentExportProtocol.Id, currentRow));
                }
            }
        }

        private void SetDefaultValues()
        {
            // When this view has no saved mode, sorting falls back to column 0, ascending.
            TableSortingMode sortingModeFromSettings = _settingsHelper.GetListSortingTypeForViewDefinition(Domain.Enums.ViewDefinitions.ExportProtocolOverview);
            if (sortingModeFromSettings != null)
            {
                _currentSortingType = sortingModeFromSettings;
            }
            else
            {
                _currentSortingType = new TableSortingMode(Domain.Enums.ViewDefinitions.ExportProtocolOverview, 0, true);
            }

            // Headers must be built after the sort mode is chosen, because they mark the sorted
            // column from it.
            PrepareHeadersForFarmsTable();
            PrepareRowsForFarmsTable();
            _exportProtocolOverviewView.ShowTableOfExportProtocols(_rowsForExportProtocolTable, _headerForExportProtocolTable, _currentSortingType);
        }

        public void InitializeView()
        {
            _exportProtocolOverviewView.onAttach(this);
            SetDefaultValues();
        }
        #endregion

        public object GUI
        {
            get { return _exportProtocolOverviewView; }
        }
    }
}
