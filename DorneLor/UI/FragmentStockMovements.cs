/*
 * Records a stock movement, either a reduction or an increase, from its parts: farm, delivery
 * order, bull, charge, portion and reason. OnCreateView binds the widgets and raises
 * MyViewCreated. onAttach then wires each widget to a presenter call. The presenter drives the
 * screen: it fills the spinners and the table, switches the farm block and enabled states through
 * PrepareViewForMovementType and EnableViewElements, and reads the entered values back through the
 * properties. datePickerValue is shared between ResetDatePickerToDate and the delivery order date
 * dialog.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorneLor.Data;
using ZalnoRen;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.StockMovements;
using System.Collections.Generic;
using System.Globalization;

namespace DorneLor.UI
{
	/// <summary>
	/// The passive view of the pair: it reports user actions to the presenter and lets it read and
	/// set field text through the properties.
	/// </summary>
	public class FragmentStockMovements : Fragment, IStockMovementsView, IFragmentView
	{
		#region Bindings & Fields

		public event Action MyViewCreated;

		private View view;

		/// <summary>
		/// Serves as both the start date and the latest date the delivery order date dialog allows;
		/// the presenter sets it through ResetDatePickerToDate.
		/// </summary>
		private DateTime datePickerValue = DateTime.Now;

		private RelativeLayout relativLayoutFarm;
		private WidgetTableView tableViewMovements;

		private Spinner spinnerMovementType;
		private Spinner spinnerReason;

		private ImageButton imageButtonReset;
		private ImageButton imageButtonAddMovement;
		private ImageButton imageButtonSelectFarm;
		private ImageButton imageButtonSelectBull;
		private ImageButton imageButtonSelectDeliveryOrderDate;
		private ImageButton imageButtonSelectDeliveryOrder;
		private ImageButton imageButtonSelectCharge;

		private TextView textViewFarmName;
		private TextView textViewBullName;

		private EditText editTextFarmRegion;
		private EditText editTextFarmNumber;
		private EditText editTextDeliveryOrderDate;
		private EditText editTextDeliveryOrderNumber;
		private EditText editTextBullNumber;
		private EditText editTextBullPrice;
		private EditText editTextBullBreed;
		private EditText editTextPortion;

		public string FarmName { get { return textViewFarmName.Text; } set { textViewFarmName.Text = value; } }
		public string FarmNumber { get { return editTextFarmNumber.Text; } set { editTextFarmNumber.Text = value; } }
		public string FarmRegion { get { return editTextFarmRegion.Text; } set { editTextFarmRegion.Text = value; } }
		public string DeliveryOrderNumber { get { return editTextDeliveryOrderNumber.Text; } set { editTextDeliveryOrderNumber.Text = value; } }
		public string DeliveryOrderDate { get { return editTextDeliveryOrderDate.Text; } set { editTextDeliveryOrderDate.Text = value; } }
		public string BullName { get { return textViewBullName.Text; } set { textViewBullName.Text = value; } }
		public string BullNumber { get { return editTextBullNumber.Text; } set { editTextBullNumber.Text = value; } }
		public string BullBreed { get { return editTextBullBreed.Text; } set { editTextBullBreed.Text = value; } }
		/// <summary>
		/// An empty box reads as 0. Otherwise the text is parsed as currency under the current
		/// culture, so text written by the "C2" setter parses back; text that is not a number
		/// throws FormatException.
		/// </summary>
		public decimal BullPrice
		{
			get
			{
				if (editTextBullPrice.Text != string.Empty)
					return decimal.Parse(editTextBullPrice.Text, NumberStyles.Currency);
				return 0.0M;
			}
			// Zero or negative prices show as an empty box. Otherwise, for example in en-US, 12.5
			// shows as "$12.50".
			set { editTextBullPrice.Text = value <= 0.0M ? string.Empty : value.ToString("C2"); }
		}

		/// <summary>
		/// An empty box reads as "0", and setting "0" clears the box, so an empty box and "0" mean
		/// the same thing.
		/// </summary>
		public string Portion
		{
			get { return editTextPortion.Text != "" ? editTextPortion.Text : "0"; }
			set { editTextPortion.Text = value; if (value == "0") editTextPortion.Text = ""; }
		}

		#endregion

		#region Android

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflated only once; later calls reuse the cached view and its widgets.
			if (view == null)
				view = inflater.Inflate(Resource.Layout.fragment_stock_movements, container, false);


            spinnerMovementType = view.FindViewById<Spinner>(Resource.Id.spinnerMovementType);
			imageButtonReset = view.FindViewById<ImageButton>(Resource.Id.imageButtonReset);
			imageButtonAddMovement = view.FindViewById<ImageButton>(Resource.Id.imageButtonAddMovement);
			tableViewMovements = view.FindViewById<WidgetTableView>(Resource.Id.tableViewMovements);
			relativLayoutFarm = view.FindViewById<RelativeLayout>(Resource.Id.relativLayoutFarm);
			imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSearchFarm);
			textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmName);
			editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextNumberOfFarm);
			editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextRegionOfFarm);
			imageButtonSelectDeliveryOrderDate = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDeliveryOrderDate);
			imageButtonSelectDeliveryOrder = view.FindViewById<ImageButton>(Resource.Id.imageButtonSearchDeliveryOrder);
			editTextDeliveryOrderDate = view.FindViewById<EditText>(Resource.Id.editTextDeliveryOrderDate);
			editTextDeliveryOrderNumber = view.FindViewById<EditText>(Resource.Id.editTextDeliveryOrderNumber);
			imageButtonSelectBull = view.FindViewById<ImageButton>(Resource.Id.imageButtonSearchBull);
			textViewBullName = view.FindViewById<TextView>(Resource.Id.textViewBullName);
			editTextBullNumber = view.FindViewById<EditText>(Resource.Id.editTextNumberOfBull);
			editTextBullPrice = view.FindViewById<EditText>(Resource.Id.editTextBullPrice);
			editTextBullBreed = view.FindViewById<EditText>(Resource.Id.editTextBullBreed);
			editTextPortion = view.FindViewById<EditText>(Resource.Id.editTextPortion);
			imageButtonSelectCharge = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectCharge);
			spinnerReason = view.FindViewById<Spinner>(Resource.Id.spinnerReason);


			tableViewMovements.TableHeaderTextColor = Resource.Color.cbos_white;
			MyViewCreated?.Invoke();

			return view;
		}

		#endregion

		#region Attach presenter callbacks

		/// <summary>
		/// Needs OnCreateView to have run first. The presenter is not stored in a field: every
		/// handler captures it directly.
		/// </summary>
		public void onAttach(IStockMovementsPresenter presenter)
		{
			spinnerMovementType.ItemSelected += (s, e) =>
			{
				// The cast requires the selected item's view Tag to hold a boxed int; any other
				// Tag throws InvalidCastException.
				presenter.OnMovementTypeSelected((int) e.View.Tag);
			};

            spinnerReason.ItemSelected += (s, e) =>
            {
                presenter.OnReasonOfDestructionSelected((int) e.View.Tag);
            };

            imageButtonReset.Click += (s, e) =>
			{
				// The reset button always asks the presenter to reset with mode 0.
				presenter.OnResetView(0);
			};

			imageButtonSelectDeliveryOrderDate.Click += (s, e) =>
			{
				// The dialog both opens on and is capped at datePickerValue, so no later delivery
				// order date can be picked.
				var dialog = new FragmentDialogSelectDate(datePickerValue, isFilterWithoutTime: true, isTodayAvailable: false);
				dialog.MaxDate = datePickerValue;
				dialog.RaiseDateSelected += date =>
				{
					// The picked date goes only to the presenter; the date box changes when the
					// presenter writes DeliveryOrderDate.
					presenter.OnDeliveryOrderDateSelected(date);
				};

				FragmentTransaction fragmentTransaction = this.Activity.FragmentManager.BeginTransaction();
				dialog.Show(fragmentTransaction, "DialogDatePickerFilter");
			};

			imageButtonSelectDeliveryOrder.Click += (s, e) =>
			{
				presenter.OnSearchDeliveryOrder();
			};

            imageButtonSelectFarm.Click += (s, e) =>
            {
                presenter.OnSearchFarm();
            };

            editTextFarmRegion.AfterTextChanged += (s, e) =>
            {
                // Once the region has exactly two characters, focus moves to the number box with
                // the cursor at its end, and the farm is searched if the number already has six
                // characters.
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
                    editTextFarmNumber.RequestFocus();
                    if (editTextFarmNumber.Text.Length == 6)
                        presenter.SearchFarmByNumberAndRegion();
                }
                // Called on every region edit, whatever its length.
                presenter.OnRegionOfFarmChanged();
            };

            editTextFarmNumber.AfterTextChanged += (s, e) =>
            {
                // Mirrors the region handler, so the search starts from whichever box completes
                // the pair.
                if (editTextFarmNumber.Text.Length == 6 && editTextFarmRegion.Text.Length == 2)
                    presenter.SearchFarmByNumberAndRegion();
            };
    
            imageButtonSelectBull.Click += (s, e) =>
			{
				presenter.OnSearchBull();
			};

			editTextBullNumber.AfterTextChanged += (s, e) =>
			{
				// The bull is looked up only when exactly eight characters are present; other
				// lengths do nothing.
				if (editTextBullNumber.Text.Length == 8)
					presenter.SearchBullByNumber();
			};
            

			imageButtonSelectCharge.Click += (s, e) =>
			{
				presenter.OnSearchCharge();
			};

			editTextPortion.AfterTextChanged += (s, e) =>
			{
				// Fires on every portion edit; the presenter reads the Portion property, which
				// turns an empty box into "0".
				presenter.OnPortionChanged();
			};

			imageButtonAddMovement.Click += (s, e) =>
			{
				presenter.OnSaveDestruction();
			};
		}

		public void ShowMovementTypes(List<KeyValuePair<int, string[]>> movementTypes, MovementType movementType)
		{
			// A new adapter replaces the old one on each call. StockReduced selects entry 0 and
			// StockHigher entry 1; any other type leaves the spinner's default selection.
			spinnerMovementType.Adapter = new AdapterSpinnerKeyValueList(Activity, movementTypes);
			if (movementType == MovementType.StockReduced)
				spinnerMovementType.SetSelection(0);
			if (movementType == MovementType.StockHigher)
				spinnerMovementType.SetSelection(1);
		}

		public void ShowMovementsTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
			// Always sorts by column 1, ascending, under StockMovements.
			tableViewMovements.Initialize(listOfHeaders, listOfRows, new TableSortingMode(ViewDefinitions.StockMovements, 1, true));
		}

		public void ShowReasonsOfDestruction(List<KeyValuePair<int, string[]>> listReasons, int position)
		{
			spinnerReason.Adapter = new AdapterSpinnerKeyValueList(Activity, listReasons);
			spinnerReason.SetSelection(position);
		}

		/// <summary>
		/// The farm block is hidden for reductions and shown for increases; any other type leaves
		/// its visibility unchanged.
		/// </summary>
		public void PrepareViewForMovementType(MovementType currentMovementType)
		{
			if (currentMovementType == MovementType.StockReduced)
				relativLayoutFarm.Visibility = ViewStates.Gone;

			if (currentMovementType == MovementType.StockHigher)
				relativLayoutFarm.Visibility = ViewStates.Visible;
		}

		public void EnableViewElements(int mode, bool enable)
		{
			// The mode picks a group of controls. Mode 0 also sets the delivery order date button
			// to the opposite value: with enable true, that button turns off while bull, charge,
			// reason and add turn on. Modes 1 and 2 are subsets, modes 10 to 12 each switch one
			// control, and any other mode changes nothing.
			switch (mode)
			{
				case 0:
					imageButtonSelectDeliveryOrderDate.Enabled = !enable;
					// Bulle
					imageButtonSelectBull.Enabled = enable;
					editTextBullNumber.Enabled = enable;
					// Füllung
					imageButtonSelectCharge.Enabled = enable;
					// Vernichtungsgrund
					spinnerReason.Enabled = enable;
                    // Button
                    imageButtonAddMovement.Enabled = enable;
					break;
				case 1:
					// Bulle
					imageButtonSelectBull.Enabled = enable;
					editTextBullNumber.Enabled = enable;
					// Vernichtungsgrund
					spinnerReason.Enabled = enable;
					break;
				case 2:
					// Füllung
					imageButtonSelectCharge.Enabled = enable;
					// Button
					imageButtonAddMovement.Enabled = enable;
					break;
				case 10:
					// Füllung
					imageButtonSelectCharge.Enabled = enable;
					break;
				case 11:
					// Button
					imageButtonAddMovement.Enabled = enable;
					break;
				case 12:
					imageButtonSelectDeliveryOrderDate.Enabled = enable;
					break;
				default:
					break;
			}
			
		}

		/// <summary>
		/// Only stores the date for the next time the dialog opens; the delivery order date box is
		/// left unchanged.
		/// </summary>
		public void ResetDatePickerToDate(DateTime date)
		{
			datePickerValue = date;
		}

		#endregion
	}
}
