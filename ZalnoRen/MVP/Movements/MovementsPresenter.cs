/*
 * Holds the filter criteria for a movement search (booking type, delivery-order range, date range,
 * farm, bull, recipient and supplier) and hands them to an overview screen. The view raises
 * MyViewCreated, which runs InitializeView; that pushes the stored criteria back into the view and
 * attaches this presenter. Picking a farm, bull or user swaps to a selection view. A selection or
 * cancel swaps the movements view back in, and the stored fields refill the new view instance.
 * OnSetFilter checks the ranges, then passes the valid criteria to a new
 * MovementsOverviewPresenter, whose ReturnToMovements event brings the filter view back with the
 * same state.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MovementsOverview;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.BullSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using ZalnoRen.MVP.Selection.UserSelection;
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;

namespace ZalnoRen.MVP.Movements
{
    // Presenter component
    public class MovementsPresenter: IMovementsPresenter
    {
        #region Fields
        /// <summary>
        /// Each presenter creates its own SQLite repositories and settings helper; the fields keep
        /// the criteria across view swaps, because every switch produces a new view instance.
        /// </summary>
        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private Codeset _currentBookingType;
        private Bull _currentBull;
        private User _currentRecipient;
        private User _currentSupplier;
        private DateTime? _currentDateMax;
        private DateTime? _currentDateMin;
        private string _currentDeliveryOrderMax = "";
        private string _currentDeliveryOrderMin = "";
        private string _currentRegionNumber = "";
        private Farm _currentFarm;
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();
        private SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// Set to true when a selection view is opened; while it is true,
        /// SearchFarmByNumberAndRegion skips its OnResetView(1) calls.
        /// </summary>
        private bool _isComingFromChildView;
        private MovementsOverviewPresenter _movementsOverviewPresenter;
        private IMovementsOverviewView _movementsOverviewView;
        private IMovementsView _movementsView;
        /// <summary>
        /// Guards the four number-lookup methods: a call that arrives while this is true returns
        /// without doing anything, and each path resets it before leaving.
        /// </summary>
        private bool _searching;
        private IViewHelper _viewHelper;
        private RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();
        #endregion

        #region Constructor
        /// <summary>
        /// Nothing is pushed to the view here; the view's MyViewCreated event triggers
        /// InitializeView once the view exists.
        /// </summary>
        public MovementsPresenter(IMovementsView movementsView, IViewHelper viewHelper)
        {
            _movementsView = movementsView;
            _viewHelper = viewHelper;

            _movementsView.MyViewCreated += InitializeView;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the current view instance, which becomes null while a child or overview screen
        /// is shown.
        /// </summary>
        public object GUI => _movementsView;
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Values must be written to the view before onAttach hands it this presenter.
        /// </summary>
        public void InitializeView()
        {

            SetDefaultValues();

            _movementsView.onAttach(this);
        }

        /// <summary>
        /// An id of 0 is the "all booking types" entry built in GetBookingTypesAndShow, so it
        /// clears the filter instead of querying the repository.
        /// </summary>
        public void OnBookingTypeSelected(int codesetId)
        {
            _currentBookingType = codesetId != 0 ? _codesetRep.GetCodesetWithId(codesetId) : null;
        }

        /// <summary>
        /// Also writes back to the view, which lets SetDefaultValues reuse this method to restore a
        /// stored date into a fresh view.
        /// </summary>
        public void OnDateMaxSelected(DateTime? date)
        {
            _currentDateMax = date;
            _movementsView.DateMax = date;
        }

        public void OnDateMinSelected(DateTime? date)
        {
            _currentDateMin = date;
            _movementsView.DateMin = date;
        }

        /// <summary>
        /// The delivery-order text is stored unchecked; OnSetFilter validates its length and order
        /// later.
        /// </summary>
        public void OnDeliveryOrderMaxSelected(string number)
        {
            _currentDeliveryOrderMax = number;
        }

        public void OnDeliveryOrderMinSelected(string number)
        {
            _currentDeliveryOrderMin = number;
        }

        /// <summary>
        /// Only mode 0 is handled; any other value, such as the 1 passed after a farm search,
        /// leaves state and view unchanged.
        /// </summary>
        public void OnResetView(int mode)
        {
            // mode = 0 --> all attributes
            if (mode == 0)
            {
                _currentBookingType = null;
                _currentDeliveryOrderMin = "";
                _currentDeliveryOrderMax = "";
                _currentDateMin = null;
                _currentDateMax = null;
                // A full reset does not clear the region; it restores the region from settings.
                _currentRegionNumber = _settingsHelper.GetCurrentRegion();
                _currentFarm = null;
                _currentBull = null;
                _currentRecipient = null;
                _currentSupplier = null;

                // The fields are cleared even when no view is attached, so the next view created
                // starts empty.
                if (_movementsView != null)
                {
                    GetBookingTypesAndShow();
                    _movementsView.DeliveryOrderMin = _currentDeliveryOrderMin;
                    _movementsView.DeliveryOrderMax = _currentDeliveryOrderMax;
                    _movementsView.DateMin = null;
                    _movementsView.DateMax = null;
                    _movementsView.BullName = "";
                    _movementsView.BullNumber = "";
                    _movementsView.FarmName = "";
                    _movementsView.FarmNumber = "";
                    _movementsView.RecipientName = "";
                    _movementsView.RecipientNumber = "";
                    _movementsView.SupplierName = "";
                    _movementsView.SupplierNumber = "";
                }
            }
        }

        /// <summary>
        /// The current view is unsubscribed and dropped before switching, so that the old
        /// instance's MyViewCreated no longer runs InitializeView.
        /// </summary>
        public void OnSearchBull()
        {
            _movementsView.MyViewCreated -= InitializeView;
            _movementsView = null;
            _isComingFromChildView = true;
            var bullSelectionPresenter = new BullSelectionPresenter((IBullSelectionView)_viewHelper.SwitchView(ViewDefinitions.BullSelection, false), _viewHelper, false, ShowBulls.All, false);
            bullSelectionPresenter.CurrentFarm = _currentFarm;
            // After a bull is picked, the movements view is recreated. The selected bull is only
            // loaded once that new view reports creation, so InitializeView can show it.
            bullSelectionPresenter.BullSelectedAction += bullId =>
            {
                _movementsView = (IMovementsView)_viewHelper.SwitchView(ViewDefinitions.Movements, false);
                // This lambda replaces the InitializeView subscription for this one return, so
                // InitializeView runs exactly once, after the bull is set.
                _movementsView.MyViewCreated += () =>
                {
                    SetSelectedBullToCurrent(bullId);
                    if (_movementsView != null)
                    {
                        InitializeView();
                    }

                };
            };

            // On cancel, ReturnFromChildView restores the view with the unchanged criteria.
            bullSelectionPresenter.BullSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Lookup runs only for exactly 8 characters. A shorter or longer entry leaves _currentBull
        /// and the shown name as they were, without a message.
        /// </summary>
        public void SearchBullByNumber()
        {
            if (!_searching)
            {
                _searching = true;
                if (_movementsView != null)
                {
                    var bullNumber = _movementsView.BullNumber;
                    if (bullNumber.Length == 8)
                    {
                        Bull bull = null;
                        bull = _bullRep.GetBullWithNumber(bullNumber);
                        if (bull != null)
                        {
                            _currentBull = bull;
                            _movementsView.BullName = _currentBull.Name;
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotPresent));
                            // The flag must be cleared before the early return, or every later
                            // bull search would be ignored.
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Keeps the region typed in the view, so OnSearchFarm can open the farm list filtered to
        /// it.
        /// </summary>
        public void OnRegionOfFarmChanged()
        {
            if (_movementsView != null)
            {
                _currentRegionNumber = _movementsView.FarmRegion;
            }
        }

        /// <summary>
        /// Follows the same swap-out and swap-back pattern as OnSearchBull, but with the farm
        /// selection view.
        /// </summary>
        public void OnSearchFarm()
        {
            _movementsView.MyViewCreated -= InitializeView;
            _movementsView = null;
            _isComingFromChildView = true;
            // The stored region is passed to the selection presenter, so the list opens for the
            // region last entered or loaded from settings.
            var farmSelectionPresenter = new FarmSelectionPresenter((IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false), _viewHelper, _currentRegionNumber, false);
            farmSelectionPresenter.FarmSelectedAction += farmId =>
            {
                _movementsView = (IMovementsView)_viewHelper.SwitchView(ViewDefinitions.Movements, false);
                _movementsView.MyViewCreated += () =>
                {
                    // The farm is set before InitializeView, so SetDefaultValues can split its
                    // number into region and farm fields.
                    SetSelectedFarmToCurrent(farmId);
                    InitializeView();
                    OnResetView(1);
                };
            };
            farmSelectionPresenter.FarmSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// A farm is looked up only when the farm number has 6 characters and the region has 2. Any
        /// other region length leaves farm null, so the "farm not present" warning appears.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;
                if (_movementsView != null)
                {
                    var farmNumber = _movementsView.FarmNumber;
                    // The region is read from the view on every lookup, so an edited region takes
                    // effect without OnRegionOfFarmChanged.
                    _currentRegionNumber = _movementsView.FarmRegion;
                    if (farmNumber.Length == 6)
                    {
                        Farm farm = null;
                        if (_currentRegionNumber.Length == 2)
                        {
                            farm = _farmRep.GetFarmWithNumberAndRegion(farmNumber, _currentRegionNumber);
                        }
                        if (farm != null)
                        {
                            _currentFarm = farm;
                            _movementsView.FarmName = _currentFarm.Name;
                            if (!_isComingFromChildView)
                            {
                                OnResetView(1);
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotPresent));
                            _searching = false;
                            if (!_isComingFromChildView)
                            {
                                OnResetView(1);
                            }
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Recipient and supplier use the same user selection view with a null third argument; only
        /// the setter called on return differs.
        /// </summary>
        public void OnSearchRecipient()
        {
            _movementsView.MyViewCreated -= InitializeView;
            _movementsView = null;
            _isComingFromChildView = true;
            var userSelectionPresenter = new UserSelectionPresenter((IUserSelectionView)_viewHelper.SwitchView(ViewDefinitions.UserSelection, false), _viewHelper, null);
            userSelectionPresenter.UserSelectedAction += userId =>
            {
                _movementsView = (IMovementsView)_viewHelper.SwitchView(ViewDefinitions.Movements, false);
                _movementsView.MyViewCreated += () =>
                {
                    SetSelectedRecipientToCurrent(userId);
                    if (_movementsView != null)
                    {
                        InitializeView();
                    }

                };
            };
            userSelectionPresenter.UserSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Identical to OnSearchRecipient except that the chosen user becomes the supplier.
        /// </summary>
        public void OnSearchSupplier()
        {
            _movementsView.MyViewCreated -= InitializeView;
            _movementsView = null;
            _isComingFromChildView = true;
            var userSelectionPresenter = new UserSelectionPresenter((IUserSelectionView)_viewHelper.SwitchView(ViewDefinitions.UserSelection, false), _viewHelper, null);
            userSelectionPresenter.UserSelectedAction += userId =>
            {
                _movementsView = (IMovementsView)_viewHelper.SwitchView(ViewDefinitions.Movements, false);
                _movementsView.MyViewCreated += () =>
                {
                    SetSelectedSupplierToCurrent(userId);
                    if (_movementsView != null)
                    {
                        InitializeView();
                    }

                };
            };
            userSelectionPresenter.UserSelectionCanceled += () =>
            {
                ReturnFromChildView();
            };
        }

        /// <summary>
        /// Supplier personal numbers are looked up only at exactly 4 characters. Other lengths keep
        /// the previous supplier without a message.
        /// </summary>
        public void SearchSupplierByNumber()
        {
            if (!_searching)
            {
                _searching = true;

                if (_movementsView != null)
                {
                    var supplierNumber = _movementsView.SupplierNumber;
                    if (supplierNumber.Length == 4)
                    {
                        User user = null;
                        user = _usersRep.GetUserWithPersonalNumber(supplierNumber);
                        if (user != null)
                        {
                            _currentSupplier = user;
                            _movementsView.SupplierName = _currentSupplier.Name;
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageUserNotPresent));
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Mirrors SearchSupplierByNumber, but stores the result as recipient and fills the
        /// recipient name.
        /// </summary>
        public void SearchRecipientByNumber()
        {
            if (!_searching)
            {
                _searching = true;

                if (_movementsView != null)
                {
                    var recipientNumber = _movementsView.RecipientNumber;
                    if (recipientNumber.Length == 4)
                    {
                        User user = null;
                        user = _usersRep.GetUserWithPersonalNumber(recipientNumber);
                        if (user != null)
                        {
                            _currentRecipient = user;
                            _movementsView.RecipientName = _currentRecipient.Name;
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageUserNotPresent));
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Each range is handed on only when both ends are set and valid. A range with one end
        /// filled is dropped silently, and the search still opens.
        /// </summary>
        public void OnSetFilter()
        {
            var warningInputShown = false;

            var isValidOrderRange = false;
            // Both order numbers must be non-empty before any check runs. An order range with only
            // one end produces no warning and no filter.
            if(_currentDeliveryOrderMin != "" & _currentDeliveryOrderMax != "")
            {
                if(_currentDeliveryOrderMin.Length == 8 && _currentDeliveryOrderMax.Length == 8)
                {
                    // Compared as integers after the length check. For example, "00001000" and
                    // "00000500" give 1000 > 500, so the order warning is shown and navigation is
                    // skipped.
                    int minOrder = int.Parse(_currentDeliveryOrderMin);
                    int maxOrder = int.Parse(_currentDeliveryOrderMax);
                    if (minOrder <= maxOrder)
                    {
                        isValidOrderRange = true;
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage("Warnung", "Der Anfangsbeleg muss kleiner als der Endbeleg sein.");
                        warningInputShown = true;
                    }
                }
                else
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Belegnummern müssen 8 Zeichen lang sein.");
                    warningInputShown = true;
                }
            }

            var isValidDateRange = false;
            // A future date is clamped to now in both field and view, and the method returns at
            // once. The user sees the corrected value and must confirm again.
            if(_currentDateMin != null & _currentDateMax != null)
            {
                if (_currentDateMin.Value > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Startdatum darf nicht in der Zukunft liegen.");
                    _currentDateMin = DateTime.Now;
                    _movementsView.DateMin = DateTime.Now;
                    warningInputShown = true;
                    return;
                }

                if(_currentDateMax.Value > DateTime.Now)
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht in der Zukunft liegen.");
                    _currentDateMax = DateTime.Now;
                    _movementsView.DateMax = DateTime.Now;
                    warningInputShown = true;
                    return;
                }

                // Equal dates count as a valid range, so a single day can be searched.
                if (_currentDateMin.Value <= _currentDateMax.Value)
                {
                    isValidDateRange = true;
                }
                else
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Das Enddatum darf nicht vor dem Startdatum liegen.");
                    warningInputShown = true;
                }
            }

            // Any warning above keeps the user on this view with the entered values intact.
            if (!warningInputShown)
            {
                // The filter view is dropped and a fresh overview view and presenter are built on
                // every search; the overview receives the criteria through properties after
                // construction.
                _movementsView = null;
                _movementsOverviewView = null;
                _movementsOverviewPresenter = null;
                _movementsOverviewView = (IMovementsOverviewView)_viewHelper.SwitchView(ViewDefinitions.MovementsOverview, false);
                _movementsOverviewPresenter = new MovementsOverviewPresenter(_movementsOverviewView, _viewHelper);
                _movementsOverviewPresenter.CurrentBookingType = _currentBookingType;
                // Invalid or incomplete ranges are not assigned, so the overview presenter keeps
                // whatever defaults it has for them.
                if (isValidOrderRange)
                {
                    _movementsOverviewPresenter.CurrentDeliveryOrderMin = _currentDeliveryOrderMin;
                    _movementsOverviewPresenter.CurrentDeliveryOrderMax = _currentDeliveryOrderMax;
                }

                if (isValidDateRange)
                {
                    _movementsOverviewPresenter.CurrentDateMin = _currentDateMin;
                    _movementsOverviewPresenter.CurrentDateMax = _currentDateMax;
                }
                _movementsOverviewPresenter.CurrentBull = _currentBull;
                _movementsOverviewPresenter.CurrentFarm = _currentFarm;
                _movementsOverviewPresenter.CurrentRecipient = _currentRecipient;
                _movementsOverviewPresenter.CurrentSupplier = _currentSupplier;
                // When the overview returns, its references are released and the filter view is
                // rebuilt from the fields that were kept here.
                _movementsOverviewPresenter.ReturnToMovements += () =>
                {
                    _movementsOverviewView = null;
                    _movementsOverviewPresenter = null;
                    ReturnFromChildView();
                };
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the booking-type list as id/label pairs: a fixed "all" entry with id 0, followed
        /// by the two codesets fetched by name. The selected position is the pair index. If the
        /// current type matches the second codeset, the list holds three pairs and position 2 is
        /// chosen; with no match it stays 0.
        /// </summary>
        private void GetBookingTypesAndShow()
        {
            var selectedBookingTypeAtPos = 0;
            var bookingTypes = new List<Codeset>();
            bookingTypes.Add(_codesetRep.GetCodesetWithName("KZ_BUCHUNG_VERNICHTUNG"));
            bookingTypes.Add(_codesetRep.GetCodesetWithName("KZ_BUCHUNG_UMBUCHUNG"));

            var bookingTypePair = new List<KeyValuePair<int, string[]>>();
            // Id 0 matches the check in OnBookingTypeSelected that turns this entry into a null
            // filter.
            bookingTypePair.Add(new KeyValuePair<int, string[]>(0, new string[] { "Alle Buchungsarten" }));
            foreach (var bookingType in bookingTypes)
            {
                bookingTypePair.Add(new KeyValuePair<int, string[]>(bookingType.Id, new string[] { bookingType.Description }));
                if (_currentBookingType != null)
                {
                    if (_currentBookingType.Name == bookingType.Name)
                    {
                        // Count - 1 is taken right after the add, so it is the index of the pair
                        // just appended, with the "all" entry shifting everything by one.
                        selectedBookingTypeAtPos = bookingTypePair.Count - 1;
                    }
                }
            }
            _movementsView.ShowBookingTypes(bookingTypePair, selectedBookingTypeAtPos);
        }

        /// <summary>
        /// Used by every cancel path and by the overview's return. It shows the movements view
        /// again and lets InitializeView refill it from the stored criteria.
        /// </summary>
        private void ReturnFromChildView()
        {
            _movementsView = null;
            _movementsView = (IMovementsView)_viewHelper.SwitchView(ViewDefinitions.Movements, false);
            // The plain InitializeView subscription is restored here, which the selection paths
            // had removed before leaving.
            _movementsView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Restores every stored criterion into a newly created view; runs on each InitializeView,
        /// including after returning from a child view.
        /// </summary>
        private void SetDefaultValues()
        {
            GetBookingTypesAndShow();
            // The region is refreshed from settings on each initialization. The view shows it only
            // when no farm is selected.
            _currentRegionNumber = _settingsHelper.GetCurrentRegion();
            if (_movementsView != null)
            {
                _movementsView.DeliveryOrderMin = _currentDeliveryOrderMin;
                _movementsView.DeliveryOrderMax = _currentDeliveryOrderMax;
                OnDateMinSelected(_currentDateMin);
                OnDateMaxSelected(_currentDateMax);
                // A selected farm's stored number carries its region in front of the farm number.
                if (_currentFarm != null)
                {
                    var number = _currentFarm.Number;
                    // Expects at least 8 characters. For example, "12345678" shows region "12" and
                    // farm "345678".
                    var region = number.Substring(0, 2);
                    var farm = number.Substring(2, 6);
                    _movementsView.FarmRegion = region;
                    _movementsView.FarmNumber = farm;
                    _movementsView.FarmName = _currentFarm.Name;
                }
                else
                {
                    _movementsView.FarmRegion = _currentRegionNumber;
                    _movementsView.FarmNumber = "";
                    _movementsView.FarmName = "";
                }

                // Bull, recipient and supplier fields are written only when a selection exists.
                // Otherwise the view keeps its own initial values.
                if (_currentBull != null)
                {
                    _movementsView.BullName = _currentBull.Name;
                    _movementsView.BullNumber = _currentBull.Number;
                }

                if (_currentRecipient != null)
                {
                    _movementsView.RecipientName = _currentRecipient.Name;
                    _movementsView.RecipientNumber = _currentRecipient.PersonalNumber;
                }

                if (_currentSupplier != null)
                {
                    _movementsView.SupplierName = _currentSupplier.Name;
                    _movementsView.SupplierNumber = _currentSupplier.PersonalNumber;
                }
            }
        }

        /// <summary>
        /// Ids of zero or below, or an id with no matching bull, leave the current bull unchanged;
        /// the same rule holds in the farm, recipient and supplier setters below.
        /// </summary>
        private void SetSelectedBullToCurrent(int bullId)
        {
            if (bullId > 0)
            {
                var bull = _bullRep.GetBullWithId(bullId);
                if (bull != null)
                {
                    _currentBull = bull;
                }
            }
        }

        /// <summary>
        /// Called before InitializeView on return from farm selection, so the new farm is what
        /// SetDefaultValues displays.
        /// </summary>
        private void SetSelectedFarmToCurrent(int farmId)
        {
            if (farmId > 0)
            {
                var farm = _farmRep.GetFarmWithId(farmId);
                if (farm != null)
                {
                    _currentFarm = farm;
                }
            }
        }

        /// <summary>
        /// Recipient and supplier share the users repository and differ only in which field
        /// receives the user.
        /// </summary>
        private void SetSelectedRecipientToCurrent(int userId)
        {
            if (userId > 0)
            {
                var user = _usersRep.GetUserWithId(userId);
                if (user != null)
                {
                    _currentRecipient = user;
                }
            }
        }

        private void SetSelectedSupplierToCurrent(int userId)
        {
            if (userId > 0)
            {
                var user = _usersRep.GetUserWithId(userId);
                if (user != null)
                {
                    _currentSupplier = user;
                }
            }
        }
        #endregion

    }
}
