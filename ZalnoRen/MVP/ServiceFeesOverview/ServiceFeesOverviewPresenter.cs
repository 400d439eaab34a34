/*
 * Shows every service fee in a two-column table of service description and amount. The work is
 * done synchronously: when the view raises MyViewCreated, InitializeView attaches the presenter,
 * and SetDefaultValues builds headers and rows on the calling thread before passing them to the
 * view, with no sort mode and no progress bar.
 */
using System.Collections.Generic;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using System.Globalization;

namespace ZalnoRen.MVP.ServiceFeesOverview {
    public class ServiceFeesOverviewPresenter : IServiceFeesOverviewPresenter {
        #region Private variables
        private IServiceFeesOverviewView _serviceFeesOverview;
        private IViewHelper _viewHelper;

        private List<TableHeaderColumn> headerForServiceFeesTable;
        private List<TableContentRow> rowsForServiceFeesTable;

        private RepositoryServiceFeeSqlite _serviceFeeRep = new RepositoryServiceFeeSqlite();
        private SettingsHelper _settingsHelper = new SettingsHelper();
        #endregion
        #region Constructors
        public ServiceFeesOverviewPresenter(IServiceFeesOverviewView view, IViewHelper viewManager) {
            _serviceFeesOverview = view;
            _viewHelper = viewManager;

            _serviceFeesOverview.MyViewCreated += InitializeView;
        }
        #endregion
        #region Private methods
        private void PrepareHeadersForServiceFeesTable() {
            headerForServiceFeesTable = new List<TableHeaderColumn>();
            headerForServiceFeesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldService), 75, typeof(string), Domain.Enums.TextAlign.LEFT, true));
            headerForServiceFeesTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldFee), 25, typeof(int), Domain.Enums.TextAlign.RIGHT, true));
        }

        private void PrepareRowsForServiceFeesTable() {
            rowsForServiceFeesTable = new List<TableContentRow>();
            List<ServiceFee> serviceFeeList = _serviceFeeRep.GetAllServiceFees();

            List<string> serviceFeeString = new List<string>();
            foreach (ServiceFee service in serviceFeeList) {
                serviceFeeString = null;
                serviceFeeString = new List<string>();
                // Each row shows the description of the fee's Service and is keyed by the fee's
                // Id.
                serviceFeeString.Add(service.Service.Description);
                // Amounts are formatted as currency in the de-DE culture whatever the device
                // culture, for example 12.5 becomes "12,50 €".
                serviceFeeString.Add(service.Amount.ToString("C", CultureInfo.CreateSpecificCulture("de-DE")));
                rowsForServiceFeesTable.Add(new TableContentRow(service.Id, serviceFeeString));
            }
        }

        /// <summary>
        /// Headers and rows must both be built before ShowTableOfServiceFees, which receives the
        /// two lists.
        /// </summary>
        private void SetDefaultValues() {
            PrepareHeadersForServiceFeesTable();
            PrepareRowsForServiceFeesTable();
            _serviceFeesOverview.ShowTableOfServiceFees(rowsForServiceFeesTable, headerForServiceFeesTable);
        }
        #endregion
        #region IPresenter
        public object GUI {
            get { return _serviceFeesOverview; }
        }

        public void InitializeView() {
            _serviceFeesOverview.onAttach(this);
            SetDefaultValues();
        }
        #endregion
    }
}
