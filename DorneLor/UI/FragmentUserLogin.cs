/*
 * Shows a login form with a user number, a user name, a region choice and an information text, and
 * hands menu taps, the user search button and number input to a presenter. OnCreateView inflates
 * the layout once, binds the widgets and then raises MyViewCreated. onAttach has to come after
 * that, because it hooks handlers onto those widgets and keeps the presenter for the menu
 * callbacks. The presenter reads and writes the form through the IUserLoginView properties.
 * PrepareView switches between a shorter registration form and the full form.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.MVP.UserLogin;
using Java.Lang;
using System;
using Android.Support.V4.View;

namespace DorneLor.UI
{
    public class FragmentUserLogin : Android.App.Fragment, IUserLoginView
    {
        View view;
        TextView textViewInformation;
        EditText editTextUserNumber;
        EditText editTextUserName;
        ImageButton imageButtonSelectUser;
        TableRow tableRowUserName;
        TableRow tableRowRegion;
        RadioButton radioButtonRegion74;
        RadioButton radioButtonRegion75;
        RadioButton radioButtonRegion7X;
        /// <summary>
        /// Presenter kept by onAttach for the submit and cancel menu items; the button and text
        /// handlers use the presenter captured in their own lambdas instead.
        /// </summary>
        IUserLoginPresenter userLoginPresenterCallbacks;
        /// <summary>
        /// Raised at the end of each OnCreateView, once every widget field has been looked up.
        /// </summary>
        public event Action MyViewCreated;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this the fragment's OnCreateOptionsMenu is not called, so the submit and
            // cancel items would not appear.
            SetHasOptionsMenu(true);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_submit_cancel, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated view is kept in a field and reused when the view is created again; the
            // lookups below run on every call and read from that same view.
            if (view == null)
                view = inflater.Inflate(Resource.Layout.fragment_user_login, container, false);

            editTextUserNumber = view.FindViewById<EditText>(Resource.Id.editTextUserNumber);
            editTextUserName = view.FindViewById<EditText>(Resource.Id.editTextUserName);
            textViewInformation = view.FindViewById<TextView>(Resource.Id.textViewInformation);
            imageButtonSelectUser = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectUser);
            radioButtonRegion74 = view.FindViewById<RadioButton>(Resource.Id.radioButtonRegion74);
            radioButtonRegion75 = view.FindViewById<RadioButton>(Resource.Id.radioButtonRegion75);
            radioButtonRegion7X = view.FindViewById<RadioButton>(Resource.Id.radioButtonRegion7X);
            tableRowUserName = view.FindViewById<TableRow>(Resource.Id.tableRowUserName);
            tableRowRegion = view.FindViewById<TableRow>(Resource.Id.tableRowRegion);

            // Raised last so that handlers, such as one calling onAttach, find every widget field
            // already set.
            MyViewCreated?.Invoke();

            return view;
        }
        /// <summary>
        /// Returns true for every item, marking it handled, including ids that neither case
        /// matches.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.submit:
                    userLoginPresenterCallbacks.OnSubmit();
                    // The submit item is disabled after the first tap, so further taps on it don't
                    // call OnSubmit again.
                    item.SetEnabled(false);
                    break;
                case Resource.Id.cancel:
                    userLoginPresenterCallbacks.OnCancel();
                    break;
            }
            return true;
        }

        #region IUserLoginView
        public string Information { get { return this.textViewInformation.Text; } set { this.textViewInformation.Text = value; } }
        public string UserNumber { get { return this.editTextUserNumber.Text; } set { this.editTextUserNumber.Text = value; } }
        public string UserName { get { return this.editTextUserName.Text; } set { this.editTextUserName.Text = value; } }
        /// <summary>
        /// Maps the three radio buttons to a region text. Reading gives "74" or "75" for those
        /// buttons and "7*" otherwise, also when no button is checked. Writing checks
        /// radioButtonRegion7X for any other value, including null, so setting "76" and reading
        /// back yields "7*".
        /// </summary>
        public string UserRegion
        {
            get
            {
                string region = "7*";
                if (this.radioButtonRegion74.Checked) region = "74";
                if (this.radioButtonRegion75.Checked) region = "75";
                return region;
            }
            set
            {
                switch (value)
                {
                    case "74":
                        this.radioButtonRegion74.Checked = true;
                        break;
                    case "75":
                        this.radioButtonRegion75.Checked = true;
                        break;
                    default:
                        this.radioButtonRegion7X.Checked = true;
                        break;
                }
            }
        }
        /// <summary>
        /// Keeps the presenter and wires the search button and the number field to it. It reads the
        /// widget fields, so it must run after OnCreateView, and each call adds another pair of
        /// handlers.
        /// </summary>
        public void onAttach(IUserLoginPresenter presenter)
        {
            userLoginPresenterCallbacks = presenter;

            imageButtonSelectUser.Click += new EventHandler((s, e) =>
            {
                presenter.OnSearchUser();
            });

            editTextUserNumber.AfterTextChanged += new EventHandler<Android.Text.AfterTextChangedEventArgs>((s, e) =>
            {
                // Fires on any edit that leaves exactly four characters, such as typing the fourth
                // digit or deleting a fifth; lengths 3 or 5 don't notify the presenter.
                if (this.editTextUserNumber.Text.Length == 4)
                    presenter.OnUserNumberChanged();
            });
        }
        /// <summary>
        /// Registration hides the name and region rows entirely, since Gone takes no layout space;
        /// any other call shows both rows again.
        /// </summary>
        public void PrepareView(bool isRegistration)
        {
            if (isRegistration)
            {
                tableRowUserName.Visibility = ViewStates.Gone;
                tableRowRegion.Visibility = ViewStates.Gone;
            }
            else
            {
                tableRowUserName.Visibility = ViewStates.Visible;
                tableRowRegion.Visibility = ViewStates.Visible;
            }
        }
        #endregion
    }
}
