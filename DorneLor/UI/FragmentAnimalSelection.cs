/*
 * Lists animals in a sortable, filterable table, with a search field in the options menu and a
 * toolbar of actions. A row click stores that row's Tag in currentSelectedRow and reports the row
 * position to the presenter. Edit, delete and select then pass the stored tag, while new and close
 * need no row. Search text filters the table and is saved through the presenter. A header click
 * clears the search, sets the keyboard for the column's data type and reports a new sorting mode.
 * ShowTableOfAnimals resets the stored tag to 0 and can restore a saved filter, but it uses
 * searchView, which exists only after OnCreateOptionsMenu has run.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;
using Android.Support.V4.View;
using DorneLor.Helpers;

using SearchView = Android.Support.V7.Widget.SearchView;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace DorneLor.UI
{
    public class FragmentAnimalSelection : Fragment, IAnimalSelectionView
    {
        public event Action MyViewCreated;

        private IMenuItem			            menuItemSearch                  = null;
        private SearchView                      searchView                      = null;
        private Toolbar                         toolbarOptions                  = null;
        private View                            toolbarActionSeperator          = null;
        private View                            toolbarActionDetails            = null;
        private WidgetTableView                 tableView                       = null;
        private TextView                        textViewAnimalCount             = null;

        private View                            view                            = null;

        /// <summary>
        /// Tag of the last clicked row, not its position; it is 0 before any click and again after
        /// each ShowTableOfAnimals call.
        /// </summary>
        private int                             currentSelectedRow              = 0;

        private IAnimalSelection _presenter = null;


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

            // The action view is a Java object, so JavaCast is needed to use it as the support
            // SearchView.
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = GetString(Resource.String.activity_filter_label_search_text);
            // Subscribed again on each call, on the new SearchView inflated from the menu.
            searchView.QueryTextChange += searchView_QueryTextChange;
            FragmentUtils.SetSearchViewTextColor(searchView);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                // Inflated only once; later calls return the cached view.
                view = inflater.Inflate(Resource.Layout.animalselection, container, false);
            }

            toolbarOptions                  = view.FindViewById<Toolbar>(Resource.Id.toolbar_options);
            tableView                       = view.FindViewById<WidgetTableView>(Resource.Id.tableView);
            textViewAnimalCount             = view.FindViewById<TextView>(Resource.Id.textViewAnimalCount);

            // Toolbar items are handled by toolbarOptions_MenuItemClick, which onAttach
            // subscribes.
            toolbarOptions.InflateMenu(Resource.Menu.action_menu);
            

            toolbarActionSeperator          = toolbarOptions.FindViewById(Resource.Id.empty_view);
            toolbarActionDetails            = toolbarOptions.FindViewById(Resource.Id.action_details);

            tableView.TableHeaderTextColor = Resource.Color.textColorPrimaryInverse;

            MyViewCreated?.Invoke();

            return view;
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            // All options items are reported as handled; the toolbar items are handled separately.
            return true;
        }

        void toolbarOptions_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case (Resource.Id.action_new):
                    _presenter.OnCreateNewAnimal();
                    break;

                case (Resource.Id.action_close):
                    _presenter.CancelSelection();
                    break;

                case (Resource.Id.action_edit):
                    // Edit, delete and select receive the stored row tag, so with no click since
                    // the last table load they receive 0.
                    _presenter.OnEditAnimal(currentSelectedRow);
                    break;

                case (Resource.Id.action_delete):
                    _presenter.OnDeleteAnimal(currentSelectedRow);
                    break;

                case (Resource.Id.action_select):
                    _presenter.OnAnimalSelected(currentSelectedRow);
                    break;
            }
        }

        private void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // The table filters locally, and the same text is handed to the presenter to keep.
            tableView.FilterText = e.NewText;
            _presenter.SaveFilterText(e.NewText);
        }

		public void ShowTableOfAnimals(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            // The stored tag is cleared because new rows may not contain the previously clicked
            // one.
            currentSelectedRow = 0;
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            // With no sorting mode, the keyboard type and filter text are left unchanged.
            if (sortingType != null)
            {
                // The sorted column's data type chooses the keyboard, e.g. an int column gives a
                // numeric keyboard and any other type a text keyboard.
                Type dataType = listOfHeaders[sortingType.NumberOfColumn].DataType;
                searchView.InputType = (int)(dataType == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);

                // Only a non-empty saved filter is written back into the search field.
                if (sortingType.FilterText != null && sortingType.FilterText.Length > 0)
                {
                    FragmentUtils.SetSearchViewText(searchView, sortingType.FilterText);
                }
            }
        }

        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        public void onAttach(IAnimalSelection presenter)
        {
            _presenter = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            tableView.OnRowClick += (position) =>
            {
                // The tag is kept for the toolbar actions, while OnSaveSelection gets the table
                // position.
                currentSelectedRow = tableView.TableContentRows[position].Tag;
                presenter.OnSaveSelection(position);
            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // The query is cleared without submitting it, and the field loses focus before the
                // keyboard type changes.
                searchView.SetQuery("", false);
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                // Collapses the search field back to its icon.
                searchView.Iconified = true;

                FragmentUtils.SetSearchViewTextColor(searchView);

                // The new sorting mode is tagged with the animal view definition so the presenter
                // can tell which table changed.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.Animal, column, asc));
            };
        }

        #region properties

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
