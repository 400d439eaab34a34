/*
 * Shows delivery orders in a WidgetTableView and reports the user's choice through the options
 * menu. The presenter fills the table through ShowTableOfDeliveryOrders. A row click only stores
 * that row's Tag; Save later passes the stored Tag to OnDeliveryOrderSelected, and Cancel calls
 * CancelSelection.
 */
using Android.App;
using Android.Widget;
using Android.Views;
using Android.OS;
using System;
using ZalnoRen.MVP.Selection.DeliveryOrderSelection;
using System.Collections.Generic;
using ZalnoRen.Domain;
using DorneLor.Resources;

namespace DorneLor.UI
{
	public class FragmentDeliveryOrderSelection : Fragment, IDeliveryOrderSelectionView
	{		
        #region UIElements
        WidgetTableView tableView;
		#endregion

		Android.Views.View view;
		/// <summary>
		/// Holds the Tag of the last clicked row, not its position; it stays 0 until a row is
		/// clicked, so Save before any click passes 0.
		/// </summary>
		int currentSelectedRow;

		IDeliveryOrderSelection deliveryOrderSelectionPresenterCallbacks;

		public event Action MyViewCreated;

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Required so that Android calls OnCreateOptionsMenu and OnOptionsItemSelected for
			// this fragment.
			SetHasOptionsMenu(true);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.BaseMenu, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			if (view == null)
			{
				view = inflater.Inflate(Resource.Layout.FragmentDeliveryOrderSelection, container, false);
			}
			tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewDeliveryOrder);

			tableView.TableHeaderTextColor = Resource.Color.NORSAVANGreenDark;

			if (this.MyViewCreated != null)
				this.MyViewCreated();
			
			return view;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			Int32 id = item.ItemId;
			switch (id)
			{
				case Resource.Id.action_Save:
					deliveryOrderSelectionPresenterCallbacks.OnDeliveryOrderSelected(currentSelectedRow);
					break;
				case Resource.Id.action_Cancel:
                    deliveryOrderSelectionPresenterCallbacks.CancelSelection();
					break;
				default:
					break;
			}
			// Returns true for every item, unknown ids included, so the menu event is always
			// treated as handled here.
			return true;
		}

		public void ShowTableOfDeliveryOrders(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
			tableView.Initialize(listOfHeaders, listOfRows, sortingType);
		}

		public void onAttach(IDeliveryOrderSelection presenter)
		{
			deliveryOrderSelectionPresenterCallbacks = presenter;

			tableView.OnRowClick += (position) =>
				{
					// position indexes TableContentRows, and that row's Tag is the value the
					// presenter later receives on Save.
					currentSelectedRow = tableView.TableContentRows[position].Tag;
				};
		}
	}
}
