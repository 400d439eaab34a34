/*
 * Drives the login screen for technicians, either registering a first regular technician when no
 * current technician is stored or logging in an existing one. The view's MyViewCreated event calls
 * InitializeView, which attaches the presenter and runs SetDefaultValues; that checks the stored
 * role and may jump straight to the insemination entry view, then fills the form from stored
 * settings. OnSubmit sends the form to DoRegistration or DoLogin depending on the isRegistration
 * flag set earlier. OnSearchUser swaps in a user selection view and rebinds a fresh login view
 * when it returns, so the presenter outlives several view instances.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.UserSelection;
using System.Collections.Generic;
using log4net;

namespace ZalnoRen.MVP.UserLogin
{
    #region Presenter definition
    public class UserLoginPresenter : IUserLoginPresenter, IPresenter
    {
        #region Fields
        /// <summary>
        /// Repositories and the settings helper are created once per presenter, so all its methods
        /// read and write through the same instances.
        /// </summary>
        IRepositoryCodesets codesetsRep = new RepositoryCodesetsPoolSqlite();
        private ILog _logger = LogManager.GetLogger("UserLoginPresenter");
        /// <summary>
        /// Set by OnUserNumberChanged, SetSelectedUserToCurrent or the session lookup in
        /// SetDefaultValues; DoLogin treats null as "no user selected".
        /// </summary>
        private User currentUser;
        /// <summary>
        /// Set to true by OnSearchUser and never set back here, so later SetDefaultValues runs keep
        /// currentUser instead of reloading it from the session.
        /// </summary>
        private bool isCominFromChildView = false;
        /// <summary>
        /// Only ever set to true, in SetDefaultValues, and it decides whether OnSubmit registers or
        /// logs in.
        /// </summary>
        private bool isRegistration = false;
        private IUserLoginView userLoginView;
        private IViewHelper viewHelper;
        Helper.SettingsHelper settingsHelper = new SettingsHelper();
        RepositorySettingsSqlite settingsRep = new RepositorySettingsSqlite();
        RepositoryUsersSqlite usersRep = new RepositoryUsersSqlite();
        #endregion

        #region Constructors
        /// <summary>
        /// Subscribing here means nothing is set up until the view raises MyViewCreated.
        /// </summary>
        public UserLoginPresenter(IUserLoginView view, IViewHelper viewManager)
        {
            UserLoginView = view;
            viewHelper = viewManager;

            // Events
            UserLoginView.MyViewCreated += InitializeView;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Moves the InitializeView subscription from the old view to the new one; without the
        /// unsubscribe the old view could still trigger initialization on this presenter.
        /// </summary>
        public void UpdateView(IUserLoginView view)
        {
            UserLoginView.MyViewCreated -= InitializeView;
            UserLoginView = null;
            UserLoginView = view;
            UserLoginView.MyViewCreated += InitializeView;
        }

        /// <summary>
        ///     DoLogin():
        ///     Stores the selected technician and the entered region as the current settings and
        ///     starts the default view. Shows a warning if no technician has been selected.
        /// </summary>
        private void DoLogin()
        {
            // currentUser is only non-null after a number lookup, a selection or a session lookup
            // succeeded.
            if (currentUser != null)
            {
                Setting setting1 = settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");
                // The personal number goes into the current-technician setting and the typed
                // region into the current-region setting; both must be stored before the default
                // view starts.
                setting1.Value = currentUser.PersonalNumber.ToString();
                settingsRep.UpdateCurrentSetting(setting1);

                Setting setting2 = settingsRep.GetSettingWithDescription("EINSTELL_REGION_CURRENT");
                setting2.Value = UserLoginView.UserRegion;
                settingsRep.UpdateCurrentSetting(setting2);
                StartWithDefaultView();
            }
            else
            {
                viewHelper.ShowDialogMessage("Warnung", "Es wurde noch kein Benutzer ausgewählt.");
            }
        }

        /// <summary>
        ///     DoRegistration():
        ///     Prepares the first technician after a fresh data import to the Pool and checks whether the
        ///     technician has entered his personal number correctly or not.
        /// </summary>
        private void DoRegistration()
        {
            // Only a four-character number is accepted, for example "1234" registers while "123"
            // or "12345" only shows the warning; the length is not checked for digits.
            if (UserLoginView.UserNumber.Length == 4)
            {
                User user = new User("Stammtechniker", UserLoginView.UserNumber, "", codesetsRep.GetCodesetWithName("KZ_TECHNIKERART_TECHANGESTELL"));
                usersRep.CreateNewUser(user);
                // The user is read back by personal number after creation, so the settings use the
                // stored record rather than the object built above.
                user = usersRep.GetUserWithPersonalNumber(UserLoginView.UserNumber);

                // The same number is written both as the regular technician and as the current
                // technician, so a later SetDefaultValues sees a non-empty current setting and
                // goes to normal login.
                Setting setting1 = settingsRep.GetSettingWithDescription("EINSTELL_STAMMTECHNIKER");
                setting1.Value = user.PersonalNumber.ToString();
                settingsRep.UpdateCurrentSetting(setting1);

                Setting setting2 = settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");
                setting2.Value = user.PersonalNumber;
                settingsRep.UpdateCurrentSetting(setting2);

                _logger.InfoFormat("Speichere die Stammtechnikernummer in den Einstellungen und für die Datenbank." +
                                   " Die RegTech.xml wird erstellt und Datenbank Key aktualisiert.");
                //anlegen der regtech.xml Datei
                _logger.InfoFormat("RegTech.xml erstellen");
                // Runs after the regular-technician setting is saved and receives that setting,
                // then the database key is reset, and only then does navigation start.
                settingsRep.ResetRegTechFile(setting1);

                //Key der Datenbank muss auf den aktuellen Stammtechniker updaten 
                _logger.InfoFormat("Datenbank-Key vom Default auf aktuellen Stammtechniker("
                                   + user.PersonalNumber + ") umstellen.");
                settingsRep.ResetKeyForDatabase();
                StartWithDefaultView();
            }
            else
            {
                viewHelper.ShowDialogMessage("Warnung", "Es wurde keine gültige Techniker-Nummer eingegeben.");
            }
        }

        /// <summary>
        /// Used when user selection is cancelled; the new login view gets the normal InitializeView
        /// handler, and currentUser keeps whatever it held before the search.
        /// </summary>
        private void ReturnFromSelectionView()
        {
            UserLoginView = null;
            UserLoginView = (IUserLoginView)viewHelper.SwitchView(ViewDefinitions.UserLogin, false);
            UserLoginView.MyViewCreated += InitializeView;
        }

        /// <summary>
        ///     SetDefaultValues():
        ///     Checks whether the app is running for the first time or not and decides, whether we have to check
        ///     if a technician has already logged in (currentTechnician setting != empty).
        /// </summary>
        private void SetDefaultValues()
        {
            // Navigation stays off while the login form is shown; StartWithDefaultView or
            // ProveUserSettingForRole turn it back on.
            viewHelper.EnableNavigation(false);
            // This may already switch to the insemination view; the method does not return
            // afterwards, so the login view below is still prepared.
            ProveUserSettingForRole();
           
            Setting currentSetting = settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");
            if (currentSetting != null)
            {
                _logger.InfoFormat("Current Settings for Technician:" + currentSetting.Value);
                // Only an empty string marks registration; a missing setting (null) falls through
                // to the normal login path.
                if (currentSetting.Value == "")
                {
                    isRegistration = true;
                    _logger.InfoFormat("Register user");
                }
            }

            if (isRegistration)
            {
                viewHelper.SetViewTitle("Registrieren");
                UserLoginView.PrepareView(isRegistration);
                UserLoginView.Information = "Es ist noch kein Datenbestand vorhanden. Dazu muss ein Stammtechniker durch " +
                                            "die Eingabe seiner Besamernummer registriert werden.";
            }
            else
            {
                _logger.InfoFormat("normal login");
                viewHelper.SetViewTitle("Anmelden");
                UserLoginView.PrepareView(isRegistration);
                UserLoginView.Information = "Als Techniker müssen Sie sich anmelden, um die App optimal nutzen zu können.";

                /**
                 * Den letzten Techniker mit vorausgefüllten Benutzerdaten hinterlegen
                 */
                if (!isCominFromChildView)
                {
                    currentUser = usersRep.GetUserFromCurrentSession();
                }

                if (currentUser != null)
                {
                    UserLoginView.UserNumber = currentUser.PersonalNumber;
                }
                else
                {
                    UserLoginView.UserNumber = "";
                }

                Setting currentRegionSetting = settingsRep.GetSettingWithDescription("EINSTELL_REGION_CURRENT");
                if (currentRegionSetting != null)
                {
                    UserLoginView.UserRegion = currentRegionSetting.Value;
                }
                else
                {
                    UserLoginView.UserRegion = "";
                }
            }
        }

        /// <summary>
        /// Decides from the session role whether the login form can be skipped: a role of default
        /// or NONE only logs, TIERARZT skips whenever a regular technician exists, and EBB skips
        /// only when a regular technician exists and exactly one user is stored.
        /// </summary>
        private void ProveUserSettingForRole()
        {
            _logger.InfoFormat("Start ProveUserSettingForRole()");
            UserRole role = settingsHelper.GetRoleForCurrentUserSession();
            User currentUser = settingsHelper.GetCurrentUser();
            User regularTechnician = settingsHelper.GetRegularTechnician();
            List<User> Users = usersRep.GetAllUsers();

            _logger.InfoFormat("Prove current Role:");
            if (role == default(UserRole) || role == UserRole.NONE)
            {
                _logger.InfoFormat("current role:" + role.ToString());
            }
            else if (role == UserRole.PROGRAMMART_TIERARZT)
            {
                _logger.InfoFormat("current role: TIERARZT");
                if (regularTechnician != null)
                {
                    // For TIERARZT the regular technician is also stored as the current technician
                    // before the view switch, which the EBB branch does not do.
                    Setting setting1 = settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");
                    setting1.Value = regularTechnician.PersonalNumber.ToString();
                    settingsRep.UpdateCurrentSetting(setting1);
                    _logger.InfoFormat("start InseminationView for only User");
                    viewHelper.InitializeNavigation();
                    viewHelper.EnableNavigation(true);
                    viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);

                }
                else
                {
                    _logger.InfoFormat("regularTecchnician is null");
                }
            }
            else if (role == UserRole.PROGRAMMART_EBB)
            {
                _logger.InfoFormat("current role: EBB");
                //check if there is only one user and a regularTechnician is present to make Default Login

                if (regularTechnician != null && Users != null && Users.Count==1)
                {

                    _logger.InfoFormat("start InseminationView for only User");
                    viewHelper.InitializeNavigation();
                    viewHelper.EnableNavigation(true);
                    viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);

                }
                else
                {
                    _logger.InfoFormat("regularTecchnician is null or amount of imported Users more then one ");
                }
            }

        }

       

        /// <summary>
        /// Ids of zero or below and ids with no stored user are ignored, leaving currentUser as it
        /// was.
        /// </summary>
        private void SetSelectedUserToCurrent(int id)
        {
            if (id > 0)
            {
                User selectedUser = usersRep.GetUserWithId(id);
                if (selectedUser != null)
                {
                    this.currentUser = selectedUser;
                }
            }
        }

        /// <summary>
        /// Navigation must be initialized and enabled before switching, because SetDefaultValues
        /// disabled it.
        /// </summary>
        private void StartWithDefaultView()
        {
            viewHelper.InitializeNavigation();
            viewHelper.EnableNavigation(true);
            viewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true);
           

        }
        #endregion

        #region IPresenter implementation
        public object GUI
        {
            get { return UserLoginView; }
        }

        public IUserLoginView UserLoginView
        {
            get { return userLoginView; }
            set { userLoginView = value; }
        }

        /// <summary>
        /// onAttach runs before SetDefaultValues so the view knows its presenter before its fields
        /// are filled.
        /// </summary>
        public void InitializeView()
        {
            UserLoginView.onAttach(this);

            SetDefaultValues();
        }
        #endregion
        #region IUserLoginPresenter implementation
        public void OnCancel()
        {
            viewHelper.ApplicationExit();
        }

        /// <summary>
        /// The old view is detached and released before the selection view replaces it, so it can
        /// no longer trigger InitializeView.
        /// </summary>
        public void OnSearchUser()
        {
            UserLoginView.MyViewCreated -= InitializeView;
            UserLoginView = null;
            isCominFromChildView = true;
            UserSelectionPresenter selectionPresenter = new UserSelectionPresenter((IUserSelectionView)viewHelper.SwitchView(ViewDefinitions.UserSelection, false), viewHelper);
            // On a selection a new login view is created, and its MyViewCreated handler sets the
            // chosen user before InitializeView, so SetDefaultValues shows that user's number.
            selectionPresenter.UserSelectedAction += id =>
            {
                UserLoginView = (IUserLoginView)viewHelper.SwitchView(ViewDefinitions.UserLogin, false);
                UserLoginView.MyViewCreated += () =>
                {
                    SetSelectedUserToCurrent(id);

                    if (UserLoginView != null)
                    {
                        InitializeView();
                    }
                };

            };
            selectionPresenter.UserSelectionCanceled += () => {
                ReturnFromSelectionView();

            };
        }

        public void OnSubmit()
        {
            // For the EBB role the view helper is flagged before either path switches views.
            if (settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_EBB)
            {
                viewHelper.ComingFromNavigation = true;
            }

            if (isRegistration)
            {
                DoRegistration();
            }
            else
            {
                DoLogin();
            }
        }

        /// <summary>
        /// Every change does a lookup, so currentUser becomes null as soon as the typed number
        /// matches no stored user, and DoLogin then warns.
        /// </summary>
        public void OnUserNumberChanged()
        {
            int amountUsers = usersRep.GetAllUsers().Count;
            string personalNumber = UserLoginView.UserNumber;
            currentUser = usersRep.GetUserWithPersonalNumber(personalNumber);

            if (currentUser != null)
            {
                UserLoginView.UserName = currentUser.Name;
            }
            //check if user is empty or not
            else
            {
                User regularTechnician = settingsHelper.GetRegularTechnician();
                // With no stored users nothing is shown and the name field is left as it is.
                if (amountUsers>0)
                {
                    //check if regular user is null or not
                    if (regularTechnician != null)
                    {
                        viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageUserNotPresent));
                    }
                    else
                    {
                        // Without a regular technician two warnings are shown and the method
                        // returns before clearing the name field, unlike the branch above, which
                        // clears it.
                        viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageUserNotPresent));
                        viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.WarningeTechnicianWithCurrentNumberNotExisiting));
                        return;
                    }
                    
                    UserLoginView.UserName = "";
                }
            }
        }
        #endregion
    }
    #endregion
}
