/*
 * Shows the details of a process as a sortable table with summary counts, a date picker and farm
 * selection, serving as the passive view of an MVP pair. OnCreate enables the options menu,
 * OnCreateView inflates the layout once and binds every widget, and OnCreateOptionsMenu stores the
 * menu, hides its primary group and raises MyViewCreated. onAttach stores the presenter and wires
 * table, toolbar, button and text events to it. Because it subscribes to widgets bound in
 * OnCreateView, it must run after that. The presenter then drives the screen through the
 * IProcessDetailsView members: mode switches, table content and the label-prefixed count setters.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using DorneLor.Adapters;
using DorneLor.UI;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.ProcessDetails;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.App;

namespace DorneLor.UI
{
    public class FragmentProcessDetails : Android.App.Fragment, IProcessDetailsView, IFragmentView
    {
        /// <summary>
        /// Raised from OnCreateOptionsMenu, the point where both the widgets and menuOptions exist.
        /// </summary>
        public event Action MyViewCreated;
        IProcessDetailsPresenter _presenter;

        /// <summary>
        /// Backing value for Date; it starts at construction time and is the date the picker opens
        /// on.
        /// </summary>
        private DateTime? dateValue = DateTime.Now;
        /// <summary>
        /// Type and id of the last tapped table row; an empty string and 0 mean nothing is
        /// selected, which blocks the details action.
        /// </summary>
        private string currentSelectedRowType = "";

        View view;
        Android.Support.V7.Widget.Toolbar toolbarOptions;
        IMenu menuOptions;
        LinearLayout linearLayoutFarm;
        TableLayout tableLayoutSummary;
        WidgetTableView tableView;
        TextView textViewFarmName;
        EditText editTextFarmRegion;
        EditText editTextFarmNumber;
        EditText editTextDate;
        EditText editTextInseminations;
        EditText editTextRU;
        EditText editTextRUAmount;
        EditText editTextTUPositive;
        EditText editTextTUNegative;
        EditText editTextTUUnsafe;
        EditText editTextTUAmount;
        ImageButton imageButtonSelectFarm;
        ImageButton imageButtonSelectDate;
        View toolbarActionEdit;
        View toolbarActionDetails;

        private int currentSelectedRow = 0;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this call Android never invokes OnCreateOptionsMenu or OnOptionsItemSelected
            // for this fragment.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.fragment_process_details_layout, container, false);
            }

            toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOption);
            linearLayoutFarm = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutFarm);
            tableLayoutSummary = view.FindViewById<TableLayout>(Resource.Id.tableLayoutSummary);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);
            textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmName);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextFarmRegion);
            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextFarmNumber);
            editTextDate = view.FindViewById<EditText>(Resource.Id.editTextDate);
            editTextInseminations = view.FindViewById<EditText>(Resource.Id.editTextInseminations);
            editTextRU = view.FindViewById<EditText>(Resource.Id.editTextRU);
            editTextRUAmount = view.FindViewById<EditText>(Resource.Id.editTextRUAmount);
            editTextTUPositive = view.FindViewById<EditText>(Resource.Id.editTextTUPositive);
            editTextTUNegative = view.FindViewById<EditText>(Resource.Id.editTextTUNegative);
            editTextTUUnsafe = view.FindViewById<EditText>(Resource.Id.editTextTUUnsafe);
            editTextTUAmount = view.FindViewById<EditText>(Resource.Id.editTextTUAmount);
            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectFarm);
            imageButtonSelectDate = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDate);
            // The toolbar gets its own menu, and the edit and details action views can only be
            // looked up after it is inflated.
            toolbarOptions.InflateMenu(Resource.Menu.ViewDetailsMenu);
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.actionProcessDetails);
            toolbarActionEdit = toolbarOptions.FindViewById(Resource.Id.actionProcessEdit);
            // The farm input row starts hidden; EnableViewElements shows it only when UPDATE mode
            // is disabled.
            linearLayoutFarm.Visibility = ViewStates.Gone;

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.ActionBarMenuProcessManager, menu);
            menuOptions = menu;
            // primary_group stays hidden on this screen. display_group and edit_group are toggled
            // later by EnableViewElements, which relies on menuOptions being stored here.
            menu.SetGroupVisible(Resource.Id.primary_group, false);
            MyViewCreated?.Invoke();
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled by returning true, and items other than save,
            // cancel and up do nothing. _presenter must already be attached.
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.actionSave:
                    _presenter.OnSaveEdit();
                    break;
                case Resource.Id.actionCancel:
                    _presenter.OnCancelEdit();
                    break;
                case Resource.Id.actionUp:
                    _presenter.OnNavigateBack();
                    break;
            }
            return true;
        }

        void toolbarOptions_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.actionProcessEdit:
                    _presenter.OnSwitchToEditMode();
                    
                    break;
                case Resource.Id.actionProcessDetails:
                    // Needs a tapped row. A row type of exactly Insemination opens the
                    // insemination, and any other non-empty type opens the service; both receive
                    // the row's Tag as the id.
                    if (currentSelectedRowType != "" && this.currentSelectedRow != 0)
                    {
                        if (currentSelectedRowType == "Insemination")
                        {
                            _presenter.OnViewInsemination(this.currentSelectedRow);
                        }
                        else
                        {
                            _presenter.OnViewService(this.currentSelectedRow);
                        }

                    }

                    break;
            }
        }

        /// <summary>
        /// Acts only for ViewMode.UPDATE. enabled true means display state: display_group, the
        /// toolbar and the summary are shown, while edit_group and the farm row are hidden. false
        /// flips each of these.
        /// </summary>
        public void EnableViewElements(int mode, bool enabled)
        {
            if (mode == (int)ViewMode.UPDATE)
            {
                menuOptions.SetGroupVisible(Resource.Id.display_group, enabled);
                menuOptions.SetGroupVisible(Resource.Id.edit_group, !enabled);
                toolbarOptions.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
                this.linearLayoutFarm.Visibility = enabled ? ViewStates.Gone : ViewStates.Visible;
                this.tableLayoutSummary.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void EnableEditMode(bool enableEditButton)
        {
            toolbarActionEdit.Visibility = enableEditButton ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Hands the data straight to the table widget, which takes the headers first.
        /// </summary>
        public void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);
        }

        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        /// <summary>
        /// Presenter hook with a lowercase name, separate from the Android lifecycle OnAttach; it
        /// subscribes to toolbarOptions, tableView and the farm and date widgets, so those must
        /// already be bound.
        /// </summary>
        public void onAttach(IProcessDetailsPresenter presenter)
        {
            this._presenter = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            this.tableView.OnRowClick += (int position) =>
            {
                // Tag is the id later passed to OnViewInsemination or OnViewService, and the
                // seventh cell (index 6) holds the row type; the presenter also receives the
                // position.
                this.currentSelectedRow = this.tableView.TableContentRows[position].Tag;
                this.currentSelectedRowType = this.tableView.TableContentRows[position].CellsData[6];
                presenter.OnSaveSelection(position, this.currentSelectedRowType, this.currentSelectedRow);
            };

            this.tableView.OnHeaderClick += (column, asc, type) =>
            {               
                // The handler's type argument is unused, and the sorting mode is tagged with
                // ViewProcessesDetails.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.ViewProcessesDetails, column, asc));
            };

            this.imageButtonSelectDate.Click += (s, e) =>
            {
                // Opens on the stored date, or on now if none is stored, and MaxDate blocks future
                // dates. The picked date goes to the presenter, not directly into Date.
                DateTime currentDate = this.dateValue != null ? this.dateValue.GetValueOrDefault() : DateTime.Now;
                var dialogDateDialog = new FragmentDialogSelectDate(currentDate,true,false);
                dialogDateDialog.MaxDate = DateTime.Now;
                dialogDateDialog.RaiseDateSelected += (DateTime selectedDate) =>
                {
                    presenter.OnDateSelected(selectedDate);
                };

                var transaction = this.Activity.FragmentManager.BeginTransaction();
                dialogDateDialog.Show(transaction, "DialogDatePickerFilter");
            };

            this.imageButtonSelectFarm.Click += (s, e) =>
            {
                presenter.OnSearchFarm();
            };

            this.editTextFarmRegion.AfterTextChanged += (s, e) =>
            {
                // Once the region has two characters, focus jumps to the farm number with the
                // cursor at its end. If that number already has six characters, the lookup runs at
                // once. OnRegionOfFarmChanged fires on every change regardless.
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection(this.editTextFarmNumber.Text.Length);
                    editTextFarmNumber.RequestFocus();
                    if (this.editTextFarmNumber.Text.Length == 6)
                    {
                        presenter.SearchFarmByNumberAndRegion();
                    }
                }

                presenter.OnRegionOfFarmChanged();
            };

            this.editTextFarmNumber.AfterTextChanged += (s, e) =>
            {
                // The lookup runs only when the number has exactly 6 and the region exactly 2
                // characters, e.g. 123456 with a two-letter region; a seventh digit stops it.
                if (this.editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2)
                { 
                     presenter.SearchFarmByNumberAndRegion();
                }
            };

        }

        /// <summary>
        /// Toggles the picker button and both farm text fields together.
        /// </summary>
        public void EnableFarmSelection(bool enable)
        {
            this.imageButtonSelectFarm.Enabled = enable;
            this.editTextFarmNumber.Enabled = enable;
            this.editTextFarmRegion.Enabled = enable;
        }

        #region implement properties

        public string FarmName
        {
            get
            {
                return this.textViewFarmName.Text;
            }
            set
            {
                this.textViewFarmName.Text = value;
            }
        }

        public string FarmNumber
        {
            get
            {
                return this.editTextFarmNumber.Text;
            }
            set
            {
                // Assigning Text fires AfterTextChanged, so setting a full number and region from
                // code can start the farm lookup wired in onAttach.
                this.editTextFarmNumber.Text = value;
            }
        }

        public string FarmRegion
        {
            get
            {
                return this.editTextFarmRegion.Text;
            }
            set
            {
                this.editTextFarmRegion.Text = value;
            }
        }

        public DateTime? Date
        {
            get
            {
                return this.dateValue;
            }
            set
            {
                this.dateValue = value;
                // Null clears the field; otherwise the date is shown as dd.MM.yy. The getter
                // returns the stored value, not the text.
                this.editTextDate.Text = value != null ? value.GetValueOrDefault(DateTime.Now).ToString("dd.MM.yy") : "";
            }
        }

        public List<TableContentRow> TableContentRows
        {
            get
            {
                return tableView.TableContentRows;
            }
        }

        public string CountInseminations
        {
            set
            {
                // The count properties are write-only and prepend a fixed label, e.g. the value 12
                // becomes "BS: 12".
                this.editTextInseminations.Text = "BS: " + value;
            }
        }

        public string CountRU
        {
            set
            {
                this.editTextRU.Text = "RU: " + value;
            }
        }

        public string CountRUAmount
        {
            set
            {
                this.editTextRUAmount.Text = "RU Anz.: " + value;
            }
        }

        public string CountTUPositive
        {
            set
            {
                this.editTextTUPositive.Text = "TU+: " + value;
            }
        }
        public string CountTUNegative
        {
            set
            {
                this.editTextTUNegative.Text = "TU-: " + value;
            }
        }

        public string CountTUUnsafe
        {
            set
            {
                this.editTextTUUnsafe.Text = "TU uns.: " + value;
            }
        }

        public string CountTUAmount
        {
            set
            {
                this.editTextTUAmount.Text = "TU Anz.: " + value;
            }
        }

        #endregion
    }
}
