/*
 * Lists farm storages in a searchable, sortable table, with print and search items in the action
 * bar. onAttach stores the presenter and hooks row clicks, header clicks and cell edits. An edit
 * in cell 2 or 3 opens a number-picker dialog through the IViewHelper given to the constructor,
 * and the chosen value goes to the presenter as a container or shelf change before the table is
 * refreshed. The enableNumberPicker flag stops a second picker from opening while one is shown. On
 * detach the presenter is asked to check the storages' farms.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.FarmsOverview;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Helper;
using Plugin.Permissions;

namespace DorneLor.UI
{
    public class FragmentFarmStoragesOverview : Fragment, IFarmStoragesOverviewView
    {
        /// <summary>
        /// Null until onAttach runs. The print action and OnDetach both call it.
        /// </summary>
        private IFarmStoragesOverviewPresenter _presenter;
        /// <summary>
        /// Used here only to show the number-picker dialog.
        /// </summary>
        private IViewHelper _viewHelper;
        
        private IMenuItem menuItemSearch = null;
        private SearchView searchView;
        private WidgetTableView tableView;

        private View view;

        /// <summary>
        /// True while no picker is open. It is false from the moment a dialog is shown until one of
        /// its two callbacks runs.
        /// </summary>
        private bool enableNumberPicker = true;

        private int currentSelectedRow;

        /// <summary>
        /// These bounds go to the picker as its range: container 1 to 9 and shelf 1 to 999. Each
        /// minimum also replaces a starting value of 0 and rejects picked values below it.
        /// </summary>
        private int _maxValueContainer = 9;
        private int _maxValueShelf = 999;
        private int _minValueShelf = 1;
        private int _minValueContainer = 1;

        /// <summary>
        /// Darstellung der Übersicht Lagerungen
        /// </summary>
        /// <param name="viewHelper"></param>
        public FragmentFarmStoragesOverview(IViewHelper viewHelper)
        {
            _viewHelper = viewHelper;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // This menu resource holds both the print item and the search item looked up below.
            inflater.Inflate(Resource.Menu.actoinbar_print_search, menu);
            menuItemSearch = menu.FindItem(Resource.Id.menu_action_search);
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = GetString(Resource.String.search_hint);
            searchView.QueryTextChange += searchView_QueryTextChange;

            FragmentUtils.SetSearchViewTextColor(searchView);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflation happens only once; later calls reuse the cached view.
            if (view == null) view = inflater.Inflate(Resource.Layout.FragmentFarmSoragesOverview, container, false);
            
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewWidget);
            tableView.TableHeaderTextColor = Resource.Color.colorTableHeaderFontFarmsOverview; //Farben in Ordner Values 

            // Raised after tableView is found, so subscribers can call onAttach safely.
            MyViewCreated?.Invoke();

            return view;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            // Only the print item starts an action, but every item is reported as handled.
            switch (item.ItemId)
            {
                case Resource.Id.menu_print:
                    {
                        _presenter.OnPrintCalled();

                        break;
                    }
            }
            return true;
        }

        // Suchkomponente: hier wird der Text direkt umgewandelt und sortiert
        private void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Unlike the presenter-backed views, the text only goes to the table. The presenter
            // reads it back through FilterText().
            tableView.FilterText = e.NewText;
        }

        public string FilterText()
        {
            return tableView.FilterText;
        }

        /// <summary>
        /// Passes the table's row list through, so it reflects the table's current content.
        /// </summary>
        public List<TableContentRow> TableContentRows { get => tableView.TableContentRows; }

        public event Action MyViewCreated;

        public void onAttach(IFarmStoragesOverviewPresenter presenter)
        {
            _presenter = presenter;

            tableView.OnRowClick += (position) =>
            {
                var row = tableView.TableContentRows[position];
                // currentSelectedRow is set from the row Tag, while the position goes to the
                // presenter for RestoreSelection.
                currentSelectedRow = row.Tag;
                presenter.OnSaveSelection(position);

            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // Clearing the query raises QueryTextChange with "", which removes the table
                // filter.
                searchView.SetQuery("", false); //Setzen des Querytextes + Iconifid wird derzeit wegen dem Event TextChange nicht benötigt
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                searchView.Iconified = true;

                // The new sorting mode carries the FarmStoragesOverview tag plus the clicked
                // column and direction.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.FarmStoragesOverview, column, asc));
            };
            tableView.OnEditTextChanged += (position, checkBoxNumber, editText) =>
            {
                // TryParse overwrites the 1 with 0 when parsing fails. For example, "" gives 0,
                // which ShowNumberPickerForEditText then replaces with the minimum, 1.
                int value = 1;
                int.TryParse(editText, out value);
                // Cell 2 is the container and cell 3 is the shelf. Edits in any other cell are
                // ignored.
                switch (checkBoxNumber)
                {
                    case 2:
                        {
                            var titleNumberPickerContainer = ZalnoRen.Helper.R.GetString(Resource.String.container);
                            ShowNumberPickerForEditText(position, checkBoxNumber, value, _maxValueContainer, _minValueContainer, titleNumberPickerContainer);
                            break;
                        }
                    case 3:
                        {
                            var titleNumberPickerShelf = ZalnoRen.Helper.R.GetString(Resource.String.shelf);
                            ShowNumberPickerForEditText(position, checkBoxNumber, value, _maxValueShelf, _minValueShelf, titleNumberPickerShelf);
                            break;
                        }
                }
            };
        }

        /// <summary>
        /// Does nothing while another picker is open. Otherwise it opens one bounded by minValue
        /// and maxValue and sends the result to the presenter as a container or shelf change.
        /// </summary>
        private void ShowNumberPickerForEditText(int position, int checkBoxNumber, int currentValue, int maxValue, int minValue, string numberPickerTitle)
        {
            if (enableNumberPicker)
            {
                // 0 lies outside both ranges, so the picker starts at the minimum instead.
                if (currentValue == 0) currentValue = minValue;

                _viewHelper.ShowDialogWithNumberPicker(currentValue, numberPickerTitle, (int value) =>
                 {
                     //übergabe, value ist 0 bei "Abbrechen" +  "Zurück"-> keine Änderung
                     if (value >= minValue)
                     {
                         switch (checkBoxNumber)
                         {
                             case 2:
                                 {
                                     _presenter.OnContainerChanged(position, value);
                                     // The table is refreshed only after the presenter has applied
                                     // the change, so it shows the new value.
                                     tableView.NotifyDataChanged();

                                     break;
                                 }
                             case 3:
                                 {
                                     _presenter.OnShelfChanged(position, value);
                                     tableView.NotifyDataChanged();

                                     break;
                                 }
                         }
                     }
                     // This is reached for every picked value, accepted or not, so the next edit
                     // can open a picker again.
                     enableNumberPicker = true;
                 },
                () =>
                {
                    // The second callback only releases the flag.
                    enableNumberPicker = true;
                }

                , minValue, maxValue);

                // Further edit events do nothing until one of the callbacks above sets the flag
                // back to true.
                enableNumberPicker = false;
            }
        }

        public override void OnDetach()
        {
            // This runs before base.OnDetach and needs _presenter, so onAttach must have run
            // before the fragment detaches.
            _presenter.ProveIfFarmsfromStorageStillPresent();
            base.OnDetach();
        }
        
        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        public void ShowTableOfFarms(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            Type typeOfCurrentSortingColumn = listOfHeaders[sortingType.NumberOfColumn].DataType;

            // Only the keyboard type follows the sorting column: numeric for int columns, text
            // otherwise. The search text is not restored here.
            searchView.InputType = (int)(typeOfCurrentSortingColumn == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
        }
    }
}
