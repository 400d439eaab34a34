/*
 * Backs the farm details form. Each string property reads or writes one EditText, so the presenter
 * fills and reads the form only through these properties. OnCreateView looks up the fields, colors
 * the status field red and hides its row. The FarmStatus setter shows that row again only for a
 * non-empty status. The options menu's Save item only asks the presenter to return to farm
 * selection.
 */
using System;
using Android.App;
using Android.Support.V7.App;
using Android.Views;
using ZalnoRen.MVP.FarmDetails;
using ZalnoRen.MVP.MvpInterfaces;
using DorneLor.Resources;
using Android.Widget;
using Android.Graphics;

namespace DorneLor.UI
{
    class FragmentFarmDetails : Fragment, IFarmDetailsView
    {
        #region UIElements
        private EditText editTextNumber;
        private EditText editTextName;
        private EditText editTextDistrict;
        private EditText editTextStreet;
        private EditText editTextZip;
        private EditText editTextCity;
        private EditText editTextPayment;
        private EditText editTextPaidBy;
        private EditText editTextTechnician;
        private EditText editTextTestBullUsage;
        private EditText editTextMemberMLP;
        private EditText editTextFixedLinePhonenumber;
        private EditText editTextMobilePhonenumber;
        private EditText editTextFarmStatus;

        /// <summary>
        /// Hidden in OnCreateView and shown again only when FarmStatus is given a non-empty value.
        /// </summary>
        private TableRow tableRowFarmStatus;
        #endregion

        private View view;
        private IFarmDetailsPresenter presenterCallBacks;

        public event Action MyViewCreated;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetHasOptionsMenu(true);
        }

        /// <summary>
        /// All the properties below dereference the fields assigned here, so they work only after
        /// OnCreateView has run.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.FragmentFarmDetails, container, false);
            }
            editTextNumber = view.FindViewById<EditText>(Resource.Id.textEditTextNumber);
            editTextName = view.FindViewById<EditText>(Resource.Id.editTextName);
            editTextDistrict = view.FindViewById<EditText>(Resource.Id.editTextDistrict);
            editTextStreet = view.FindViewById<EditText>(Resource.Id.editTextStreet);
            editTextZip = view.FindViewById<EditText>(Resource.Id.editTextZip);
            editTextCity = view.FindViewById<EditText>(Resource.Id.editTextCity);
            editTextPayment = view.FindViewById<EditText>(Resource.Id.editTextPayment);
            editTextPaidBy = view.FindViewById<EditText>(Resource.Id.editTextPaidBy);
            editTextTechnician = view.FindViewById<EditText>(Resource.Id.editTextTechnician);
            editTextTestBullUsage = view.FindViewById<EditText>(Resource.Id.editTextTestbullUsage);
            editTextMemberMLP = view.FindViewById<EditText>(Resource.Id.editTextMemberMLP);
            editTextFixedLinePhonenumber = view.FindViewById<EditText>(Resource.Id.editTextFixedLinePhoneNumber);
            editTextMobilePhonenumber = view.FindViewById<EditText>(Resource.Id.editTextMobilePhoneNumber);
            // The status text is bound to the layout's optional-info field rather than a field
            // named after the status.
            editTextFarmStatus = view.FindViewById<EditText>(Resource.Id.editTextFarmOptionalInfo);
            this.editTextFarmStatus.SetTextColor(Color.Red);
            tableRowFarmStatus = view.FindViewById<TableRow>(Resource.Id.tableRowFarmStatus);
            // The status row starts hidden so an empty status takes no space; the FarmStatus
            // setter toggles it.
            this.tableRowFarmStatus.Visibility = ViewStates.Gone;

            if (this.MyViewCreated != null)
                this.MyViewCreated();

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.FarmDetailsActions, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            int id = item.ItemId;
            switch (id)
            {
                case Resource.Id.action_Save:
                 // Save reads none of the fields here; it only tells the presenter to go back to
                 // farm selection.
                 presenterCallBacks.OnBackToFarmSelection();
                    break;                
                default:
                    break;
            }
            return true;
        }

        #region getters and seters
        /// <summary>
        /// Each property here passes Text straight through to or from its EditText, with no
        /// conversion or validation.
        /// </summary>
        public string Number 
        {
            get
            {
                return editTextNumber.Text;
            }
            set
            {
                editTextNumber.Text = value;
            }
        }

        public string Name 
        {
            get
            {
                return editTextName.Text;
            }
            set
            {
                editTextName.Text = value;
            }
        }

        public string City 
        {
            get
            {
                return editTextCity.Text;
            }
            set
            {
                editTextCity.Text = value;
            }
        }

        public string Street
        {
            get
            {
                return editTextStreet.Text;
            }
            set
            {
                editTextStreet.Text = value;
            }
        }

        public string District 
        {
            get
            {
                return editTextDistrict.Text;
            }
            set
            {
                editTextDistrict.Text = value;
            }
        }
        public string Zip 
        {
            get
            {
                return editTextZip.Text;
            }
            set
            {
                editTextZip.Text = value;
            }
        }

        /// <summary>
        /// Backed by editTextPayment.
        /// </summary>
        public string MethodOfPayment 
        {
            get
            {
                return editTextPayment.Text;
            }
            set
            {
                editTextPayment.Text = value;
            }
        }

        /// <summary>
        /// Backed by editTextTechnician.
        /// </summary>
        public string RegularTechnicianNumber 
        {
            get
            {
                return editTextTechnician.Text;
            }
            set
            {
                editTextTechnician.Text = value;
            }
        }

        /// <summary>
        /// Backed by editTextTestBullUsage and held as a string, not a bool.
        /// </summary>
        public string UsesEvaluatedBulls 
        {
            get
            {
                return editTextTestBullUsage.Text;
            }
            set
            {
                editTextTestBullUsage.Text = value;
            }
        }

        /// <summary>
        /// Backed by editTextMemberMLP and held as a string, not a bool.
        /// </summary>
        public string IsMemberOfMlp 
        {
            get
            {
                return editTextMemberMLP.Text;
            }
            set
            {
                editTextMemberMLP.Text = value;
            }
        }

        public string PaidBy 
        {
            get
            {
                return editTextPaidBy.Text;
            }
            set
            {
                editTextPaidBy.Text = value;
            }
        }
        public string FixedLinePhonenumber 
        {
            get
            {
                return editTextFixedLinePhonenumber.Text;
            }
            set
            {
                editTextFixedLinePhonenumber.Text = value;
            }
        }

        public string MobilePhonenumber
        {
            get
            {
                return editTextMobilePhonenumber.Text;
            }
            set
            {
                editTextMobilePhonenumber.Text = value;
            }
        }

        public string FarmStatus 
        {
            get
            {
                return editTextFarmStatus.Text;
            }
            set
            {
                // value.Length is read first, so a null value throws. For example, "closed" shows
                // the row with that text, while "" hides the row. Both branches assign Text, so an
                // empty status also clears any earlier text.
                if (value.Length > 0)
                {
                    this.tableRowFarmStatus.Visibility = ViewStates.Visible;
                    this.editTextFarmStatus.Text = value;
                }
                else
                {
                    this.tableRowFarmStatus.Visibility = ViewStates.Gone;
                    this.editTextFarmStatus.Text = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only stores the presenter; nothing needs wiring here because Save arrives through the
        /// options menu.
        /// </summary>
        public void onAttach(IFarmDetailsPresenter presenter)
        {
            presenterCallBacks = presenter;
        }
    }
}
