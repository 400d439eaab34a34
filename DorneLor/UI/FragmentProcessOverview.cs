/*
 * Shows a filterable table of processes and passes every user action to an MVP presenter, which
 * pushes data back in through the public setters and Show methods. OnCreateView looks up all
 * widgets and then raises MyViewCreated. onAttach subscribes handlers to those same widgets, so it
 * has to run after the view exists. The handlers share some fragment state: currentSelectedRow
 * holds the clicked row's Tag for toolbar actions, the date fields bound the two date dialogs, and
 * showResetFilterOption carries a visibility request until the options menu is built.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DorneLor;
using ZalnoRen;
using Android.Support.V7.Widget;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.ProcessOverview;
using ZalnoRen.MVP.MvpInterfaces;
using DorneLor.Data;

namespace DorneLor.UI
{
    /// <summary>
    /// The passive view of the pair: it keeps no filter logic of its own. It only shows what the
    /// presenter sets and reports clicks, text edits and chosen dates back to it.
    /// </summary>
    public class FragmentProcessOverview : Fragment, IProcessOverviewView, IFragmentView
    {
        #region Bindings & Fields

        /// <summary>
        /// Raised as the last step of OnCreateView, once every widget field is assigned, so a
        /// subscriber may call onAttach or the setters from its handler.
        /// </summary>
        public event Action MyViewCreated;

        /// <summary>
        /// Holds the inflated layout. Later OnCreateView calls reuse it instead of inflating again,
        /// so the same widget instances and their text are kept.
        /// </summary>
        private View view;
        private IProcessOverviewPresenter _presenter;

        private Android.Support.V7.Widget.Toolbar toolbarOptions;
        private IMenuItem menuItemResetFilter;

        private Android.Views.View toolbarActionDetails;
        private WidgetTableView tableView;

        private TextView textViewFarmName;
        private TextView textViewCount;
        private EditText editTextFarmRegion;
        private EditText editTextFarmNumber;

        private EditText editTextDateMin;
        private EditText editTextDateMax;
        private ImageButton imageButtonSelectFarm;
        private ImageButton imageButtonSelectDateMin;
        private ImageButton imageButtonSelectDateMax;

        /// <summary>
        /// These read and write widget text directly, so they only work after OnCreateView has
        /// assigned the widgets; before that the fields are null.
        /// </summary>
        public string FarmName { get { return textViewFarmName.Text; } set { textViewFarmName.Text = value; } }
        public string FarmNumber { get { return editTextFarmNumber.Text; } set { editTextFarmNumber.Text = value; } }
        public string FarmRegion { get { return editTextFarmRegion.Text; } set { editTextFarmRegion.Text = value; } }

        /// <summary>
        /// Starts at the current time, but editTextDateMin is only written by the DateMin setter,
        /// so the box stays empty until the presenter first sets DateMin.
        /// </summary>
        private DateTime? dateMinValue = DateTime.Now;
        public DateTime? DateMin
        {
            get { return dateMinValue; }
            // Keeps the field and the box in step: a value shows as two-digit day, month and year
            // separated by dots, and null clears the box.
            set { dateMinValue = value; editTextDateMin.Text = value.HasValue ? value.Value.ToString("dd.MM.yy") : ""; }
        }

        private DateTime? dateMaxValue = DateTime.Now;
        public DateTime? DateMax
        {
            get { return dateMaxValue; }
            set { dateMaxValue = value; editTextDateMax.Text = value.HasValue ? value.Value.ToString("dd.MM.yy") : ""; }
        }

        /// <summary>
        /// Live list owned by the table widget; the row click handler uses it to turn a clicked
        /// position into that row's Tag.
        /// </summary>
        public List<TableContentRow> TableContentRows { get { return tableView.TableContentRows; } }

        #endregion

        #region Android

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed so that Android calls OnCreateOptionsMenu and OnOptionsItemSelected for this
            // fragment.
            this.SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.fragment_process_overview, container, false);
            }

            // Every widget lookup runs again on each OnCreateView call, even when the cached view
            // is reused.
            toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOptions);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);
            textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmName);
            textViewCount = view.FindViewById<TextView>(Resource.Id.textViewCount);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextRegionOfFarm);
            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextNumberOfFarm);
            editTextDateMin = view.FindViewById<EditText>(Resource.Id.editTextDateMin);
            editTextDateMax = view.FindViewById<EditText>(Resource.Id.editTextDateMax);
            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSearchFarm);
            imageButtonSelectDateMin = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMin);
            imageButtonSelectDateMax = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMax);


            // This toolbar menu is separate from the options menu. Its clicks reach
            // toolbarOptions_MenuItemClick only once onAttach has subscribed.
            toolbarOptions.InflateMenu(Resource.Menu.top_toolbar_options_menu);
            // This action view exists only after InflateMenu, which is why it is looked up here
            // rather than with the other widgets.
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.actionDetails);

            MyViewCreated?.Invoke();
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The presenter may call ShowResetFilterOption before this menu exists. The stored
            // flag reapplies that request to the new item.
            inflater.Inflate(DorneLor.Resource.Menu.ProcessStartOptionsMenu, menu);
            menuItemResetFilter = menu.FindItem(DorneLor.Resource.Id.actionResetFilter);
            menuItemResetFilter.SetVisible(showResetFilterOption);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Holds the Tag of the last clicked row, not its position. The initial value 0 makes the
        /// toolbar actions do nothing.
        /// </summary>
        private int currentSelectedRow = 0;

        /// <summary>
        /// Remembers the requested visibility, because the reset-filter item may not exist yet when
        /// the presenter asks for it.
        /// </summary>
        private bool showResetFilterOption = false;
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.actionResetFilter:
                    _presenter.OnResetView(0);
                    break;
                default:
                    break;
            }
            // Returns true for every item, including ones this switch ignores, so each selection
            // counts as handled here.
            return true;
        }

        #endregion

        #region Bound to presenter

        /// <summary>
        /// Forwards the selected row's Tag, not its table position, so the presenter gets an
        /// identifier rather than an index.
        /// </summary>
        private void toolbarOptions_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            if (currentSelectedRow != 0)
            {
                switch (e.Item.ItemId)
                {
                    case Resource.Id.actionDetails:
                        _presenter.OnViewDetails(currentSelectedRow);
                        break;
                    case Resource.Id.actionResumeProcess:
                        _presenter.OnResumeProcess(currentSelectedRow);
                        break;
                    default:
                        break;
                }
            }
        }

        public void EnableViewElements(int mode, bool enabled)
        {
        }

        /// <summary>
        /// The count box shows the number of rows passed in; for example, 12 rows show "12".
        /// </summary>
        public void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);
            textViewCount.Text = listOfRows.Count.ToString();
        }

        /// <summary>
        /// Only moves the table's highlight to the given position; currentSelectedRow keeps its
        /// value.
        /// </summary>
        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        public void RemovePreviousSelection()
        {
            // Sets the Tag holder to -1 and also clears the highlight in the table.
            currentSelectedRow = -1;
            tableView.RemovePreviousSelection();
        }

        public void ShowResetFilterOption(bool show)
        {
            showResetFilterOption = show;
            // The item is null until OnCreateOptionsMenu runs; the saved flag is applied there.
            if (menuItemResetFilter != null)
                menuItemResetFilter.SetVisible(show);
        }
        #endregion

        #region Attach to Presenter callbacks

        /// <summary>
        /// Each call adds another set of handlers, so calling it twice would report every action to
        /// the presenter twice.
        /// </summary>
        public void onAttach(IProcessOverviewPresenter presenter)
        {
            _presenter = presenter;

            toolbarOptions.MenuItemClick += new EventHandler<Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs>(toolbarOptions_MenuItemClick);

            tableView.OnRowClick += (position) =>
            {
                // The position indexes TableContentRows. The row's Tag is kept for the toolbar
                // actions, while the presenter gets the position so it can later call
                // RestoreSelection.
                currentSelectedRow = tableView.TableContentRows[position].Tag;
                presenter.OnSaveSelection(position);
            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // Builds a new sorting mode for the ProcessOverview view from the clicked column
                // and direction, and leaves applying it to the presenter.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.ProcessOverview, column, asc));
            };

            imageButtonSelectDateMin.Click += (s, e) =>
            {
                // The dialog opens on the current lower bound, or on now if none is set. Its max
                // is capped at the upper bound so the lower bound cannot be chosen past it.
                DateTime date = dateMinValue.HasValue ? dateMinValue.Value : DateTime.Now;
                FragmentDialogSelectDate dialog = new FragmentDialogSelectDate(date, isFilterWithoutTime: true, isTodayAvailable: false);
                if (dateMaxValue.HasValue)
                    dialog.MaxDate = dateMaxValue.Value;
                else
                    dialog.MaxDate = DateTime.Now;
                dialog.RaiseDateSelected += (selectedDate) =>
                {
                    // DateMin is not set here; the box and field change only when the presenter
                    // writes DateMin back.
                    presenter.OnDateMinSelected(selectedDate);
                };
                // Shown through the hosting Activity's FragmentManager, so this needs the fragment
                // to be attached to an activity.
                FragmentTransaction fragmentTransaction = this.Activity.FragmentManager.BeginTransaction();
                dialog.Show(fragmentTransaction, "DialogDatePickerFilter");
            };

            imageButtonSelectDateMax.Click += (s, e) =>
            {
                DateTime date = dateMaxValue.HasValue ? dateMaxValue.Value : DateTime.Now;
                // Unlike the lower-bound picker, this one passes isTodayAvailable as true and caps
                // the max at now rather than at the other bound.
                FragmentDialogSelectDate dialog = new FragmentDialogSelectDate(date, isFilterWithoutTime: true, isTodayAvailable: true);
                if (dateMinValue.HasValue)
                    dialog.MinDate = dateMinValue.Value;
                // The upper bound can never be set later than the moment the dialog opens.
                dialog.MaxDate = DateTime.Now;
                dialog.RaiseDateSelected += (selectedDate) =>
                {
                    presenter.OnDateMaxSelected(selectedDate);
                };
                FragmentTransaction fragmentTransaction = this.Activity.FragmentManager.BeginTransaction();
                dialog.Show(fragmentTransaction, "DialogDatePickerFilter");
            };

            imageButtonSelectFarm.Click += (s, e) =>
            {
                presenter.OnSearchFarm();
            };

            editTextFarmRegion.AfterTextChanged += (s, e) =>
            {
                // Once exactly two characters are typed, for example "1" and then "2", focus moves
                // to the number box with the cursor at its end. If that box already holds six
                // characters, the farm is searched at once.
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
                 // the two-plus-six character pair.
                 if (editTextFarmNumber.Text.Length == 6 && editTextFarmRegion.Text.Length == 2)
                     presenter.SearchFarmByNumberAndRegion();
             };
        }
        #endregion
    }
}
