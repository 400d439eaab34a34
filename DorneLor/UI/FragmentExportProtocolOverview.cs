/*
 * Shows export protocols in a sortable, filterable table. The options menu adds a search view
 * whose text becomes the table's FilterText as the user types. The toolbar carries its own details
 * action, which asks the presenter for details of the last clicked row. Clicking a header clears
 * and collapses the search, switches its keyboard to numeric for int columns, and sends the new
 * sort column and direction to the presenter, which answers through ShowTableOfExportProtocols.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Support.V7.Widget;
using ZalnoRen.MVP.ExportProtocolOverview;
using ZalnoRen.MVP.MvpInterfaces;
using DorneLor.Resources;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace DorneLor.UI
{
    public class FragmentExportProtocolOverview : Fragment, IExportProtocolOverviewView{


		#region UIElments
		/// <summary>
		/// Both are assigned in OnCreateOptionsMenu, not in OnCreateView, so they can still be null
		/// while the view already exists.
		/// </summary>
		IMenuItem menuItemSearch;
		SearchView searchView;

		Android.Support.V7.Widget.Toolbar toolbarOptions;
		View toolbarActionSeperator;
		View toolbarActionDetails;

		WidgetTableView tableView;
		#endregion


		Android.Views.View view;
		int currentSelectedRow;
		IExportProtocolOverviewPresenter _exportProtocolPresenter;
		public event System.Action MyViewCreated;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetHasOptionsMenu(true);
        }


		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
            inflater.Inflate(Resource.Menu.FragmentExportProtocolOverview, menu);

			menuItemSearch = menu.FindItem(Resource.Id.action_search);
            // The action view comes through the support MenuItemCompat and is cast with JavaCast
            // to the support SearchView, the type the QueryTextChange handler expects.
            searchView = Android.Runtime.Extensions.JavaCast<SearchView>(Android.Support.V4.View.MenuItemCompat.GetActionView(menuItemSearch));
            searchView.SetIconifiedByDefault(true);

			searchView.QueryHint = this.GetString(Resource.String.SearchCycleDate);
			// Each keystroke updates the table filter directly; nothing goes through the
			// presenter.
			searchView.QueryTextChange += searchView_QueryTextChange;
            FragmentUtils.SetSearchViewTextColor(searchView);

			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			int id = item.ItemId;
			switch (id)
			{		
				case Resource.Id.action_Cancel:
                    _exportProtocolPresenter.OnReturnBackToDatatransfer();
					break;
				default:
					break;
			}
			return true;
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			if (view == null)
			{
				view = inflater.Inflate(Resource.Layout.FragmentExportProtocolOverview, container, false);
			}

			toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOptions);
			tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewExportProtocols);

			// The toolbar gets its own action menu, separate from the options menu inflated in
			// OnCreateOptionsMenu; its item clicks go to toolbarOptions_MenuItemClick.
			toolbarOptions.InflateMenu(Resource.Menu.exportProtocolOverviewActions);
			toolbarActionSeperator = toolbarOptions.FindViewById(Resource.Id.actionSeperator);
			toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.action_details);

			tableView.TableHeaderTextColor = Resource.Color.NORSAVANGreenDark;

            if (this.MyViewCreated != null)
                this.MyViewCreated();

			return view;
		}


		#region IExportProtocolOverviewView
		public void onAttach(IExportProtocolOverviewPresenter presenter)
        {
            _exportProtocolPresenter = presenter;

			toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

			tableView.OnRowClick += (position) =>
				{
					currentSelectedRow = tableView.TableContentRows[position].Tag;
				};

			// type is the data type of the clicked column; it decides which keyboard the search
			// view offers for the new sort column.
			tableView.OnHeaderClick += (column, asc, type) =>
			{
				// Clearing the query raises QueryTextChange with empty text, which removes the
				// table filter before the new sort is requested.
				searchView.SetQuery("", false);
				this.searchView.ClearFocus();
				// Only int columns get a numeric keyboard; every other type gets text.
				searchView.InputType = (type == typeof(int)) ? (int)InputTypes.ClassNumber : (int)InputTypes.ClassText;
				searchView.Iconified = true;	

				presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.ExportProtocolOverview, column, asc));			
			};
        }


		/// <summary>
		/// sortingType.NumberOfColumn indexes listOfHeaders, so it must be a valid header index.
		/// The null check covers the case where the table is filled before the options menu creates
		/// searchView.
		/// </summary>
		public void ShowTableOfExportProtocols(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
			tableView.Initialize(listOfHeaders, listOfRows, sortingType);
			Type sortedColumnsType = listOfHeaders[sortingType.NumberOfColumn].DataType;

			if (this.searchView != null)
				this.searchView.InputType = (sortedColumnsType == typeof(int)) ? (int)InputTypes.ClassNumber : (int)InputTypes.ClassText;
		}		
		#endregion

		private void toolbarOptions_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			int s = e.Item.ItemId;
			// Only the details action is handled; it passes the Tag stored by the last row click,
			// or 0 if no row was clicked yet.
			if (s == Resource.Id.action_details )
				_exportProtocolPresenter.OnShowDetails(currentSelectedRow);
		}

		private void searchView_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
		{
			tableView.FilterText = e.NewText;				
		}
	}
}
