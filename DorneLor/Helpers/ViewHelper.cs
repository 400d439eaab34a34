/*
 * Acts as the single bridge between presenters and one main activity, handling screen changes,
 * dialogs, toasts, progress display, logging and storage paths. The constructor stores the
 * activity, starts logging, creates the storage folders (recording the app version on the way) and
 * reads the device identifier. Initialize must be called afterwards: it seeds the external
 * database from private storage when needed, then opens it and creates the settings helper.
 * SwitchView turns a ViewDefinitions value into a fresh fragment with an optional presenter and a
 * title. It removes the fragments tracked in _viewsMain and puts the new one into the content
 * container. Dialog helpers build AlertDialogs or dialog fragments on the activity and pass the
 * user's choice back through delegates or events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AccessStorage.StorageClasses;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using DorneLor.UI;
using ZalnoRen.Database;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.AnimalLactation;
using ZalnoRen.MVP.AnimalsInspection;
using ZalnoRen.MVP.AnimalsOverview;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.BullDetails;
using ZalnoRen.MVP.BullsOverview;
using ZalnoRen.MVP.BullStoragesOverview;
using ZalnoRen.MVP.BullStocksByFarm;
using ZalnoRen.MVP.BullStocksDetails;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.MVP.DataEntryOverview;
using ZalnoRen.MVP.DataTransfer;
using ZalnoRen.MVP.DocumentBrowser;
using ZalnoRen.MVP.ExportProtocolOverview;
using ZalnoRen.MVP.FarmDetails;
using ZalnoRen.MVP.FarmsOverview;
using ZalnoRen.MVP.Licencing;
using ZalnoRen.MVP.MovementDetails;
using ZalnoRen.MVP.Movements;
using ZalnoRen.MVP.MovementsOverview;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;
using ZalnoRen.MVP.Selection.ChargeSelection;
using ZalnoRen.MVP.Selection.DeliveryOrderSelection;
using ZalnoRen.MVP.Selection.FarmSelection;
using ZalnoRen.MVP.Selection.UserSelection;
using ZalnoRen.MVP.ServiceFeesOverview;
using ZalnoRen.MVP.StockMovements;
using ZalnoRen.MVP.UserLogin;
using ZalnoRen.MVP.UserLogout;
using log4net.Core;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace DorneLor.Helpers
{
    /// <summary>
    /// Implements IViewHelper on top of one ActivityMain. Presenters are handed this object (`this`
    /// is passed to every presenter constructor below) and call back into it. Every fragment
    /// transaction, dialog builder, action bar call and intent goes through the stored activity, so
    /// an instance can only act on the activity it was built with.
    /// </summary>
    public class ViewHelper : IViewHelper
    {
        #region Privat fields

        /// <summary>
        /// Set once in the constructor. Everything that touches Android UI or context in this class
        /// reads it, including LogDataAboutApp during construction.
        /// </summary>
        private ActivityMain _currentActivity;
        /// <summary>
        /// Created by Initialize and kept as a field. Initialize returns false if its InitDatabase
        /// call fails.
        /// </summary>
        private DatabaseHelper _databaseHelper;
        /// <summary>
        /// Backing field shared by the DataEntryFields property and SaveDataEntryArguments, so
        /// writing through either one replaces the value read by the other.
        /// </summary>
        private DataEntryArguments _dataEntryArguments;
        /// <summary>
        /// Null until the first InitializeNavigation call creates it. Later calls reuse the same
        /// fragment instance instead of building a new one.
        /// </summary>
        private FragmentNavigation _fragmentNavigation;
        /// <summary>
        /// The progress dialog currently open, or null. ProgressBarStart replaces it and
        /// ProgressBarStop dismisses it and clears the field.
        /// </summary>
        private ProgressDialog _ProgressDialog;
        /// <summary>
        /// Created only at the end of a successful Initialize. If database initialisation fails, it
        /// stays null.
        /// </summary>
        private SettingsHelper _settingsHelper;
        private TelephonyManager _telephonyManager;
        /// <summary>
        /// Passed to CLogger in InitLogger, so the file logger is configured to record messages of
        /// every level.
        /// </summary>
        private readonly Level _logLevel = Level.All;
        /// <summary>
        /// Visible app folder at the root of external storage. The Import, Export and Documents
        /// paths and the log file path are built from it. Field initialisers run before the
        /// constructor body, so it is already set when InitLogger and CreateDirectories use it.
        /// </summary>
        private string _directoryApp = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "NORSAVAN_PELLEVIK");
        /// <summary>
        /// Starts empty. CreateDirectories sets it to String.Empty and then to the external SD card
        /// path, but only when GetExternalStorage reports that a card exists. Without a card it
        /// remains an empty string.
        /// </summary>
        private string _directoryBackup = "";
        private string _directoryDocuments = "";
        private string _directoryExport = "";
        private string _directoryImport = "";
        /// <summary>
        /// Filled by InitDeviceIdentification in the constructor. Every read of GetDeviceId also
        /// writes it to the log.
        /// </summary>
        private string _imeiNumberOfDevice = "";
        /// <summary>
        /// The Personal special folder, which is app-private storage. Path.Combine with a single
        /// argument returns that path unchanged. It is handed to DatabaseHelper in Initialize.
        /// </summary>
        private string _internalAppDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
        /// <summary>
        /// "encdb" subfolder of the private folder. Initialize looks here for the seed database and
        /// tech file to copy onto external storage.
        /// </summary>
        private string _internalDatasebaseDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "encdb");
        /// <summary>
        /// Starts with the name "ViewHelper" but is replaced in InitLogger during construction.
        /// Every message logged after that goes through the "mainLogger" logger.
        /// </summary>
        private log4net.ILog _logger = log4net.LogManager.GetLogger("ViewHelper");
        /// <summary>
        /// Hidden folder (leading dot) at the external storage root. CreateDirectories creates it,
        /// and the database and tech file paths below live inside it.
        /// </summary>
        private string _newHiddenDirectory = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK");
        /// <summary>
        /// Destination of the seed copy in Initialize. Whether this file already exists decides if
        /// any copying happens at all.
        /// </summary>
        private string _newHiddenDirectoryDatabase = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK", "norsavan.db");
        private string _newHiddenDirectoryTechFile = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK", "RegTech.xml");
        /// <summary>
        /// Fragments placed into the content container by SwitchView and ShowBreedValuesView.
        /// RemoveMainViews removes and clears them before each new one is added, so after a switch
        /// it holds just the fragment now shown.
        /// </summary>
        private List<Fragment> _viewsMain = new List<Fragment>();
        private List<Fragment> _viewsSub = new List<Fragment>();

        #endregion Privat fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewHelper"/> class.
        /// </summary>
        /// <param name="activity">The activity.</param>
        public ViewHelper(ActivityMain activity)
        {
            // The order matters. The activity must be stored first because CreateDirectories
            // (through LogDataAboutApp) and InitDeviceIdentification use it. The logger is
            // initialised before CreateDirectories so that its log lines reach the configured file
            // logger.
            _currentActivity = activity;
            InitLogger();
            CreateDirectories();
            InitDeviceIdentification();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the application code.
        /// </summary>
        /// <value>
        /// The application code.
        /// </value>
        public string AppCode { get; set; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public string AppVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [coming from navigation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [coming from navigation]; otherwise, <c>false</c>.
        /// </value>
        public bool ComingFromNavigation { get; set; }

        /// <summary>
        /// Gets or sets the current view.
        /// </summary>
        /// <value>
        /// The current view.
        /// </value>
        public ViewDefinitions CurrentView { get; set; }

        /// <summary>
        /// Gets directory of database in new hidden directory in the app folder on the SD card
        /// </summary>
        /// <value>
        /// The new database in new hidden directory.
        /// </value>
        public string DatabaseInNewHiddenDirectory { get { return _newHiddenDirectoryDatabase; } }

        /// <summary>
        /// Gets or sets the data entry fields.
        /// </summary>
        /// <value>
        /// The data entry fields.
        /// </value>
        public DataEntryArguments DataEntryFields { get { return _dataEntryArguments; } set { _dataEntryArguments = value; } }

        /// <summary>
        /// Gets or sets the main folder on the SD card.
        /// </summary>
        /// <value>
        /// The main folder.
        /// </value>
        public string DirectoryApp { get { return _directoryApp; } set { _directoryApp = value; } }

        /// <summary>
        /// Gets or sets the backup folder on the SD card.
        /// </summary>
        /// <value>
        /// The backup folder.
        /// </value>
        public string DirectoryBackup { get { return _directoryBackup; } set { _directoryBackup = value; } }

        /// <summary>
        /// Gets or sets the documents folder on the SD card.
        /// </summary>
        /// <value>
        /// The documents folder.
        /// </value>
        public string DirectoryDocuments { get { return _directoryDocuments; } set { _directoryDocuments = value; } }

        /// <summary>
        /// Ändert das Verzeichnis in welchem Dateien im Export Format gespeichert werden sollen.
        /// </summary>
        /// <value>
        /// Das Export Verzeichnis.
        /// </value>
        public string DirectoryExport { get { return _directoryExport; } set { _directoryExport = value; } }

        /// <summary>
        /// Ändert Das Verzeichnis in welchen in welchem Dateien im Import Format gespeichert werden sollen.
        /// </summary>
        /// <value>
        /// Das Import Verzeichnis.
        /// </value>
        public string DirectoryImport { get { return _directoryImport; } set { _directoryImport = value; } }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public string GetDeviceId { get { _logger.InfoFormat("IMEI:" + _imeiNumberOfDevice); return _imeiNumberOfDevice; } }

        /// <summary>
        /// Der Interne Speicher der App für temporäre Dateien.
        /// </summary>
        /// <value>
        /// Das interne App Verzeichnis.
        /// </value>
        public string InternalAppDirectory { get { return _internalAppDirectory; } set { _internalAppDirectory = value; } }

        /// <summary>
        /// Das interne Projektverzeichnis.
        /// </summary>
        /// <value>
        /// Das interne Projektverzeichnis.
        /// </value>
        public string InternalDatasebaseDirectory { get { return _internalDatasebaseDirectory; } set { _internalDatasebaseDirectory = value; } }

        /// <summary>
        /// Gets the new hidden folder on the SD card.
        /// </summary>
        /// <value>
        /// The new hidden folder.
        /// </value>
        public string NewHiddenDirectory { get { return _newHiddenDirectory; } }

        /// <summary>
        /// The path to the regular tech file
        /// </summary>
        /// <value>
        /// The path to regular tech file.
        /// </value>
        public string PathToRegularTechFile { get; set; }

        /// <summary>
        /// Gets the tech file in new hidden directory in the app folder on the SD card.
        /// </summary>
        /// <value>
        /// The new file in new hidden directory.
        /// </value>
        public string RegFileInNewHiddenDirectory { get { return _newHiddenDirectoryTechFile; } }

        /// <summary>
        /// Gets or sets a value indicating whether [update awailable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [update awailable]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateAwailable { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Abmeldung
        /// </summary>
        public void Abmelden()
        {
            // New SQLite repositories are created on every logout attempt and passed to the logout
            // helper, which checks for a process that is still open.
            IRepositoryProcess processRepository = new RepositoryProcessSqlite();
            IRepositoryFarms farmRepository = new RepositoryFarmsSqlite();
            
            var userLogoutHelper = new UserLogoutHelper(processRepository, farmRepository);

            // If a process is still running, the user is asked to end it first. The message joins
            // two resource format strings, filled with the process number and the current farm's
            // number and name.
            if (userLogoutHelper.IsAnyProcessRunning())
            {
                string message = string.Format(R.GetString(Resource.String.message_end_process_first), userLogoutHelper.RunningProcess.ProcessNumber);
                message += string.Format(R.GetString(Resource.String.message_end_process_first_farm),userLogoutHelper.CurrentFarm.Number, userLogoutHelper.CurrentFarm.Name);

                this.ShowDialogYesNo(
                    "Abmeldung",
                    message,
                    "Ja",
                    "Nein",
                    delegate
                    {
                        // The activity is finished only when the running process was actually
                        // stopped. If stopping fails, an error dialog is shown and the user stays
                        // logged in.
                        if (userLogoutHelper.StopRunningProcess())
                        {
                            _currentActivity.Finish();
                        }
                        else
                        {
                            this.ShowDialogMessage("Fehler", R.GetString(Resource.String.message_error_finishing_process));
                        }
                    }, delegate { });

            }
            else
            {
                // With no running process, a plain confirmation is shown. Choosing "Nein" runs an
                // empty delegate, so nothing happens.
                this.ShowDialogYesNo("Abmeldung", "Möchten Sie sich wirklich abmelden?", "Ja", "Nein", delegate { _currentActivity.Finish(); }, delegate { });
            }
        }

        /// <summary>
        /// Determines whether [is SDK older then lolipop].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is SDK older then lolipop]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSdkOlderThenLolipop
        {
            // Lollipop is API level 21, so this is true on devices running API 20 or lower.
            get { return (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop); }
        }

        /// <summary>
        /// Applications the exit.
        /// </summary>
        public void ApplicationExit()
        {
            // Ends the app's own process immediately, without finishing activities first.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Restarts the application.
        /// </summary>
        public void ApplicationRestart()
        {
            // Restart works by scheduling a relaunch and then killing the process. A PendingIntent
            // for ActivityMain with request code 123456 is registered with AlarmManager to fire
            // 1000 ms after the current wall-clock time. CancelCurrent drops any earlier pending
            // intent with the same code first. The alarm then starts the activity in a new
            // process.
            Intent mStartActivity = new Intent(_currentActivity.ApplicationContext, typeof(ActivityMain));
            int mPendingIntentId = 123456;
            PendingIntent mPendingIntent = PendingIntent.GetActivity(_currentActivity.ApplicationContext, mPendingIntentId, mStartActivity, PendingIntentFlags.CancelCurrent);
            AlarmManager mgr = (AlarmManager)_currentActivity.ApplicationContext.GetSystemService(Context.AlarmService);
            mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, mPendingIntent);
            // Kill the application
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Closes the navigation.
        /// </summary>
        public void CloseNavigation()
        {
            // Closes the drawer that holds the navigation fragment container, looked up by its
            // resource id.
            View viewById = _currentActivity.FindViewById<View>(Resource.Id.navigation_fragment);
            _currentActivity.DrawerLayout.CloseDrawer(viewById);
        }

        /// <summary>
        /// data transfer getting deactivated.
        /// </summary>
        public void DatenUebertragungDeaktivieren()
        {
            // Data transfer is switched off by unregistering every broadcast receiver the activity
            // has registered.
            _currentActivity.UnregisterAllBroadcastreceiver();
        }

        public void EnableNavigation(bool enabled)
        {
            // Enables or disables the action bar's home/up button, setting both the display and
            // the clickability so they stay in step.
            _currentActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(enabled);
            _currentActivity.SupportActionBar.SetHomeButtonEnabled(enabled);
        }

        /// <summary>
        /// Initializes the specified view.
        /// </summary>
        /// <returns></returns>
        public bool Initialize(out string errorMessage)
        {
            // The seed copy happens only when the database is missing from the hidden external
            // folder, so an existing external database is never overwritten. Both seed files must
            // be present in the private "encdb" folder. If either is missing, nothing is copied
            // and only a log line is written.
            if (!System.IO.File.Exists(_newHiddenDirectoryDatabase))
            {
                string sourceNewDb = Path.Combine(_internalDatasebaseDirectory, "norsavan.db");
                string sourceNewTechFile = Path.Combine(_internalDatasebaseDirectory, "RegTech.xml");

                if (System.IO.File.Exists(sourceNewTechFile) && System.IO.File.Exists(sourceNewDb))
                {
                    // File.Copy is called without the overwrite flag. If the tech file already
                    // exists at the target while the database does not, the second copy throws an
                    // IOException, and it is not caught here.
                    System.IO.File.Copy(sourceNewDb, _newHiddenDirectoryDatabase);
                    _logger.InfoFormat("copy from " + sourceNewDb + "to" + _newHiddenDirectoryDatabase);
                    System.IO.File.Copy(sourceNewTechFile, _newHiddenDirectoryTechFile);
                    _logger.InfoFormat("copy from " + sourceNewTechFile + "to" + _newHiddenDirectoryTechFile);
                }
                else
                {
                    _logger.InfoFormat("Cant find " + sourceNewDb + " or " + sourceNewTechFile);
                }
            }

            // The database helper receives the private app folder, the external app folder and
            // this helper. It is rebuilt on every Initialize call.
            _databaseHelper = new DatabaseHelper(_currentActivity, _internalAppDirectory, _directoryApp, this);

            // On failure, errorMessage is whatever InitDatabase wrote, the method returns false,
            // and the settings helper is not created.
            if (!_databaseHelper.InitDatabase(out errorMessage))
            {
                _logger.ErrorFormat("Can not init database!");
                return false;
            }

            _settingsHelper = new SettingsHelper();
            return true;
        }

        /// <summary>
        /// Initializes the navigation.
        /// </summary>
        public void InitializeNavigation()
        {
            // The first call creates the navigation fragment. Later calls keep the existing
            // instance.
            if (_fragmentNavigation == null)
            {
                _logger.InfoFormat("Create new Navigation");
                _fragmentNavigation = new FragmentNavigation(this);
            }
            else
            {
                _logger.InfoFormat("Call RefreshNavigation()");
                // On each repeat call, another handler is attached to RaiseViewInitialized, so the
                // reused fragment refreshes its content once it reports being initialised again
                // after the replace below.
                _fragmentNavigation.RaiseViewInitialized += () => { _fragmentNavigation.RefreshNavigation(); };
            }
            // Replace puts the navigation fragment into the navigation container under the tag
            // "Navigation", replacing whatever was there.
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.navigation_fragment, _fragmentNavigation, "Navigation");
            fragmentTransaction.Commit();
        }

        /// <summary>
        /// Initializes the logger.
        /// </summary>
        public void InitLogger()
        {
            // Switches this instance to the "mainLogger" logger. It then sets up CLogger with
            // level All, writing to log.txt inside the visible app folder.
            _logger = log4net.LogManager.GetLogger("mainLogger");
            ZalnoRen.Helper.CLogger.Logger_Initialize(_logLevel, _directoryApp + "/log.txt");
        }

        /// <summary>
        /// Starts the progress bar.
        /// </summary>
        /// <param name="message">The message.</param>
        public void ProgressBarStart(string message)
        {
            // Any old dialog is dismissed in an action posted to the UI thread. Meanwhile the new
            // dialog is created and shown on the calling thread. It is indeterminate and not
            // cancelable, so the user cannot close it with Back; only ProgressBarStop closes it.
            _currentActivity.RunOnUiThread(() => { if (_ProgressDialog != null) { _ProgressDialog.Dismiss(); } _ProgressDialog = null; });
            _ProgressDialog = new ProgressDialog(_currentActivity) { Indeterminate = true };
            _ProgressDialog.SetMessage(message);
            _ProgressDialog.SetCancelable(false);
            _ProgressDialog.Show();
        }

        /// <summary>
        /// Stops the progress bar.
        /// </summary>
        public void ProgressBarStop()
        {
            // With no dialog open, the method does nothing beyond leaving the field null.
            if (_ProgressDialog != null)
            {
                _ProgressDialog.Dismiss();
            }
            _ProgressDialog = null;
        }

        /// <summary>
        /// Runs on UI thread.
        /// </summary>
        /// <param name="action">The action.</param>
        public void RunOnUiThread(Action action)
        {
            // Passes the action to the activity, which runs it on the main thread.
            _currentActivity.RunOnUiThread(action);
        }

        /// <summary>
        /// Saves the data entry arguments.
        /// </summary>
        /// <param name="dataEntryArguments">The data entry arguments.</param>
        public void SaveDataEntryArguments(DataEntryArguments dataEntryArguments)
        {
            // Writes the same field that the DataEntryFields property exposes.
            _dataEntryArguments = dataEntryArguments;
        }

        /// <summary>
        /// Sets the name of the current view.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void SetViewTitle(int id)
        {
            // Overload taking a string resource id, which the action bar resolves itself. The
            // overload below sets literal text.
            _currentActivity.SupportActionBar.SetTitle(id);
        }

        /// <summary>
        /// Sets the action bar title to the given text as is. SwitchView and ShowBreedValuesView
        /// call this overload with the title they resolved.
        /// </summary>
        public void SetViewTitle(string title)
        {
            _currentActivity.SupportActionBar.Title = title;
        }

        /// <summary>
        /// Shows the confirmation dialog.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="OnOkPressed">The on ok pressed.</param>
        public void ShowConfirmationDialog(string title, string message, MethodDelegate OnOkPressed)
        {
            // The confirmation dialog is not cancelable, so the single OK button is the only way
            // to close it, and pressing it always runs OnOkPressed.
            AlertDialog.Builder builder = new AlertDialog.Builder(_currentActivity);
            AlertDialog dialog = builder.Create();
            dialog.SetCancelable(false);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetButton("OK", (s, e) =>
            {
                OnOkPressed.Invoke();
            });
            dialog.Show();
        }

        /// <summary>
        /// Shows the dialog export.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="inseminations">The inseminations.</param>
        /// <param name="services">The services.</param>
        /// <param name="movements">The movements.</param>
        /// <param name="technician">The technician.</param>
        /// <param name="numberStart">The number start.</param>
        /// <param name="numberEnd">The number end.</param>
        public void ShowDialogExport(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd)
        {
            // The export summary dialog is added as a fragment tagged "DialogExport".
            // CommitAllowingStateLoss lets the commit go through even after the activity has saved
            // its state, at the cost that the dialog may be lost if that state is later restored.
            DialogExport dialogExport = new DialogExport(date, inseminations, services, movements, technician, numberStart, numberEnd);
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            fragmentTransaction.Add(dialogExport, "DialogExport");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        /// <summary>
        /// Shows the dialog export.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="inseminations">The inseminations.</param>
        /// <param name="services">The services.</param>
        /// <param name="movements">The movements.</param>
        /// <param name="technician">The technician.</param>
        /// <param name="numberStart">The number start.</param>
        /// <param name="numberEnd">The number end.</param>
        /// <param name="ExecuteOnSubmit">The execute on submit.</param>
        public void ShowDialogExportAndSubmit(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd, Action ExecuteOnSubmit)
        {
            DialogExport dialogExport = new DialogExport(date, inseminations, services, movements, technician, numberStart, numberEnd);
            // Same as ShowDialogExport, except the caller's action is subscribed to the dialog's
            // OnSubmit event before the fragment is added.
            dialogExport.OnSubmit += ExecuteOnSubmit;
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            fragmentTransaction.Add(dialogExport, "DialogExport");
            fragmentTransaction.CommitAllowingStateLoss();
        }

        /// <summary>
        /// Shows the dialog inventory.
        /// </summary>
        /// <returns></returns>
        public void ShowDialogInventory()
        {
            // The inventory presenter is built with the dialog as its view and this helper. This
            // method keeps no reference to the presenter, and the dialog is shown with the tag
            // "DialogInventory".
            var inventoryView = new DialogInventory();

            var presenter = new ZalnoRen.MVP.Inventory.InventoryPresenter(inventoryView, this);

            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            inventoryView.Show(fragmentTransaction, "DialogInventory");
        }

        /// <summary>
        /// Shows the dialog licencing.
        /// </summary>
        /// <param name="createPresenter">
        /// if true LicensingPresenter will be created and no Fragment will be initialized
        /// </param>
        /// <returns></returns>
        public ILicencingView ShowDialogLicencing(bool createPresenter)
        {
            // With createPresenter true, only a LicensingPresenter with a null view is created and
            // null is returned, so callers must not use the result in that case.
            if (createPresenter)
            {
                new LicensingPresenter(null, this);
                return null;
            }
            // Otherwise the licencing dialog is shown without a presenter and returned, so the
            // caller can bind one to it.
            DialogLicencing dialogLicencing = new DialogLicencing();
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            dialogLicencing.Show(fragmentTransaction, "DialogLicencing");
            return dialogLicencing;
        }

        /// <summary>
        /// Shows the dialog message.
        /// </summary>
        /// <param name="title">
        /// The title personal tech message.
        /// </param>
        /// <param name="message">
        /// The message personal tech message pojo.
        /// </param>
        public void ShowDialogMessage(string title, string message)
        {
            // Unlike the confirmation dialog, this one keeps the default cancelable setting, so
            // Back also closes it. OK simply cancels it.
            AlertDialog.Builder builder = new AlertDialog.Builder(_currentActivity);
            AlertDialog dialog = builder.Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetButton("OK", (s, e) =>
            {
                dialog.Cancel();
            });
            dialog.Show();
        }

        /// <summary>
        /// Variant of ShowDialogMessage that can be called from any thread, because building and
        /// showing the dialog is posted to the UI thread.
        /// </summary>
        public void ShowDialogMessageMainUI(string title, string message)
        {
            // Java exceptions raised while building or showing the dialog are caught and logged,
            // so the caller gets no sign that the dialog failed.
            _currentActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(_currentActivity);
                    AlertDialog dialog = builder.Create();
                    dialog.SetTitle(title);
                    dialog.SetMessage(message);
                    dialog.SetButton("OK", (s, e) =>
                    {
                        dialog.Cancel();
                    });
                    dialog.Show();
                }
                catch (Java.Lang.Exception e)
                {
                    _logger.ErrorFormat("Exception: " + e.ToString());
                }

            });
        }

        /// <summary>
        /// Shows the dialog process bill.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="farm">The farm.</param>
        /// <param name="fee">The fee.</param>
        /// <param name="tax">The tax.</param>
        /// <param name="sum">The sum.</param>
        public void ShowDialogProcessBill(string date, string farm, string fee, string tax, string sum)
        {
            // The fee, tax and sum values are logged as plain strings before the bill dialog is
            // shown.
            _logger.InfoFormat("ShowDialogProcessBill:farm=" + farm + ";fee=" + fee + "tax=" + tax + "sum" + sum);

            // The bill dialog is shown as a dialog fragment tagged "DialogProcessBill".
            DialogProcessBill dialogProcessBill = new DialogProcessBill(date, farm, fee, tax, sum);
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            dialogProcessBill.Show(fragmentTransaction, "DialogProcessBill");
        }

        /// <summary>
        /// Shows the view breedvalues.
        /// </summary>
        /// <param name="createPresenter">if set to <c>true</c> [create presenter].</param>
        public IBreedValuesView ShowBreedValuesView(bool createPresenter, bool redBreedMode)
        {
            // Follows the same steps as SwitchView but builds the fragment directly, so it can
            // pass redBreedMode. Unlike SwitchView, it does not update CurrentView.
            Fragment view = new FragmentBreedValues(redBreedMode);
            if (createPresenter)
            {
                new BreedValuesPresenter((IBreedValuesView)view, this);
            }
            string title = _currentActivity.GetString(Resource.String.title_breed_values);
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            // RemoveMainViews commits its own removal transactions before this replace transaction
            // is committed. The fragment is tagged with the enum name "ViewBreedValues" and
            // tracked in _viewsMain.
            RemoveMainViews();
            fragmentTransaction.Replace(Resource.Id.content_fragment, view, ViewDefinitions.ViewBreedValues.ToString());
            _viewsMain.Add(view);

            fragmentTransaction.Commit();
            SetViewTitle(title);

            return view as IBreedValuesView;
        }

        /// <summary>
        /// Shows a table dialog built from the given header columns and content rows. It returns
        /// the dialog so the caller can keep using it as its view.
        /// </summary>
        public IViewRecommendedCopulation ShowDialogRecommendedCopulation(List<TableHeaderColumn> headers, List<TableContentRow> rows)
        {
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            DialogRecommendedCopulation dialogRecommendedCopulation = new DialogRecommendedCopulation(headers, rows);
            dialogRecommendedCopulation.Show(fragmentTransaction, "DialogRecommendedCopulation");
            return dialogRecommendedCopulation;
        }

        /// <summary>
        /// Shows the dialog selection.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="items">The items.</param>
        /// <param name="item">The item.</param>
        /// <param name="actionOK">The action ok.</param>
        /// <param name="actionSelect">The action select.</param>
        public void ShowDialogSelection(string title, string[] items, int item, MethodDelegate actionOK, Action<int> actionSelect)
        {
            // Each tap on an item immediately reports the tapped index through actionSelect. OK
            // then calls actionOK, and "Abbrechen" does nothing. The item argument is the index
            // checked at start, and -1 means no item is checked.
            AlertDialog.Builder builder = new AlertDialog.Builder(_currentActivity);
            builder.SetTitle(title);
            builder.SetSingleChoiceItems(items, item, delegate (object s, DialogClickEventArgs e) { actionSelect(e.Which); });
            builder.SetPositiveButton("OK", delegate { actionOK(); });
            builder.SetNegativeButton("Abbrechen", delegate { return; });
            builder.SetCancelable(false);
            builder.Show();
        }

        /// <summary>
        /// Shows the number picker dialog.
        /// </summary>
        /// <param name="defaultValue">
        /// Default value that is shown on the number picker 
        /// </param>
        /// <param name="titleOfNumberPickerDialog">
        /// Title of the dialog the number picker is shown
        /// </param>
        /// <param name="selectedValue">
        /// Selected number value of number picker
        /// </param>
        /// <param name="numberPickerCanceled">
        /// Event that raises when the dialog with the number picker is canceled
        /// </param>
        /// <param name="minValue">
        /// Min value of the number picker e.g.: 0
        /// </param>
        /// <param name="maxValue">
        /// Max value of the number picker e.g.: 0
        /// </param>
        public void ShowDialogWithNumberPicker(int defaultValue, string titleOfNumberPickerDialog, Action<int> selectedValue, Action numberPickerCanceled, int minValue = 0, int maxValue = 0)
        {
            // The picker's range comes from minValue and maxValue, which both default to 0 when
            // the caller omits them.
            FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
            DialogWithNumberPicker dialogNumberPicker = new DialogWithNumberPicker(defaultValue, titleOfNumberPickerDialog,
                minValue, maxValue);
            // The chosen value is forwarded to the caller's callback through a lambda, while the
            // cancel action is subscribed to the event directly.
            dialogNumberPicker.NumberPickerValueSelected += (value) => { selectedValue(value); };
            dialogNumberPicker.NumberPickerCanceled += numberPickerCanceled;
            dialogNumberPicker.Show(fragmentTransaction, "DialogWithNumberPicker");
        }

        /// <summary>
        /// Shows the dialog yes no.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="positive">The positive.</param>
        /// <param name="negative">The negative.</param>
        /// <param name="SelPositive">The sel positive.</param>
        /// <param name="SelNegative">The sel negative.</param>
        public void ShowDialogYesNo(string title, string message, string positive, string negative, MethodDelegate SelPositive, MethodDelegate SelNegative)
        {
            // The dialog is not cancelable, so closing it always runs exactly one of the two
            // delegates.
            AlertDialog.Builder builder = new AlertDialog.Builder(_currentActivity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            builder.SetNegativeButton("Nein", delegate { SelNegative(); });
            builder.SetPositiveButton("Ja", delegate { SelPositive(); });
            builder.Show();
        }

        /// <summary>
        /// Shows the PDF.
        /// </summary>
        /// <param name="path">The path.</param>
        public void ShowPDF(string path)
        {
            // The file is made readable for all users (ownerOnly false) so that an external PDF
            // viewer can open it.
            Java.IO.File file = new Java.IO.File(path);
            file.SetReadable(true, false);
            Uri uri;
            if (Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                uri = Uri.FromFile(file);
            }
            else
            {
                uri = FileProvider.GetUriForFile(_currentActivity, "Peltator.Norsavan.Pellevik.fileprovider", file);

            }

            // A view intent with MIME type application/pdf lets the system pick any installed PDF
            // viewer.
            Intent intentOpenPDF = new Intent(Intent.ActionView);
            intentOpenPDF.SetDataAndType(uri, "application/pdf");
            intentOpenPDF.SetFlags(ActivityFlags.ClearTop);
            intentOpenPDF.SetFlags(ActivityFlags.GrantReadUriPermission);

            // If no app handles the intent, StartActivity throws. The exception is logged and a
            // short toast is shown instead.
            try
            {
                _currentActivity.StartActivity(intentOpenPDF);
            }
            catch (System.Exception e)
            {
                _logger.ErrorFormat(e.ToString());
                this.ShowToastMessage("No PDF viewer available");
            }                                  
        }

        /// <summary>
        /// Shows the toast message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void ShowToastMessage(string message)
        {
            // Shows a short toast from the calling thread. ShowToastMessageMainUI is the variant
            // for callers that are not on the UI thread.
            Toast.MakeText(_currentActivity, message, ToastLength.Short).Show();
        }

        public void ShowToastMessageMainUI(string message)
        {
            // Posts the toast to the UI thread. Java exceptions are logged there rather than
            // passed back to the caller.
            _currentActivity.RunOnUiThread(() =>
            {
                try
                {
                   Toast.MakeText(_currentActivity, message, ToastLength.Short).Show();
                }
                catch (Java.Lang.Exception e)
                {
                    _logger.Error("Exception: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// Starts the installation.
        /// </summary>
        /// <param name="pathToApk">The path to apk.</param>
        public void StartInstallation(string pathToApk)
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Uri.FromFile(new Java.IO.File(pathToApk)), "application/vnd.android.package-archive");
            intent.SetFlags(ActivityFlags.NewTask);

            _currentActivity.StartActivity(intent);
        }

        /// <summary>
        /// Switches the view.
        /// </summary>
        /// <param name="toView">To view.</param>
        /// <param name="createPresenter">if set to <c>true</c> [create presenter].</param>
        public IFragmentView SwitchView(ViewDefinitions toView, bool createPresenter)
        {
            // CurrentView is set before the lookup, so it changes even when no fragment can be
            // built for the requested view.
            Fragment fragment = null;
            string title = "";
            CurrentView = toView;

            // Only when a fragment is built does the screen change. Otherwise nothing is removed,
            // the title stays the same, and null is returned.
            if (GetViewInstance(toView, out fragment, out title, createPresenter))
            {
                FragmentTransaction fragmentTransaction = _currentActivity.FragmentManager.BeginTransaction();
                // The old main fragments are removed in separate committed transactions. The new
                // fragment then replaces the content container, is tagged with the enum name (for
                // example "ViewFarmDetails"), and is tracked in _viewsMain.
                RemoveMainViews();
                fragmentTransaction.Replace(Resource.Id.content_fragment, fragment, toView.ToString());
                _viewsMain.Add(fragment);

                fragmentTransaction.Commit();
                // Some views set an empty title here, which clears the action bar text.
                SetViewTitle(title);
            }

            // The fragment is cast to IFragmentView. A null fragment gives null, so callers must
            // check the result when the view could not be built.
            return (IFragmentView)fragment;
        }

        #endregion Methods

        #region Implementation Directory Management

        /// <summary>
        /// Creates directories for app files and database on SD card.
        /// </summary>
        private void CreateDirectories()
        {

            // Besides logging, this fills AppVersion and AppCode from the package info, so both
            // are set by the time the constructor returns.
            LogDataAboutApp();

            // The three working folders are fixed subfolders of the visible app folder, for
            // example DirectoryApp/Import. The property setters can change them later.
            _directoryImport = Path.Combine(_directoryApp, "Import");
            _directoryExport = Path.Combine(_directoryApp, "Export");
            _directoryDocuments = Path.Combine(_directoryApp, "Documents");

            _directoryBackup = String.Empty;

            // Directory.CreateDirectory also creates any missing parent folders, so the first
            // missing subfolder also creates the visible app folder itself.
            if (!Directory.Exists(_newHiddenDirectory))
            {
                Directory.CreateDirectory(_newHiddenDirectory);
            }

            // Each working folder is created only when it is missing. When it already exists, the
            // matching resource title is written to the log at error level.
            if (!Directory.Exists(_directoryImport))
            {
                Directory.CreateDirectory(_directoryImport);
            }
            else
            {
                _logger.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.title_import_folder));
            }
            if (!Directory.Exists(_directoryExport))
            {
                Directory.CreateDirectory(_directoryExport);
            }
            else
            {
                _logger.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.title_export_folder));
            }
            if (!Directory.Exists(_directoryDocuments))
            {
                Directory.CreateDirectory(_directoryDocuments);
            }
            else
            {
                _logger.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.title_document_folder));
            }

            // The backup path is set only when an external SD card is detected. Otherwise it stays
            // the empty string set a few lines above.
            GetExternalStorage(ref _directoryBackup);        
            
        }

        /// <summary>
        /// Returns whether an external SD card exists. The ref path is overwritten only in that
        /// case, so the caller's value is kept otherwise.
        /// </summary>
        public bool GetExternalStorage(ref string path)
        {
            bool exists = ExternalSdCardInfo.ExternalSdCardExists;
            if (exists)
            {
                path = ExternalSdCardInfo.Path;
            }
            return exists;

        }

        private void InitDeviceIdentification()
        {
            // The device identifier is read once from the identification helper built on the
            // activity and cached. GetDeviceId returns that cached value.
            DeviceIdentificationHelper devIdHelper = new DeviceIdentificationHelper(_currentActivity);

            _imeiNumberOfDevice = devIdHelper.DeviceIdentificationProperty;
        }

        /// <summary>
        /// Gets the instance of the specified view.
        /// </summary>
        /// <param name="toView">To view.</param>
        /// <param name="fragment">The fragment.</param>
        /// <param name="title">The title.</param>
        /// <param name="createPresenter">if set to <c>true</c> [create presenter].</param>
        /// <returns></returns>
        private bool GetViewInstance(ViewDefinitions toView, out Fragment fragment, out string title, bool createPresenter)
        {
            // The fragment starts as null and the title as the default action bar title. Each
            // listed case sets a fresh fragment, optionally binds a presenter through its
            // constructor, may change the title, and returns true.
            fragment = null;
            title = _currentActivity.GetString(Resource.String.actionbar_title_default);


            try
            {
                // Cases that do not set a title keep the default one (bull stocks details, user
                // login). The insemination, service and process details views set an empty title
                // instead.
                switch (toView)
                {
                    case ViewDefinitions.ViewDataEntryInsemination:
                        fragment = new FragmentDataEntryInsemination();
                        if (createPresenter)
                        {
                            // Both data entry views are bound in EditDataEntry mode, with null
                            // passed as the last constructor argument.
                            new DataEntryInseminationPresenter((IDataEntryInseminationView)fragment, this, ViewMode.EditDataEntry, null);
                        }
                        title = "";
                        return true;
                    case ViewDefinitions.ViewDataEntryService:
                        fragment = new FragmentDataEntryService();
                        if (createPresenter)
                        {
                            new DataEntryServicePresenter((IDataEntryServiceView)fragment, this, ViewMode.EditDataEntry, null);
                        }
                        title = "";
                        return true;
                    case ViewDefinitions.ViewDataEntryOverview:
                        fragment = new FragmentDataEntryOverview();
                        if (createPresenter)
                        {
                            new DataEntryOverviewPresenter((IDataEntryOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_data_entry_overview);
                        return true;
                    case ViewDefinitions.ViewProcessOverview:
                        fragment = new FragmentProcessOverview();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.ProcessOverview.ProcessOverviewPresenter((ZalnoRen.MVP.ProcessOverview.IProcessOverviewView)fragment, this);
                        }
                        title =  _currentActivity.GetString(Resource.String.title_process_overview);
                        return true;
                    case ViewDefinitions.ViewProcessDetails:
                        fragment = new FragmentProcessDetails();
                        if (createPresenter)
                        {
                            // The process details presenter starts in CreateNewEntry mode, with
                            // false and null as its other arguments.
                            new ZalnoRen.MVP.ProcessDetails.ProcessDetailsPresenter((ZalnoRen.MVP.ProcessDetails.IProcessDetailsView)fragment, this, ViewMode.CreateNewEntry, false, null);
                        }
                        title = "";
                        return true;
                    case ViewDefinitions.ViewBullSelection:
                        fragment = new FragmentBullSelection();
                        if (createPresenter)
                        {
                            // The bull selection presenter is created with ShowBulls.HoldedBulls,
                            // so the list starts with that filter.
                            new ZalnoRen.MVP.Selection.BullSelection.BullSelectionPresenter((ZalnoRen.MVP.Selection.BullSelection.IBullSelectionView)fragment, this, false, ShowBulls.HoldedBulls, false);
                        }
                        title = _currentActivity.GetString(Resource.String.title_bull_selection);
                        return true;
                    case ViewDefinitions.ViewBullDetails:
                        fragment = new FragmentBullDetails();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.BullDetails.BullDetailsPresenter((ZalnoRen.MVP.BullDetails.IBullDetailsView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_bull_details);
                        return true;
                    case ViewDefinitions.ViewBullsOverview:
                        fragment = new FragmentBullsOverview();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.BullsOverview.BullsOverviewPresenter((ZalnoRen.MVP.BullsOverview.IBullsOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_bull_stock_overview);
                        return true;
                    case ViewDefinitions.ViewBullStocksDetails:
                        fragment = new FragmentBullStocksDetails();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.BullStocksDetails.BullStocksDetailsPresenter((ZalnoRen.MVP.BullsOverview.IBullStocksDetailsView)fragment, this);
                        }
                        return true;
                    case ViewDefinitions.ViewBullStocksByBull:
                        // Stocks by bull reuses the bulls overview fragment but binds a different
                        // presenter and uses its own title.
                        fragment = new FragmentBullsOverview();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.BullsOverview.BullStocksByBullPresenter((ZalnoRen.MVP.BullsOverview.IBullsOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_bull_stock_detail);
                        return true;
                    case ViewDefinitions.ViewBullStocksByFarm:
                        fragment = new FragmentBullStocksByFarm();
                        if (createPresenter)
                        {
                            new ZalnoRen.MVP.BullStocksByFarm.BullStocksByFarmPresenter((ZalnoRen.MVP.BullStocksByFarm.IBullStocksByFarmView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_by_farm);
                        return true;
                    case ViewDefinitions.ViewStockMovements:
                        fragment = new FragmentStockMovements();
                        if (createPresenter)
                        {
                            new StockMovementsPresenter((IStockMovementsView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_stockmovements);
                        return true;
                    case ViewDefinitions.ViewDeliveryOrderSelection:
                        fragment = new FragmentDeliveryOrderSelection();
                        if (createPresenter)
                        {
                            new DeliveryOrderSelectionPresenter((ZalnoRen.MVP.Selection.DeliveryOrderSelection.IDeliveryOrderSelectionView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_delivery_order_selection);
                        return true;
                    case ViewDefinitions.ViewFarmSelection:
                        fragment = new FragmentFarmSelection();
                        if (createPresenter)
                        {
                            new FarmSelectionPresenter((ZalnoRen.MVP.Selection.FarmSelection.IFarmSelectionView)fragment, this, "", false);
                        }
                        title = _currentActivity.GetString(Resource.String.title_farm_selection);
                        return true;
                    case ViewDefinitions.ViewFarmDetails:
                        fragment = new FragmentFarmDetails();
                        if (createPresenter)
                        {
                            new FarmDetailsPresenter((IFarmDetailsView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_farm_details);
                        return true;
                    case ViewDefinitions.ViewFarmsOverview:
                        fragment = new FragmentFarmsOverview();
                        if (createPresenter)
                        {
                            new FarmsOverviewPresenter((IFarmsOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_farm_overview);
                        return true;
                    case ViewDefinitions.ViewAnimalSelection:
                        fragment = new FragmentAnimalSelection();
                        if (createPresenter)
                        {
                            // The animal selection presenter is created with null as its last
                            // argument.
                            new AnimalSelectionPresenter((ZalnoRen.MVP.Selection.AnimalSelection.IAnimalSelectionView)fragment, this, null);
                        }
                        title = _currentActivity.GetString(Resource.String.title_animal_selection);
                        return true;
                    case ViewDefinitions.ViewAnimalDetails:
                        fragment = new FragmentAnimalDetails();
                        if (createPresenter)
                        {
                            // Animal details open in CreateNewEntry mode, with false as the last
                            // flag.
                            new AnimalDetailsPresenter((IAnimalDetailsView)fragment, this, ViewMode.CreateNewEntry, false);
                        }
                        title = _currentActivity.GetString(Resource.String.title_animal_details);
                        return true;
                    case ViewDefinitions.ViewAnimalsOverview:
                        fragment = new FragmentAnimalsOverview();
                        if (createPresenter)
                        {
                            new AnimalsOverviewPresenter((IAnimalsOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_animal_overview);
                        return true;
                    case ViewDefinitions.ViewAnimalsInspection:
                        fragment = new FragmentAnimalsInspection();
                        if (createPresenter)
                        {
                            new AnimalsInspectionPresenter((IAnimalsInspectionView)fragment, this, null);
                        }
                        title = _currentActivity.GetString(Resource.String.title_animal_inspection);
                        return true;
                    case ViewDefinitions.ViewAnimalLactation:
                        fragment = new FragmentAnimalLactation();
                        if (createPresenter)
                        {
                            // The lactation presenter receives 0 and the current local time as its
                            // starting arguments.
                            new AnimalLactationPresenter((IAnimalLactationView)fragment, this, 0, DateTime.Now);
                        }
                        title = _currentActivity.GetString(Resource.String.title_animal_lactation);
                        return true;
                    case ViewDefinitions.ViewChargeSelection:
                        fragment = new FragmentChargeSelection();
                        if (createPresenter)
                        {
                            // The charge selection presenter receives null for two arguments and a
                            // newly constructed ChargeSelectionMode.
                            new ZalnoRen.MVP.Selection.ChargeSelection.ChargeSelectionPresenter((ZalnoRen.MVP.Selection.ChargeSelection.IChargeSelectionView)fragment, this, null, null, new ChargeSelectionMode());
                        }
                        title = _currentActivity.GetString(Resource.String.title_charge_selection);
                        return true;
                    case ViewDefinitions.ViewUserSelection:
                        fragment = new FragmentUserSelection();
                        if (createPresenter)
                        {
                            new UserSelectionPresenter((ZalnoRen.MVP.Selection.UserSelection.IUserSelectionView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_user_selection);
                        return true;
                    case ViewDefinitions.ViewUserLogin:
                        fragment = new FragmentUserLogin();
                        if (createPresenter)
                        {
                            // The login presenter is created and then asked to UpdateView right
                            // away with the same fragment.
                            var presenter = new UserLoginPresenter((IUserLoginView)fragment, this);
                            presenter.UpdateView((IUserLoginView)fragment);
                        }
                        return true;
                    case ViewDefinitions.ViewMovements:
                        fragment = new FragmentMovements();
                        if (createPresenter)
                        {
                            new MovementsPresenter((IMovementsView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_movements);
                        return true;
                    case ViewDefinitions.ViewMovementsOverview:
                        fragment = new FragmentMovementsOverview();
                        if (createPresenter)
                        {
                            new MovementsOverviewPresenter((IMovementsOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_movementsoverview);
                        return true;
                    case ViewDefinitions.ViewMovementDetails:
                        fragment = new FragmentMovementDetails();
                        if (createPresenter)
                        {
                            new MovementDetailsPresenter((IMovementDetailsView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_movementdetails);
                        return true;
                    case ViewDefinitions.ViewDataTransfer:
                        fragment = new FragmentDataTransfer();
                        if (createPresenter)
                        {
                            new DataTransferPresenter((IDataTransferView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_data_transfer);
                        return true;
                    case ViewDefinitions.ViewExportProtocolOverview:
                        fragment = new FragmentExportProtocolOverview();
                        if (createPresenter)
                        {
                            new ExportProtocolOverviewPresenter((IExportProtocolOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_export_protocols);
                        return true;
                    case ViewDefinitions.ViewFarmStoragesOverview:
                        // Both storage overview fragments receive this helper in their constructor
                        // as well as through their presenter.
                        fragment = new FragmentFarmStoragesOverview(this);
                        if (createPresenter)
                        {
                            new FarmStoragesOverviewPresenter((IFarmStoragesOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_farm_storages);
                        return true;
                    case ViewDefinitions.ViewBullStoragesOverview:
                        fragment = new FragmentBullStoragesOverview(this);
                        if (createPresenter)
                        {
                            new BullStoragesOverviewPresenter((IBullStorageOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_bull_storages);
                        return true;
                    case ViewDefinitions.ViewServiceFeesOverview:
                        fragment = new FragmentServiceFeesOverview();
                        if (createPresenter)
                        {
                            new ServiceFeesOverviewPresenter((IServiceFeesOverviewView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_service_fees);
                        return true;
                   case ViewDefinitions.ViewDocumentBrowser:
                        fragment = new FragmentDocumentBrowser();
                        if (createPresenter)
                        {
                            new DocumentBrowserPresenter((IDocumentBrowserView)fragment, this);
                        }
                        title = _currentActivity.GetString(Resource.String.title_document_browser);
                        return true;
                    // The info view never gets a presenter, whatever createPresenter says.
                    case ViewDefinitions.ViewInfo:
                        fragment = new FragmentInfo();
                        title = _currentActivity.GetString(Resource.String.title_app_info);
                        return true;
                    // A ViewDefinitions value with no case here falls through to the false return
                    // below.
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Any exception during construction, such as a failed interface cast, is logged.
                // Execution then falls through to the false return.
                _logger.Error("Exception in GetViewInstance: " + e.ToString());
            }

            // The fragment is reset to null so that a fragment built before an exception is not
            // passed back to SwitchView.
            fragment = null;
            return false;
        }

        private void LogDataAboutApp()
        {
            _logger.InfoFormat("Starting BOSRUW...");
            _logger.Info("Geräte Informationen:");
            // Device details come from the DeviceInfo plugin and are logged once at startup.
            _logger.InfoFormat("Hersteller: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer);
            _logger.InfoFormat("Modell: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Model);
            _logger.InfoFormat("Gerätename: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.DeviceName);
            _logger.InfoFormat("Gerätetyp: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Idiom);
            _logger.InfoFormat("Plattform: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform);
            _logger.InfoFormat("Plattform Version: {0}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Version);
            PackageManager manager = _currentActivity.PackageManager;
            // Package info is read with flags 0. Its version name and version code are stored in
            // AppVersion and AppCode and logged together.
            PackageInfo info = manager.GetPackageInfo(_currentActivity.PackageName, 0);
            AppVersion = info.VersionName;
            AppCode = info.VersionCode.ToString();
            _logger.InfoFormat(string.Format("VERSION {0} BUILD {1}", AppVersion, AppCode));
        }

        /// <summary>
        /// Removes the main views.
        /// </summary>
        private void RemoveMainViews()
        {
            // Each tracked fragment is removed in its own committed transaction. The list is
            // cleared afterwards so the same fragments are not removed a second time.
            foreach (var view in _viewsMain)
            {
                _currentActivity.FragmentManager.BeginTransaction().Remove(view).Commit();              
            }
            _viewsMain.Clear();
        }

        #endregion Implementation Directory Management
    }
}
