/*
 * Fills the bull details view from CurrentBull when the view raises MyViewCreated. It writes the
 * bull's identity fields, price and insemination data, and the summed amounts of free and prepaid
 * stock read from the stock repository. CurrentBull must be set before the view fires its creation
 * event. OnBackToBullSelection raises ReturnToListOfBulls, which the owning presenter handles to
 * switch back to the list.
 */
using System;
using System.Collections.Generic;

using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Helper;

namespace ZalnoRen.MVP.BullDetails
{
    public class BullDetailsPresenter : IBullDetailsPresenter
    {
        IBullDetailsView _bullDetailsView;

        Bull _currentBull;

        RepositoryBullsSqlite bullRep = new RepositoryBullsSqlite();
        RepositoryBullStocksSqlite bullStocksRep = new RepositoryBullStocksSqlite();
        IViewHelper _viewHelper;
        SettingsHelper _settingsHelper;

        #region BackEvents

        public event Action ReturnToListOfBulls;
        #endregion

        #region Properties
        public Bull CurrentBull
        {
            get { return _currentBull; }
            set { _currentBull = value; }
        }

        #endregion

        #region Constructors
        public BullDetailsPresenter(IBullDetailsView bullDetailsView, IViewHelper viewHelper)
        {
            _bullDetailsView = bullDetailsView;
            _viewHelper = viewHelper;
            _settingsHelper = new SettingsHelper();

            _bullDetailsView.MyViewCreated += InitializeView;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Sums Amount over every entry; an empty list gives 0, e.g. amounts 2 and 5 give 7.
        /// </summary>
        private int GetBullStocksAmount(List<BullStocks> stocks)
        {
            int bullStocksAmount = 0;
            foreach (BullStocks bullStocks in stocks)
            {
                bullStocksAmount += bullStocks.Amount;
            }
            return bullStocksAmount;
        }

        private void SetDefaultValues()
        {
            // With no bull or no view nothing is written, and the view keeps whatever it shows by
            // default.
            if (_currentBull != null && _bullDetailsView != null)
            {

                List<BullStocks> stocksFree = bullStocksRep.GetFreeBullStocksForCurrentBull(_currentBull);
                // The prepaid list depends on the role of the current user session, so the same
                // bull can show different prepaid totals per role.
                List<BullStocks> stocksPrepaid = bullStocksRep.GetPrepaidBullStocksForCurrentBull(_currentBull, _settingsHelper.GetRoleForCurrentUserSession());
                int bullStocksAmountFree = GetBullStocksAmount(stocksFree);
                int bullStocksAmountPrepaid = GetBullStocksAmount(stocksPrepaid);
                decimal price = _currentBull.Price;

                _bullDetailsView.Name = _currentBull.Name;
                _bullDetailsView.Number = _currentBull.Number;
                _bullDetailsView.Father = _currentBull.Father;
                _bullDetailsView.MotherFather = _currentBull.MotherFather;
                _bullDetailsView.Breed = _currentBull.Breed;
                _bullDetailsView.TestBull = _currentBull.IsTestBull.Value;
                // A price of zero or less is shown as empty text; a positive price uses
                // decimal.ToString in the current culture.
                _bullDetailsView.Price = price > decimal.Zero ? price.ToString() : "";
                _bullDetailsView.StockFree = bullStocksAmountFree.ToString();
                _bullDetailsView.StockPrepaid = bullStocksAmountPrepaid.ToString();
                _bullDetailsView.InseminationAmount = _currentBull.InseminationAmount.ToString();
                // DateTime.MinValue marks a missing date and shows as empty; other dates use the
                // culture's short date pattern "d".
                _bullDetailsView.InseminationDate = _currentBull.InseminationDate == DateTime.MinValue ? "" : _currentBull.InseminationDate.ToString("d");
            }
        }

        #endregion

        #region IPresenter Members
        public object GUI
        {
            get
            {
                return _bullDetailsView;
            }
        }

        public void InitializeView()
        {
            SetDefaultValues();
            // The view is attached only after all fields have been filled.
            _bullDetailsView.onAttach(this);
        }

        #endregion

        public void OnBackToBullSelection()
        {
            ReturnToListOfBulls?.Invoke();
        }
    }
}
