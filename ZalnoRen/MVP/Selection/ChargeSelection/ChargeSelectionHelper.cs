/*
 * Turns charge and bull-stock data from the SQLite repositories into header and row lists for a
 * charge-selection table, or picks a single bull stock without showing a table. The table methods
 * replace the caller's header and row lists through ref parameters and return false when there is
 * no bull or no data. They show a warning dialog through the view helper when a bull has no
 * stocks. The current session role, read through the settings helper, decides whether stocks with
 * a zero amount still count when one stock is picked automatically. Rows are keyed by the Id of
 * the charge or stock they show.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalnoRen.MVP.Selection.ChargeSelection
{
    public class ChargeSelectionHelper
    {
        #region Fields

        private RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();

        private RepositoryChargeSqlite _chargeRep = new RepositoryChargeSqlite();

        private ZalnoRen.Helper.SettingsHelper _settingsHelper;

        private ZalnoRen.MVP.MvpInterfaces.IViewHelper _viewHelper;

        #endregion Fields

        #region Public Constructors

        public ChargeSelectionHelper(IViewHelper viewHelper)
        {
            _viewHelper = viewHelper;
            _settingsHelper = new SettingsHelper();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// The header and an empty row list are assigned before the query, so the caller gets fresh
        /// lists even when false is returned. With two or more charges, each becomes a one-column
        /// row keyed by its Id. With exactly one charge, no rows are built: its number goes to
        /// chargeNumber and the method returns true. A null or empty result returns false.
        /// </summary>
        public bool ChargeFromChargeTable(ref List<TableHeaderColumn> headerForChargesTable, ref List<TableContentRow> rowsForChargesTable, Bull bull, Farm farm, User container, ref string chargeNumber)
        {
            headerForChargesTable = PrepareHeaderForChargeTable();
            rowsForChargesTable = new List<TableContentRow>();
            List<string> rowContent = null;
            List<Charge> charges = this._chargeRep.GetChargesWithFarmBullContainer(bull, container, farm);
            if (charges != null && charges.Count > 1)
            {
                foreach (var c in charges)
                {
                    rowContent = new List<string>();
                    rowContent.Add(c.ChargeNumber);
                    rowsForChargesTable.Add(new TableContentRow(c.Id, rowContent));
                    rowContent = null;
                }
            }
            else if (charges != null && (charges.Count == 1))
                chargeNumber = charges[0].ChargeNumber;
            else
                return false;

            return true;
        }

        /// <summary>
        /// Builds a two-column table of charge number and amount, one row per free stock of the
        /// bull, keyed by the stock Id. A null bull returns false with the fresh empty lists. A
        /// bull with no free stocks shows the warning dialog and returns false.
        /// </summary>
        public bool FreeBullStocksForCurrentBull(ref List<TableHeaderColumn> headerForChargesTable, ref List<TableContentRow> rowsForChargesTable, Bull bull, ref BullStocks bullStock)
        {
            headerForChargesTable = PrepareHeadersForChargeTable(false);
            rowsForChargesTable = new List<TableContentRow>();
            if (bull != null)
            {
                List<BullStocks> bullStocks = this._bullStocksRep.GetFreeBullStocksForCurrentBull(bull);
                List<string> rowContent = new List<string>();
                if (bullStocks.Count == 0)
                {
                    this._viewHelper.ShowDialogMessage(R.GetString(ZalnoRen.Resource.String.HeaderWarning), R.GetString(ZalnoRen.Resource.String.MessageBullNoStocks));
                    bull = null;

                    return false;
                }
                foreach (var c in bullStocks)
                {
                    rowContent = new List<string>();
                    rowContent.Add(c.ChargeNumber);
                    rowContent.Add(c.Amount.ToString());
                    rowsForChargesTable.Add(new TableContentRow(c.Id, rowContent));
                    rowContent = null;
                }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Picks the first free stock of the bull into singleBullStock. For the
        /// PROGRAMMART_TIERARZT role every stock qualifies; for other roles only stocks with Amount
        /// above zero do. With amounts [0, 5], other roles get the stock with 5, while
        /// PROGRAMMART_TIERARZT gets the one with 0. If nothing qualifies, or the bull is null,
        /// singleBullStock keeps its previous value.
        /// </summary>
        public void OnSingleFreeBullStockSelected(Bull bull, ref BullStocks singleBullStock)
        {
            if (bull != null)
            {
                List<BullStocks> bullStocks = this._bullStocksRep.GetFreeBullStocksForCurrentBull(bull);

                List<string> rowContent = new List<string>();

                if (bullStocks != null)
                {
                    if (bullStocks.Count == 0)
                    {
                        this._viewHelper.ShowDialogMessage(R.GetString(ZalnoRen.Resource.String.HeaderWarning), R.GetString(ZalnoRen.Resource.String.MessageBullNoStocks));
                        bull = null;

                        return;
                    }
                    if (bullStocks.Count > 0)
                    {
                        List<BullStocks> bullStocksTemp = null;
                        if (this._settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
                            bullStocksTemp = bullStocks.ToList();
                        else
                            bullStocksTemp = bullStocks.Where(b => b.Amount > 0).ToList();

                        if (bullStocksTemp != null && bullStocksTemp.Count > 0)
                        {
                            var bullStock = bullStocksTemp[0];
                            if (bullStock != null)
                                singleBullStock = bullStock;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row per distinct charge number with four values: charge number, total amount,
        /// amount at the given farm, and amount at other farms. Stocks for the bull are loaded
        /// according to the session role. When stocks exist, farm and each stock's Farm are
        /// dereferenced, so they must not be null.
        /// </summary>
        public bool PrepaidBullStocksForCurrentBull(ref List<TableHeaderColumn> headerForChargesTable, ref List<TableContentRow> rowsForChargesTable, Bull bull, ref BullStocks bullStock, Farm farm)
        {
            headerForChargesTable = PrepareHeadersForChargeTable(true);
            rowsForChargesTable = new List<TableContentRow>();
            if (bull != null)
            {
                List<BullStocks> bullStocks = this._bullStocksRep.GetPrepaidBullStocksForCurrentBull(bull, this._settingsHelper.GetRoleForCurrentUserSession());
                List<string> rowContent = new List<string>();
                if (bullStocks.Count == 0)
                {
                    bullStock = null;
                    this._viewHelper.ShowDialogMessage(R.GetString(ZalnoRen.Resource.String.HeaderWarning), R.GetString(ZalnoRen.Resource.String.MessageBullNoStocks));

                    return false;
                }
                // Keeps the first stock of each charge number, in query order, so its Id
                // identifies the row for the whole charge.
                List<BullStocks> onlyDifferentBullStocks = bullStocks.GroupBy(r => r.ChargeNumber)
                  .Select(group => group.First())
                  .ToList();
                int sum = 0;
                int sum1 = 0;
                int sum2 = 0;
                // For each distinct charge all stocks are scanned again, so the cost grows with
                // distinct charges times stocks. Example: charge A with 3 at this farm and 2
                // elsewhere gives the row "A", "5", "3", "2".
                foreach (var bullStockZero in onlyDifferentBullStocks)
                {
                    // The sums are reset for every charge so amounts never carry over from the
                    // previous row.
                    sum1 = 0;
                    sum = 0;
                    sum2 = 0;
                    rowContent = new List<string>();
                    rowContent.Add(bullStockZero.ChargeNumber);

                    foreach (var b in bullStocks)
                    {
                        if (b.ChargeNumber == bullStockZero.ChargeNumber && b.Farm.Id == farm.Id)
                        {
                            sum1 += b.Amount;
                            sum += b.Amount;
                        }
                        else if (b.ChargeNumber == bullStockZero.ChargeNumber && b.Farm.Id != farm.Id)
                        {
                            sum1 += b.Amount;
                            sum2 += b.Amount;
                        }
                    }
                    // Values are added in the same order as the prepaid header columns: total,
                    // own, foreign.
                    rowContent.Add(sum1.ToString());
                    rowContent.Add(sum.ToString());
                    rowContent.Add(sum2.ToString());
                    rowsForChargesTable.Add(new TableContentRow(bullStockZero.Id, rowContent));
                    rowContent = null;
                }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// With anyPrepaid, stocks are loaded by session role; otherwise only those of the given
        /// farm are loaded. No stocks shows the warning dialog.
        /// </summary>
        public void SelectSinglePrepaidForCurrentFarm(Bull bull, ref BullStocks singleBullStock, Farm farm, bool anyPrepaid)
        {
            if (bull != null)
            {
                List<BullStocks> bullStocks = new List<BullStocks>();
                if (anyPrepaid)
                    bullStocks = _bullStocksRep.GetPrepaidBullStocksForCurrentBull(bull, _settingsHelper.GetRoleForCurrentUserSession());
                else
                    bullStocks = _bullStocksRep.GetPrepaidBullStocksForCurrentBull(bull, farm);

                if (bullStocks.Count == 0)
                {
                    this._viewHelper.ShowDialogMessage(R.GetString(ZalnoRen.Resource.String.HeaderWarning), R.GetString(ZalnoRen.Resource.String.MessageBullNoStocks));

                    return;
                }
                if (bullStocks.Count > 0)
                {
                    List<BullStocks> bullStocksTemp = null;
                    if (this._settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
                        bullStocksTemp = bullStocks.ToList();
                    else
                        bullStocksTemp = bullStocks.Where(r => r.Amount > 0).ToList();

                    // A stock is chosen only when exactly one qualifies after the role filter;
                    // with none or several, singleBullStock stays unchanged and the user must
                    // choose. Example: amounts 4 and 0 leave one stock for other roles, so it is
                    // chosen, but for PROGRAMMART_TIERARZT both remain and nothing is chosen.
                    if (bullStocksTemp != null && bullStocksTemp.Count == 1)
                    {
                        var bullStock = bullStocksTemp[0];
                        if (bullStock != null)
                        {
                            singleBullStock = bullStock;

                            return;
                        }
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// One charge column at width 100, matching the single value per row built in
        /// ChargeFromChargeTable.
        /// </summary>
        private List<TableHeaderColumn> PrepareHeaderForChargeTable()
        {
            List<TableHeaderColumn> headerForChargesTable = new List<TableHeaderColumn>();
            headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldCharge), 100, typeof(string), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));

            return headerForChargesTable;
        }

        /// <summary>
        /// Prepaid tables get a charge column of 40 plus total, own and foreign columns of 20 each;
        /// free tables get charge and total at 40 each. The column count must match the values
        /// added per row by the methods that use these headers.
        /// </summary>
        private List<TableHeaderColumn> PrepareHeadersForChargeTable(bool prepaid)
        {
            List<TableHeaderColumn> headerForChargesTable = new List<TableHeaderColumn>();
            if (prepaid == true)
            {
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldCharge), 40, typeof(string), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldTotal), 20, typeof(int), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldOwn), 20, typeof(int), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldForeign), 20, typeof(int), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
            }
            else
            {
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldCharge), 40, typeof(string), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
                headerForChargesTable.Add(new TableHeaderColumn(R.GetString(ZalnoRen.Resource.String.FieldTotal), 40, typeof(int), ZalnoRen.Domain.Enums.TextAlign.LEFT, false));
            }

            return headerForChargesTable;
        }

        #endregion Private Methods
    }
}
