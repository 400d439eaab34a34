/*
 * Shows all farms in a searchable, sortable table, with a toolbar whose details action reports the
 * selected row to the presenter. The filter text is held in currentFilterText, which both the
 * search view and the FilterText property update, so the presenter can read or reset it. onAttach
 * hooks the toolbar and table events and needs OnCreateView to have found them first. Row clicks
 * store the row Tag for the details action and pass the position to the presenter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Java.Interop;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.FarmsOverview;
using static Android.Support.V7.Widget.Toolbar;


namespace DorneLor.UI
{
    public class FragmentFarmsOverview : Fragment, IFarmsOverviewView
    {
        private IMenuItem menuItemSearch = null;
        private SearchView searchView;
        private Toolbar toolbarOptions;
        private View toolbarActionSeperator;
        private View toolbarActionDetails;
        private WidgetTableView tableView;

        private View view;

        private int currentSelectedRow;
        /// <summary>
        /// Mirrors the table filter. It starts as "" and is updated by typing and by the FilterText
        /// setter.
        /// </summary>
        private string currentFilterText = "";

        private IFarmsOverviewPresenter _farmsOverviewPresenterCallbacks;

        public event Action MyViewCreated;

        /// <summary>
        /// Funktion damit der aktuelle Suchtext zurück gesetzt kann
        /// </summary>
        public string FilterText
        {
            get => currentFilterText;
            // The setter updates the table filter but not the text in searchView, so the two can
            // differ until the user types again.
            set
            {
                currentFilterText = value;
                tableView.FilterText = currentFilterText;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Needed so OnCreateOptionsMenu runs and searchView gets created.
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.actoinbar_search, menu);

            menuItemSearch = menu.FindItem(Resource.Id.menu_action_search);
            // The action view is cast to the support SearchView with JavaCast.
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = GetString(Resource.String.search_hint);
            searchView.QueryTextChange += searchView_QueryTextChange;

            FragmentUtils.SetSearchViewTextColor(searchView);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled. The details action arrives through the toolbar
            // handler instead.
            base.OnOptionsItemSelected(item);
            return true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflation happens only once; the lookups below repeat against the cached view.
            if (view == null) view = inflater.Inflate(Resource.Layout.FragmentFarmsOverview, container, false);
            
            toolbarOptions = view.FindViewById<Toolbar>(Resource.Id.toolbarOptions);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewWidget);
          
            toolbarOptions.InflateMenu(Resource.Menu.toolbar_farm_overview);
            toolbarActionSeperator = toolbarOptions.FindViewById(Resource.Id.menu_seperator);
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.menu_action_details);
            tableView.TableHeaderTextColor = Resource.Color.colorTableHeaderFontFarmsOverview; //Farben in Ordner Values 

            // Raised after toolbarOptions and tableView are set, so onAttach can subscribe to
            // them.
            MyViewCreated?.Invoke();

            return view;
        }

        private void toolbarOptions_MenuItemClick(object sender, MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                // Only the details item is handled here, and it passes the stored row Tag rather
                // than a position.
                case Resource.Id.menu_action_details: _farmsOverviewPresenterCallbacks.OnShowDetails(currentSelectedRow); break;
            }
        }

        // Suchkomponente: hier wird der Text direkt umgewandelt und sortiert
        private void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            tableView.FilterText = e.NewText;
            // Kept so the FilterText getter returns what the user typed.
            currentFilterText = e.NewText;
        }

        #region Implements: IFarmsOverviewView

        public void ShowTableOfFarms(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            // NumberOfColumn indexes listOfHeaders and must be a valid header index.
            Type typeOfCurrentSortingColumn = listOfHeaders[sortingType.NumberOfColumn].DataType;
            
            // An int sorting column gives a numeric keyboard; any other type gives text. The
            // search text is left as it is.
            searchView.InputType = (int)(typeOfCurrentSortingColumn == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
        }

        public void RestoreSelection(int position)
        {
            // The position is the list index, as saved through OnSaveSelection.
            tableView.SetSelection(position);
        }

        public void onAttach(IFarmsOverviewPresenter presenter)
        {
            _farmsOverviewPresenterCallbacks = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            tableView.OnRowClick += (position) =>
            {
                var row = tableView.TableContentRows[position];
                currentSelectedRow = row.Tag;
                presenter.OnSaveSelection(position);
            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // Clearing the query raises QueryTextChange with "", which resets both the table
                // filter and currentFilterText.
                searchView.SetQuery("", false); //Setzen des Querytextes + Iconifid wird derzeit wegen dem Event TextChange nicht benötigt
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                searchView.Iconified = true;

                // Reports the clicked column and direction as a sorting mode tagged FarmOverview.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.FarmOverview, column, asc));
            };
        }
        #endregion

    }
}
