/*
 * Shows a sortable, filterable table of users, with a search box in the options menu and an
 * OK/cancel toolbar, and passes the choices to a presenter. OnCreateView inflates the layout once
 * and raises MyViewCreated; onAttach then hooks the toolbar and the table's row and header clicks.
 * Typing in the search box sets the table's filter text. A header click clears the search, fits
 * its keyboard to the column's data type and reports the new sort order. A row click records that
 * row's Tag, which OK later passes to OnUserSelected.
 */
using Android.App;
using Android.Views;
using ZalnoRen.MVP.Selection.UserSelection;
using System;
using System.Collections.Generic;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Domain;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using Android.Content.Res;
using DorneLor.Helpers;
using Java.Interop;

namespace DorneLor.UI
{
    public class FragmentUserSelection : Fragment, IUserSelectionView
    {
        private IMenuItem menuItemSearch;
        private SearchView searchView;
        private Toolbar toolbarOptions;
        private View toolbarActionSeperator;
        private View toolbarActionDetails;
        /// <summary>
        /// Tag of the last clicked row, not its position; it stays 0 until a row is clicked.
        /// </summary>
        int currentSelectedRow;

        WidgetTableView tableView;
        View view;
        public event Action MyViewCreated;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetHasOptionsMenu(true);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_search, menu);
            menuItemSearch = menu.FindItem(Resource.Id.search_view);
            // The action view is a support-library SearchView, so it is converted with JavaCast
            // rather than a plain C# cast.
            searchView = MenuItemCompat.GetActionView(menuItemSearch).JavaCast<Android.Support.V7.Widget.SearchView>();
            searchView.SetIconifiedByDefault(true);
            searchView.QueryHint = this.GetString(Resource.String.user_search_query_hint);
            // Each change of the query text, including clearing it, goes straight to the table as
            // its filter.
            searchView.QueryTextChange += searchView_QueryTextChange;
            FragmentUtils.SetSearchViewTextColor(searchView);
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Reuses the view inflated on the first call; the lookups and the toolbar menu
            // inflation below run on every call.
            if (view == null)
                view = inflater.Inflate(Resource.Layout.fragment_user_selection, container, false);

            toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_options);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewUsers);

            toolbarOptions.InflateMenu(Resource.Menu.menu_selection);

            toolbarActionSeperator = toolbarOptions.FindViewById(Resource.Id.actionSeparator);
            toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.action_selection_details);

            tableView.TableHeaderTextColor = Resource.Color.text_bluedark;

            MyViewCreated?.Invoke();

            return view;
        }

        #region search
        /// <summary>
        /// Filtering itself happens inside WidgetTableView; this handler only passes on the new
        /// text.
        /// </summary>
        void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            tableView.FilterText = e.NewText;
        }
        #endregion

        void toolbarOptions_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_selection_ok:
                    // Passes the stored row Tag, not the row's position in the table.
                    userSelectionPresenterCallbacks.OnUserSelected(currentSelectedRow);
                    break;
                case Resource.Id.action_selection_cancel:
                    userSelectionPresenterCallbacks.CancelSelection();
                    break;
            }
        }

        /// <summary>
        /// Returns true for every item, so the search item and any other item count as handled
        /// here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            return true;
        }

        #region IUserSelectionView
        public void RestoreSelection(int position)
        {
            this.tableView.SetSelection(position);
        }
        /// <summary>
        /// Fills the table and sets the search keyboard from the sorted column's type. If column
        /// sortingType.NumberOfColumn holds int data, the box takes digits; any other type gives a
        /// text keyboard.
        /// </summary>
        public void ShowTableOfUsers(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            this.tableView.Initialize(listOfHeaders, listOfRows, sortingType);

            var type = listOfHeaders[sortingType.NumberOfColumn].DataType;
            searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
        }

        IUserSelection userSelectionPresenterCallbacks;
        /// <summary>
        /// Stores the presenter and hooks the handlers; it must run after OnCreateView, because it
        /// uses toolbarOptions and tableView.
        /// </summary>
        public void onAttach(IUserSelection presenter)
        {
            userSelectionPresenterCallbacks = presenter;

            toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

            tableView.OnRowClick += new Action<int>((position) =>
            {
                // Example: clicking position 2, whose row has Tag 57, stores 57 here and sends
                // position 2 to OnSaveSelection.
                currentSelectedRow = tableView.TableContentRows[position].Tag;

                presenter.OnSaveSelection(position);
            });
            tableView.OnHeaderClick += new Action<int, bool, Type>((column, asc, type) =>
            {
                // Clears the query without submitting it and collapses the box, so a search typed
                // for the old column isn't kept for the newly sorted one.
                searchView.SetQuery("", false);
                searchView.ClearFocus();
                searchView.InputType = (int)(type == typeof(int) ? Android.Text.InputTypes.ClassNumber : Android.Text.InputTypes.ClassText);
                searchView.Iconified = true;
                // The sort mode is always tagged as the user list view, together with the clicked
                // column and direction.
                presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.UserList, column, asc));
            });
        }
        #endregion
    }
}
