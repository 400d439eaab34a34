/*
 * Builds the side navigation menu for the signed-in user and turns taps on it into screen changes
 * through the shared ViewHelper. OnCreateView inflates the layout once and binds the header
 * widgets. It fills the header with the user's name and personal number plus a localized role
 * label, then calls RefreshNavigation and raises RaiseViewInitialized. RefreshNavigation reads the
 * session role from SettingsHelper and tints the header to match it. It collects that role's
 * entries, some showing live record counts from the SQLite repositories, adds the entries every
 * role shares, sorts them by id and installs a new AdapterNavigation. listView_ItemClick closes
 * the menu and maps the tapped id to a view, a dialog or Abmelden.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Widget;
using DorneLor.Data;
using DorneLor.Helpers;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using Android.App;
using Android.Views;
using System.Collections.Generic;
using ZalnoRen.Helper;
using Plugin.Permissions;
using ZalnoRen.MVP.ProcessDetails;
using DorneLor.Adapters;
using Android.Runtime;
using log4net;
using Android.Support.V7.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using DorneLor.Resources;
using ZalnoRen;

namespace DorneLor.UI
{
    /// <summary>
    /// UI for navigation items in the menu
    /// </summary>
    public class FragmentNavigation : Fragment
    {
        /// <summary>
        /// Root view kept across OnCreateView calls, so the layout is inflated only once per
        /// fragment instance.
        /// </summary>
        View view;
        ImageView imageViewUserImage;
        private List<NavigationItem> items;
        private ListView listViewNavigation;
        private RelativeLayout relativeLayoutUserDetails;
        private SettingsHelper settingsHelper;
        private TextView textViewUserName;
        private TextView textViewUserNumber;
        private ViewHelper viewHelper;

        /// <summary>
        /// Repositories whose count methods supply the numbers shown beside some menu entries;
        /// every RefreshNavigation queries them again, so the counts are current as of the last
        /// refresh.
        /// </summary>
        private RepositoryAnimalsSqlite animalsRep = new RepositoryAnimalsSqlite();
        private RepositoryBullsSqlite bullsRep = new RepositoryBullsSqlite();
        private RepositoryBullStoragesSqlite bullStoragesRep = new RepositoryBullStoragesSqlite();
        private RepositoryFarmsSqlite farmsRep = new RepositoryFarmsSqlite();
        private RepositoryFarmStoragesSqlite farmStoragesRep = new RepositoryFarmStoragesSqlite();
        private ILog logger = LogManager.GetLogger("FragmentNavigation");
        private RepositoryProcessSqlite processRep = new RepositoryProcessSqlite();
        private RepositoryServiceFeeSqlite serviceFeesRep = new RepositoryServiceFeeSqlite();

        /// <summary>
        /// Keeps the ViewHelper that every click handler and error dialog goes through; the
        /// SettingsHelper created here supplies the user and role on each view creation and
        /// refresh.
        /// </summary>
        public FragmentNavigation(ViewHelper viewHelper)
        {
            this.viewHelper = viewHelper;
            settingsHelper = new SettingsHelper();
        }

        /// <inheritdoc />
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // User and role are read fresh on every view creation, not cached in fields.
            var user = settingsHelper.GetCurrentUser();
            var currentRole = settingsHelper.GetRoleForCurrentUserSession();
            // The inflated view is reused on later calls, but the lookups below still run every
            // time, so the widget fields always point at children of the current view.
            if (view == null) {
                view = inflater.Inflate(Resource.Layout.fragment_navigation_layout, container, false);
            }
            // get items
            listViewNavigation = view.FindViewById<ListView>(Resource.Id.listViewNavigation);
            textViewUserName = view.FindViewById<TextView>(Resource.Id.textViewUserName);
            textViewUserNumber = view.FindViewById<TextView>(Resource.Id.textViewUserNumber);
            imageViewUserImage = view.FindViewById<ImageView>(Resource.Id.imageViewUserImage);
            relativeLayoutUserDetails = view.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutUserDetails);
            logger.Info("OnCreateView in FragmentNavigation, Call RefreshNavigation();");
            logger.Info("OnCreateView relativeLayoutUserDetails_init"+relativeLayoutUserDetails);
            //register item click
            listViewNavigation.ItemClick += listView_ItemClick;
            // Fallback label kept when the role is none of Admin, Technician or Guest, for example
            // UserRole.None.
            string role = "Unbekannt";
            if (currentRole == UserRole.Admin)
            {
                role = GetString(UI_String.Role_Admin);
            }
            else if (currentRole == UserRole.Technician)
            {
                role = GetString(UI_String.Role_Technician);
            }else if (currentRole == UserRole.Guest)
            {
                role = GetString(UI_String.Role_Guest);
            }  

            //write user details
            if (user != null) {
                textViewUserName.Text = user.Name;
                // Example: personal number 1234 in an admin session reads as 1234 followed by the
                // admin label in parentheses.
                textViewUserNumber.Text = user.PersonalNumber + " (" + role + ")";
            } else {
                textViewUserName.Text = "Name";
                textViewUserNumber.Text = "Nummer" + " (" + role + ")";
                viewHelper.ShowDialogMessage("Fehler", "Techniker ist in der Datenbank nicht vorhanden!");
            }
            // Must run after relativeLayoutUserDetails is bound, because SetUserRoleDesign inside
            // it sets that layout's background.
            RefreshNavigation();
            // Raised only after RefreshNavigation has run, so subscribers see a filled menu unless
            // the role lookup returned None.
            RaiseViewInitialized?.Invoke();

            return view;
        }

        #region UIEvents

        /// <summary>
        /// Rebuilds the whole menu for the current session role and replaces the list adapter, so
        /// calling it again refreshes the counts. With role None it shows an error and returns
        /// before the adapter is touched, leaving the previous list, or none, in place.
        /// </summary>
        public void RefreshNavigation()
        {
            logger.Info("Call RefreshNavigation");
            items = new List<NavigationItem>();
            // Placeholder only; it is always overwritten with the session role before it is used.
            UserRole currentRole = UserRole.Technician;
            logger.Info("RefreshNavigation(): Get CurrentUserForCurrentSession ");
            // get current role
            var role = settingsHelper.GetRoleForCurrentUserSession();
            if (role == UserRole.None)
            {
                viewHelper.ShowDialogMessage("Fehler", "Programmart ist in der Datenbank nicht vorhanden!");
                return;
            } 
            currentRole = role;
            logger.Info("RefreshNavigation(): User Role:" + role);
            logger.Info("RefreshNavigation(): Set MenuColor for User");
            SetUserRoleDesign(currentRole);
            logger.Info("RefreshNavigation(): Set MenuItems for User");
            // Each role has its own id set. Admin gets every role-specific id, Guest drops 7, 9,
            // 16 and 17, and Technician also drops 12 and 15. The ids serve both as click keys in
            // listView_ItemClick and as sort keys.
            if (currentRole.Equals(UserRole.Admin))
            {
                items.Add(new NavigationItem(0, GetString(UI_String.TitelNavigationMaster)));
                // Counted entries get the current repository count as text; entries given an empty
                // string show no count.
                items.Add(new NavigationItem(1, GetString(UI_String.ViewTitleDeliverProcess), ""));
                items.Add(new NavigationItem(2, GetString(UI_String.ViewTitleCreateNewProcess), ""));
                items.Add(new NavigationItem(3, GetString(UI_String.TitelProcessManager), processRep.GetProcessesCount().ToString()));
                items.Add(new NavigationItem(4, GetString(UI_String.TitelMenuItemInseminations)));
                items.Add(new NavigationItem(5, GetString(UI_String.TitelBullManager), bullsRep.GetBullsCount().ToString()));
                items.Add(new NavigationItem(6, GetString(UI_String.ViewTitleProcessesOverview), ""));
                items.Add(new NavigationItem(8, GetString(UI_String.ViewTitleProcessesCheckList), ""));
                items.Add(new NavigationItem(10, GetString(UI_String.ViewTitleFarms), farmsRep.GetFarmsCount().ToString()));
                items.Add(new NavigationItem(11, GetString(UI_String.ViewTitleAnimals), animalsRep.GetAnimalsCount().ToString()));
                items.Add(new NavigationItem(12, GetString(UI_String.TitelServiceFees), serviceFeesRep.GetServiceFeesCount().ToString()));
                items.Add(new NavigationItem(13, GetString(UI_String.TitelNavigationWarehouseManagement)));
                items.Add(new NavigationItem(14, GetString(UI_String.TitelNavigationAdministration), ""));
                // The only title here taken from a literal string rather than from UI_String.
                items.Add(new NavigationItem(15, "Inventur", ""));
                items.Add(new NavigationItem(16, GetString(UI_String.TitelFarmStorage), farmStoragesRep.GetFarmStoragesCount().ToString()));
                items.Add(new NavigationItem(17, GetString(UI_String.TitelBullStorage), bullStoragesRep.GetBullStoragesCount().ToString()));
                items.Add(new NavigationItem(18, GetString(UI_String.TitleWarehouse), ""));
                items.Add(new NavigationItem(19, GetString(UI_String.TitelNavigationBookings), ""));
                items.Add(new NavigationItem(26, GetString(UI_String.billings), ""));
                // Settings (7) and backup (9) are added last, but after the sort below they sit
                // between 6, 8 and 10.
                items.Add(new NavigationItem(7, GetString(UI_String.ViewTitleSettings), ""));
                items.Add(new NavigationItem(9, GetString(UI_String.TitleSettingsBackupRestore), ""));
            }
            else if (currentRole.Equals(UserRole.Guest))
            {
                // Ansicht GAST
                items.Add(new NavigationItem(0, GetString(UI_String.TitelNavigationMaster)));
                items.Add(new NavigationItem(1, GetString(UI_String.ViewTitleDeliverProcess), ""));
                items.Add(new NavigationItem(2, GetString(UI_String.ViewTitleCreateNewProcess), ""));
                items.Add(new NavigationItem(3, GetString(UI_String.TitelProcessManager), processRep.GetProcessesCount().ToString()));
                items.Add(new NavigationItem(4, GetString(UI_String.TitelMenuItemInseminations)));
                items.Add(new NavigationItem(5, GetString(UI_String.TitelBullManager), bullsRep.GetBullsCount().ToString()));
                items.Add(new NavigationItem(6, GetString(UI_String.ViewTitleProcessesOverview), ""));
                items.Add(new NavigationItem(8, GetString(UI_String.ViewTitleProcessesCheckList), ""));
                items.Add(new NavigationItem(10, GetString(UI_String.ViewTitleFarms), farmsRep.GetFarmsCount().ToString()));
                items.Add(new NavigationItem(11, GetString(UI_String.ViewTitleAnimals), animalsRep.GetAnimalsCount().ToString()));
                items.Add(new NavigationItem(12, GetString(UI_String.TitelServiceFees), serviceFeesRep.GetServiceFeesCount().ToString()));
                items.Add(new NavigationItem(13, GetString(UI_String.TitelNavigationWarehouseManagement)));
                items.Add(new NavigationItem(14, GetString(UI_String.TitelNavigationAdministration), ""));
                items.Add(new NavigationItem(15, "Inventur", ""));
                items.Add(new NavigationItem(18, GetString(UI_String.TitleWarehouse), ""));
                items.Add(new NavigationItem(19, GetString(UI_String.TitelNavigationBookings), ""));
                items.Add(new NavigationItem(26, GetString(UI_String.billings), ""));
            }
            else if (currentRole.Equals(UserRole.Technician))
            {
                // Ansicht TECHNIKER
                items.Add(new NavigationItem(0, GetString(UI_String.TitelNavigationMaster)));
                items.Add(new NavigationItem(1, GetString(UI_String.ViewTitleDeliverProcess), ""));
                items.Add(new NavigationItem(2, GetString(UI_String.ViewTitleCreateNewProcess), ""));
                items.Add(new NavigationItem(3, GetString(UI_String.TitelProcessManager), processRep.GetProcessesCount().ToString()));
                items.Add(new NavigationItem(4, GetString(UI_String.TitelMenuItemInseminations)));
                items.Add(new NavigationItem(5, GetString(UI_String.TitelBullManager), bullsRep.GetBullsCount().ToString()));
                items.Add(new NavigationItem(6, GetString(UI_String.ViewTitleProcessesOverview), ""));
                items.Add(new NavigationItem(8, GetString(UI_String.ViewTitleProcessesCheckList), ""));
                items.Add(new NavigationItem(10, GetString(UI_String.ViewTitleFarms), farmsRep.GetFarmsCount().ToString()));
                items.Add(new NavigationItem(11, GetString(UI_String.ViewTitleAnimals), animalsRep.GetAnimalsCount().ToString()));
                items.Add(new NavigationItem(13, GetString(UI_String.TitelNavigationWarehouseManagement)));
                items.Add(new NavigationItem(14, GetString(UI_String.TitelNavigationAdministration), ""));
                items.Add(new NavigationItem(18, GetString(UI_String.TitleWarehouse), ""));
                items.Add(new NavigationItem(19, GetString(UI_String.TitelNavigationBookings), ""));
                items.Add(new NavigationItem(26, GetString(UI_String.billings), ""));
            }
            // screens that no entry above names, for every role
            items.Add(new NavigationItem(21, GetString(Resource.String.title_data_entry_overview), ""));
            items.Add(new NavigationItem(22, GetString(Resource.String.title_bull_stock_detail), ""));
            items.Add(new NavigationItem(23, GetString(Resource.String.title_by_farm), ""));
            items.Add(new NavigationItem(24, GetString(Resource.String.title_document_browser), ""));
            items.Add(new NavigationItem(25, GetString(Resource.String.title_app_info), ""));

            // Sorting by id makes the display order independent of insertion order. For Admin the
            // added tail 26, 7, 9, 21..25 ends up ordered as 0..19, then 21..26.
            items.Sort((x, y) => CompareNavigationItem(x, y));
            // A new adapter replaces the previous one on every refresh.
            listViewNavigation.Adapter = new AdapterNavigation(Activity, items);
        }

        /// <summary>
        /// Ascending comparison on NavigationItem.Id; equal ids compare as 0, and since List.Sort
        /// is unstable, duplicates keep no guaranteed order.
        /// </summary>
        private static int CompareNavigationItem(NavigationItem x, NavigationItem y)
        {
            var xid = x.Id;
            var yid = y.Id;
            return xid.CompareTo(yid);
        }

        /// <summary>
        /// Closes the menu first, then casts the tapped row's Tag to int and dispatches on it; the
        /// tag must match the NavigationItem ids set in RefreshNavigation.
        /// </summary>
        private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            viewHelper.CloseNavigation();
            // Ids with no case here, such as 0, 4 and 13, fall through to the default and return
            // to the main view.
            switch ((int)e.View.Tag)
            {
                case 1:
                    // Only this entry sets ComingFromNavigation, and it does so before SwitchView
                    // runs.
                    viewHelper.ComingFromNavigation = true;
                    viewHelper.SwitchView(ViewDefinitions.ViewDeliverProcess, true);
                    return;
                case 2:
                    viewHelper.SwitchView(ViewDefinitions.ViewCreateNewProcess, true);
                    return;
                case 3:
                    viewHelper.SwitchView(ViewDefinitions.ViewProcessManage, true);
                    return;
                case 5:
                    viewHelper.SwitchView(ViewDefinitions.ViewBulls, true);
                    return;
                case 6:
                    viewHelper.SwitchView(ViewDefinitions.ViewProcessesOverview, true);
                    return;
                case 7:
                    viewHelper.SwitchView(ViewDefinitions.ViewSettings, true);
                    return;
                case 8:
                    viewHelper.SwitchView(ViewDefinitions.ViewProcessesToCheck, true);
                    return;
                case 9:
                    viewHelper.SwitchView(ViewDefinitions.ViewBackup, true);
                    return;
                case 10:
                    viewHelper.SwitchView(ViewDefinitions.ViewFarms, true);
                    return;
                case 11:
                    viewHelper.SwitchView(ViewDefinitions.ViewAnimals, true);
                    return;
                case 12:
                    viewHelper.SwitchView(ViewDefinitions.ViewServiceFee, true);
                    return;
                case 14:
                    viewHelper.SwitchView(ViewDefinitions.ViewAdministration, true);
                    return;
                case 15:
                    // Id 15 opens a dialog instead of switching views.
                    viewHelper.ShowDialogInventory();
                    return;
                case 16:
                    viewHelper.SwitchView(ViewDefinitions.ViewFarmStorage, true);
                    return;
                case 17:
                    viewHelper.SwitchView(ViewDefinitions.ViewBullStorage, true);
                    return;
                case 18:
                    viewHelper.SwitchView(ViewDefinitions.ViewWarehouse, true);
                    return;
                case 19:
                    viewHelper.SwitchView(ViewDefinitions.ViewBooking, true);
                    return;
                case 21:
                    viewHelper.SwitchView(ViewDefinitions.ViewDataEntryOverview, true);
                    return;
                case 22:
                    viewHelper.SwitchView(ViewDefinitions.ViewBullStocksByBull, true);
                    return;
                case 23:
                    viewHelper.SwitchView(ViewDefinitions.ViewBullStocksByFarm, true);
                    return;
                case 24:
                    viewHelper.SwitchView(ViewDefinitions.ViewDocumentBrowser, true);
                    return;
                case 25:
                    viewHelper.SwitchView(ViewDefinitions.ViewInfo, true);
                    return;
                case 26:
                    // Id 26 calls Abmelden rather than SwitchView.
                    viewHelper.Abmelden();
                    return;

                default:
                    // Unlike every case above, the default passes false as the second SwitchView
                    // argument.
                    viewHelper.SwitchView(ViewDefinitions.ViewMain, false);
                    return;
            }
        }

        #endregion

        /// <summary>
        /// Picks the header background drawable for the role; any role outside these three cases
        /// keeps whatever background it already had.
        /// </summary>
        private void SetUserRoleDesign(UserRole currentRole)
        {
            logger.Info("OnCreateView relativeLayoutUserDetails set backgroundcolor"+relativeLayoutUserDetails);
            switch (currentRole)
            {
                case UserRole.Admin:
                    relativeLayoutUserDetails.SetBackgroundResource(Resource.Drawable.round_rect_admin);
                    break;
                case UserRole.Guest:
                    relativeLayoutUserDetails.SetBackgroundResource(Resource.Drawable.round_rect_guest);
                    break;
                case UserRole.Technician:
                    relativeLayoutUserDetails.SetBackgroundResource(Resource.Drawable.round_rect_technician);
                    break;
            }
        }

        /// <summary>
        /// Raised at the end of OnCreateView once the menu is built; later RefreshNavigation calls
        /// do not raise it.
        /// </summary>
        public event Action RaiseViewInitialized;
    }
}
