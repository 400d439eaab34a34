/*
 * Drives a charge-selection view: the constructor subscribes to the view's MyViewCreated event,
 * and when it fires the presenter attaches itself, sets the title from the current bull and fills
 * the table. Table data comes from ChargeSelectionHelper according to the selection mode, Free or
 * Prepaid. CurrentBull must be set before the view is created because the title reads its Name and
 * Number, and Prepaid mode also needs CurrentFarm. The user's choice or cancellation reaches the
 * caller only through the two events.
 */
using System;
using System.Collections.Generic;

using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.Selection.ChargeSelection
{
    public class ChargeSelectionPresenter : IChargeSelection, IPresenter
    {
        #region Fields

        private ChargeSelectionHelper _chargeSelectionHelper;
        private IChargeSelectionView _chargeSelectionView;
        private Domain.Bull _currentBull;
        private Domain.Farm _currentFarm;
        private Domain.Enums.MovementType _currentMovementType;
        private List<TableHeaderColumn> _headerForChargesTable;
        private ChargeSelectionMode _mode;
        private List<TableContentRow> _rowsForChargesTable;
        private IViewHelper _viewHelper;
        private SettingsHelper _settingsHelper = new SettingsHelper();

        #endregion Fields

        #region Public Constructors

        /// <summary>
        /// The helper receives the same view helper, so its warning dialogs appear through the view
        /// this presenter controls.
        /// </summary>
        public ChargeSelectionPresenter(IChargeSelectionView chargeSelectionView, IViewHelper viewHelper, List<TableHeaderColumn> headerForChargesTable, List<TableContentRow> rowsForChargesTable, ChargeSelectionMode mode)
        {
            _headerForChargesTable = headerForChargesTable;
            _rowsForChargesTable = rowsForChargesTable;
            _chargeSelectionView = chargeSelectionView;
            _viewHelper = viewHelper;
            _chargeSelectionView.MyViewCreated += InitializeView;
            _mode = mode;
            this._chargeSelectionHelper = new ChargeSelectionHelper(this._viewHelper);
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Carries the chosen charge or stock Id and the backToPreviousView flag given by the view.
        /// </summary>
        public event Action<int, bool> ChargeSelectedAction;

        public event Action ChargeSelectionCanceled;

        #endregion Public Events

        #region Public Properties

        public Domain.Bull CurrentBull
        {
            get
            {
                return _currentBull;
            }
            set
            {
                _currentBull = value;
            }
        }

        public Domain.Farm CurrentFarm
        {
            get
            {
                return _currentFarm;
            }
            set
            {
                _currentFarm = value;
            }
        }

        public Domain.Enums.MovementType CurrentMovementType
        {
            get
            {
                return _currentMovementType;
            }
            set
            {
                _currentMovementType = value;
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void SetDefaultValues()
        {
            string idBullTitle = R.GetString(Resource.String.FieldChargeSelection) + " " + _currentBull.Name + "(" + _currentBull.Number + ")";
            _viewHelper.SetViewTitle(idBullTitle);

            // The table is loaded only when header and row lists were passed in non-null;
            // SwitchMode then replaces them with lists built by the helper.
            if (this._chargeSelectionView != null && this._rowsForChargesTable != null && this._headerForChargesTable != null)
                this.SwitchMode(this._mode);
        }

        #endregion Private Methods

        #region Implementations

        public object GUI
        {
            get
            {
                return this._chargeSelectionView;
            }
        }

        /// <summary>
        /// The view is attached before the defaults are set, so it knows its presenter before the
        /// table is shown.
        /// </summary>
        public void InitializeView()
        {
            this._chargeSelectionView.onAttach(this);

            this.SetDefaultValues();
        }

        #endregion Implementations

        #region Charge Selection

        public void CancelSelection()
        {
            if (ChargeSelectionCanceled != null)
                ChargeSelectionCanceled();
        }

        /// <summary>
        /// Ids of zero or below raise no event, so a selection without a valid row is dropped.
        /// </summary>
        public void OnChargeSelected(int chargeID, bool backToPreviousView)
        {
            if (chargeID > 0)
            {
                if (ChargeSelectedAction != null)
                    ChargeSelectedAction(chargeID, backToPreviousView);
            }
        }

        #endregion Charge Selection

        #region Public Methods

        /// <summary>
        /// The helper replaces the header and row fields through ref, so the view is shown the
        /// newly built lists. When there is no bull or no stock, those lists are empty and an empty
        /// table is shown after any warning. A mode other than Free or Prepaid leaves the current
        /// lists as they are.
        /// </summary>
        public void SwitchMode(ZalnoRen.Domain.Enums.ChargeSelectionMode mode)
        {
            _mode = mode;
            BullStocks bullStock = null;
            switch (this._mode)
            {
                case ChargeSelectionMode.Free:
                    this._chargeSelectionHelper.FreeBullStocksForCurrentBull(ref this._headerForChargesTable, ref this._rowsForChargesTable, CurrentBull, ref bullStock);
                    break;

                case ChargeSelectionMode.Prepaid:
                    this._chargeSelectionHelper.PrepaidBullStocksForCurrentBull(ref this._headerForChargesTable, ref this._rowsForChargesTable, CurrentBull, ref bullStock, CurrentFarm);

                    break;
            }
            this._chargeSelectionView.SwitchMode(this._mode);
            this._chargeSelectionView.ShowTableOfCharges(this._rowsForChargesTable, this._headerForChargesTable);
        }

        #endregion Public Methods
    }
}
