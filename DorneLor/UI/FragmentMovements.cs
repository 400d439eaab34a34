/*
 * Android fragment that shows a movements filter form as the view half of a model-view-presenter
 * pair. It exposes the form's fields as properties and passes user input on to an
 * IMovementsPresenter. OnCreateView looks up every widget and then raises MyViewCreated. onAttach
 * must come after that, because it stores the presenter and hooks handlers onto those widgets. The
 * date range is held in two nullable fields apart from the text boxes, and each date picker uses
 * the other bound as its limit. The filter menu item asks the presenter to apply the filter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Text;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.Movements;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{
    public class FragmentMovements : Fragment, IMovementsView
    {
        public event Action MyViewCreated;

        // Self defined fields
        private DateTime? dateMinValue = DateTime.Now;
        /// <summary>
        /// Both range bounds start at the current time. The DateMin/DateMax getters read them, and
        /// the two picker handlers in onAttach use each as the other's limit.
        /// </summary>
        private DateTime? dateMaxValue = DateTime.Now;

        // Android defined fields
        private View view;

        // Presenter
        private IMovementsPresenter _presenter;

        // Variables
        private Spinner spinnerBookingType;
        private TextView textViewBullName;
        private TextView textViewFarmName;
        private TextView textViewRecipientName;
        private TextView textViewSupplierName;
        private EditText editTextDeliveryOrderMin;
        private EditText editTextDeliveryOrderMax;
        private EditText editTextDateMin;
        private EditText editTextDateMax;
        private EditText editTextBullNumber;
        private EditText editTextFarmRegion;
        private EditText editTextFarmNumber;
        private EditText editTextRecipientNumber;
        private EditText editTextSupplierNumber;
        private ImageButton imageButtonReset;
        private ImageButton imageButtonSelectDateMin;
        private ImageButton imageButtonSelectDateMax;
        private ImageButton imageButtonSelectBull;
        private ImageButton imageButtonSelectFarm;
        private ImageButton imageButtonSelectRecipient;
        private ImageButton imageButtonSelectSupplier;

        // Properties
        public string DeliveryOrderMin { get { return editTextDeliveryOrderMin.Text; } set { editTextDeliveryOrderMin.Text = value; } }
        /// <summary>
        /// Setting either delivery-order property changes the edit text, which raises TextChanged.
        /// Once onAttach has run, that reports the new text straight back to the presenter.
        /// </summary>
        public string DeliveryOrderMax { get { return editTextDeliveryOrderMax.Text; } set { editTextDeliveryOrderMax.Text = value; } }
        /// <summary>
        /// The getter returns the stored field, never the parsed text box. The setter updates both,
        /// writing the culture's short date pattern ("d") or an empty string for null.
        /// </summary>
        public DateTime? DateMin
        {
            get
            {
                return dateMinValue;
            }
            set
            {
                dateMinValue = value;
                editTextDateMin.Text = value != null ? ((DateTime)value).ToString("d") : "";
            }
        }
        public DateTime? DateMax
        {
            get
            {
                return dateMaxValue;
            }
            set
            {
                dateMaxValue = value;
                editTextDateMax.Text = value != null ? ((DateTime)value).ToString("d") : "";
            }
        }
        /// <summary>
        /// Names go in plain text views, while numbers go in edit texts. Setting a number property
        /// therefore also runs the length-triggered lookups hooked in onAttach.
        /// </summary>
        public string BullName { get { return textViewBullName.Text; } set { textViewBullName.Text = value; } }
        public string BullNumber { get { return editTextBullNumber.Text; } set { editTextBullNumber.Text = value; } }
        public string FarmName { get { return textViewFarmName.Text; } set { textViewFarmName.Text = value; } }
        public string FarmNumber { get { return editTextFarmNumber.Text; } set { editTextFarmNumber.Text = value; } }
        public string FarmRegion { get { return editTextFarmRegion.Text; } set { editTextFarmRegion.Text = value; } }
        public string SupplierName { get { return textViewSupplierName.Text; } set { textViewSupplierName.Text = value; } }
        public string SupplierNumber { get { return editTextSupplierNumber.Text; } set { editTextSupplierNumber.Text = value; } }
        public string RecipientName { get { return textViewRecipientName.Text; } set { textViewRecipientName.Text = value; } }
        public string RecipientNumber { get { return editTextRecipientNumber.Text; } set { editTextRecipientNumber.Text = value; } }
        
        // Actions
        public override void OnCreate(Bundle savedInstanceState)
        {
            // Setting the options-menu flag afterwards makes Android call OnCreateOptionsMenu for
            // this fragment.
            base.OnCreate(savedInstanceState);

            // Set up option menu
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated view is cached in a field, so it is inflated only the first time. The
            // widget lookups below still run on every call.
            if (view == null)
            {
                // Use Android.Views instead of System.Views -> otherwise nullreferenceexception with OnViewCreated
                view = inflater.Inflate(DorneLor.Resource.Layout.frame_movements, container, false);
            }

            // Assign elements in View
            spinnerBookingType = view.FindViewById<Spinner>(DorneLor.Resource.Id.spinner_booking_type);

            textViewBullName = view.FindViewById<TextView>(DorneLor.Resource.Id.textView_bull);
            textViewFarmName = view.FindViewById<TextView>(DorneLor.Resource.Id.textView_farm);
            textViewRecipientName = view.FindViewById<TextView>(DorneLor.Resource.Id.textView_recipient);
            textViewSupplierName = view.FindViewById<TextView>(DorneLor.Resource.Id.textView_supplier);

            editTextDeliveryOrderMin = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_bsnMin);
            editTextDeliveryOrderMax = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_bsnMax);

            editTextDateMin = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_DateMin);
            editTextDateMax = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_DateMax);
            
            editTextBullNumber = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_bullNumber);
            
            editTextFarmRegion = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_farmRegion);
            editTextFarmNumber = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_farmNumber);

            editTextRecipientNumber = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_recipientNumber);
            
            editTextSupplierNumber = view.FindViewById<EditText>(DorneLor.Resource.Id.editText_supplierNumber);

            imageButtonReset = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButton_reset);
            imageButtonSelectDateMin = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButton_DateMin);
            imageButtonSelectDateMax = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButton_DateMax);
            imageButtonSelectBull = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButtonBull);
            imageButtonSelectFarm = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButtonFarm);
            imageButtonSelectRecipient = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButton_recipient);
            imageButtonSelectSupplier = view.FindViewById<ImageButton>(DorneLor.Resource.Id.imageButton_supplier);

            // Raised only after every widget field is assigned, so a subscriber may call onAttach
            // or the property setters without meeting null widgets.
            if (MyViewCreated != null) MyViewCreated();
            
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(DorneLor.Resource.Menu.filter, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            // Only menu_filter reaches the presenter. True is returned for every item, so any
            // selection counts as handled.
            switch (item.ItemId)
            {
                case DorneLor.Resource.Id.menu_filter:
                    _presenter.OnSetFilter();
                    break;
            }

            return true;
        }

        /// <summary>
        /// The adapter is built from the key/string-array pairs, and position is an index into that
        /// list. Selecting an item can raise ItemSelected, which goes to the presenter once
        /// onAttach has run.
        /// </summary>
        public void ShowBookingTypes(List<KeyValuePair<int, string[]>> bookingTypes, int position)
        {
            // Fill spinnerBookingType with the booking types
            spinnerBookingType.Adapter = new Data.AdapterSpinnerKeyValueList(this.Activity, bookingTypes);
            // Set selection to the given position
            spinnerBookingType.SetSelection(position);
        }

        /// <summary>
        /// Needs the widgets assigned by OnCreateView. Handlers are only added here and never
        /// removed, so it should run once per view.
        /// </summary>
        public void onAttach(IMovementsPresenter presenter)
        {
            this._presenter = presenter;

            // The selected item view's Tag is cast to int and passed on, so the spinner adapter
            // must give each item view an int Tag.
            spinnerBookingType.ItemSelected += (s, e) => presenter.OnBookingTypeSelected((int)((View)e.View).Tag);

            // Reset always passes 0 to the presenter.
            imageButtonReset.Click += (s, e) => presenter.OnResetView(0);

            // TextChanged fires on every keystroke and on programmatic sets, so the presenter sees
            // each intermediate value.
            editTextDeliveryOrderMin.TextChanged += (s, e) => presenter.OnDeliveryOrderMinSelected(editTextDeliveryOrderMin.Text);
            editTextDeliveryOrderMax.TextChanged += (s, e) => presenter.OnDeliveryOrderMaxSelected(editTextDeliveryOrderMax.Text);

            imageButtonSelectDateMin.Click += (s, e) =>
            {
                // The picker opens at the lower bound or today. Its maximum is the upper bound if
                // set, else now, so a start later than the end cannot be picked. The chosen date
                // only goes to the presenter; dateMinValue and the text box change only through
                // the DateMin setter.
                DateTime date = this.dateMinValue ?? DateTime.Now;
                FragmentDialogSelectDate customerTemplateDialog = new FragmentDialogSelectDate(date, true, false);
                if (dateMaxValue != null)
                {
                    customerTemplateDialog.MaxDate = (DateTime)dateMaxValue;
                }
                else
                {
                    customerTemplateDialog.MaxDate = DateTime.Now;
                }
                customerTemplateDialog.RaiseDateSelected += (DateTime selectedDate) =>
                {
                    presenter.OnDateMinSelected(selectedDate);
                };

                FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
                customerTemplateDialog.Show(transaction, "DialogDatePickerFilter");
            };

            imageButtonSelectDateMax.Click += (s, e) =>
            {
                // The upper-bound picker opens at the upper bound or today. Its minimum is the
                // lower bound, or DateTime.MinValue when there is none, and its maximum is always
                // now. For example, with DateMin on the 3rd, the choice runs from the 3rd through
                // today.
                DateTime date = this.dateMaxValue ?? DateTime.Now;
                FragmentDialogSelectDate customerTemplateDialog = new FragmentDialogSelectDate(date, true, true);
                if (dateMinValue != null)
                {
                    customerTemplateDialog.MinDate = (DateTime)dateMinValue;
                }
                else
                {
                    customerTemplateDialog.MinDate = DateTime.MinValue;
                }
                customerTemplateDialog.MaxDate = DateTime.Now;
                customerTemplateDialog.RaiseDateSelected += (DateTime selectedDate) =>
                {
                    presenter.OnDateMaxSelected(selectedDate);
                };

                FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
                // Both pickers are shown under the same fragment tag.
                customerTemplateDialog.Show(transaction, "DialogDatePickerFilter");
            };
            
            imageButtonSelectBull.Click += (s, e) => presenter.OnSearchBull();
            // The lookup fires only when the text length is exactly 8. Typing a ninth character
            // does not search again until the length returns to 8.
            editTextBullNumber.AfterTextChanged += (s, e) => { if (editTextBullNumber.Text.Length == 8) presenter.SearchBullByNumber(); };

            imageButtonSelectFarm.Click += (s, e) => presenter.OnSearchFarm();
            editTextFarmRegion.AfterTextChanged += (s, e) =>
            {
                // When the region reaches 2 characters, focus moves to the farm number with the
                // cursor at its end. If that number already has 6 characters, the farm is looked
                // up at once. OnRegionOfFarmChanged runs on every region edit regardless.
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection((editTextFarmNumber.Text).Length);
                    editTextFarmNumber.RequestFocus();
                    if (editTextFarmNumber.Text.Length == 6) presenter.SearchFarmByNumberAndRegion();
                }
                presenter.OnRegionOfFarmChanged();
            };
            // This is the region check seen from the number side, so the search fires whichever
            // field is completed last. The non-short-circuit & evaluates both lengths.
            editTextFarmNumber.AfterTextChanged += (s, e) => { if (editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2) presenter.SearchFarmByNumberAndRegion(); };

            imageButtonSelectRecipient.Click += (s, e) => presenter.OnSearchRecipient();
            imageButtonSelectSupplier.Click += (s, e) => presenter.OnSearchSupplier();
            // Recipient and supplier lookups trigger at exactly 4 characters.
            editTextRecipientNumber.AfterTextChanged += (s, e) => { if (editTextRecipientNumber.Text.Length == 4) presenter.SearchRecipientByNumber(); };
            editTextSupplierNumber.AfterTextChanged += (s, e) => { if (editTextSupplierNumber.Text.Length == 4) presenter.SearchSupplierByNumber(); };
        }
    }
}
