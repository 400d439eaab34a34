/*
 * Shows a table of animals for the farm of the running process and lets the user mark each animal
 * in one of two mutually exclusive checkbox columns; saving writes one service record per marked
 * animal. Setup starts when the view raises MyViewCreated: InitializeView attaches the view, and
 * SetDefaultValues loads the sort mode and the running process, re-applies the stored date range
 * and builds the table on a background thread. Each date change runs OnSetFilter, which checks the
 * range and reloads animals from the insemination repository. rowsForAnimalsTable is shared state:
 * OnAnimalTUChanged edits its checkbox cells and OnSave reads them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

namespace ZalnoRen.MVP.AnimalsInspection
{
    public class AnimalsInspectionPresenter : IAnimalsInspectionPresenter
    {
        private readonly RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
        private readonly RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite();
        private readonly RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private readonly RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        private readonly RepositoryServicesSqlite _serviceRepo = new RepositoryServicesSqlite();
        private readonly RepositoryInseminationsSqlite _inseminationRepo = new RepositoryInseminationsSqlite();
        private readonly SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// -1 means no row has been saved yet; the value is handed to RestoreSelection on every
        /// redraw.
        /// </summary>
        private int _currentSelectedPosition = -1;

        private IAnimalsInspectionView _animalsInspectionView;

        /// <summary>
        /// Refreshed from DataEntryHelper for every service saved, so it holds the dataset of the
        /// most recent save attempt.
        /// </summary>
        private string _currentDataset = "";
        private DateTime _currentDate = DateTime.MinValue;
        private TableSortingMode _currentSortingType;
        private MvpInterfaces.IViewHelper _viewHelper;
        private Farm _currentFarm;
        /// <summary>
        /// Both bounds are nullable, and OnSetFilter only validates and queries when both are set.
        /// </summary>
        private DateTime? _currentDateMax;
        private DateTime? _currentDateMin;
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger("AnimalsInspectionPresenter");
        public User CurrentRepresentative { get; set; }
        public Codeset CurrentRepresentativeType { get; set; }

        /// <summary>
        /// Cell indexes in each row match these columns: 0 name, 1 barn number, 2 country code, 3
        /// five-position ear number, 4 and 5 checkbox flags "0"/"1", 6 full ear number (the hidden
        /// width-0 column).
        /// </summary>
        private List<TableHeaderColumn> headerForAnimalsTable;
        private List<TableContentRow> rowsForAnimalsTable;
        private Process _currentActiveProcess;
        private List<Animal> _listOfAnimals;

        /// <summary>
        /// Setup waits for MyViewCreated so the view exists before data is pushed to it. The farm
        /// passed in is replaced as soon as the running process is resolved.
        /// </summary>
        public AnimalsInspectionPresenter(IAnimalsInspectionView view, MvpInterfaces.IViewHelper viewManager, Farm farm)
        {
            this._animalsInspectionView = view;
            this._viewHelper = viewManager;
            this._currentFarm = farm;
            _animalsInspectionView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Raised by OnCancel, which OnSave also calls after every marked row saved successfully.
        /// </summary>
        public event Action SelectionCancel;

        private void SetDefaultValues()
        {
            // Uses the sort mode stored for this view; when none is stored, a new default mode for
            // the view is created instead.
            TableSortingMode sortingMode = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.AnimalsInspection);
            if(sortingMode != null)
            {
                _currentSortingType = sortingMode;
            }
            else
            {
                _currentSortingType = new TableSortingMode(ViewDefinitions.AnimalsInspection, 0, true);
            }

            // If no running process can be found, an error dialog is shown and the method returns
            // before any table is built.
            if(_currentActiveProcess == null)
            {
                if(_processRep.GetRunningProcess(out _currentActiveProcess))
                {
                    _currentDate = _currentActiveProcess.Date;
                    _currentFarm = _farmRep.GetFarmWithFarmNumber(_currentActiveProcess.FarmNumber);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                    return;
                }
            }
            else
            {
                _currentDate = _currentActiveProcess.Date;
                _currentFarm = _farmRep.GetFarmWithFarmNumber(_currentActiveProcess.FarmNumber);
            }
            // Re-applying the stored dates runs OnSetFilter twice. On first start both are null,
            // so no query runs, _listOfAnimals stays null and the table starts empty.
            this.OnDateMinSelected(_currentDateMin);
            this.OnDateMaxSelected(_currentDateMax);

            // The header and row lists are built off the UI thread, then the view is updated on
            // the UI thread, where the progress bar started here is also stopped.
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            Thread t = new Thread(() =>
            {
                PrepareHeadersForAnimalsTable();
                PrepareRowsForAnimalsTable();

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    _animalsInspectionView.ShowTableOfAnimals(rowsForAnimalsTable, headerForAnimalsTable, _currentSortingType);
                    _animalsInspectionView.RestoreSelection(_currentSelectedPosition);
                    _animalsInspectionView.AnimalCount = rowsForAnimalsTable.Count.ToString();
                    // The farm label joins number and name with a space, using the farm looked up
                    // from the process's farm number.
                    _animalsInspectionView.Farm = _currentFarm.Number + " " + _currentFarm.Name;
                });
            });
            t.Start();
        }

        private void PrepareHeadersForAnimalsTable()
        {
            // Seven columns; the two checkbox columns are not sortable and the last column has
            // width 0 so it only carries the full ear number for saving.
            headerForAnimalsTable = new List<TableHeaderColumn>()
            {
                new TableHeaderColumn(R.GetString(Resource.String.FieldName), 24, typeof(string), TextAlign.LEFT, true, 0),
                new TableHeaderColumn(R.GetString(Resource.String.FieldBarnNumber), 26, typeof(int), TextAlign.LEFT, true, 0),
                new TableHeaderColumn("", 6, typeof(string), TextAlign.LEFT, false, 0),
                new TableHeaderColumn(R.GetString(Resource.String.FieldEarNumber), 18, typeof(int), TextAlign.LEFT, true, 0),
                new TableHeaderColumn("tr.", 13, typeof(int), TextAlign.LEFT, false, 0),
                new TableHeaderColumn("n.tr.", 13, typeof(int), TextAlign.LEFT, false, 0),
                new TableHeaderColumn("earNumber", 0, typeof(string), TextAlign.LEFT, false, 0)
            };
            // The sort marker is applied only when the stored column index exists; for example
            // index 7 with 7 columns is skipped and no column is marked.
            if (_currentSortingType != null && headerForAnimalsTable.Count > _currentSortingType.NumberOfColumn)
            {
                headerForAnimalsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForAnimalsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
            // Columns 4 and 5 render as checkboxes, and their "0"/"1" cell values are what
            // OnAnimalTUChanged toggles and OnSave reads.
            headerForAnimalsTable[4].IsCheckBoxColumn = true;
            headerForAnimalsTable[5].IsCheckBoxColumn = true;
        }

        private void PrepareRowsForAnimalsTable()
        {
            // A null or empty animal list gives an empty row list, which clears the table when it
            // is shown.
            rowsForAnimalsTable = new List<TableContentRow>();
            if (_listOfAnimals != null && _listOfAnimals.Count > 0)
            {
                List<string> cellsData = new List<string>();
                foreach (Animal animal in _listOfAnimals)
                {
                    // A new list per animal keeps each row from sharing the same cells list.
                    cellsData = null;
                    cellsData = new List<string>();
                    cellsData.Add(animal.Name);
                    cellsData.Add(animal.BarnNumber);
                    cellsData.Add(animal.CountryCode.Value);
                    cellsData.Add(animal.FivePositionsEarNumber);
                    // Both checkbox cells start as "0", so every animal is unmarked after each
                    // reload.
                    cellsData.Add("0");
                    cellsData.Add("0");
                    cellsData.Add(animal.EarNumber);
                    // Rows are keyed by the animal Id, while saving uses the ear number in cell 6.
                    rowsForAnimalsTable.Add(new TableContentRow(animal.Id, cellsData));
                }
            }
        }

        private void OnSetFilter()
        {
            // showWarning blocks the query after an inverted range; filterDates is set only for a
            // valid range, so nothing is queried unless both dates are set.
            bool showWarning = false;
            bool filterDates = false;
            if(_currentDateMin != null && _currentDateMax != null)
            {
                // A future start date is reset to now in both the presenter and the view, and the
                // method returns without querying; a future end date is handled the same way.
                if(_currentDateMin > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Startdatum darf nicht in der Zukunft liegen.");
                    _currentDateMin = DateTime.Now;
                    _animalsInspectionView.DateMin = DateTime.Now;
                    showWarning = true;
                    return;
                }
                else if(_currentDateMax > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht in der Zukunft liegen.");
                    _currentDateMax = DateTime.Now;
                    _animalsInspectionView.DateMax = DateTime.Now;
                    showWarning = true;
                    return;
                }
                else if (_currentDateMin <= _currentDateMax)
                {
                    filterDates = true;
                }
                else
                {
                    // Example: start on the 10th and end on the 5th shows this warning and leaves
                    // the current table unchanged, because no query or redraw follows.
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht vor dem Startdatum liegen.");
                    showWarning = true;
                }
            }

            if(_currentActiveProcess != null)
            {
                if (!showWarning && filterDates)
                {
                    // Asks the insemination repository for the farm's animals in the date span for
                    // the running process number.
                    List<Animal> foundAnimals = _inseminationRepo.GetAnimalsForTU(_currentFarm, _currentDateMin, _currentDateMax, _currentActiveProcess.ProcessNumber);
                    if(foundAnimals != null && foundAnimals.Count > 0)
                    {
                        _listOfAnimals = foundAnimals;
                        PrepareRowsForAnimalsTable();
                        ResetTable();
                    }
                    else
                    {
                        // An empty result replaces the list with an empty one, so the old rows are
                        // cleared before the warning is shown.
                        _listOfAnimals = new List<Animal>();
                        PrepareRowsForAnimalsTable();
                        ResetTable();
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageNoAnimalsWithInseminationForDateSpan));
                    }
                }
            }
            else
            {
                // Without a running process, filtering shows an error instead of querying.
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                return;
            }
        }


        #region IContainerView implementation

        public object GUI
        {
            get { return _animalsInspectionView; }
        }

        public void InitializeView()
        {
            // The view gets the presenter before SetDefaultValues starts pushing data to it.
            _animalsInspectionView.onAttach(this);
            SetDefaultValues();
        }

        #endregion

        #region IAnimalsInspectionPresenter implementation

        public void OnSaveSelection(int position)
        {
            // Only stored here; it takes effect on the next redraw through RestoreSelection.
            _currentSelectedPosition = position;
        }

        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            // Persisting the mode lets the next SetDefaultValues restore the same sort column and
            // direction.
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        public void OnSave()
        {
            bool isSaved = true;
            bool everythingSaved = true;
            // Column 4 set to "1" saves a service with the positive flag, otherwise column 5 set
            // to "1" saves one with the negative flag; rows with neither are not saved. A failed
            // row does not stop the loop, so the remaining rows are still attempted.
            foreach (TableContentRow row in rowsForAnimalsTable)
            {
                if (row.CellsData[4].Equals("1"))
                {
                    isSaved = SaveServiceForAnimalWithEarNumber(row.CellsData[6], true);
                }
                else if (row.CellsData[5].Equals("1"))
                {
                    isSaved = SaveServiceForAnimalWithEarNumber(row.CellsData[6], false);
                }

                if(isSaved == false)
                {
                    everythingSaved = false;
                }
            }

            // The view is closed only when no save returned false; otherwise it stays open with
            // the marks intact.
            if(everythingSaved)
            {
                OnCancel();
            }
        }

        /// <summary>
        /// Picks the service type codeset from the flag, makes sure a running process and its farm
        /// are known, then validates and stores one new service for the given ear number, returning
        /// whether the repository accepted it.
        /// </summary>
        private bool SaveServiceForAnimalWithEarNumber(string earNumber, bool inspectionOfAnimalPositiv)
        {
            bool isSaved = false;
            Codeset tuTypeCodeset = null;
            if (inspectionOfAnimalPositiv)
            {
                tuTypeCodeset = _codesetRep.GetCodesetWithName("KZ_DL_TUTRAGEND");
            }
            else
            {
                tuTypeCodeset = _codesetRep.GetCodesetWithName("KZ_DL_TUNICHTTRAGEND");
            }

            // Same resolution as in SetDefaultValues: the process is looked up once if missing,
            // and date and farm are always refreshed from it.
            if (_currentActiveProcess == null)
            {
                if (_processRep.GetRunningProcess(out _currentActiveProcess))
                {
                    _currentDate = _currentActiveProcess.Date;
                    _currentFarm = _farmRep.GetFarmWithFarmNumber(_currentActiveProcess.FarmNumber);
                }
                else
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                    return false;
                }
            }
            else
            {
                _currentDate = _currentActiveProcess.Date;
                _currentFarm = _farmRep.GetFarmWithFarmNumber(_currentActiveProcess.FarmNumber);
            }
            // Every new service is created with the status codeset named after
            // KZ_STATUSBEWSATZ_NEU_UNBEKANNT.
            Codeset datasetStatus = _codesetRep.GetCodesetWithName(DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_NEU_UNBEKANNT.ToString());
            Service newService = null;
            User currentUser = _settingsHelper.GetCurrentUser();

            // The dataset is read fresh for each service, and after a successful save its sequence
            // number is updated through SettingsHelper.
            _currentDataset = DataEntryHelper.GetCurrentDataset();
            _logger.InfoFormat("AnimalsInspectionPresenter: New Dataset string:" + _currentDataset + " Dataset in =" + _currentDataset);

            // Checks run in this order and the first failure shows its own warning and returns
            // false: process or farm, current user, service type codeset, then an empty ear
            // number.
            if (_currentActiveProcess == null || _currentFarm == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageActiveProcessMissing));
                return false;
            }
            else if (currentUser == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));
                return false;
            }
            else if (tuTypeCodeset == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageServiceMissing));
                return false;
            }
            else if (earNumber == string.Empty)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.ErrorMessageAnimalMissing));
                return false;
            }
            else
            {
                // The service carries the process number, dataset, process date, user's personal
                // number, farm number and payment method, the chosen type codeset and the creation
                // time.
                newService = new Service(_currentActiveProcess.ProcessNumber, _currentDataset, _currentDate, currentUser.PersonalNumber, _currentFarm.Number, earNumber, null, tuTypeCodeset, null, 0, null, datasetStatus, decimal.Zero, _currentFarm.PaymentMethod, DateTime.Now, 0, false);
                // With no representative set, an empty string is stored rather than null.
                newService.Representative = (CurrentRepresentative != null) ? CurrentRepresentative.PersonalNumber : "";
                newService.RepresentationType = CurrentRepresentativeType;
                if (_serviceRepo.SaveNewService(newService))
                {
                    isSaved = true;
                    _settingsHelper.UpdateSequenceNumberOfBaseServices(_currentDataset);
                    _logger.InfoFormat("Update dataset after saving service, save Dataset= " + _currentDataset);

                    _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageSaveServiceSuccess));
                }
                else
                {
                    // The failure toast is prefixed with the ear number in brackets, so the user
                    // can tell which animal failed.
                    _viewHelper.ShowToastMessage("[" + earNumber + "]" + R.GetString(Resource.String.ErrorMessageCantSaveService));
                    isSaved = false;
                }
            }

            return isSaved;
        }

        public void OnCancel()
        {
            // The null check keeps cancelling from failing when no handler is attached.
            if (SelectionCancel != null)
            {
                SelectionCancel();
            }
        }

        public void OnDateMaxSelected(DateTime? date)
        {
            // The date is stored, mirrored to the view, and the filter is re-run at once.
            _currentDateMax = date;
            _animalsInspectionView.DateMax = date;
            OnSetFilter();
        }

        public void OnDateMinSelected(DateTime? date)
        {
            // Same as the end date: store, mirror to the view, re-filter.
            _currentDateMin = date;
            _animalsInspectionView.DateMin = date;
            OnSetFilter();
        }

        /// <summary>
        /// Toggles one of the two checkbox cells of a row and always clears the other, so at most
        /// one is "1". Example: clicking column 4 while it is "0" gives column 4 "1" and column 5
        /// "0"; clicking it again gives both "0". Other column numbers, and cell values other than
        /// "0" or "1", change nothing. Only the row data changes; the table is not redrawn here.
        /// </summary>
        public void OnAnimalTUChanged(int positionInListOfRows, int headerNumber)
        {
            string cellValue = rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber];
            if (headerNumber == 4)
            {
                if (cellValue.Equals("1"))
                {
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber] = "0";
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber + 1] = "0";
                }
                else if (cellValue.Equals("0"))
                {
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber] = "1";
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber + 1] = "0";
                }
            }
            else if (headerNumber == 5)
            {
                if (cellValue.Equals("1"))
                {
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber] = "0";
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber - 1] = "0";
                }
                else if (cellValue.Equals("0"))
                {
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber] = "1";
                    rowsForAnimalsTable[positionInListOfRows].CellsData[headerNumber - 1] = "0";
                }
            }
        }

        /// <summary>
        /// Redraws the table from the current header and row lists without rebuilding headers or
        /// updating the farm label. The thread only posts the update to the UI thread, where the
        /// progress bar is stopped.
        /// </summary>
        private void ResetTable()
        {
            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            Thread t = new Thread(() =>
            {
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    _animalsInspectionView.ShowTableOfAnimals(rowsForAnimalsTable, headerForAnimalsTable, _currentSortingType);
                    _animalsInspectionView.RestoreSelection(_currentSelectedPosition);
                    // The count shown is the number of rows, which is 0 after an empty filter
                    // result.
                    _animalsInspectionView.AnimalCount = rowsForAnimalsTable.Count.ToString();
                });
            });
            t.Start();
        }

        #endregion
    }
}
