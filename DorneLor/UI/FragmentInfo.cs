/*
 * Shows the app's version name and build code from the package manager, together with the regular
 * technician, the employee number and the role read through SettingsHelper, in two text views.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{
    public class FragmentInfo : Fragment, IFragmentView
    {
        private View view;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetHasOptionsMenu(true);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated once, but both texts are rebuilt on every OnCreateView call.
            if (view == null) view = inflater.Inflate(Resource.Layout.FragmentInfo, container, false);

            var packageManager = Activity.PackageManager;
            // Flags 0 requests only the basic package info for this app, which includes the
            // version name and code.
            var packageInfo = packageManager.GetPackageInfo(Activity.PackageName, 0);

            var settingsHelper = new SettingsHelper();
            var versionName = packageInfo.VersionName;
            var versionCode = packageInfo.VersionCode.ToString();
            // The value returned by GetRegularTechnician is dereferenced at once, so it must not
            // be null.
            var regularTechnician = settingsHelper.GetRegularTechnician().PersonalNumber;
            var personalNumber = settingsHelper.GetCurrentNumberOfEmployee();
            var role = GetCurrentUserRole(settingsHelper.GetRoleForCurrentUserSession());

            var txtVersion = view.FindViewById<TextView>(Resource.Id.TextVersion);
            var txtVersionDetails = view.FindViewById<TextView>(Resource.Id.TextVersionDetails);

            // Produces the pattern "VERSION <name> BUILD <code> (<role>)", where the role is the
            // display name from GetCurrentUserRole.
            txtVersion.Text = $"VERSION {versionName} BUILD {versionCode} ({role})";
            txtVersionDetails.Text = $"Stammtechniker: {regularTechnician} Mitarbeiter: {personalNumber}";

            return view;
        }

        /// <summary>
        /// Benutzerrolle
        /// </summary>
        /// <param name="currentRole">Role of the currently logged-in user</param>
        /// <returns>Name of role</returns>
        string GetCurrentUserRole(ZalnoRen.Domain.Enums.UserRole currentRole)
        {
            // Any role other than the three checked below is shown as "Unbekannt".
            var roleName = "Unbekannt";

            if (currentRole == ZalnoRen.Domain.Enums.UserRole.CentreWorker)
            {
                roleName = GetString(Resource.String.CentreWorker);
            }
            else if (currentRole == ZalnoRen.Domain.Enums.UserRole.Technician)
            {
                roleName = GetString(Resource.String.Technician);
            }
            else if (currentRole == ZalnoRen.Domain.Enums.UserRole.Manager)
            {
                roleName = GetString(Resource.String.Manager);
            }

            return roleName;
        }
    }
}
