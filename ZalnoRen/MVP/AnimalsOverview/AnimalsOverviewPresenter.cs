/*
 * Runs a screen that shows a chosen farm, one animal of that farm and the animal's insemination
 * history, and can open a dialog of recommended bulls with their stock counts. The constructor
 * only subscribes InitializeView to the view's MyViewCreated event, and the screen is filled from
 * presenter state once the view reports that it exists. Choosing a farm or an animal first
 * detaches and drops the view, then switches to a selection screen. On a pick, a new overview view
 * is created, and its creation callback applies the chosen id before initializing. _currentFarm,
 * _currentAnimal, _currentRegionNumber and _currentSortingType live in the presenter, so they
 * carry over every view switch.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Export;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace ZalnoRen.MVP.AnimalsOverview
{
    public class AnimalsOverviewPresenter : IAnimalsOverviewPresenter, IPresenter
    {
        #region AttrImpVars
        /// <summary>
        /// Null while a selection screen is shown and replaced by a new instance on return, which
        /// is why several handlers check it for null first.
        /// </summary>
        private IAnimalsOverviewView _animalsOverviewView;

        private RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();

        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();

        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();

        /// <summary>
        /// Set only from a repository lookup in SetSelectedAnimalToCurrent; cleared by
        /// OnResetView(0) and by SetDefaultValues when the id is no longer found.
        /// </summary>
        private Animal _currentAnimal;

        private Farm _currentFarm;

        /// <summary>
        /// Starts empty so the first SetDefaultValues loads the region from settings; while it
        /// stays empty, every initialization asks settings again.
        /// </summary>
        private string _currentRegionNumber = "";

        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();

        private List<TableHeaderColumn> headerForInseminationsTable;

        private RepositoryInseminationsSqlite _inseminationsRep = new RepositoryInseminationsSqlite();

        private SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// Set in SetDefaultValues. In the animal-selection callback SetSelectedAnimalToCurrent
        /// runs before InitializeView, so the headers built there use the value from the preceding
        /// initialization.
        /// </summary>
        private TableSortingMode _currentSortingType;

        /// <summary>
        /// Guard so SearchFarmByNumberAndRegion does not run again while a search is still in
        /// progress.
        /// </summary>
        private bool _searching;

        private IViewHelper _viewHelper;

        private List<TableContentRow> rowsForInseminationsTable;
        private Thread currentThread;
        /// <summary>
        /// Read once in the constructor and passed to the prepaid stock lookup in
        /// OnShowRecommendedCopulation.
        /// </summary>
        private UserRole _userRole;
        #endregion

        #region Constructor
        /// <summary>
        /// The view cannot be filled yet; all setup waits for MyViewCreated, which calls
        /// InitializeView.
        /// </summary>
        public AnimalsOverviewPresenter(IAnimalsOverviewView view, IViewHelper viewManager)
        {
            _animalsOverviewView = view;
            _viewHelper = viewManager;
            _userRole = _settingsHelper.GetRoleForCurrentUserSession();
            _animalsOverviewView.MyViewCreated += InitializeView;
        }
        #endregion

        #region Setup methods
        /// <summary>
        /// The five columns must stay in the same order as the five cells built per row in
        /// PrepareRowsForInseminationsTable.
        /// </summary>
        private void PrepareHeadersForInseminationsTable()
        {
            headerForInseminationsTable = new List<TableHeaderColumn>();
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldB),
                5, typeof(string), TextAlign.RIGHT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDate),
                30, typeof(DateTime), TextAlign.LEFT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldDiff),
                15, typeof(string), TextAlign.RIGHT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull),
                30, typeof(string), TextAlign.LEFT, false, 0));
            headerForInseminationsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldTech),
                20, typeof(string), TextAlign.LEFT, false, 0));

            // Marks the saved sort column only when its index falls inside the header list; with
            // the default mode (column 1, ascending) the date column is marked ascending.
            if (_currentSortingType != null && headerForInseminationsTable.Count > _currentSortingType.NumberOfColumn)
            {
                headerForInseminationsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                headerForInseminationsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
            }
        }

        /// <summary>
        /// Needs a non-null _currentAnimal, since it reads its ear number. Builds one row per
        /// insemination in the order the repository returns them.
        /// </summary>
        private void PrepareRowsForInseminationsTable()
        {

            rowsForInseminationsTable = new List<TableContentRow>();

            List<Insemination> inseminations = _inseminationsRep.GetInseminationsWithEarNumber(_currentAnimal.EarNumber);

            List<string> tempRow = new List<string>();

            for (int i = 0; i < inseminations.Count; i++)
            {
                tempRow = null;
                tempRow = new List<string>();
                tempRow.Add(inseminations[i].Counter.ToString());
                tempRow.Add(inseminations[i].Date.ToString("d"));
                // The first entry has no predecessor, so its difference cell is left empty.
                if (i == 0)
                {
                    tempRow.Add("");
                }
                else
                {

                    // TimeSpan.Days drops partial days and Abs makes the order irrelevant, e.g. 24
                    // Mar 08:00 and 3 Mar 20:00 are 20 days 12 hours apart and give 20.
                    int dateDifference = Math.Abs((inseminations[i - 1].Date - inseminations[i].Date).Days);

                    string diff = dateDifference > 0 ? dateDifference.ToString() : "0";
                    tempRow.Add(diff);
                }

                tempRow.Add(inseminations[i].BullNumber);
                tempRow.Add(inseminations[i].TechnicianNumber);

                // The row key is the insemination's database id, not its position in the list.
                rowsForInseminationsTable.Add(new TableContentRow(inseminations[i].Id, tempRow));
            }
        }

        private string GetRegionNumberFromSettings()
        {
            return _settingsHelper.GetCurrentRegion();
        }

        /// <summary>
        /// Cancel path from a selection screen: a new overview view is created and InitializeView
        /// is subscribed again, so the fields are refilled from the unchanged presenter state.
        /// </summary>
        private void ReturnFromDetailsView()
        {
            _animalsOverviewView = null;
            _animalsOverviewView = (IAnimalsOverviewView)_viewHelper.SwitchView(ViewDefinitions.AnimalsOverview, false);
            _animalsOverviewView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Disables element group 0 first, then enables group 1 when a farm is known and group 2
        /// when the animal still exists.
        /// </summary>
        private void SetDefaultValues()
        {
            _animalsOverviewView.EnableViewElements(0, false);

            if (_currentRegionNumber.Length == 0)
            {
                _currentRegionNumber = GetRegionNumberFromSettings();
            }

            TableSortingMode tempSortingMode = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.AnimalsOverview);
            if (tempSortingMode != null)
            {
                _currentSortingType = tempSortingMode;
            }
            else
            {
                _currentSortingType = new TableSortingMode(ViewDefinitions.AnimalsOverview, 1, true);
            }

            if (_currentFarm != null)
            {
                // The stored farm number is split into a two-character region and the six
                // following characters. For example, "09123456" gives region "09" and number
                // "123456". A number shorter than eight characters makes Substring throw.
                string regNr = _currentFarm.Number.Substring(0, 2);
                string farmProperNr = _currentFarm.Number.Substring(2, 6);

                _animalsOverviewView.FarmRegion = regNr;
                _animalsOverviewView.FarmNumber = farmProperNr;

                _animalsOverviewView.FarmName = _currentFarm.Name;

                _animalsOverviewView.EnableViewElements(1, true);
            }
            else
            {
                // Without a farm, the remembered region is shown and the number and name fields
                // are blanked.
                _animalsOverviewView.FarmRegion = _currentRegionNumber;
                _animalsOverviewView.FarmNumber = string.Empty;
                _animalsOverviewView.FarmName = string.Empty;
            }

            if (_currentAnimal != null)
            {
                // Only checks that the id still exists; the fields are filled from the cached
                // _currentAnimal, not from this lookup.
                if (_animalRep.GetAnimalWithId(_currentAnimal.Id) != null)
                {
                    _animalsOverviewView.AnimalName = _currentAnimal.Name + " (" + _currentAnimal.CountryCode.Value + "00 " + _currentAnimal.TenPositionsEarNumber + ")";
                    _animalsOverviewView.AnimalBarnNumber = _currentAnimal.BarnNumber;
                    // A missing birth date and DateTime.MinValue both show as blank.
                    _animalsOverviewView.AnimalBirthdate = _currentAnimal.DateOfBirth == null || _currentAnimal.DateOfBirth == DateTime.MinValue ? "" : _currentAnimal.DateOfBirth.Value.ToString("d");

                    // Each non-empty part after the name gets a ", " prefix. For example, name
                    // "A", empty BIC and number "7" give "A, 7".
                    string animalFatherString = "";

                    if (!_currentAnimal.NameOfFather.Equals(string.Empty))
                    {
                        animalFatherString += _currentAnimal.NameOfFather;
                    }

                    if (!_currentAnimal.BicNumberOfFather.Equals(string.Empty))
                    {
                        animalFatherString += ", " + _currentAnimal.BicNumberOfFather;
                    }

                    if (!_currentAnimal.NumberOfFather.Equals(string.Empty))
                    {
                        animalFatherString += ", " + _currentAnimal.NumberOfFather;
                    }

                    _animalsOverviewView.AnimalFather = animalFatherString;

                    _animalsOverviewView.EnableViewElements(2, true);
                }
                else
                {
                    // The animal was removed from the repository, so it is dropped and its element
                    // group disabled.
                    _currentAnimal = null;

                    _animalsOverviewView.EnableViewElements(2, false);
                }
            }

        }

        /// <summary>
        /// Ids of 0 or below and unknown ids are ignored, which keeps the previous animal. On a
        /// hit, the table is rebuilt and pushed to the view before InitializeView attaches the
        /// presenter.
        /// </summary>
        private void SetSelectedAnimalToCurrent(int animalId)
        {
            if (animalId > 0)
            {
                // Get animal
                Animal tempAnimal = _animalRep.GetAnimalWithId(animalId);

                if (tempAnimal != null)
                {
                    _currentAnimal = tempAnimal;

                    PrepareHeadersForInseminationsTable();

                    PrepareRowsForInseminationsTable();

                    _animalsOverviewView.ShowTableOfInseminations(rowsForInseminationsTable, headerForInseminationsTable, null);
                }
            }
        }

        /// <summary>
        /// Only updates state; the new view shows the farm when InitializeView runs right after
        /// this in the selection callback.
        /// </summary>
        private void SetSelectedFarmToCurrent(int farmId)
        {
            if (farmId > 0)
            {
                // Get farm
                Farm tempFarm = _farmRep.GetFarmWithId(farmId);

                if (tempFarm != null)
                {
                    _currentFarm = tempFarm;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns whatever view is current, which is null while a selection screen is active.
        /// </summary>
        public Object GUI
        {
            get { return _animalsOverviewView; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Must run only after the view exists. The presenter is attached before SetDefaultValues
        /// writes to the view's fields.
        /// </summary>
        public void InitializeView()
        {
            _animalsOverviewView.onAttach(this);

            SetDefaultValues();
        }

        public void OnRegionOfFarmChanged()
        {
            if (_animalsOverviewView != null)
            {
                _currentRegionNumber = _animalsOverviewView.FarmRegion;
            }
        }

        /// <summary>
        /// Only mode 0 acts: it clears the animal and its insemination rows and blanks the animal
        /// fields, keeping the farm.
        /// </summary>
        public void OnResetView(int mode)
        {
            if (mode == 0)
            {
                _currentAnimal = null;

                rowsForInseminationsTable = null;

                if (_animalsOverviewView != null)
                {
                    _animalsOverviewView.AnimalName = "";
                    _animalsOverviewView.AnimalBarnNumber = "";
                    _animalsOverviewView.AnimalBirthdate = "";
                    _animalsOverviewView.AnimalFather = "";
                }
            }
        }

        /// <summary>
        /// An animal can only be chosen within a farm. InitializeView is unsubscribed and the view
        /// dropped before switching, so the old view can no longer trigger initialization.
        /// </summary>
        public void OnSearchAnimal()
        {
            if (_currentFarm != null)
            {
                _animalsOverviewView.MyViewCreated -= InitializeView;
                _animalsOverviewView = null;

                AnimalSelectionPresenter presenter = new AnimalSelectionPresenter((IAnimalSelectionView)_viewHelper.SwitchView(ViewDefinitions.AnimalSelection, false), _viewHelper, _currentFarm);

                // The new overview view's creation callback applies the picked id first, so
                // SetDefaultValues already sees the new animal.
                presenter.AnimalSelectedAction += (animalId) =>
                {
                    _animalsOverviewView = (IAnimalsOverviewView)_viewHelper.SwitchView(ViewDefinitions.AnimalsOverview, false);
                    _animalsOverviewView.MyViewCreated += () =>
                    {
                        SetSelectedAnimalToCurrent(animalId);

                        InitializeView();
                    };
                };

                presenter.AnimalSelectionCanceled += () =>
                {
                    ReturnFromDetailsView();
                };
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
        }

        /// <summary>
        /// Unlike animal search this needs no prior selection; the selection screen gets the
        /// current region.
        /// </summary>
        public void OnSearchFarm()
        {
            _animalsOverviewView.MyViewCreated -= InitializeView;
            _animalsOverviewView = null;

            FarmSelectionPresenter presenter = new FarmSelectionPresenter((IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false), _viewHelper, _currentRegionNumber, false);

            // OnResetView(0) runs after InitializeView, so a previously chosen animal and its rows
            // are cleared and its fields blanked after SetDefaultValues filled them.
            presenter.FarmSelectedAction += (farmId) =>
            {
                _animalsOverviewView = (IAnimalsOverviewView)_viewHelper.SwitchView(ViewDefinitions.AnimalsOverview, false);
                _animalsOverviewView.MyViewCreated += () =>
                {
                    SetSelectedFarmToCurrent(farmId);

                    InitializeView();

                    OnResetView(0);
                };
            };

            presenter.FarmSelectionCanceled += () =>
            {
                ReturnFromDetailsView();
            };
        }

        /// <summary>
        /// Needs an animal with at least one recommended bull number. Builds one row per number in
        /// list order, with row keys 0, 1, 2 and so on from counter.
        /// </summary>
        public void OnShowRecommendedCopulation()
        {
            if (_currentAnimal != null && _currentAnimal.RecommendedCopulation != null && _currentAnimal.RecommendedCopulation.Count > 0)
            {
                List<TableHeaderColumn> headerForCopulation = new List<TableHeaderColumn>();
                headerForCopulation.Add(new TableHeaderColumn("Nummer",
                    36, typeof(string), TextAlign.LEFT, false, 0));
                headerForCopulation.Add(new TableHeaderColumn("Name",
                    40, typeof(string), TextAlign.LEFT, false, 0));
                headerForCopulation.Add(new TableHeaderColumn("frei",
                    12, typeof(string), TextAlign.LEFT, false, 0));
                headerForCopulation.Add(new TableHeaderColumn("vorb",
                    12, typeof(string), TextAlign.LEFT, false, 0));

                int counter = 0;
                List<TableContentRow> rowsForCopulation = new List<TableContentRow>();
                foreach (string bullNumber in _currentAnimal.RecommendedCopulation)
                {
                    Bull tempBull = _bullsRep.GetBullWithNumber(bullNumber);

                    // A bull number not found in the repository still gets a row, showing only the
                    // number.
                    if (tempBull == null)
                    {
                        rowsForCopulation.Add(new TableContentRow(counter++, new List<string>
                        {
                            bullNumber,
                            "",
                            "",
                            ""
                        }));
                    }
                    else
                    {
                        // The free and prepaid counts are the sums of Amount over the matching
                        // stock entries, turned into text.
                        string countFree = _bullStocksRep.GetFreeBullStocksForCurrentBull(tempBull).Sum(v => v.Amount).ToString();
                        string countPrepaid = _bullStocksRep.GetPrepaidBullStocksForCurrentBull(tempBull, _userRole).Sum(v => v.Amount).ToString();

                        // For this role, a non-zero count is shown as " - " and zero as blank. For
                        // example, free 5 and prepaid 0 show " - " and "".
                        if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
                        {
                            string countFreePK = countFree == "0" ? "" : " - ";
                            string countPrepaidPK = countPrepaid == "0" ? "" : " - ";

                            rowsForCopulation.Add(new TableContentRow(counter++, new List<string>
                            {
                                bullNumber,
                                tempBull.Name,
                                countFreePK,
                                countPrepaidPK
                            }));
                        }
                        else
                        {
                            rowsForCopulation.Add(new TableContentRow(counter++, new List<string>
                            {
                                bullNumber,
                                tempBull.Name,
                                countFree,
                                countPrepaid
                            }));
                        }
                    }
                }

                _viewHelper.ShowDialogRecommendedCopulation(headerForCopulation, rowsForCopulation);
            }
            else
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExclamation), R.GetString(Resource.String.MessageNoCopulationData));
            }
        }

        /// <summary>
        /// Reads number and region from the view and stores the region even if the search fails.
        /// The repository is queried only for a six-character number and a two-character region.
        /// For example, "123456" with region "9" skips the lookup and shows the not-present
        /// warning. A number of any other length does nothing.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;
                if (_animalsOverviewView != null)
                {
                    string tempFarmNumber = _animalsOverviewView.FarmNumber;

                    _currentRegionNumber = _animalsOverviewView.FarmRegion;

                    if (tempFarmNumber.Length == 6)
                    {
                        Farm tempFarm = null;
                        if (_currentRegionNumber.Length == 2)
                        {
                            tempFarm = _farmRep.GetFarmWithNumberAndRegion(tempFarmNumber, _currentRegionNumber);
                        }

                        if (tempFarm != null)
                        {
                            _currentFarm = tempFarm;
                            _animalsOverviewView.FarmName = _currentFarm.Name;

                            _animalsOverviewView.EnableViewElements(1, true);
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotPresent));
                            // The flag must be cleared before the early return, otherwise every
                            // later search would be skipped.
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }
        #endregion
    }
}
