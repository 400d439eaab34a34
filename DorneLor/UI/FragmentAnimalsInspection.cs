/*
 * Shows animals for an inspection in a table with checkboxes, search, farm and count labels, and a
 * date range with a picker button for each end. The range is held in two nullable fields that are
 * shown as dd.MM.yy text. Picking a date only notifies the presenter; the fields change only when
 * it sets DateMin or DateMax. Each dialog is bounded by the other end of the range, and neither
 * allows a date after the current time. Search filters the table locally. A header click clears
 * the search and reports a new sorting mode, and the toolbar routes select and close to the
 * presenter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

using DorneLor.Data;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.AnimalsInspection;
using ZalnoRen.MVP.MvpInterfaces;

using SearchView = Android.Support.V7.Widget.SearchView;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace DorneLor.UI
{
    public class FragmentAnimalsInspection : Fragment, IAnimalsInspectionView
    {
        public event Action MyViewCreated;

		/// <summary>
		/// Both start at the current time rather than null, so until the presenter sets them each
		/// dialog is bounded by the moment the fragment was created.
		/// </summary>
		private DateTime? dateMinValue								= DateTime.Now;
		private DateTime? dateMaxValue								= DateTime.Now;

        private IMenuItem					menuItemSearch			= null;
        private SearchView                  searchView              = null;
        private Toolbar						toolbarOptions			= null;
        private WidgetTableView				tableView				= null;
        private TextView					textViewFarm            = null;
        private TextView					textViewAnimalCount		= null;
        private EditText					editTextDateMin			= null;
        private EditText					editTextDateMax			= null;
        private ImageButton					imageButtonSelectDateMin= null;
        private ImageButton					imageButtonSelectDateMax= null;

        private View						view					= null;

        private int							currentSelectedRow		= 0;

        private IAnimalsInspectionPresenter _presenter              = null;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Enables the options menu that hosts the search field.
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.search_menu, menu);

            menuItemSearch = menu.FindItem(Resource.Id.action_search);

            // JavaCast turns the Java action view into the support SearchView type.
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = GetString(Resource.String.activity_filter_label_search_text);
            searchView.QueryTextChange += searchView_QueryTextChange;
            FragmentUtils.SetSearchViewTextColor(searchView);

            base.OnCreateOptionsMenu(menu, inflater);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            return true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated once; repeated calls reuse the cached view.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.animalsinspection, container, false);
            }

            toolbarOptions          = view.FindViewById<Toolbar>(Resource.Id.toolbar_options);
            tableView               = view.FindViewById<WidgetTableView>(Resource.Id.tableView);
            textViewFarm            = view.FindViewById<TextView>(Resource.Id.textViewFarm);
            textViewAnimalCount     = view.FindViewById<TextView>(Resource.Id.textViewAnimalCount);
            editTextDateMin         = view.FindViewById<EditText>(Resource.Id.editTextDateMin);
            editTextDateMax         = view.FindViewById<EditText>(Resource.Id.editTextDateMax);
            imageButtonSelectDateMin= view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMin);
            imageButtonSelectDateMax= view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMax);

            // The toolbar items are dispatched by toolbarOptions_MenuItemClick once onAttach
            // subscribes it.
            toolbarOptions.InflateMenu(Resource.Menu.actionsinspection_menu);


            tableView.TableHeaderTextColor = Resource.Color.textColorPrimaryInverse;

            MyViewCreated?.Invoke();

            return view;
        }


		private void toolbarOptions_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch (e.Item.ItemId)
			{
				case (Resource.Id.action_select):
					_presenter.OnSave();
					break;

				case (Resource.Id.action_close):
					_presenter.OnCancel();
					break;
			}
		}

        private void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // The filter is applied to the table only; the presenter is not told about it.
            tableView.FilterText = e.NewText;
        }

		public void onAttach(IAnimalsInspectionPresenter presenter)
		{
			_presenter = presenter;

			toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

			tableView.OnRowClick += (position) =>
			{
                currentSelectedRow = tableView.TableContentRows[position].Tag;
                presenter.OnSaveSelection(position);
			};

			// Checkbox changes are passed to the presenter unchanged.
			tableView.OnCheckBoxChecked += (t, p) =>
			{
				presenter.OnAnimalTUChanged(t, p);
			};

			tableView.OnHeaderClick += (column, asc, type) =>
			{
                // The query is cleared without submitting, and the keyboard follows the new
                // column's data type, numeric for int.
                searchView.SetQuery("", false);
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                searchView.Iconified = true;
                
				// The sorting mode is tagged with this screen's view definition.
				presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.AnimalInspection2, column, asc));
			};

			imageButtonSelectDateMin.Click += (s, e) =>
			{
				// A null lower bound opens the dialog on the current time.
				DateTime dateMinValueToShow = dateMinValue != null ? (DateTime)dateMinValue : DateTime.Now;

                FragmentDialogSelectDate newFragment = new FragmentDialogSelectDate(dateMinValueToShow, true, false);

				// The lower bound cannot pass the upper one; e.g. with an upper bound ten days
				// ago, the last selectable start day is ten days ago.
				if (dateMaxValue != null)
				{
					var date = (DateTime)dateMaxValue;
					newFragment.MaxDate = date;
				}
				else
				{
					newFragment.MaxDate = DateTime.Now;
				}

				newFragment.RaiseDateSelected += (selectedDate) =>
				{
					// dateMinValue is not changed here; it changes when the presenter sets
					// DateMin.
					presenter.OnDateMinSelected(selectedDate);
				};

				FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
				newFragment.Show(transaction, "DialogDatePickerFilter");
			};

			imageButtonSelectDateMax.Click += (s, e) =>
			{
				DateTime dateMaxValueToShow = dateMaxValue != null ? (DateTime)dateMaxValue : DateTime.Now;

                FragmentDialogSelectDate newFragment = new FragmentDialogSelectDate(dateMaxValueToShow, true, true);

				// The start of the range becomes the earliest selectable end, and with no start
				// there is no lower limit.
				if (dateMinValue != null)
				{
					var date = (DateTime)dateMinValue;
					newFragment.MinDate = date;
				}

				// Always capped at the current time, whatever the stored upper bound is.
				newFragment.MaxDate = DateTime.Now;

				newFragment.RaiseDateSelected += (selectedDate) =>
				{
					// As with the lower bound, the stored value is updated only through the
					// DateMax setter.
					presenter.OnDateMaxSelected(selectedDate);
				};

				FragmentTransaction transaction = Activity.FragmentManager.BeginTransaction();
				newFragment.Show(transaction, "DialogDatePickerFilter");
			};
		}

		public void ShowTableOfAnimals(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            // sortingType must not be null, and its column number must index listOfHeaders; the
            // sorted column's type chooses a numeric or text keyboard.
            Type dataType = listOfHeaders[sortingType.NumberOfColumn].DataType;
            searchView.InputType = (int)(dataType == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
        }

        /// <summary>
        /// position is passed straight to the table.
        /// </summary>
        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        #region properties

        public DateTime? DateMin
        {
            get
            {
                return dateMinValue;
            }
            set
            {
                // The field is stored before the text changes, so the next dialog opens on this
                // value and uses it as a bound.
                dateMinValue = value;

                if (value != null)
                {
                    var date = (DateTime)value;
                    // The dots in dd.MM.yy are literal, giving a two-digit day, month and year,
                    // while null clears the field.
                    editTextDateMin.Text = date.ToString("dd.MM.yy");
                }
                else
                {
                    editTextDateMin.Text = "";
                }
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
                // Stored first, so the minimum-date dialog uses it as its upper limit.
                dateMaxValue = value;

                if (value != null)
                {
                    var date = (DateTime)value;
                    editTextDateMax.Text = date.ToString("dd.MM.yy");
                }
                else
                {
                    editTextDateMax.Text = "";
                }
            }
        }

        public string Farm
        {
            set
            {
                textViewFarm.Text = value;
            }
        }

        public string AnimalCount
        {
            set
            {
                textViewAnimalCount.Text = value;
            }
        }

        #endregion
    }
}
