/*
 * Shows an animal's earlier inseminations and proposes one new row with a lactation counter
 * between 1 and 9. InitializeView fills the header fields, then builds the table on a background
 * thread and hands it to the view through RunOnUiThread. The number picker calls
 * ResetTableWithExisitingLactationNumber, which fixes the counter and rebuilds the table. The
 * header and row lists and _possibleNewLactation are written by the worker thread and read in the
 * UI callback. Picking a recommended bull raises RaiseUseCopulationBull, and OnLactationSelected
 * reports the chosen counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;

namespace ZalnoRen.MVP.AnimalLactation
{
    public class AnimalLactationPresenter : IAnimalLactationPresenter
    {
        private IRepositoryProcess _processRep = new RepositoryProcessSqlite();
        private IRepositoryFarms _farmRep = new RepositoryFarmsSqlite();
        private RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private RepositoryInseminationsSqlite _inseminationsRep = new RepositoryInseminationsSqlite();

        private SettingsHelper _settingsHelper = new SettingsHelper();

        private IAnimalLactationView _animalLactationView;
        private bool _searching;
        /// <summary>
        /// Cleared when the picker opens and set again only after the rebuild finishes on the UI
        /// thread, so a second picker cannot open while a rebuild is pending.
        /// </summary>
        private bool _showNumberPickerDialog = true;

        private IViewHelper _viewHelper;
        private List<TableHeaderColumn> headerForInseminationsTable;
        private List<TableContentRow> rowsForInseminationsTable;
        /// <summary>
        /// The proposed row's five cells, in column order: counter, date, days since the last
        /// insemination, an empty bull cell and the current user's personal number.
        /// </summary>
        private List<string> _possibleNewLactation = null;
        private Animal _currentAnimal = null;
        /// <summary>
        /// A value of 0 means no counter has been chosen yet, and PrepareRowsForInseminationsTable
        /// works one out.
        /// </summary>
        private int _currentCounterForLactation = 0;
        /// <summary>
        /// The date of the proposed row and the reference point for the 120-day reset rule.
        /// </summary>
        private DateTime _currentInseminationProcess = DateTime.Now;
        /// <summary>
        /// Set by a counter chosen in the picker so that the next rebuild keeps that counter. It is
        /// cleared after every rebuild.
        /// </summary>
        private bool _inseminationValueChanged;

        private ILog _logger = LogManager.GetLogger(nameof(AnimalLactationPresenter));

        public event Action<int> LactationSelectedAction;
        public event Action LactationSelectionCanceled;
        public event Action<Bull, int> RaiseUseCopulationBull;

        public AnimalLactationPresenter(IAnimalLactationView view,
                                        IViewHelper viewManager,
                                        int currentLactationCounter,
                                        DateTime dateOfInseminationProcess)
        {
            _currentInseminationProcess = dateOfInseminationProcess;
            _animalLactationView = view;
            _viewHelper = viewManager;

            _animalLactationView.MyViewCreated += InitializeView;

            _currentCounterForLactation = currentLactationCounter;
        }

        public Animal CurrentAnimal
        {
            get { return _currentAnimal; }
            set { _currentAnimal = value; }
        }

        public int CurrentCounterForLacation
        {
            get { return _currentCounterForLactation; }
            set { _currentCounterForLactation = value; }
        }

        /// <summary>
        /// Five columns in the same order as the cells of each row. The widths and flags are passed
        /// to the view unchanged.
        /// </summary>
        private void PrepareHeadersForInseminationsTable()
        {
            headerForInseminationsTable = new List<TableHeaderColumn>();
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB), 5, typeof(string), TextAlign.RIGHT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate), 30, typeof(DateTime), TextAlign.LEFT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDiff), 15, typeof(string), TextAlign.RIGHT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull), 30, typeof(string), TextAlign.LEFT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldTech), 20, typeof(string), TextAlign.LEFT, false, 0));
        }

        /// <summary>
        /// Existing inseminations become rows in repository order, and the proposal is appended
        /// last with id 0. The counter is recalculated only when it is still 0 and the user has not
        /// picked one. The other two branches keep the current counter.
        /// </summary>
        private void PrepareRowsForInseminationsTable()
        {
            rowsForInseminationsTable = new List<TableContentRow>();

            List<Insemination> inseminationsForAnimal = _inseminationsRep.GetInseminationsWithEarNumber(_currentAnimal.EarNumber);

            if (!_inseminationValueChanged && _currentCounterForLactation == 0)
            {
                if (inseminationsForAnimal.Count == 0)
                {
                    // With no history, AddNextPossibleInseminationToList does not compute a
                    // counter, so 1 is set here first.
                    _currentCounterForLactation = 1;
                }
                AddNextPossibleInseminationToList(inseminationsForAnimal, true);
            }
            else if (!_inseminationValueChanged && _currentCounterForLactation > 0)
            {
                AddNextPossibleInseminationToList(inseminationsForAnimal, false);
            }
            else if (_inseminationValueChanged)
            {
                AddNextPossibleInseminationToList(inseminationsForAnimal, false);
            }
            _inseminationValueChanged = false;

            //bisherige Besamungen eintragen
            List<string> rowData = new List<string>();
            if (inseminationsForAnimal.Count > 0)
            {
                for (int i = 0; i < inseminationsForAnimal.Count; i++)
                {
                    rowData = null;
                    rowData = new List<string>();
                    rowData.Add(inseminationsForAnimal[i].Counter.ToString());
                    rowData.Add(inseminationsForAnimal[i].Date.ToString("d"));
                    if (i == 0)
                    {
                        rowData.Add("");
                    }
                    else
                    {
                        // The absolute day difference to the previous row keeps the value positive
                        // whatever the repository order. For example, entries 21 days apart show
                        // 21.
                        int diffBetweenLastTwoInseminations = Math.Abs((inseminationsForAnimal[i - 1].Date - inseminationsForAnimal[i].Date).Days);
                        string diffBetweenLastTwoInsemination = diffBetweenLastTwoInseminations > 0 ? diffBetweenLastTwoInseminations.ToString() : "0";
                        rowData.Add(diffBetweenLastTwoInsemination);
                    }

                    rowData.Add(inseminationsForAnimal[i].BullNumber);
                    rowData.Add(inseminationsForAnimal[i].TechnicianNumber);
                    // Existing rows carry the insemination's Id, which separates them from the
                    // proposed row's 0.
                    rowsForInseminationsTable.Add(new TableContentRow(inseminationsForAnimal[i].Id, rowData));
                }
            }
            //neu Besamungen eintragen
            rowsForInseminationsTable.Add(new TableContentRow(0, _possibleNewLactation));
        }

        /// <summary>
        /// The last insemination is the latest by date. When asked to recalculate, the counter
        /// resets to 1 if that date plus 120 days is on or before the process date; otherwise it
        /// becomes the last counter plus 1, capped at 9. For example, a last counter of 2 set 30
        /// days earlier gives 3, a counter of 9 stays 9, and a gap of 130 days gives 1.
        /// </summary>
        private void AddNextPossibleInseminationToList(List<Insemination> inseminations, bool changeCurrentLactationNumber)
        {
            _possibleNewLactation = null;
            _possibleNewLactation = new List<string>();
            User currentUser = _settingsHelper.GetCurrentUser();
            if (inseminations.Count > 0)
            {
                Insemination lastInsemination = inseminations.OrderBy(im => im.Date).LastOrDefault();
                if (changeCurrentLactationNumber)
                {
                    if (lastInsemination.Date.AddDays(120) <= _currentInseminationProcess)
                    {
                        _currentCounterForLactation = 1;
                    }
                    else
                    {
                        _currentCounterForLactation = lastInsemination.Counter + 1;
                        if (_currentCounterForLactation > 9)
                        {
                            _currentCounterForLactation = 9;
                        }
                    }
                }

                _possibleNewLactation.Add(_currentCounterForLactation.ToString());
                _possibleNewLactation.Add(_currentInseminationProcess.ToString("d"));
                // The days from the last insemination to the process date. This is not made
                // absolute, unlike the differences between existing rows.
                _possibleNewLactation.Add((_currentInseminationProcess - lastInsemination.Date).Days.ToString());
                _possibleNewLactation.Add("");
                _possibleNewLactation.Add(currentUser.PersonalNumber);
            }
            else
            {
                _possibleNewLactation.Add(_currentCounterForLactation.ToString());
                _possibleNewLactation.Add(_currentInseminationProcess.ToString("d"));
                _possibleNewLactation.Add("");
                _possibleNewLactation.Add("");
                _possibleNewLactation.Add(currentUser.PersonalNumber);
            }
        }

        private void SetDefaultValues()
        {
            if (_currentAnimal != null)
            {
                // The label combines the name, the country code value, a literal "00" and the
                // ten-position ear number.
                _animalLactationView.Animal = _currentAnimal.Name + " (" + _currentAnimal.CountryCode.Value + "00 " + _currentAnimal.TenPositionsEarNumber + ")";

                _animalLactationView.AnimalBarnNumber = _currentAnimal.BarnNumber.Length > 0 ? _currentAnimal.BarnNumber : "";
                // Both null and DateTime.MinValue are shown as an empty birthdate.
                _animalLactationView.AnimalBirthdate = (_currentAnimal.DateOfBirth == null || _currentAnimal.DateOfBirth == DateTime.MinValue) ? "" : _currentAnimal.DateOfBirth.Value.ToString("d");
                var fatherData = "";
                // Non-empty parts are joined in the order name, BIC, number, with ", " before the
                // BIC and the number.
                if (!_currentAnimal.NameOfFather.Equals(string.Empty)) { fatherData += _currentAnimal.NameOfFather; }
                if (!_currentAnimal.BicNumberOfFather.Equals(string.Empty)) { fatherData = fatherData + ", " + _currentAnimal.BicNumberOfFather; }
                if (!_currentAnimal.NumberOfFather.Equals(string.Empty)) { fatherData = fatherData + ", " + _currentAnimal.NumberOfFather; }
                _animalLactationView.AnimalFather = fatherData;

                // The progress bar starts on the calling thread and is stopped only inside the UI
                // callback. The repository reads run off the UI thread, and the view is touched
                // only through RunOnUiThread.
                _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
                new Thread(() =>
                {
                    PrepareHeadersForInseminationsTable();
                    PrepareRowsForInseminationsTable();

                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                        _animalLactationView.ShowTableOfInseminations(rowsForInseminationsTable, headerForInseminationsTable, null);
                    });
                }).Start();
            }
            else
            {
                // Without an animal, nothing is built or shown apart from this log entry.
                _logger.InfoFormat("LactationPresenter missing selected animal!");
            }
        }

        #region IMVP Stuff

        public object GUI { get { return _animalLactationView; } }

        #endregion IMVP Stuff

        public void InitializeView()
        {
            SetDefaultValues();
            _animalLactationView.onAttach(this);
        }

        /// <summary>
        /// Each recommended bull number becomes one row. Numbers with no known bull get empty
        /// cells, and known bulls get their name and summed free and prepaid stock amounts. Rows
        /// are indexed 0, 1, 2 and so on in list order, so the selection handler can index rows
        /// directly with the value it receives.
        /// </summary>
        public void OnShowRecommendedCopulation()
        {
            var settingsHelper = new SettingsHelper();
            if (_currentAnimal != null && _currentAnimal.RecommendedCopulation != null && _currentAnimal.RecommendedCopulation.Count > 0)
            {
                List<TableHeaderColumn> headerForCopulation = new List<TableHeaderColumn>();
                headerForCopulation.Add(new TableHeaderColumn("Nummer", 36, typeof(string), TextAlign.LEFT, true, 0));
                headerForCopulation.Add(new TableHeaderColumn("Name", 40, typeof(string), TextAlign.LEFT, false, 0));
                headerForCopulation.Add(new TableHeaderColumn("frei", 12, typeof(string), TextAlign.LEFT, false, 0));
                headerForCopulation.Add(new TableHeaderColumn("vorb", 12, typeof(string), TextAlign.LEFT, false, 0));

                var tmpIndex = 0;
                List<TableContentRow> rows = new List<TableContentRow>();
                foreach (string bullNumber in _currentAnimal.RecommendedCopulation)
                {
                    Bull bull = _bullsRep.GetBullWithNumber(bullNumber);
                    if (bull == null)
                    {
                        rows.Add(new TableContentRow(tmpIndex++, new List<string> { bullNumber, "", "", "" }));
                    }
                    else
                    {
                        Process process = null;
                        // The running process and its farm are looked up again for each known
                        // bull, because the prepaid amounts depend on the current farm and the
                        // user's role.
                        _processRep.GetRunningProcess(out process);
                        Farm currentFarm = _farmRep.GetFarmWithFarmNumber(process.FarmNumber);
                        string freeBullStocksCount = _bullStocksRep.GetFreeBullStocksForCurrentBull(bull).Sum(v => v.Amount).ToString();
                        string prePaidBullStocksCount = _bullStocksRep.GetPrepaidAnyBullStocksForCurrentBullAndFarm(bull, currentFarm, settingsHelper.GetRoleForCurrentUserSession()).Sum(v => v.Amount).ToString();

                        //Prüfen ob ist user ist Praktizierder Tierarzt, in dem Fall die verfügbare Bullenbestandsanzahl nicht darstelle
                        if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
                        {
                            var tmpResultFreeBullStocks = freeBullStocksCount == "0" ? "" : " - ";
                            var tmpResultPrepaidBullStocks = prePaidBullStocksCount == "0" ? "" : " - ";
                            rows.Add(new TableContentRow(tmpIndex++, new List<string> { bullNumber, bull.Name, tmpResultFreeBullStocks, tmpResultPrepaidBullStocks }));
                        }
                        else
                        {
                            rows.Add(new TableContentRow(tmpIndex++, new List<string> { bullNumber, bull.Name, freeBullStocksCount, prePaidBullStocksCount }));
                        }
                    }
                }

                _viewHelper.ShowDialogRecommendedCopulation(headerForCopulation, rows).RaiseSelectedRow += ((selectedBullIndex) =>
                {
                    // The bull is looked up again by the number in the first cell. When no bull
                    // matches, no event is raised.
                    var numberOfSelectedBull = rows[selectedBullIndex].CellsData[0];
                    Bull bull = _bullsRep.GetBullWithNumber(numberOfSelectedBull);
                    if (bull != null)
                        RaiseUseCopulationBull?.Invoke(bull, _currentCounterForLactation);
                });
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExclamation), R.GetString(Resource.String.MessageNoCopulationData));
            }
        }

        public void OnShowCounterSelection()
        {
            if (_showNumberPickerDialog)
            {
                _showNumberPickerDialog = false;
                // The picker starts at the current counter and allows 1 to 9. The second callback
                // passes the unchanged counter, so either callback leads to a rebuild, and that
                // rebuild is what lets the picker open again.
                _viewHelper.ShowDialogWithNumberPicker(_currentCounterForLactation, R.GetString(Resource.String.HeaderLactationCounter), ResetTableWithExisitingLactationNumber, () => ResetTableWithExisitingLactationNumber(_currentCounterForLactation), 1, 9);
            }
        }

        /// <summary>
        /// Setting the flag makes the rebuild keep this value instead of recalculating it from the
        /// insemination history.
        /// </summary>
        public void ResetTableWithExisitingLactationNumber(int value)
        {
            _currentCounterForLactation = value;
            _inseminationValueChanged = true;

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            new Thread(() =>
            {
                PrepareHeadersForInseminationsTable();
                PrepareRowsForInseminationsTable();

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    _animalLactationView.ShowTableOfInseminations(rowsForInseminationsTable, headerForInseminationsTable, null);

                    _showNumberPickerDialog = true;
                });
            }).Start();
        }

        public void CancelSelection()
        {
            if (LactationSelectionCanceled != null)
                LactationSelectionCanceled();
        }

        /// <summary>
        /// Nothing is raised while the counter is still 0, that is, before the first table build
        /// has chosen one.
        /// </summary>
        public void OnLactationSelected()
        {
            if (_currentCounterForLactation > 0 && LactationSelectedAction != null)
                LactationSelectedAction(_currentCounterForLactation);
        }
    }
}
