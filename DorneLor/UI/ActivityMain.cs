/*
 * Launcher activity that sets up the toolbar and navigation drawer, then hands view and dialog
 * management to a ViewHelper. OnCreate stops early when ViewHelper.Initialize fails, leaving the
 * settings helper, network receiver and data transfer manager null, and the later lifecycle
 * methods check for null so they still run. OnDestroy unregisters the receiver and stops the
 * DatabaseTransfer and FileTransfer of the DatatransferManager.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using DorneLor.Helpers;
using DorneLor.Helpers.AutomaticDatatransfer;
using log4net;
using ZalnoRen.Helper;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace DorneLor.UI
{
    /// <summary>
    /// Startbildschirm der App: Navigationsleiste, Toolbar und Inhaltsbereich der Fragmente.
    /// </summary>
    [Activity(Label = "NORSAVAN", MainLauncher = true)]
    public class ActivityMain : AppCompatActivity
    {
        #region Private fields

        private ActionBarDrawerToggle _drawerToggle;
        private DatatransferManager _datatransferManager;
        private ILog _logger = LogManager.GetLogger("ActivityMain");
        private NetworkStatusBroadcastReceiver _networkStatusReceiver;
        private SettingsHelper _settingsHelper;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Die Navigationsleiste (Drawer) der App.
        /// </summary>
        public DrawerLayout DrawerLayout { get; private set; }

        /// <summary>
        /// Der ViewHelper, der die Ansichten und Dialoge der App verwaltet.
        /// </summary>
        public ViewHelper ViewHelper { get; private set; }

        #endregion Properties

        #region Lifecycle

        /// <inheritdoc />
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before the FindViewById calls below, which otherwise find
            // nothing.
            SetContentView(Resource.Layout.ActivityMain);

            var toolbar = FindViewById<Toolbar>(Resource.Id.ToolbarMain);
            SetSupportActionBar(toolbar);
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
            _drawerToggle = new ActionBarDrawerToggle(this, DrawerLayout, toolbar, Resource.String.ActionBarDrawerOpen, Resource.String.ActionBarDrawerClose);
            DrawerLayout.AddDrawerListener(_drawerToggle);
            _drawerToggle.SyncState();

            // Set before ViewHelper is created and before any early return, so the holder points
            // at this instance even when initialization fails.
            ActivityHolder.currentActivity = this;
            ViewHelper = new ViewHelper(this);
            // On failure only an error dialog is shown; navigation, network logging, automatic
            // data transfer and the licensing dialog are all skipped.
            if (!ViewHelper.Initialize(out string errorMessage))
            {
                ViewHelper.ShowDialogMessage("Fehler", errorMessage);
                return;
            }
            _settingsHelper = new SettingsHelper();
            ViewHelper.InitializeNavigation();

            _networkStatusReceiver = new NetworkStatusBroadcastReceiver();
            _networkStatusReceiver.ConnectionStatusChanged += (s, e) => _logger.Info("Netzwerkstatus hat sich geändert");
            // Registered on this activity, so it has to be unregistered before the activity is
            // gone; OnDestroy does this through UnregisterAllBroadcastreceiver.
            RegisterReceiver(_networkStatusReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
            _datatransferManager = new DatatransferManager(this);

            ViewHelper.ShowDialogLicencing(true);
        }

        /// <inheritdoc />
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The drawer toggle gets the first claim on the item, e.g. the toolbar's home icon
            // opening the drawer; any other item goes to the base class.
            return _drawerToggle.OnOptionsItemSelected(item) || base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Merkt sich die letzte Benutzereingabe für die automatische Datenübertragung.
        /// </summary>
        public override void OnUserInteraction()
        {
            base.OnUserInteraction();
            // Null-conditional because _settingsHelper stays null when initialization failed in
            // OnCreate.
            _settingsHelper?.UpdateLastTouchAction();
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            UnregisterAllBroadcastreceiver();
            base.OnDestroy();
        }

        #endregion Lifecycle

        #region Methods

        /// <summary>
        /// Meldet den Netzwerk-Empfänger ab und beendet die automatische Datenübertragung.
        /// </summary>
        public void UnregisterAllBroadcastreceiver()
        {
            if (_networkStatusReceiver != null)
            {
                UnregisterReceiver(_networkStatusReceiver);
                // Cleared after unregistering so a second call does not unregister it twice, which
                // Android rejects with an exception.
                _networkStatusReceiver = null;
            }
            _datatransferManager?.DatabaseTransfer?.Stop();
            _datatransferManager?.FileTransfer?.Stop();
            _logger.Info("Automatische Datenübertragung wurde deaktiviert");
        }

        #endregion Methods
    }
}
