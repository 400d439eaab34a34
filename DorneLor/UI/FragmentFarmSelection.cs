/*
 * Shows a table of farms for the user to pick one, with a search field in the action bar and a
 * toolbar offering cancel, details and accept. OnCreateView finds the toolbar and table, and
 * onAttach then hooks the presenter to their events, so onAttach must run after OnCreateView or
 * those fields are still null. A row click stores that row's Tag, which the details and accept
 * actions later pass to the presenter. Search text filters the table and is also saved through the
 * presenter, and ShowTableOfFarms writes saved text back into the search view.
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
using ZalnoRen.MVP.Selection.FarmSelection;
using static Android.Support.V7.Widget.Toolbar;

namespace DorneLor.UI
{
    public class FragmentFarmSelection : Fragment, IFarmSelectionView
    {
        /// <summary>
        /// Like searchView, this is set only in OnCreateOptionsMenu, so ShowTableOfFarms and the
        /// header-click handler need the options menu to exist already.
        /// </summary>
        private IMenuItem menuItemSearch = null;
        private SearchView searchView;
        private Toolbar toolbarOptions;
        private View toolbarActionSeperator;
        private View toolbarActionDetails;
        private WidgetTableView tableView;

        /// <summary>
        /// Kept across OnCreateView calls so the layout is inflated only once and later calls
        /// return the same view.
        /// </summary>
        private View view;

        /// <summary>
        /// Holds the Tag of the last clicked row, not its position, and stays 0 until a row is
        /// clicked.
        /// </summary>
        private int currentSelectedRow;

        private IFarmSelection farmSelectionPresenterCallbacks;

        public event Action MyViewCreated;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without this Android never calls OnCreateOptionsMenu, and searchView would stay
            // null.
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.actoinbar_search, menu);

            menuItemSearch = menu.FindItem(Resource.Id.menu_action_search);
            // The search item's action view is cast to the support SearchView with JavaCast, so
            // the menu resource must declare that widget class.
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = GetString(Resource.String.search_hint);
            // Every keystroke filters the table at once; no submit is needed.
            searchView.QueryTextChange += searchView_QueryTextChange;

            FragmentUtils.SetSearchViewTextColor(searchView);
            
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflation happens only on the first call; the FindViewById lookups below still run
            // on every call against the cached view.
            if (view == null) view = inflater.Inflate(Resource.Layout.FragmentFarmSelection, container, false);
            
            toolbarOptions = view.FindViewById<Toolbar>(Resource.Id.toolbarOptions);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewWidget);
          
            toolbarOptions.InflateMenu(Resource.Menu.toolbar_farm_selection);
            toolbarActionSeperator = toolbarOptions.FindViewById(Resource.Id.menu_seperator);
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.menu_action_details);
            tableView.TableHeaderTextColor = Resource.Color.colorTableHeaderFontFarmsOverview; //Farben in Ordner Values 

            // Raised only after toolbarOptions and tableView are assigned, so subscribers can
            // safely call members that use them, such as onAttach.
            MyViewCreated?.Invoke();

            return view;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled; the toolbar items are not routed through here but
            // through toolbarOptions_MenuItemClick.
            base.OnOptionsItemSelected(item);
            return true;
        }

        private void toolbarOptions_MenuItemClick(object sender, MenuItemClickEventArgs e)
        {
            // Details and accept both pass currentSelectedRow, the row's Tag. Any other item id is
            // ignored.
            switch (e.Item.ItemId)
            {
                case Resource.Id.menu_cancel: farmSelectionPresenterCallbacks.CancelSelection(); break;
                case Resource.Id.menu_action_details: farmSelectionPresenterCallbacks.OnShowDetails(currentSelectedRow); break;
                case Resource.Id.menu_accept: farmSelectionPresenterCallbacks.OnFarmSelected(currentSelectedRow); break;
            }
        }

        // Suchkomponente: hier wird der Text direkt umgewandelt und sortiert
        private void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            tableView.FilterText = e.NewText;
            // Saving the text lets a later ShowTableOfFarms call restore it through
            // sortingType.FilterText.
            farmSelectionPresenterCallbacks.SaveFilterText(e.NewText);
        }

        #region Implements: IFarmSelectionView

        public void ShowTableOfFarms(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            // NumberOfColumn indexes listOfHeaders, so it must lie within 0 and the header count
            // minus one.
            Type typeOfCurrentSortingColumn = listOfHeaders[sortingType.NumberOfColumn].DataType;

            // A sorting column whose DataType is int gives a numeric keyboard; any other type
            // gives a text keyboard.
            searchView.InputType = (int)(typeOfCurrentSortingColumn == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
            // Only non-empty text is written back. Null or "" leaves whatever the search view
            // already shows.
            if ((sortingType.FilterText != null) && (sortingType.FilterText.Length > 0))
            {
                FragmentUtils.SetSearchViewText(searchView, sortingType.FilterText);
            }
        }

        public void RestoreSelection(int position)
        {
            // Takes a list position, the same value the row click passes to OnSaveSelection, not a
            // row Tag.
            tableView.SetSelection(position);
        }

        public void onAttach(IFarmSelection presenter)
        {
            farmSelectionPresenterCallbacks = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            // The position indexes TableContentRows. The Tag goes to the toolbar actions, and the
            // position goes to the presenter so it can be restored later.
            tableView.OnRowClick += (position) =>
            {
                var row = tableView.TableContentRows[position];
                currentSelectedRow = row.Tag;
                presenter.OnSaveSelection(position);
            };

            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // With submit false nothing is sent, but the text change still raises
                // QueryTextChange with "". That clears the table filter and saves an empty filter
                // through the presenter.
                searchView.SetQuery("", false); //Setzen des Querytextes + Iconifid wird derzeit wegen dem Event TextChange nicht benötigt
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                searchView.Iconified = true;

                // The new sorting mode carries the clicked column index and the ascending flag
                // that the header click reported.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.FarmOverview, column, asc));
            };
        }
        #endregion

    }
}
