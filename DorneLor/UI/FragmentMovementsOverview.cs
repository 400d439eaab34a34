/*
 * Android fragment that lists movements in a WidgetTableView and relays table and menu actions to
 * an IMovementsOverviewPresenter. OnCreateView finds the table, sets its header color and raises
 * MyViewCreated. After that, onAttach stores the presenter and hooks row and header clicks. A row
 * click records the row's Tag for the details menu item and reports the row position, so the
 * presenter can later restore it through RestoreSelection.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.OS;
using Android.Views;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using System.Collections.Generic;
using ZalnoRen.MVP.MovementsOverview;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{
    public class FragmentMovementsOverview : Fragment, IMovementsOverviewView
    {
        public event Action MyViewCreated;

        // Android defined fields
        private WidgetTableView tableView;
        private View view;

        /// <summary>
        /// Holds the Tag of the last clicked row, not its index, and stays 0 until a row is
        /// clicked.
        /// </summary>
        private int currentSelectedRow = 0;
        
        // Presenter
        private IMovementsOverviewPresenter _presenter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set up option menu
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(DorneLor.Resource.Menu.movements_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            // All three handled items go to the presenter. True is returned for any item.
            switch (item.ItemId)
            {
                case DorneLor.Resource.Id.menu_details:
                    _presenter.OnShowDetails(currentSelectedRow);
                    break;
                case DorneLor.Resource.Id.menu_print:
                    _presenter.OnPrintCalled();
                    break;
                case DorneLor.Resource.Id.menu_goto_movements:
                    _presenter.OnBackToMovements();
                    break;
            }

            return true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The inflated view is cached and reused, so only the table lookup repeats on later
            // calls.
            if (view == null)
            {
                // Use Android.Views instead of System.Views -> otherwise nullreferenceexception with OnViewCreated
                view = inflater.Inflate(DorneLor.Resource.Layout.frame_movementsoverview, container, false);
            }

            tableView = view.FindViewById<WidgetTableView>(DorneLor.Resource.Id.widget_tableView);
            tableView.TableHeaderTextColor = Resource.Color.TableHeader;

            if (MyViewCreated != null) MyViewCreated();

            return view;

        }

        private void searchView_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
        {
            // Narrows the table by handing it the current search text.
            tableView.FilterText = e.NewText;
        }

        public void ShowTableOfMovements(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);
        }

        public void RestoreSelection(int position)
        {
            tableView.SetSelection(position);
        }

        public void onAttach(IMovementsOverviewPresenter presenter)
        {
            this._presenter = presenter;

            // On cell select, set id of entry which is parameter for calling details activity
            tableView.OnRowClick += position =>
            {
                // The position indexes TableContentRows. The row's Tag is what OnShowDetails later
                // receives, while the position itself goes to OnSaveSelection.
                currentSelectedRow = tableView.TableContentRows[position].Tag;

                presenter.OnSaveSelection(position);
            };

            // On cell header select, sort table
            tableView.OnHeaderClick += (column, asc, type) => presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.MovementsOverview, column, asc));
        }
    }
}
