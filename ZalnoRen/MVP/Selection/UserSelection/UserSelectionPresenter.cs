/*
 * Lists users in a sortable two-column table of name and personal number, reports a chosen user id
 * or a cancellation through events, and can leave one user out. MyViewCreated triggers
 * InitializeView, which attaches the presenter; SetDefaultValues then reads the saved sort mode
 * for UserSelection, builds headers and rows on a background thread and passes them to the view on
 * the UI thread. Rows and headers are rebuilt every time the view is created. Sort changes are
 * kept in memory and saved through SettingsHelper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using Android.Views;
using Android.App;

namespace ZalnoRen.MVP.Selection.UserSelection {
    #region Class: UserSelectionPresenter
    public class UserSelectionPresenter : IUserSelection{

        #region Private variables

        private IUserSelectionView _userSelectionView;
        private IViewHelper _viewHelper;
        /// <summary>
        /// Null when the two-argument constructor is used; otherwise the user with the same
        /// personal number is left out of the list.
        /// </summary>
        private User _userToHide;

        private TableSortingMode _currentSortingType;

        private List<TableHeaderColumn> _headerForUsersTable;
        private List<TableContentRow> _rowsForUsersTable;
        private SettingsHelper _settingsHelper = new SettingsHelper();
        private RepositoryUsersSqlite _userRep = new RepositoryUsersSqlite();
        private int currentSelectedPosition = -1;
        #endregion

        #region Events

        public event System.Action<int> UserSelectedAction;
        public event System.Action UserSelectionCanceled;

        #endregion

        #region Construcors

        public UserSelectionPresenter(IUserSelectionView userSelectionView, IViewHelper viewHelper) {
            _userSelectionView = userSelectionView;
            _viewHelper = viewHelper;

            _userSelectionView.MyViewCreated += InitializeView;
        }

        public UserSelectionPresenter(IUserSelectionView userSelectionView, IViewHelper viewHelper, User hideUser) {
            _userToHide = hideUser;
            _userSelectionView = userSelectionView;
            _viewHelper = viewHelper;

            _userSelectionView.MyViewCreated += InitializeView;
        }

        #endregion

        #region Private methods

        private void GetListOfUsers() {
            _rowsForUsersTable = new List<TableContentRow>();

            List<User> allUsers = _userRep.GetAllUsers();

            // Can the selected technician, move?
            if(_userToHide != null) {
                // Only the first user with a matching personal number is removed; with no match,
                // Remove gets null and the list is unchanged.
                var removedUser = allUsers.Where(u => u.PersonalNumber == _userToHide.PersonalNumber).FirstOrDefault();
                allUsers.Remove(removedUser);
            }

            List<string> userDisplayList = new List<string>();

            foreach (User user in allUsers) {
                userDisplayList = null;
                userDisplayList = new List<string>();
                userDisplayList.Add(user.Name);
                userDisplayList.Add(user.PersonalNumber);
                // Each row is keyed by the user's Id and shows name, then personal number.
                _rowsForUsersTable.Add(new TableContentRow(user.Id, userDisplayList));

            }

            // Headers are rebuilt after the rows, replacing the ones made at the start of the
            // background run.
            PrepareHeadersOfUserTable();
        }

        private void PrepareHeadersOfUserTable() {
            _headerForUsersTable = new List<TableHeaderColumn>();
            _headerForUsersTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldTech), 50, typeof(string), TextAlign.LEFT, true));
            _headerForUsersTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 50, typeof(int), TextAlign.LEFT, true));

            // Example: a mode with column 1 and ascending true flags the number header as the
            // ascending sort column; a column index of 2 or more marks nothing.
            if (_currentSortingType != null) {
                if (_headerForUsersTable.Count > _currentSortingType.NumberOfColumn) {
                    _headerForUsersTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
                    _headerForUsersTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
                }
            }
        }

        private void SetDefaultValues() {
            //Get the old sorting mode or set it with a default sort type, column 0 and acs sorting 
            TableSortingMode listSortingType = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.UserSelection);
            if (listSortingType != null) {
                _currentSortingType = listSortingType;
            } else {
                _currentSortingType = new TableSortingMode(ViewDefinitions.UserSelection, 0, true);
            }

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessagePreparingData));
            // The view is touched only inside RunOnUiThread, and the progress bar is stopped even
            // when the view is null.
            new Thread(() => {
                PrepareHeadersOfUserTable();
                GetListOfUsers();

                _viewHelper.RunOnUiThread(() => {
                    _viewHelper.ProgressBarStop();
                    if (_userSelectionView != null) {
                        _userSelectionView.ShowTableOfUsers(_rowsForUsersTable, _headerForUsersTable, _currentSortingType);
                    }

                });
            }).Start();
        }

        #endregion

        #region IPresenter

        public object GUI {
            get {
                return _userSelectionView;
            }
        }

        public void InitializeView() {
            _userSelectionView.onAttach(this);
            SetDefaultValues();
        }

        #endregion

        #region IPresenterUserSelection

        public void CancelSelection() {
            if (UserSelectionCanceled != null) {
                UserSelectionCanceled();
            }
        }

        public void OnSaveSelection(int position) {
            currentSelectedPosition = position;
        }

        public void OnTableSortingModeChanged(TableSortingMode sortingType) {
            _currentSortingType = sortingType;
            _settingsHelper.SaveListSortingType(_currentSortingType);
        }

        public void OnUserSelected(int userID) {
            // Ids of zero or below are ignored, as is a pick with no handler subscribed.
            if (userID > 0) {
                if (UserSelectedAction != null) {
                    UserSelectedAction(userID);
                }
            }
        }

        #endregion

    }
    #endregion
}
