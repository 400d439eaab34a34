/*
 * An Android fragment that acts as the passive view of an MVP screen listing inseminations and
 * services, with filter fields for farm, animal, bull, type and a date range. OnCreateView
 * inflates the layout and looks up every widget, then raises MyViewCreated. onAttach subscribes
 * widget events that forward user input to the presenter, so it needs the widgets assigned in
 * OnCreateView. A row click stores the row's tag and type, which the toolbar handler later uses to
 * send details, edit or delete to either the insemination or the service methods of the presenter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using DorneLor.Data;
using DorneLor.Helpers;
using ZalnoRen.Database;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.DataEntryOverview;
using ZalnoRen.MVP.MvpInterfaces;
using Toolbar = Android.Support.V7.Widget.Toolbar;


namespace DorneLor.UI
{
    public class FragmentDataEntryOverview : Fragment, IDataEntryOverviewView, IView<IDataEntryOverviewPresenter>, IFragmentView
    {
        /// <summary>
        /// Cached root view: OnCreateView inflates only while this is null, so a later call reuses
        /// the same hierarchy and simply repeats the widget lookups on it.
        /// </summary>
        private View view;

        private IDataEntryOverviewPresenter _presenter;

        private Toolbar toolbarOptions;
        private IMenuItem menuItemSetFilter;
        private IMenuItem menuItemResetFilter;
        private View toolbarActionDetails;
        private View toolbarActionEdit;
        private View toolbarActionDelete;

        private WidgetTableView tableView;
        private Spinner spinnerType;
        private TextView textViewFarmName;
        private TextView textViewAnimalName;
        private TextView textViewBullName;
        private TextView textViewCount;
        private EditText editTextFarmRegion;
        private EditText editTextFarmNumber;
        private EditText editTextAnimalNumber1;
        private EditText editTextAnimalNumber2;
        private EditText editTextBullNumber;
        private EditText editTextDateMin;
        private EditText editTextDateMax;

        private ImageButton imageButtonSelectFarm;
        private ImageButton imageButtonSelectAnimal;
        private ImageButton imageButtonSelectBull;
        private ImageButton imageButtonSelectDateMin;
        private ImageButton imageButtonSelectDateMax;

        /// <summary>
        /// Both bounds start at the current time, but the date text boxes stay untouched until the
        /// DateMin or DateMax setter runs; these fields also set the limits of the picker dialogs.
        /// </summary>
        private DateTime? dateMinValue = DateTime.Now;
        private DateTime? dateMaxValue = DateTime.Now;

        /// <summary>
        /// Holds the Tag of the clicked row, not its position; it is only meaningful once
        /// currentSelectedRowType is non-empty.
        /// </summary>
        private int currentSelectedRow = 0;
        /// <summary>
        /// An empty string means no row has been clicked yet, and the toolbar handler ignores every
        /// action in that state.
        /// </summary>
        private string currentSelectedRowType = "";

        /// <summary>
        /// Remembers the wanted visibility of the reset item, because ShowResetFilterOption can run
        /// before OnCreateOptionsMenu has created that menu item.
        /// </summary>
        private bool _showResetFilterOption = false;

        #region IView<IDataEntryOverviewPresenter> implementation

        /// <summary>
        /// Raised at the end of OnCreateView, once every widget field has been assigned.
        /// </summary>
        public event Action MyViewCreated;

        #endregion

        #region IDataEntryOverviewView implementation

        public string FarmName
        {
            get { return textViewFarmName.Text; }
            set { textViewFarmName.Text = value; }
        }

        public string FarmNumber
        {
            get { return editTextFarmNumber.Text; }
            set { editTextFarmNumber.Text = value; }
        }

        public string FarmRegion
        {
            get { return editTextFarmRegion.Text; }
            set { editTextFarmRegion.Text = value; }
        }

        public string AnimalName
        {
            get { return textViewAnimalName.Text; }
            set { textViewAnimalName.Text = value; }
        }

        public string AnimalNumber1
        {
            get { return editTextAnimalNumber1.Text; }
            set { editTextAnimalNumber1.Text = value; }
        }

        public string AnimalNumber2
        {
            get { return editTextAnimalNumber2.Text; }
            set { editTextAnimalNumber2.Text = value; }
        }

        public string BullName
        {
            get { return textViewBullName.Text; }
            set { textViewBullName.Text = value; }
        }

        public string BullNumber
        {
            get { return editTextBullNumber.Text; }
            set { editTextBullNumber.Text = value; }
        }

        /// <summary>
        /// The getter returns the stored field rather than parsing the text box, so typing into the
        /// date box does not change this value; only the setter does.
        /// </summary>
        public DateTime? DateMin
        {
            get { return dateMinValue; }
            set
            {
                dateMinValue = value;
                if (value != null)
                    editTextDateMin.Text = value.GetValueOrDefault(DateTime.Now).ToString("dd.MM.yy");
                else
                    editTextDateMin.Text = "";
            }
        }
        public DateTime? DateMax
        {
            get { return dateMaxValue; }
            set
            {
                dateMaxValue = value;
                // Same format as DateMin, so both boxes always show dates the same way.
                if (value != null) editTextDateMax.Text = value.Value.ToString("dd.MM.yy");
                else editTextDateMax.Text = "";
            }
        }

        public List<TableContentRow> TableContentRows
        {
            // Returns whatever list the table view exposes; the row click handler reads Tag and
            // CellsData from it by position.
            get { return tableView.TableContentRows; }
        }

        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this call the fragment's OnCreateOptionsMenu and OnOptionsItemSelected would
            // not be invoked.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework adds the returned view to the
            // container itself.
            if (view == null) view = inflater.Inflate(Resource.Layout.fragment_dataentry_overview, container, false);

            toolbarOptions = view.FindViewById<Toolbar>(Resource.Id.toolbar_options);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.table_view);
            spinnerType = view.FindViewById<Spinner>(Resource.Id.spinner_type);
            textViewFarmName = view.FindViewById<TextView>(Resource.Id.farmNameTextView);
            textViewAnimalName = view.FindViewById<TextView>(Resource.Id.animalNameTextView);
            textViewBullName = view.FindViewById<TextView>(Resource.Id.bullNameTextView);
            textViewCount = view.FindViewById<TextView>(Resource.Id.count_text_view);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.farmRegionTextView);
            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.farmNumberTextView);
            editTextAnimalNumber1 = view.FindViewById<EditText>(Resource.Id.animalNumberTextView1);
            editTextAnimalNumber2 = view.FindViewById<EditText>(Resource.Id.animalNumberTextView2);
            editTextBullNumber = view.FindViewById<EditText>(Resource.Id.bullNumberTextView);
            editTextDateMin = view.FindViewById<EditText>(Resource.Id.min_date_edit_text);
            editTextDateMax = view.FindViewById<EditText>(Resource.Id.max_date_edit_text);
            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.selectFarmImage);
            imageButtonSelectAnimal = view.FindViewById<ImageButton>(Resource.Id.selectAnimalImage);
            imageButtonSelectBull = view.FindViewById<ImageButton>(Resource.Id.selectBullImage);
            imageButtonSelectDateMin = view.FindViewById<ImageButton>(Resource.Id.min_date_image);
            imageButtonSelectDateMax = view.FindViewById<ImageButton>(Resource.Id.max_date_image);

            // The toolbar carries its own menu, separate from the options menu, and its item views
            // can only be found after this inflation.
            toolbarOptions.InflateMenu(Resource.Menu.toolbar_dataentry_options);
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.action_dataentry_details);
            toolbarActionEdit = toolbarOptions.FindViewById(Resource.Id.action_dataentry_edit);
            toolbarActionDelete = toolbarOptions.FindViewById(Resource.Id.action_dataentry_delete);

            MyViewCreated?.Invoke();

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.actions_print_filter, menu);

            menuItemSetFilter = menu.FindItem(Resource.Id.action_set_filter);
            menuItemResetFilter = menu.FindItem(Resource.Id.action_reset_filter);

            // The set-filter item is hidden here, while the reset item takes the visibility
            // remembered in _showResetFilterOption.
            menuItemSetFilter.SetVisible(false);
            menuItemResetFilter.SetVisible(_showResetFilterOption);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every selection returns true, so even item ids not matched below count as handled.
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.action_set_filter:
                    _presenter.OnSetFilter();
                    break;

                case Resource.Id.action_reset_filter:
                    // Resetting the filter asks the presenter to reset the view with the argument
                    // 0.
                    _presenter.OnResetView(0);
                    break;

                case Resource.Id.action_print:
                    _presenter.OnPrintCalled();
                    break;
            }
            return true;
        }

        #region IDataEntryOverviewView

        public void ShowTypes(List<KeyValuePair<int, string[]>> types, int position)
        {
            // position is an index into types and picks the entry shown first.
            spinnerType.Adapter = new AdapterSpinnerKeyValueList(Activity, types);
            spinnerType.SetSelection(position);
        }

        public void EnableViewElements(int mode, bool enabled)
        {
        }

        public void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType, bool dontSortByDefault)
        {
            // Assigned before Initialize so the flag is already in place while the table is built.
            tableView.DontSortByDefault = dontSortByDefault;
            tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);
            // The counter shows the number of rows passed in.
            textViewCount.Text = listOfRows.Count.ToString();
        }

        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        public void ShowResetFilterOption(bool show)
        {
            _showResetFilterOption = show;
            // When the menu already exists the item updates at once; otherwise OnCreateOptionsMenu
            // applies the stored flag later.
            if (menuItemResetFilter != null) menuItemResetFilter.SetVisible(show);
        }

        #endregion

        public void RefuseInseminationsAndServicesChanges(bool refuseChanges)
        {
            // Only edit and delete are toggled; the details action keeps its visibility either
            // way.
            if (refuseChanges)
            {
                toolbarActionEdit.Visibility = ViewStates.Gone;
                toolbarActionDelete.Visibility = ViewStates.Gone;
            }
            else
            {
                toolbarActionEdit.Visibility = ViewStates.Visible;
                toolbarActionDelete.Visibility = ViewStates.Visible;
            }
        }

        #region IView<IDataEntryOverviewPresenter> implementation

        /// <summary>
        /// Every subscription below uses +=, so each call adds another set of handlers and every
        /// event then reaches the presenter once per call.
        /// </summary>
        public void onAttach(IDataEntryOverviewPresenter presenter)
        {
            _presenter = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            //List
            tableView.OnRowClick += (position) =>
            {
                // The row's Tag becomes the id passed to the view, edit and delete presenter
                // calls, and cell 6 holds the type text compared with "Insemination" in the
                // toolbar handler.
                currentSelectedRow = tableView.TableContentRows[position].Tag;
                currentSelectedRowType = tableView.TableContentRows[position].CellsData[6];

                presenter.OnSaveSelection(position, currentSelectedRowType, currentSelectedRow);
            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // The sorting mode is always built with ViewDefinitions.Service, whatever the
                // column holds; the third lambda argument is not used.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.Service, column, asc));
            };

            //Spinner service type
            spinnerType.ItemSelected += (s, e) => { presenter.OnTypeSelected((int)e.View.Tag); };

            //Date min/Date max
            imageButtonSelectDateMin.Click += (s, e) =>
            {
                // The minimum picker opens on the current minimum or today, and its upper limit is
                // the current maximum, or today when none is set, so it cannot pick past the
                // maximum.
                var date = dateMinValue ?? DateTime.Now;
                var dialogSelectDate = new FragmentDialogSelectDate(date, true, false);

                if (dateMaxValue != null) dialogSelectDate.MaxDate = dateMaxValue.Value;
                else dialogSelectDate.MaxDate = DateTime.Now;

                // The selected date only goes to the presenter; dateMinValue and the text box
                // change only when DateMin is set.
                dialogSelectDate.RaiseDateSelected += (selectedDate) => presenter.OnDateMinSelected(selectedDate);
                var fragTransaction = Activity.FragmentManager.BeginTransaction();

                // Both date dialogs are shown under the same fragment tag.
                dialogSelectDate.Show(fragTransaction, "DialogDatePickerFilter");
            };
            imageButtonSelectDateMax.Click += (s, e) =>
            {
                var date = dateMaxValue ?? DateTime.Now;
                var dialogSelectDate = new FragmentDialogSelectDate(date, true, true);

                // The maximum picker is bounded below by the current minimum when one is set, and
                // above by today in every case.
                if (dateMinValue != null) dialogSelectDate.MinDate = dateMinValue.Value;
                dialogSelectDate.MaxDate = DateTime.Now;
                dialogSelectDate.RaiseDateSelected += (selectedDate) => presenter.OnDateMaxSelected(selectedDate);
                var fragTransaction = Activity.FragmentManager.BeginTransaction();

                dialogSelectDate.Show(fragTransaction, "DialogDatePickerFilter");
            };

            //Farm
            imageButtonSelectFarm.Click += (s, e) => { presenter.OnSearchFarm(); };

            //Animal
            imageButtonSelectAnimal.Click += (s, e) => { presenter.OnSearchAnimal(); };

            //Bull
            imageButtonSelectBull.Click += (s, e) => { presenter.OnSearchBull(); };

            // A 2-character region moves the focus to the farm number with the cursor at its end,
            // and searches at once if that number already has 6 characters; the presenter is told
            // of every region change, whatever its length.
            editTextFarmRegion.AfterTextChanged += (s, e) =>
            {
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
                    editTextFarmNumber.RequestFocus();
                    if (editTextFarmNumber.Text.Length == 6)
                    {
                        presenter.SearchFarmByNumberAndRegion();
                    }
                }
                presenter.OnRegionOfFarmChanged();
            };

            editTextFarmNumber.AfterTextChanged += (s, e) =>
            {
                // Searches only when both parts are complete: typing the sixth character of the
                // number while the region has 1 character does nothing, and the region handler
                // starts the search once the region reaches 2.
                if (editTextFarmNumber.Text.Length == 6 && editTextFarmRegion.Text.Length == 2)
                {
                    presenter.SearchFarmByNumberAndRegion();
                }
            };

            editTextAnimalNumber2.AfterTextChanged += (s, e) =>
            {
                // Exactly 5 characters with an empty first part starts the lookup; any other
                // length clears the animal name and the first number part, while 5 characters with
                // a filled first part changes nothing.
                if (editTextAnimalNumber2.Text.Length == 5)
                {
                    if (string.IsNullOrEmpty(editTextAnimalNumber1.Text))
                    {
                        presenter.SearchAnimalByFivePositionsEarNumber();
                    }
                }
                else
                {
                    textViewAnimalName.Text = string.Empty;
                    editTextAnimalNumber1.Text = string.Empty;
                }
            };

            editTextBullNumber.AfterTextChanged += (s, e) =>
            {
                // The lookup runs only at exactly 8 characters, so a ninth character does not
                // search again.
                if (editTextBullNumber.Text.Length == 8)
                {
                    presenter.SearchBullByNumber();
                }
            };
        }

        #endregion

        #region Private  Events

        private void toolbarOptions_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            // Toolbar actions do nothing until a row has been clicked, because
            // currentSelectedRowType is empty until then.
            if (currentSelectedRowType != "")
            {
                switch (e.Item.ItemId)
                {
                    case Resource.Id.action_dataentry_details:
                        // The type text "Insemination" goes to the insemination methods; any other
                        // non-empty type goes to the service methods, and the same rule holds for
                        // edit and delete.
                        if (currentSelectedRowType == "Insemination") _presenter.OnViewInsemination(currentSelectedRow);
                        else _presenter.OnViewService(currentSelectedRow);
                        break;
                    case Resource.Id.action_dataentry_edit:
                        if (currentSelectedRowType == "Insemination") _presenter.OnEditInsemination(currentSelectedRow);
                        else _presenter.OnEditService(currentSelectedRow);
                        break;
                    case Resource.Id.action_dataentry_delete:
                        if (currentSelectedRowType == "Insemination") _presenter.OnDeleteInsemination(currentSelectedRow);
                        else _presenter.OnDeleteService(currentSelectedRow);
                        break;
                }
            }
        }
        #endregion
    }
}
