/*
 * Runs the stock destruction screen. It keeps the chosen farm, bull, stock charge, portion count,
 * reason and delivery order in fields, checks them, and writes destruction movements and stock
 * changes through the SQLite repositories. Each time a view raises MyViewCreated, InitializeView
 * copies the stored state into it, and the view then calls the public On* and Search* methods. To
 * open a bull, charge, farm or delivery order selection screen, the presenter drops its view, and
 * when the child reports back it switches to a new StockMovements view, so the fields survive the
 * switch. The two movement types KZ_ZUABGANG_VERNICHT_FREI and KZ_ZUABGANG_VERNICHT_VORBEZ pick
 * between the free-stock and prepaid-stock paths for listing charges, building headers and saving.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.BullSelection;
using ZalnoRen.MVP.Selection.DeliveryOrderSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using ZalnoRen.MVP.Selection.ChargeSelection;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoRen.MVP.StockMovements
{
    public class StockMovementsPresenter : IStockMovementsPresenter
    {
        #region Variables

        /// <summary>
        /// Portion count taken from the view. OnPortionChanged stores 0 when the text is empty, not
        /// a number or not positive, and a reset also sets 0. A value of 0 blocks saving.
        /// </summary>
        private int _currentAmountOfPortions;
        /// <summary>
        /// Booking codeset looked up by the name KZ_BUCHUNG_VERNICHTUNG the first time
        /// SetDefaultValues runs. It is passed unchanged to every destruction movement.
        /// </summary>
        private Codeset _currentBookingType;
        private Bull _currentBull;
        /// <summary>
        /// The stock row (charge) chosen for destruction. After a successful save,
        /// ManageBullStockAmount lowers its Amount or deletes it, unless the role is
        /// PROGRAMMART_TIERARZT.
        /// </summary>
        private BullStocks _currentBullStock;
        private Farm _currentFarm;
        /// <summary>
        /// Selected reason codeset. GetReasonsOfDestructionAndShow defaults it to the first
        /// KZ_GRUNDVERLUST entry, and ValidateDestruction refuses to save while it is null.
        /// </summary>
        private Codeset _currentReasonOfDestruction;
        private TableSortingMode _currentSortingType;
        /// <summary>
        /// Technician used only to build the delivery order number. _regularTechnician is the one
        /// written into movements. Both are read from GetRegularTechnician, each only while it is
        /// still null.
        /// </summary>
        private User _currentRegularTechnician;
        private List<TableHeaderColumn> _headersForMovementsTable;
        /// <summary>
        /// Set when a charge is applied, either chosen in the charge screen or picked automatically
        /// when the bull has a single stock. It is cleared after a save. SearchBullByNumber reads
        /// it to decide whether to keep the charge or start a new charge selection.
        /// </summary>
        private bool _isChargeSelected;
        private User _regularTechnician;
        private List<TableContentRow> _rowsForMovementsTable;
        /// <summary>
        /// Guard for SearchBullByNumber and SearchFarmByNumberAndRegion. A call made while a search
        /// is running does nothing, and every exit path resets the guard.
        /// </summary>
        private bool _searching;
        /// <summary>
        /// Null while a child selection screen is shown. Methods that can run in that phase check
        /// it before use.
        /// </summary>
        private IStockMovementsView _stockMovementView;
        private IViewHelper _viewHelper;

        private SettingsHelper _settingsHelper = new SettingsHelper();
        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        private RepositoryCodesetsSqlite _codesetsRep = new RepositoryCodesetsSqlite();
        private RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        private RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();

        /// <summary>
        /// Set when a child selection screen is opened. While it is true, OnMovementTypeSelected
        /// skips the full mode 0 reset and clears the flag instead, and SearchFarmByNumberAndRegion
        /// skips its mode 1 reset.
        /// </summary>
        private bool IsComingFromChildView;
        /// <summary>
        /// Date of the delivery order. It is never set to a future time:
        /// OnDeliveryOrderDateSelected rejects such dates, and ValidateDestruction checks the date
        /// again.
        /// </summary>
        private DateTime _currentDeliveryOrderDate = DateTime.Now;
        /// <summary>
        /// An empty string together with _currentSequenceNumber below zero is the first-time state.
        /// In that state GenerateNumberOfDeliveryOrderAndShow builds a new number; otherwise it
        /// shows this value unchanged.
        /// </summary>
        private string _currentDeliveryOrderNumber = "";
        private List<KeyValuePair<int, string[]>> _currentListOfChargesForBull = new List<KeyValuePair<int, string[]>>();
        /// <summary>
        /// Starts as the free destruction type. OnMovementTypeSelected changes it, and charge
        /// listing, headers and saving branch on it.
        /// </summary>
        private MovementType _currentMovementType = MovementType.KZ_ZUABGANG_VERNICHT_FREI;
        private string _currentRegionNumber = "";
        /// <summary>
        /// -1 means not yet read from settings. After a number is built, it holds the sequence used
        /// in that number, and every successful save stores it back via
        /// UpdateSequenceNumberOfMovements.
        /// </summary>
        private int _currentSequenceNumber = -1;
        private ILog _logger = LogManager.GetLogger("StockMovementsPresenter");
        private MovementType _oldMovementType = MovementType.KZ_ZUABGANG_VERNICHT_FREI;
        /// <summary>
        /// Position of the next movement inside the current delivery order. It starts at 1, grows
        /// by one after each saved destruction, and returns to 1 when a new order number is built
        /// or on a mode 0 reset.
        /// </summary>
        private int _sequenceNumberForCurrentOrder = 1;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Only subscribes to MyViewCreated. Nothing is loaded here, so all data access happens in
        /// InitializeView, after the view exists.
        /// </summary>
        public StockMovementsPresenter(IStockMovementsView stockMovementView, IViewHelper viewHelper)
        {
            _stockMovementView = stockMovementView;
            _viewHelper = viewHelper;
            _stockMovementView.MyViewCreated += new Action(InitializeView);
        }

        #endregion Constructor

        #region Private method

        #region Select from list

        /// <summary>
        /// Changes _currentFarm only for a positive id that resolves to a farm. Otherwise the
        /// previous farm stays selected.
        /// </summary>
        private void SetSelectedFarmToCurrent(int farmId)
        {
            if (farmId > 0)
            {
                var farm = _farmsRep.GetFarmWithId(farmId);
                if (farm != null)
                {
                    _currentFarm = farm;
                }
            }
        }

        /// <summary>
        /// Copies price and breed of the current bull into the view. Name and number are set by the
        /// callers. With no bull, the view is left as it is.
        /// </summary>
        private void GetRequiredDataForBullAndShow()
        {
            if (_currentBull != null)
            {
                _stockMovementView.BullPrice = _currentBull.Price;
                _stockMovementView.BullBreed = _currentBull.Breed;
            }
        }

        /// <summary>
        /// Same rule as for farms: a non-positive id or an unknown bull keeps the earlier
        /// selection.
        /// </summary>
        private void SetSelectedBullToCurrent(int bullId)
        {
            if (bullId > 0)
            {
                var bull = _bullsRep.GetBullWithId(bullId);
                if (bull != null)
                {
                    _currentBull = bull;
                }
            }
        }

        /// <summary>
        /// Takes the number and date of the chosen destruction movement, so later saves join that
        /// existing order. Because the number is then non-empty,
        /// GenerateNumberOfDeliveryOrderAndShow keeps it instead of building a new one. An invalid
        /// id changes nothing.
        /// </summary>
        private void SetSelectedDeliveryOrderToCurrent(int deliveryOrderId)
        {
            if (deliveryOrderId > 0)
            {
                var movement = _movementsRep.GetDestructionMovementWithId(deliveryOrderId);
                if (movement != null)
                {
                    _currentDeliveryOrderNumber = movement.NumberOfDeliveryOrder;
                    _currentDeliveryOrderDate = movement.Date;
                }
            }
        }

        /// <summary>
        /// Builds the two-column charge table for free stock. There is one row per stock, holding
        /// its charge number and amount and keyed by stock id. It returns true only when the caller
        /// should open the charge selection screen. With no stock it warns, clears the bull from
        /// fields and view, and returns false. With exactly one stock, that stock becomes the
        /// current charge at once (its portion count is checked too), and the method returns false
        /// unless openSelectionView is true.
        /// </summary>
        private bool FreeBullStocksForCurrentBull(ref List<TableHeaderColumn> headerForChargesTable,
                                                    ref List<TableContentRow> rowsForChargesTable,
                                                        bool openSelectionView)
        {
            headerForChargesTable = PrepareHeadersForChargeTable();
            rowsForChargesTable = new List<TableContentRow>();
            if (_currentBull != null)
            {
                var bullStocks = _bullStocksRep.GetFreeBullStocksForCurrentBull(_currentBull);
                var rowValues = new List<string>();

                if (bullStocks.Count == 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNoStocks));
                    _currentBull = null;
                    _stockMovementView.BullNumber = "";
                    _stockMovementView.BullName = "";
                    _stockMovementView.BullPrice = decimal.Zero;
                    _stockMovementView.BullBreed = "";
                    return false;
                }
                else if (bullStocks.Count == 1)
                {
                    var bullStock = bullStocks[0];
                    if (bullStock != null)
                    {
                        _currentBullStock = bullStock;
                        _isChargeSelected = true;
                        ValidatePortion();
                    }

                    if (!openSelectionView)
                        return false;
                }

                // Each row key is a stock id. The charge screen hands it back, and
                // SetSelectedChargeToCurrent loads the stock with it.
                foreach (var bullStock in bullStocks)
                {
                    rowValues = new List<string>();
                    rowValues.Add(bullStock.ChargeNumber);
                    rowValues.Add(bullStock.Amount.ToString());
                    rowsForChargesTable.Add(new TableContentRow(bullStock.Id, rowValues));
                    rowValues = null;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prepaid variant of the charge table. Stocks are read for the bull filtered by the
        /// session user role, and rows are grouped by charge number. An empty result clears only
        /// the current charge, keeping the bull, which differs from the free variant. A single
        /// stock is applied at once, with the same openSelectionView rule.
        /// </summary>
        private bool PrepaidBullStocksForCurrentBull(ref List<TableHeaderColumn> headerForChargesTable,
                                                        ref List<TableContentRow> rowsForChargesTable,
                                                            bool openSelectionView)
        {
            headerForChargesTable = PrepareHeadersForChargeTable();
            rowsForChargesTable = new List<TableContentRow>();
            if (_currentBull != null)
            {
            	Domain.Enums.UserRole currentUserRole = _settingsHelper.GetRoleForCurrentUserSession();
                var bullStocks = _bullStocksRep.GetPrepaidBullStocksForCurrentBull(_currentBull, currentUserRole);
                var rowValues = new List<string>();

                if (bullStocks.Count == 0)
                {
                    _currentBullStock = null;
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNoStocks));
                    return false;
                }
                else if (bullStocks.Count == 1)
                {
                    var bullStock = bullStocks[0];
                    if (bullStock != null)
                    {
                        _currentBullStock = bullStock;
                        _isChargeSelected = true;
                        ValidatePortion();
                    }

                    if (!openSelectionView)
                        return false;
                }

                // Keeps the first stock of each charge number to stand for the row. Its id becomes
                // the row key, so choosing that charge selects exactly that stock, whichever farm
                // it belongs to.
                var distinctItems = bullStocks.GroupBy(r => r.ChargeNumber).Select(group => group.First()).ToList();
                int totalAmount = 0;
                int otherAmount = 0;
                int ownAmount = 0;

                foreach (var bullStock in distinctItems)
                {
                    ownAmount = 0;
                    totalAmount = 0;
                    otherAmount = 0;
                    rowValues = new List<string>();
                    rowValues.Add(bullStock.ChargeNumber);
                    // Sums every stock with the same charge number and splits the total into own
                    // (stock farm id equals the current farm id) and other. Example: charge A with
                    // 5 portions on the current farm and 3 on another farm gives Total 8, Own 5,
                    // Foreign 3. With no farm selected, _currentFarm?.Id is null, no id matches,
                    // and all amounts land in the other column.
                    foreach (var bullStock2 in bullStocks)
                    {
                        if (bullStock2.ChargeNumber == bullStock.ChargeNumber && bullStock2.Farm.Id == _currentFarm?.Id)
                        {
                            totalAmount = totalAmount + bullStock2.Amount;
                            ownAmount = ownAmount + bullStock2.Amount;
                        }
                        else if (bullStock2.ChargeNumber == bullStock.ChargeNumber && bullStock2.Farm.Id != _currentFarm?.Id)
                        {
                            totalAmount = totalAmount + bullStock2.Amount;
                            otherAmount = otherAmount + bullStock2.Amount;
                        } 
                    }

                    // The column order must match the four prepaid headers from
                    // PrepareHeadersForChargeTable: charge, total, own, foreign.
                    rowValues.Add(totalAmount.ToString());
                    rowValues.Add(ownAmount.ToString());
                    rowValues.Add(otherAmount.ToString());
                    rowsForChargesTable.Add(new TableContentRow(bullStock.Id, rowValues));
                    rowValues = null;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared path to the charge selection screen. OnSearchCharge passes true. After a bull is
        /// chosen, false is passed, so a single stock is taken silently and no screen opens. The
        /// builder for the current movement type decides whether to go on. IsComingFromChildView is
        /// set even when no screen opens, and any type other than the two known ones proceeds no
        /// further.
        /// </summary>
        private void PrepareChargeSelection(bool openSelectionView = true)
        {
            bool canProceed = false;
            IsComingFromChildView = true;
            List<TableHeaderColumn> headerForChargesTable = null;
            List<TableContentRow> rowsForChargesTable = null;

            if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
            {
                canProceed = FreeBullStocksForCurrentBull(ref headerForChargesTable, ref rowsForChargesTable, openSelectionView);
            }
            else if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ)
            {
                canProceed = PrepaidBullStocksForCurrentBull(ref headerForChargesTable, ref rowsForChargesTable, openSelectionView);
            }

            if (canProceed)
            {
                // Removing the handler works because delegates built from the same instance method
                // compare equal. This must happen before the reference is dropped. From here on,
                // _stockMovementView stays null until a child callback switches back.
                _stockMovementView.MyViewCreated -= new Action(InitializeView);
                _stockMovementView = null;

                IsComingFromChildView = true;
                var selectionView = (IChargeSelectionView)_viewHelper.SwitchView(ViewDefinitions.ChargeSelection, false);
                var chargeSelectionPresenter = new ChargeSelectionPresenter(selectionView,
                                                                            _viewHelper,
                                                                            headerForChargesTable,
                                                                            rowsForChargesTable,
                                                                            ChargeSelectionMode.None);

                // The bull cannot be null here, since both table builders return false without
                // one. For the prepaid type, a missing farm still ends the method with a warning
                // before the movement type and the callbacks below are set.
                if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
                {
                    if (_currentBull != null)
                    {
                        chargeSelectionPresenter.CurrentBull = _currentBull;
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotSelected));
                        return;
                    }
                }
                else if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ)
                {
                    if (_currentBull != null)
                    {
                        chargeSelectionPresenter.CurrentBull = _currentBull;
                        if (_currentFarm != null)
                        {
                            chargeSelectionPresenter.CurrentFarm = _currentFarm;
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
                            return;
                        }
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotSelected));
                        return;
                    }
                }
            	
                chargeSelectionPresenter.CurrentMovementType = _currentMovementType;
                // With backToPreviousView, a new main view is switched in, and once it is created
                // the charge is applied. ReturnFromSelectionView then switches once more and hooks
                // InitializeView onto that view. Without it, only the charge is applied here and
                // no view is switched.
                chargeSelectionPresenter.ChargeSelectedAction += new Action<int, bool>((int chargeId, bool backToPreviousView) =>
                {
                    if (backToPreviousView)
                    {
                        _stockMovementView = (IStockMovementsView)_viewHelper.SwitchView(ViewDefinitions.StockMovements, false);
                        _stockMovementView.MyViewCreated += new Action(() =>
                        {
                            SetSelectedChargeToCurrent(chargeId);
                            ReturnFromSelectionView();
                        });
                    }
                    else
                    {
                        SetSelectedChargeToCurrent(chargeId);
                    }
                });
                // Cancelling keeps every field as it was and just returns to a main view that
                // InitializeView fills again.
                chargeSelectionPresenter.ChargeSelectionCanceled += new Action(() =>
                {
                    ReturnFromSelectionView();
                });
            }
        }

        /// <summary>
        /// Prepaid gets four columns of widths 40, 20, 20, 20, which match the rows built by
        /// PrepaidBullStocksForCurrentBull. Free gets two columns of 40 each. Any other movement
        /// type gives an empty header list.
        /// </summary>
        private List<TableHeaderColumn> PrepareHeadersForChargeTable()
        {
            var headers = new List<TableHeaderColumn>();

            if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ)
            {
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldCharge), 40, typeof(string), TextAlign.LEFT, false, 0));
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldTotal), 20, typeof(int), TextAlign.LEFT, false, 0));
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldOwn), 20, typeof(int), TextAlign.LEFT, false, 0));
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldForeign), 20, typeof(int), TextAlign.LEFT, false, 0));
            }
            else if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
            {
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldCharge), 40, typeof(string), TextAlign.LEFT, false, 0));
                headers.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldTotal), 40, typeof(int), TextAlign.LEFT, false, 0));
            }

            return headers;
        }

        /// <summary>
        /// Returns false with a warning only when all of these hold: a charge is selected, the
        /// portion count is positive, the role is not PROGRAMMART_TIERARZT, and the stock holds
        /// fewer portions than asked. Example: Amount 4 with 5 portions fails, and 4 portions
        /// passes. No charge or zero portions counts as valid, so callers must check those on their
        /// own.
        /// </summary>
        private bool ValidatePortion()
        {
            if (_currentBullStock != null)
            {
                if (_currentAmountOfPortions > 0)
                {
                    if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT)
                    {
                        if (_currentBullStock.Amount < _currentAmountOfPortions)
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderAttention), R.GetString(Resource.String.MessageMovementStockLow));
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Marks a charge as chosen even when stockID is not positive; in that case the earlier
        /// _currentBullStock stays. The stock is loaded together with the current bull, and then
        /// the portion count is checked against the new amount.
        /// </summary>
        private void SetSelectedChargeToCurrent(int stockID)
        {
            _isChargeSelected = true;
            if (stockID > 0)
            {
                _currentBullStock = _bullStocksRep.GetBullStockWithID(stockID, _currentBull);
            }
            ValidatePortion();
        }

        #endregion Select from list

        /// <summary>
        /// Builds a number only in the first-time state. It reads the last sequence from settings,
        /// adds one, and appends it as four digits to the trimmed personal number. Example:
        /// personal number "123" and stored sequence 41 give "1230042", and the item counter goes
        /// back to 1. Without a technician, the sequence is read but no number is formed, and the
        /// view shows an empty order number.
        /// </summary>
        private void GenerateNumberOfDeliveryOrderAndShow()
        {
            if (_currentDeliveryOrderNumber.Length == 0 && _currentSequenceNumber < 0) // first time
            {
                if (_currentRegularTechnician == null)
                {
                    _currentRegularTechnician = _settingsHelper.GetRegularTechnician();
                }

                if (_currentSequenceNumber < 0 && _currentDeliveryOrderNumber.Length == 0)
                {
                    _currentSequenceNumber = _settingsHelper.GetCurrentSequenceNumber();
                }

                if (_currentRegularTechnician != null)
                {
                    _currentSequenceNumber += 1;
                    _currentDeliveryOrderNumber = _currentRegularTechnician.PersonalNumber.Trim() + _currentSequenceNumber.ToString("0000");
                    _sequenceNumberForCurrentOrder = 1;
                }
                _stockMovementView.DeliveryOrderNumber = _currentDeliveryOrderNumber;
            }
            else
            {
                _stockMovementView.DeliveryOrderNumber = _currentDeliveryOrderNumber;
            }
        }

        /// <summary>
        /// Shows every destruction movement type as an id with a one-element description array, and
        /// passes the current type so the view can mark it.
        /// </summary>
        private void GetDestructionMovementTypesAndShow()
        {
            var movementTypes = _movementsRep.GetDestructionMovementTypes();

            var pairs = new List<KeyValuePair<int, string[]>>();
            foreach (var type in movementTypes)
            {
                pairs.Add(new KeyValuePair<int, string[]>(type.Id, new string[] { type.Description }));
            }

            _stockMovementView.ShowMovementTypes(pairs, _currentMovementType);
        }

        /// <summary>
        /// Rebuilds the movement rows for the current order number from two queries. Free-stock
        /// destructions are always loaded, and prepaid ones only when a farm is selected. Each row
        /// holds portions, bull name, breed and price, and is keyed by movement id. With an empty
        /// order number, the table stays empty.
        /// </summary>
        private void GetListOfMovements()
        {
            _rowsForMovementsTable = new List<TableContentRow>();

            if (_currentDeliveryOrderNumber != "")
            {
                var movements1 = _movementsRep.GetAllDestructionMovementOfFreeBullStocks(_currentDeliveryOrderNumber);

                foreach (var movement in movements1)
                {
                    if (movement != null)
                    {
                        List<String> dataFieldsMovements = new List<string>();

                        dataFieldsMovements.Add(movement.Portions.ToString());
                        dataFieldsMovements.Add(movement.Bull.Name);
                        dataFieldsMovements.Add(movement.Bull.Breed);
                        // "C2" formats the price as currency in the current culture with two
                        // decimals. A zero price shows as blank instead of a formatted zero.
                        dataFieldsMovements.Add((movement.Bull.Price != decimal.Zero ? movement.Bull.Price.ToString("C2") : ""));
                        _rowsForMovementsTable.Add(new TableContentRow(movement.Id, dataFieldsMovements));
                    }
                }
            }

            if (_currentDeliveryOrderNumber != "" && _currentFarm != null)
            {
                var movements2 = _movementsRep.GetAllDestructionMovementOfPrepaidBullStocks(_currentDeliveryOrderNumber, _currentFarm);

                foreach (var movement in movements2)
                {
                    if (movement != null)
                    {
                        List<String> dataFieldsMovements = new List<string>();

                        dataFieldsMovements.Add(movement.Portions.ToString());
                        dataFieldsMovements.Add(movement.Bull.Name);
                        dataFieldsMovements.Add(movement.Bull.Breed);
                        dataFieldsMovements.Add((movement.Bull.Price != decimal.Zero ? movement.Bull.Price.ToString("C2") : ""));
                        _rowsForMovementsTable.Add(new TableContentRow(movement.Id, dataFieldsMovements));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the KZ_GRUNDVERLUST codesets, defaults the reason to the first of them, and finds
        /// the list index of the chosen reason by Name so the view can preselect it. With a null or
        /// empty list, the view gets an empty list and index 0, and the reason field is not
        /// touched.
        /// </summary>
        private void GetReasonsOfDestructionAndShow()
        {
            var reasons = _codesetsRep.GetCodesetsWithGroup("KZ_GRUNDVERLUST");
            var pairs = new List<KeyValuePair<int, string[]>>();
            int currentIndex = 0;

            if (reasons != null && reasons.Count > 0)
            {
                if (_currentReasonOfDestruction == null)
                {
                    _currentReasonOfDestruction = reasons[0];
                }

                foreach (var reason in reasons)
                {
                    pairs.Add(new KeyValuePair<int, string[]>(reason.Id, new string[] { reason.Description }));
                    if (_currentReasonOfDestruction.Name == reason.Name)
                    {
                        // If several entries share the same Name, the last match becomes the
                        // index.
                        currentIndex = pairs.Count - 1;
                    }
                }
            }

            _stockMovementView.ShowReasonsOfDestruction(pairs, currentIndex);
        }

        private string GetRegionNumberFromSettings()
        {
            return _settingsHelper.GetCurrentRegion();
        }

        /// <summary>
        /// Only KZ_ZUABGANG_VERNICHT_VORBEZ counts as prepaid. Every other value, including the
        /// free type, returns false.
        /// </summary>
        private bool IsCurrentDestructionTypePrepaid()
        {
            bool isPrepaid = false;
            if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
            {
                isPrepaid = false;
            }
            else if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ)
            {
                isPrepaid = true;
            }
            return isPrepaid;
        }

        /// <summary>
        /// Four columns in the same order as the cells built in GetListOfMovements: portion, name,
        /// breed, price. The fifth argument is true only for the portion column, and the price
        /// column is right-aligned.
        /// </summary>
        private void PrepareHeadersOfMovementsTable()
        {
            _headersForMovementsTable = new List<TableHeaderColumn>();
            _headersForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPortion), 10, typeof(string), TextAlign.LEFT,true,0));
            _headersForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldName), 37, typeof(string), TextAlign.LEFT, false,0));
            _headersForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBreed), 10, typeof(string), TextAlign.LEFT, false, 0));
            _headersForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrice), 10, typeof(string), TextAlign.RIGHT, false, 0));
        }

        /// <summary>
        /// Rows are loaded before headers, and the stored sorting mode goes to the view along with
        /// them.
        /// </summary>
        private void RefreshMovementsTable()
        {
            GetListOfMovements();
            PrepareHeadersOfMovementsTable();
            _stockMovementView.ShowMovementsTable(_rowsForMovementsTable, _headersForMovementsTable, _currentSortingType);
        }

        /// <summary>
        /// Switches to a new main view and subscribes InitializeView, so the fields are copied into
        /// it once it has been created.
        /// </summary>
        private void ReturnFromSelectionView()
        {
            _stockMovementView = null;
            _stockMovementView = (IStockMovementsView)_viewHelper.SwitchView(ViewDefinitions.StockMovements, false);
            _stockMovementView.MyViewCreated += new Action(InitializeView);
        }

        /// <summary>
        /// Copies the stored state into the view. It runs on every InitializeView, so it must not
        /// override selections. Technician and booking type are read only while still null, and an
        /// existing reason is kept. The region is read from settings every time. The movement type
        /// list is shown before the view null check below, so this method expects a view to be
        /// present.
        /// </summary>
        private void SetDefaultValues()
        {
            _currentRegionNumber = GetRegionNumberFromSettings();
            if (_regularTechnician == null)
            {
                _regularTechnician = _settingsHelper.GetRegularTechnician();
            }
            if (_currentBookingType == null)
            {
                _currentBookingType = _codesetsRep.GetCodesetWithName(BookingType.KZ_BUCHUNG_VERNICHTUNG.ToString());
            }

            GetDestructionMovementTypesAndShow();

            if (_stockMovementView != null)
            {
                if (_currentFarm != null)
                {
                    // The farm number is split as two region characters plus six farm characters,
                    // the same lengths SearchFarmByNumberAndRegion expects. Example: "12345678"
                    // gives region "12" and number "345678". A number shorter than eight
                    // characters makes Substring throw.
                    string farmRegion = _currentFarm.Number.Substring(0, 2);
                    string farmNumber = _currentFarm.Number.Substring(2, 6);

                    _stockMovementView.FarmRegion = farmRegion;
                    _stockMovementView.FarmNumber = farmNumber;
                    _stockMovementView.FarmName = _currentFarm.Name;
                }
                else
                {
                    _stockMovementView.FarmRegion = _currentRegionNumber;
                    _stockMovementView.FarmNumber = "";
                    _stockMovementView.FarmName = "";
                }

                // Running the stored date through the handler applies the future-date check again
                // and writes the formatted date into the view.
                OnDeliveryOrderDateSelected(_currentDeliveryOrderDate);
                // Builds the order number only in the first-time state. After a delivery order
                // selection or an earlier generation, it just shows the stored number.
                GenerateNumberOfDeliveryOrderAndShow();
                GetReasonsOfDestructionAndShow();

                // The charge search button is enabled only while a bull is selected, because the
                // charge table needs a bull.
                if (_currentBull != null)
                {
                    _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchCharge, true);
                    _stockMovementView.BullName = _currentBull.Name;
                    _stockMovementView.BullNumber = _currentBull.Number;
                    GetRequiredDataForBullAndShow();
                }
                else
                {
                    _stockMovementView.BullName = "";
                    _stockMovementView.BullNumber = "";
                    _stockMovementView.BullBreed = "";
                    _stockMovementView.BullPrice = decimal.Zero;
                    _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchCharge, false);
                }

                // A zero or negative count shows as an empty field instead of 0.
                if (_currentAmountOfPortions <= 0)
                {
                    _stockMovementView.Portion = "";
                }
                else
                {
                    _stockMovementView.Portion = _currentAmountOfPortions.ToString();
                }

                // Reloading the table here shows the movements already saved under the current
                // order number, including one adopted from the delivery order selection.
                RefreshMovementsTable();
            }
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure: order number, date not in the
        /// future, bull, charge, charge belongs to the bull, positive portions, reason, enough
        /// stock, technician. Failures on number, date, bull match and technician are only logged.
        /// The others show a dialog, and ValidatePortion shows its own. It returns true only when
        /// every check passes.
        /// </summary>
        private bool ValidateDestruction()
        {
            bool canProceed = false;

            if (_currentDeliveryOrderNumber.Length > 0)
            {
                if (_currentDeliveryOrderDate <= DateTime.Now)
                {
                    if (_currentBull != null)
                    {
                        if (_currentBullStock != null)
                        {
                            // Stops a charge picked for an earlier bull from being saved under the
                            // bull selected now.
                            if (_currentBullStock.Bull.Id == _currentBull.Id)
                            {
                                if (_currentAmountOfPortions > 0)
                                {
                                    if (_currentReasonOfDestruction != null) {
                                        if (ValidatePortion()) {
                                            if (_regularTechnician == null)
                                            {
                                                _logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantFindTechnican), Array.Empty<object>());
                                            }
                                            else
                                            {
                                                canProceed = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMovementReasonNotSelected));
                                    }
                                }
                                else
                                {
                                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMovementPortionNotSelected));
                                }
                            }
                            else
                            {
                                _logger.ErrorFormat(R.GetString(Resource.String.ExceptionInvalidBullStock), Array.Empty<object>());
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMovementChargeNotSelected));
                        }
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotSelected));
                    }
                }
                else
                {
                    _logger.ErrorFormat(R.GetString(Resource.String.ExceptionInvalidDeliveryorderDate), Array.Empty<object>());
                }
            }
            else
            {
                _logger.ErrorFormat(R.GetString(Resource.String.ExceptionInvalidDeliveryorderNumber), Array.Empty<object>());
            }
            return canProceed;
        }

        /// <summary>
        /// Either deletes the BullStock or updates it's amount and saves it back. The amount is calculated by substracting the current amount of portions to destroy 
        /// from the selected BullStocks amount.
        /// </summary>
        private void ManageBullStockAmount()
        {
            // Example: a stock of 10 with 3 portions is updated to 7, and with 10 portions the row
            // is deleted. A negative difference writes nothing. Both callers reach this only after
            // ValidateDestruction passed for a role other than PROGRAMMART_TIERARZT, so the stock
            // covers the portions.
            int differenceOfBullStockAmount = _currentBullStock.Amount - _currentAmountOfPortions;
            if (differenceOfBullStockAmount == 0)
            {
                _bullStocksRep.DeleteBullStockWithId(_currentBullStock.Id);
            }
            else if (differenceOfBullStockAmount > 0)
            {
                _currentBullStock.Amount = differenceOfBullStockAmount;
                _bullStocksRep.UpdateBullStock(_currentBullStock);
            }
        }

        /// <summary>
        /// Records a transfer of portions as two movements in the current delivery order, both with
        /// booking KZ_BUCHUNG_UMBUCHUNG and type KZ_ZUABGANG_UMBUCHUNG_VORBEZ. The two farms trade
        /// places between them: farmToRebook and _currentFarm fill the third and fifth arguments in
        /// opposite order. They carry the fixed sequence numbers 1 and 2, not
        /// _sequenceNumberForCurrentOrder. The receiver movement is saved before the origin
        /// movement.
        /// </summary>
        private void CreateRebookMovement(Farm farmToRebook, string chargeToRebook, int amount)
        {
            MovementOfAnyType movementReceiver = new MovementOfAnyType(
                _regularTechnician,
                _regularTechnician,
                farmToRebook,
                _regularTechnician,
                _currentFarm,
                _currentBull,
                chargeToRebook,
                amount,
                _currentDeliveryOrderNumber,
                1,
                _currentDeliveryOrderDate,
                _codesetsRep.GetCodesetWithName("KZ_BUCHUNG_UMBUCHUNG"),
                _codesetsRep.GetCodesetWithName("KZ_ZUABGANG_UMBUCHUNG_VORBEZ"),
                null,
                "",
                false
            );

            MovementOfAnyType movementOrigin = new MovementOfAnyType(
                _regularTechnician,
                _regularTechnician,
                _currentFarm,
                _regularTechnician,
                farmToRebook,
                _currentBull,
                chargeToRebook,
                amount,
                _currentDeliveryOrderNumber,
                2,
                _currentDeliveryOrderDate,
                _codesetsRep.GetCodesetWithName("KZ_BUCHUNG_UMBUCHUNG"),
                _codesetsRep.GetCodesetWithName("KZ_ZUABGANG_UMBUCHUNG_VORBEZ"),
                null,
                "",
                false
            );


            _movementsRep.SaveMovementOfAnyType(movementReceiver);
            _movementsRep.SaveMovementOfAnyType(movementOrigin);
        }


        #endregion Private method

        #region IStockMovementsPresenter implementation

        public object GUI
        {
            // Null while a child selection screen is shown.
            get { return _stockMovementView; }
        }

        /// <summary>
        /// Sets the current values to the initial values an notifies the view to fill the GUI elements with them.
        /// </summary>
        public void InitializeView()
        {
            // State must be written into the view before onAttach hands the presenter to it.
            SetDefaultValues();
            _stockMovementView.onAttach(this);
        }

        /// <summary>
        /// Sets the delivery date. Also checks, if the date is bigger then today. If the date is bigger today is defaulted 
        /// and a warning dialog is shown.
        /// </summary>
        /// <param name="date"></param>
        public void OnDeliveryOrderDateSelected(DateTime date)
        {
            if (date > DateTime.Now)
            {
                // A future date is not stored. _currentDeliveryOrderDate keeps its earlier value,
                // and only the view shows today's date.
                _viewHelper.ShowDialogMessage("Warnung", "Das Datum darf nicht in der Zukunft liegen!");
                _stockMovementView.DeliveryOrderDate = DateTime.Now.ToString("d");
            }
            else
            {
                _currentDeliveryOrderDate = date;
                _stockMovementView.DeliveryOrderDate = date.ToString("d");
            }
        }

        /// <summary>
        /// Manages, whether the view elements are to be disabled or enabled according to the selected movement type.
        /// </summary>
        /// <param name="codesetId"></param>
        public void OnMovementTypeSelected(int codesetId)
        {
            // The codeset is looked up by id and compared by Name. Any name other than
            // KZ_ZUABGANG_VERNICHT_VORBEZ selects the free type and enables the farm search
            // button.
            if (_codesetsRep.GetCodesetWithId(codesetId).Name == "KZ_ZUABGANG_VERNICHT_VORBEZ")
            {
                _currentMovementType = MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ;

                // if prepaid execution is selected > Execution per farm required > farm is set > Disable Farm Selection!
                if (!IsComingFromChildView)
                {
                    _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchFarm, false);
                }
            }
            else
            {
                _currentMovementType = MovementType.KZ_ZUABGANG_VERNICHT_FREI;
                _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchFarm, true);
            }

            // After a return from a child screen, the selections are kept and the flag is used up.
            // Otherwise switching the type clears all selections with a mode 0 reset, which also
            // starts a new order number.
            if (!IsComingFromChildView)
            {
                OnResetView(0);
            }
            else
            {
                IsComingFromChildView = false;
            }
            _stockMovementView.PrepareViewForMovementType(_currentMovementType);
        }

        /// <summary>
        /// Saves the value for the portion number. If there is not enough material for the current BullStock then a dialog is shown.
        /// </summary>
        public void OnPortionChanged()
        {
            // The amount is stored even when it exceeds the stock; the warning is only shown.
            // Example: a stock of 3 with input "5" warns and stores 5, and ValidatePortion then
            // blocks the save. Text that does not parse, or a value of zero or less, stores 0.
            int amount = 0;
            if (_stockMovementView != null && _stockMovementView.Portion.Length > 0)
            {
                int.TryParse(_stockMovementView.Portion.ToString(), out amount);
                if (amount > 0)
                {
                    if ((_currentBullStock != null) && (amount > _currentBullStock.Amount) && (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT))
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderAttention), R.GetString(Resource.String.MessageMovementStockLow));
                    }
                }
            }
            _currentAmountOfPortions = amount;

        }

        /// <summary>
        /// Saves the selected reason of destruction.
        /// </summary>
        /// <param name="codesetId"></param>
        public void OnReasonOfDestructionSelected(int codesetId)
        {
            // Stores whatever the lookup returns. A null result blocks saving in
            // ValidateDestruction.
            _currentReasonOfDestruction = _codesetsRep.GetCodesetWithId(codesetId);
        }

        /// <summary>
        /// Saves the value for the region number of the farm.
        /// </summary>
        public void OnRegionOfFarmChanged()
        {
            if (_stockMovementView != null)
            {
                // Only copies the region text. No farm search is run here.
                _currentRegionNumber = _stockMovementView.FarmRegion;
            }
        }

        /// <summary>
        /// Kind of a KeyPressedAction for the view. Mode 0 resets all values and clears all containing items.
        /// Mode 1 resets all values and items except the farm. Mode 2 only resets the bull, charge and portion.
        /// </summary>
        /// <param name="mode"></param>
        public void OnResetView(int mode)
        {
            switch (mode)
            {
                // Mode 0 also sets the sequence to -1 and empties the number, so
                // GenerateNumberOfDeliveryOrderAndShow builds a new order number from settings. It
                // also disables the save button and enables farm search again only for the free
                // type.
                case 0:
                    _currentFarm = null;
                    _currentBull = null;
                    _currentDeliveryOrderDate = DateTime.Now;
                    _currentDeliveryOrderNumber = "";
                    _currentSequenceNumber = -1;
                    _currentListOfChargesForBull = new List<KeyValuePair<int, string[]>>();
                    _currentBullStock = null;
                    _currentAmountOfPortions = 0;
                    _sequenceNumberForCurrentOrder = 1;

                    if (_stockMovementView != null)
                    {
                        _stockMovementView.DeliveryOrderDate = _currentDeliveryOrderDate.ToString("d");
                        GenerateNumberOfDeliveryOrderAndShow();
                        _stockMovementView.FarmName = "";
                        _stockMovementView.FarmNumber = "";
                        _stockMovementView.FarmRegion = _currentRegionNumber;
                        _stockMovementView.Portion = "";
                        _stockMovementView.BullBreed = "";
                        _stockMovementView.BullName = "";
                        _stockMovementView.BullNumber = "";
                        _stockMovementView.BullPrice = decimal.Zero;
                        _stockMovementView.EnableViewElements((int)ViewElement.ButtonSaveMovementData, false);
                        if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
                        {
                            _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchFarm, true);
                        }
                        RefreshMovementsTable();
                    }
                    break;

                // Mode 1 keeps the farm but empties number and sequence, so a new delivery order
                // number is built. When a technician is present, that resets the item counter to
                // 1. The movement table is not reloaded here.
                case 1:
                    _currentBull = null;
                    _currentDeliveryOrderDate = DateTime.Now;
                    _currentDeliveryOrderNumber = "";
                    _currentSequenceNumber = -1;
                    _currentListOfChargesForBull = new List<KeyValuePair<int, string[]>>();
                    _currentBullStock = null;
                    _currentAmountOfPortions = 0; ;
                    
                    if (_stockMovementView != null)
                    {
                        _stockMovementView.Portion = "";
                        _stockMovementView.BullBreed = "";
                        _stockMovementView.BullName = "";
                        _stockMovementView.BullNumber = "";
                        _stockMovementView.BullPrice = decimal.Zero;
                        GenerateNumberOfDeliveryOrderAndShow();
                    }
                    break;

                // Mode 2 keeps the farm, date and order number, so more movements can be added to
                // the same order. The reload shows the one just saved.
                case 2:
                    _currentBull = null;
                    _currentListOfChargesForBull = new List<KeyValuePair<int, string[]>>();
                    _currentBullStock = null;
                    _currentAmountOfPortions = 0;

                    if (_stockMovementView != null)
                    {
                        _stockMovementView.Portion = "";
                        _stockMovementView.BullBreed = "";
                        _stockMovementView.BullName = "";
                        _stockMovementView.BullNumber = "";
                        _stockMovementView.BullPrice = decimal.Zero;
                        RefreshMovementsTable();
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Creates a new movement entry, if the requirements are met. Default values are set up afterwards for easier multi movement creation.
        /// </summary>
        public void OnSaveDestruction()
        {
            BullStocks differentBullStock = null;
            
            // Prepaid destruction is tied to a farm, so a missing farm stops the save before the
            // general checks run.
            if (IsCurrentDestructionTypePrepaid() && _currentFarm == null)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotSelected));
            }
            else
            {
                if (ValidateDestruction())
                {
                    if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_FREI)
                    {
                        var movement = new MovementDestructionOfFreeBullStocks(
                            _regularTechnician, 
                            _regularTechnician, 
                            _currentBull, 
                            _currentBullStock.ChargeNumber, 
                            _currentAmountOfPortions, 
                            _currentDeliveryOrderNumber, 
                            _sequenceNumberForCurrentOrder, 
                            _currentDeliveryOrderDate, 
                            _currentBookingType, 
                            _codesetsRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString()),
                            _currentReasonOfDestruction,
                            false);

                        if (movement != null)
                        {
                            // On success: move to the next position in the order, clear the charge
                            // flag, and store the sequence so the next new order carries on from
                            // it. The stock is reduced unless the role is PROGRAMMART_TIERARZT. A
                            // mode 2 reset then keeps the order open for further entries.
                            if (_movementsRep.SaveDestructionMovementOfFreeBullStocks(movement))
                            {
                                _sequenceNumberForCurrentOrder += 1;
                                _isChargeSelected = false;
                                _settingsHelper.UpdateSequenceNumberOfMovements(_currentSequenceNumber);
                                if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT)
                                {
                                    ManageBullStockAmount();
                                }
                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageMovementCreated));
                                OnResetView(2);
                                _stockMovementView.EnableViewElements((int)ViewElement.ButtonPrintDeliveryOrder, false);
                            }
                            else
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMovementCreationFailed));
                            }
                        }
                    }
                    else if (_currentMovementType == MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ)
                    {
                        // When the chosen charge belongs to a farm other than the selected one,
                        // the selected farm must have one stock of this bull with at least the
                        // requested portions. The first such stock is used, and otherwise the save
                        // is refused with a warning. Example: 4 portions requested and the
                        // selected farm holds stocks of 2 and 6, so the stock of 6 is used.
                        if (_currentFarm.Number != _currentBullStock.Farm.Number)
                        {
                            List<BullStocks> bullStocksFromSelectedFarm = _bullStocksRep.GetPrepaidBullStocksForCurrentBull(_currentBull, _currentFarm);

                            differentBullStock = bullStocksFromSelectedFarm.Where(s => s.Amount >= _currentAmountOfPortions).FirstOrDefault();
                            
                            if (differentBullStock == null)
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderAttention), R.GetString(Resource.String.MessageMovementStockLow2));
                                return;
                            }
                        }
                        var movement = new MovementDestructionOfPrepaidBullStocks(
                            _regularTechnician,
                            _regularTechnician,
                            _currentFarm,
                            _currentBull,
                            _currentBullStock.ChargeNumber,
                            _currentAmountOfPortions,
                            _currentDeliveryOrderNumber,
                            _sequenceNumberForCurrentOrder,
                            _currentDeliveryOrderDate,
                            _currentBookingType,
                            _codesetsRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ.ToString()),
                            _currentReasonOfDestruction,
                            false);
                        
                        if (movement != null) {
                        	if (_movementsRep.SaveDestructionMovementOfPrepaidBullstocks(movement))
                            {
                                _sequenceNumberForCurrentOrder += 1;
                                _isChargeSelected = false;
                                _settingsHelper.UpdateSequenceNumberOfMovements(_currentSequenceNumber);
                                if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_TIERARZT)
                                {
                                    ManageBullStockAmount();

                                    // Moves portions between farms. ManageBullStockAmount already
                                    // lowered the charge's original stock. The selected farm's
                                    // stock loses the portions, and a new stock with that amount
                                    // is created on the charge's farm under the selected farm's
                                    // charge number. A pair of rebook movements is then recorded.
                                    // Example: origin stock 4 and selected farm stock 6, with 4
                                    // portions: the origin stock is deleted, the farm stock drops
                                    // to 2, and a new stock of 4 is saved.
                                    if (differentBullStock != null)
                                    {
                                        differentBullStock.Amount = differentBullStock.Amount - _currentAmountOfPortions;

                                        var newBullStock = new BullStocks()
                                        {
                                            Bull = _currentBull,
                                            Farm = _currentBullStock.Farm,
                                            Amount = _currentAmountOfPortions,
                                            ChargeNumber = differentBullStock.ChargeNumber
                                        };

                                        _bullStocksRep.UpdateBullStock(differentBullStock);
                                        _bullStocksRep.SaveBullStock(newBullStock);

                                        CreateRebookMovement(_currentBullStock.Farm, differentBullStock.ChargeNumber, _currentAmountOfPortions);
                                    }
                                }
                                _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageMovementCreated));
                                OnResetView(2);
                                _stockMovementView.EnableViewElements((int)ViewElement.ButtonPrintDeliveryOrder, false);
                            }
                            else
                            {
                                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageMovementCreationFailed));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the Bull selection view and preselects the type so that the Prepaid/Free destruction and own/other farm status is taken into consideration. 
        /// After the selection, the search view returns with the selected bull and prepares the charge selection.
        /// </summary>
        public void OnSearchBull()
        {
            // Same pattern as the other searches: detach from the view, mark the child state, and
            // open the bull screen. Prepaid destruction lists only bulls of the own farm
            // (BullsOwnFarm), and every other type lists all bulls. The current farm is handed
            // over.
            _stockMovementView.MyViewCreated -= new Action(InitializeView);
            _stockMovementView = null;

            IsComingFromChildView = true;
            var bullSelectionView = (IBullSelectionView)_viewHelper.SwitchView(ViewDefinitions.BullSelection, false);
            ShowBulls typeOfBulls = IsCurrentDestructionTypePrepaid() ? ShowBulls.BullsOwnFarm : ShowBulls.BullsAll;

            var bullSelectionPresenter = new BullSelectionPresenter(bullSelectionView, _viewHelper, false, typeOfBulls, false)
            {
                CurrentFarm = _currentFarm
            };
            bullSelectionPresenter.BullSelectedAction += new Action<int>((int bullId) =>
            {
                _stockMovementView = (IStockMovementsView)_viewHelper.SwitchView(ViewDefinitions.StockMovements, false);
                _stockMovementView.MyViewCreated += new Action(() =>
                {
                    // PrepareChargeSelection(false) may take a single charge at once, clear the
                    // bull when it has no stock, or open the charge screen when there are several.
                    // In that last case the view becomes null, so the button update and
                    // InitializeView below are skipped.
                    SetSelectedBullToCurrent(bullId);
                    PrepareChargeSelection(false);
                    if (_stockMovementView != null) {
                        _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchBull, true);
                        InitializeView();
                    }
                });
            });
            bullSelectionPresenter.BullSelectionCanceled += new Action(() =>
            {
                ReturnFromSelectionView();
            });
        }

        /// <summary>
        /// Opens the charge selection view. After the selection the search view returns with the selected values and sets the values.
        /// </summary>
        public void OnSearchCharge()
        {
            // Passing true opens the screen even when the bull has only one stock.
            PrepareChargeSelection(true);
        }

        /// <summary>
        /// Opens the delivery order selection view. After the selection the search view returns with the selected values and sets the values.
        /// </summary>
        public void OnSearchDeliveryOrder()
        {
            _stockMovementView.MyViewCreated -= new Action(InitializeView);
            _stockMovementView = null;

            IsComingFromChildView = true;
            var deliveryOrderSelectionView = (IDeliveryOrderSelectionView)_viewHelper.SwitchView(ViewDefinitions.DeliveryOrderSelection, false);
            // The selection presenter receives the current farm and movement type.
            var deliveryOrderSelectionPresenter = new DeliveryOrderSelectionPresenter(deliveryOrderSelectionView, _viewHelper)
            {
               CurrentFarm = _currentFarm,
               CurrentMovementType = _currentMovementType
            };

            deliveryOrderSelectionPresenter.DeliveryOrderSelectedAction += new Action<int>((int deliveryOrderId) =>
            {
                _stockMovementView = (IStockMovementsView)_viewHelper.SwitchView(ViewDefinitions.StockMovements, false);
                _stockMovementView.MyViewCreated += new Action(() =>
                {
                    // Taking over the order number and date makes InitializeView show that order
                    // and its movements instead of building a new number.
                    SetSelectedDeliveryOrderToCurrent(deliveryOrderId);
                    if (_stockMovementView != null) {
                        _stockMovementView.EnableViewElements((int)ViewElement.ButtonPrintDeliveryOrder, false);
                        InitializeView();
                    }
                });
            });
            deliveryOrderSelectionPresenter.DeliveryOrderSelectionCanceled += new Action(() =>
            {
                ReturnFromSelectionView();
            });
        }



        /// <summary>
        /// Opens the Farm selection view with the current region number as preselected region text field. After the selection the search view returns with the selected 
        /// values and sets the values.
        /// </summary>
        public void OnSearchFarm()
        {
            _stockMovementView.MyViewCreated -= new Action(InitializeView);
            _stockMovementView = null;

            IsComingFromChildView = true;
            var farmSelectionView = (IFarmSelectionView)_viewHelper.SwitchView(ViewDefinitions.FarmSelection, false);
            var farmSelectionPresenter = new FarmSelectionPresenter(farmSelectionView, _viewHelper, _currentRegionNumber, true);
            farmSelectionPresenter.FarmSelectedAction += new Action<int>((int farmId) =>
            {
                _stockMovementView = (IStockMovementsView)_viewHelper.SwitchView(ViewDefinitions.StockMovements, false);
                _stockMovementView.MyViewCreated += new Action(() =>
                {
                    // The farm is set before InitializeView so the view shows it. The mode 1 reset
                    // afterwards clears the bull and builds a new order number, replacing the one
                    // InitializeView just showed.
                    SetSelectedFarmToCurrent(farmId);
                    InitializeView();
                    OnResetView(1);
                });
            });
            farmSelectionPresenter.FarmSelectionCanceled += new Action(() =>
            {
                ReturnFromSelectionView();
            });
        }

        /// <summary>
        /// Saves the selecting table sorting mode.
        /// </summary>
        /// <param name="sortingType"></param>
        public void OnTableSortingModeChanged(TableSortingMode sortingType)
        {
            _currentSortingType = sortingType;
            // The sorting mode is also saved in settings, not only in this field.
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        /// <summary>
        /// Searches for the specified bull number and sets the GUI elements with the obtained data.
        /// </summary>
        public void SearchBullByNumber()
        {
            if (!_searching)
            {
                _searching = true;
                if (_stockMovementView != null)
                {
                    string number = _stockMovementView.BullNumber;
                    // Only an 8-character number is searched; any other length does nothing and
                    // shows no message. On a match, the bull's name, price and breed are shown.
                    if (number.Length == 8)
                    {
                        Bull foundBull = null;
                        foundBull = _bullsRep.GetBullWithNumber(number);
                        if (foundBull != null)
                        {
                            _currentBull = foundBull;
                            _stockMovementView.BullName = _currentBull.Name;
                            
                            GetRequiredDataForBullAndShow();
                            if (_stockMovementView != null) {
                                _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchBull, true);
                            }
                            // If a charge was flagged by an earlier selection, it is kept and the
                            // flag is cleared. Otherwise the charge is cleared and a charge
                            // selection starts, which may pick a single stock or open the charge
                            // screen.
                            if (!_isChargeSelected)
                            {
                                _currentBullStock = null;
                                PrepareChargeSelection(false);
                            }
                            else
                            {
                                _isChargeSelected = false;
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageBullNotPresent));
                            // The guard must be released before this early return; otherwise every
                            // later search would be ignored.
                            _searching = false;
                            return;
                        }
                    }
                }
                _searching = false;
            }
        }

        /// <summary>
        /// Searches for the specified farm number with the specified region number and sets the GUI elements with the obtained data.
        /// </summary>
        public void SearchFarmByNumberAndRegion()
        {
            if (!_searching)
            {
                _searching = true;
                if (_stockMovementView != null)
                {
                    string number = _stockMovementView.FarmNumber;
                    // The region is copied from the view before the length checks, so it changes
                    // even when the search fails.
                    _currentRegionNumber = _stockMovementView.FarmRegion;
                    if (number.Length == 6)
                    {
                        Farm foundFarm = null;
                        // A region that is not exactly two characters leaves foundFarm null, and
                        // the user sees the same warning as for an unknown farm.
                        if (_currentRegionNumber.Length == 2)
                        {
                            foundFarm = _farmsRep.GetFarmWithNumberAndRegion(number, _currentRegionNumber);
                        }

                        if (foundFarm != null)
                        {
                            _currentFarm = foundFarm;
                            _stockMovementView.FarmName = _currentFarm.Name;
                            // Outside the return from a child screen, finding a farm clears the
                            // bull and starts a new order number through mode 1, and the farm
                            // search button stays enabled.
                            if (!IsComingFromChildView)
                            {
                                OnResetView(1);
                                _stockMovementView.EnableViewElements((int)ViewElement.ButtonSearchFarm, true);
                            }
                        }
                        else
                        {
                            _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageFarmNotPresent));
                            _searching = false;
                            // The guard is reset before the optional mode 1 reset, so a search
                            // started from the reset's view updates is not blocked.
                            if (!IsComingFromChildView)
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

        #endregion IStockMovementsPresenter implementation
    }
}
