/*
 * Presents a form for one animal's details (country code, two ear number parts, name, barn number,
 * birthdate and father data) as the view half of a presenter pair. OnCreateView inflates the
 * layout once, keeps it, looks up every widget and then raises MyViewCreated. onAttach
 * dereferences those widget fields, so it must be called after OnCreateView; it stores the
 * presenter and forwards widget events to it. The presenter moves values through the string
 * properties and chooses which controls are editable through EnableViewElements. The save and
 * cancel menu items are also routed to the presenter.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using DorneLor.Data;
using DorneLor.Helpers;

using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{   
    internal class FragmentAnimalDetails : Fragment, IAnimalDetailsView
    {
        /// <summary>
        /// Raised at the end of every OnCreateView call, after all widget fields are assigned, so
        /// subscribers can already use the properties.
        /// </summary>
        public event Action MyViewCreated;

        /// <summary>
        /// Root view cached across OnCreateView calls, so a recreated fragment view keeps the same
        /// widgets and their entered text.
        /// </summary>
        private View					view								= null;

        private Spinner				spinnerCountryCode					= null;
        private EditText			editTextEarNumberSeven				= null;
        private EditText			editTextEarNumberFive				= null;
        private EditText			editTextName						= null;
        private EditText			editTextBarnNumber					= null;
        private EditText			editTextBirthdate					= null;
        private EditText			editTextFatherBIC					= null;
        private EditText			editTextFatherNumber				= null;
        private EditText			editTextFatherName					= null;
        private ImageButton			imageButtonSelectBirthdate			= null;

        /// <summary>
        /// Date the birthdate dialog opens on; it starts at the current time and is replaced by
        /// each date picked, so reopening the dialog shows the last choice.
        /// </summary>
        private DateTime			datePickerValue						= DateTime.Now;

        /// <summary>
        /// Assigned in onAttach; the menu handler calls it without a null check, so the presenter
        /// must be attached before a save or cancel item can be chosen.
        /// </summary>
        private IAnimalDetailsPresenter presenterCallBacks = null;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, Android would not call OnCreateOptionsMenu and OnOptionsItemSelected
            // for this fragment.
            SetHasOptionsMenu(true);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflate only on the first call; later calls reuse the cached view instead of
            // building a new one.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.animaldetails, container, false);
            }

            spinnerCountryCode					= view.FindViewById<Spinner>(Resource.Id.spinnerCountryCode);
            editTextEarNumberSeven				= view.FindViewById<EditText>(Resource.Id.editTextEarNumberSeven);
            editTextEarNumberFive				= view.FindViewById<EditText>(Resource.Id.editTextEarNumberFive);
            editTextName						= view.FindViewById<EditText>(Resource.Id.editTextName);
            editTextBarnNumber					= view.FindViewById<EditText>(Resource.Id.editTextBarnNumber);
            editTextBirthdate					= view.FindViewById<EditText>(Resource.Id.editTextBirthdate);
            imageButtonSelectBirthdate			= view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectBirthdate);
            editTextFatherBIC					= view.FindViewById<EditText>(Resource.Id.editTextFatherBIC);
            editTextFatherNumber				= view.FindViewById<EditText>(Resource.Id.editTextFatherNumber);
            editTextFatherName					= view.FindViewById<EditText>(Resource.Id.editTextFatherName);

            MyViewCreated?.Invoke();

            return view;
        }

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.save_options, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The base result is ignored and every item, including unknown ids, is reported as
			// handled by returning true.
			base.OnOptionsItemSelected(item);

			switch (item.ItemId)
			{
				case (Resource.Id.action_save):
					presenterCallBacks.OnSaveAnimal();
					break;
            
				case (Resource.Id.action_cancel):
					presenterCallBacks.OnRaiseCanceledEvent();
					break;
			}

			return true;
		}



		public void onAttach(IAnimalDetailsPresenter presenter)
		{
			presenterCallBacks = presenter;

			// The presenter gets the selected row view's Tag converted to int, not the spinner
			// position, so the adapter's row views must carry an int tag.
			spinnerCountryCode.ItemSelected += (s, e) =>
			{
				presenter.OnCountryCodeSelected((int)e.View.Tag);
			};

			// The text handlers pass no text; the presenter reads the current value back through
			// the properties. The two ear number fields have no change handlers.
			editTextName.AfterTextChanged += (s, e) =>
			{
				presenter.OnNameChanged();
			};

			editTextBarnNumber.AfterTextChanged += (s, e) =>
			{
				presenter.OnBarnNumberChanged();
			};

			editTextBirthdate.AfterTextChanged += (s, e) =>
			{
				presenter.OnBirthdateChanged();
			};

			editTextFatherBIC.AfterTextChanged += (s, e) =>
			{
				presenter.OnFatherBICChanged();
			};

			editTextFatherNumber.AfterTextChanged += (s, e) =>
			{
				presenter.OnFatherNumberChanged();
			};

			editTextFatherName.AfterTextChanged += (s, e) =>
			{
				presenter.OnFatherNameChanged();
			};


			imageButtonSelectBirthdate.Click += (s, e) =>
			{
				// The dialog opens on the last picked date, and MaxDate is fixed to the moment of
				// the click.
				FragmentDialogSelectDate newFragment = new FragmentDialogSelectDate(datePickerValue, true, false)
                {
                    MaxDate = DateTime.Now
                };

                // Each click creates a new dialog with its own handler, so a pick updates
                // datePickerValue before the presenter is told.
                newFragment.RaiseDateSelected += (selectedDate) =>
				{
					datePickerValue = selectedDate;
					presenter.OnSelectBirthdate(selectedDate);
				};

				FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
				newFragment.Show(transaction, "DialogDatePickerFilter");
			};
		}


		// Show country codes
		public void ShowCountryCodes(List<KeyValuePair<int, string[]>> listCountryCodes, int position)
		{
			// A new adapter is built on every call; position indexes listCountryCodes.
			spinnerCountryCode.Adapter = new AdapterSpinnerKeyValueList(Activity, listCountryCodes);
			spinnerCountryCode.SetSelection(position);
		}




		// Enable View Elements
		public void EnableViewElements(int mode, bool enable)
		{
			// mode is cast to CurrentMode; a value matching no case changes nothing. enable is
			// applied to each control the case lists, and controls a case leaves out keep their
			// current state, e.g. EditDetails with enable true unlocks only name and barn number.
			switch((CurrentMode)mode)
			{
				case CurrentMode.CreateNew:
					spinnerCountryCode.Enabled						= enable;
					editTextEarNumberSeven.Enabled					= enable;
					editTextEarNumberFive.Enabled					= enable;
					editTextName.Enabled							= enable;
					editTextBarnNumber.Enabled						= enable;
					editTextBirthdate.Enabled						= enable;
					imageButtonSelectBirthdate.Enabled				= enable;
					editTextFatherBIC.Enabled						= enable;
					editTextFatherNumber.Enabled					= enable;
					editTextFatherName.Enabled						= enable;
					break;

				// Unlike CreateNew, the second ear number part and the birthdate text field are
				// left as they are; the birthdate can still be set through the picker button.
				case CurrentMode.CreateBirth:
					spinnerCountryCode.Enabled						= enable;
					editTextEarNumberSeven.Enabled					= enable;
					editTextName.Enabled							= enable;
					editTextBarnNumber.Enabled						= enable;
					imageButtonSelectBirthdate.Enabled				= enable;
					editTextFatherBIC.Enabled						= enable;
					editTextFatherNumber.Enabled					= enable;
					editTextFatherName.Enabled						= enable;

					// The cursor goes to the end of the first ear number field and that field
					// takes focus, so typing continues after any prefilled text.
					FragmentUtils.MoveCursorToEnd(editTextEarNumberSeven);
					editTextEarNumberSeven.RequestFocus();

					break;

				case CurrentMode.EditDetails:
					editTextName.Enabled							= enable;
					editTextBarnNumber.Enabled						= enable;
					break;

				// Same controls as CreateBirth except that the second ear number part is included.
				case CurrentMode.CreatePurchase:
					spinnerCountryCode.Enabled						= enable;
					editTextEarNumberSeven.Enabled					= enable;
					editTextEarNumberFive.Enabled					= enable;
					editTextName.Enabled							= enable;
					editTextBarnNumber.Enabled						= enable;
					imageButtonSelectBirthdate.Enabled				= enable;
					editTextFatherBIC.Enabled						= enable;
					editTextFatherNumber.Enabled					= enable;
					editTextFatherName.Enabled						= enable;

					FragmentUtils.MoveCursorToEnd(editTextEarNumberSeven);
					editTextEarNumberSeven.RequestFocus();

					break;
			}
		}




        #region properties

        public string CountryCode
        {
            get
            {
               return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Like the properties below it, this reads and writes the widget directly, so it needs
        /// OnCreateView to have run first.
        /// </summary>
        public string EarNumberSeven
        {
            get
            {
                return editTextEarNumberSeven.Text;
            }
            set
            {
                editTextEarNumberSeven.Text = value;
            }
        }

        public string EarNumberFive
        {
            get
            {
                return editTextEarNumberFive.Text;
            }
            set
            {
                editTextEarNumberFive.Text = value;
            }
        }

        /// <summary>
        /// Setting Text fires AfterTextChanged, so a presenter write to this property also triggers
        /// OnNameChanged once onAttach has run.
        /// </summary>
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

        public string BarnNumber
        {
            get
            {
                return editTextBarnNumber.Text;

            }
            set
            {
                editTextBarnNumber.Text = value;
            }
        }

        /// <summary>
        /// Plain text only; writing it does not change datePickerValue, so the picker still opens
        /// on the last date chosen in it.
        /// </summary>
        public string Birthdate
        {
            get
            {
                return editTextBirthdate.Text;
            }
            set
            {
                editTextBirthdate.Text = value;
            }
        }

        public string FatherBIC
        {
            get
            {
                return editTextFatherBIC.Text;
            }
            set
            {
                editTextFatherBIC.Text = value;
            }
        }

        public string FatherNumber
        {
            set
            {
                editTextFatherNumber.Text = value;
            }
            get
            {
                return editTextFatherNumber.Text;
            }
        }

        public string FatherName
        {
            get
            {
                return editTextFatherName.Text;
            }
            set
            {
                editTextFatherName.Text = value;
            }
        }

        #endregion
    }
}
