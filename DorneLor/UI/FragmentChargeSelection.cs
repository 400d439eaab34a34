/*
 * Lets the user pick a charge from a table, then confirm it, cancel, or switch between free and
 * prepaid modes through a presenter. OnCreateView finds the table. OnCreateOptionsMenu finds the
 * two mode items and then raises MyViewCreated. onAttach stores the presenter and records the
 * clicked row's tag, which OK later passes to it. SwitchMode shows only the menu item for the mode
 * that is not active.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.ChargeSelection;

namespace DorneLor.UI
{
	public class FragmentChargeSelection : Fragment, IChargeSelectionView, IView<IChargeSelection>, IFragmentView
	{
		private WidgetTableView tableView;

		private View view;

		/// <summary>
		/// Tag of the last clicked row. It stays 0 if no row is clicked before OK.
		/// </summary>
		private int currentSelectedRow;

		private IChargeSelection chargeSelectionPresenterCallbacks;

		private IMenuItem menuItemModeFree;

		private IMenuItem menuItemModePrepaid;

		public event Action MyViewCreated;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetHasOptionsMenu(hasMenu: true);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.MenuChargeSelection, menu);
			// The mode items are looked up only when the menu has visible items; otherwise they
			// stay null.
			if (menu.HasVisibleItems)
			{
				menuItemModeFree = menu.FindItem(Resource.Id.MenuActionModeFree);
				menuItemModePrepaid = menu.FindItem(Resource.Id.MenuActionModePrepaid);
			}
			// Raised after the mode items are found, so a handler reacting to it can call
			// SwitchMode.
			MyViewCreated?.Invoke();
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (view == null)
			{
				view = inflater.Inflate(Resource.Layout.FragmentChargeSelection, container, attachToRoot: false);
			}
			tableView = view.FindViewById<WidgetTableView>(Resource.Id.TableViewCharges);
			tableView.TableHeaderTextColor = Resource.Color.TableHeader;
			return view;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);
			switch (item.ItemId)
			{
			case Resource.Id.MenuActionCancel:
				chargeSelectionPresenterCallbacks.CancelSelection();
				break;
			case Resource.Id.MenuActionOK:
				// Sends the stored row tag, not a list position.
				chargeSelectionPresenterCallbacks.OnChargeSelected(currentSelectedRow, true);
				break;
			case Resource.Id.MenuActionModeFree:
				chargeSelectionPresenterCallbacks.SwitchMode(ChargeSelectionMode.FreeCharge);
				break;
			case Resource.Id.MenuActionModePrepaid:
				chargeSelectionPresenterCallbacks.SwitchMode(ChargeSelectionMode.PrepaidCharge);
				break;
			}
			return true;
		}

		public void ShowTableOfCharges(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders)
		{
			// The table always starts sorted ascending on its first column.
			tableView.Initialize(listOfHeaders, listOfRows, new TableSortingMode((ViewDefinitions)10, 0, ascColumn: true), null);
		}

		public void onAttach(IChargeSelection presenter)
		{
			chargeSelectionPresenterCallbacks = presenter;
			// A click only records the row's tag, and nothing reaches the presenter until OK is
			// chosen. This also needs tableView from OnCreateView.
			tableView.OnRowClick += delegate(int position)
			{
				currentSelectedRow = tableView.TableContentRows[position].Tag;
			};
		}

		/// <summary>
		/// Hides the item for the current mode and shows the one for the other mode. Any other mode
		/// hides both.
		/// </summary>
		public void SwitchMode(ChargeSelectionMode mode)
		{
			switch (mode)
			{
			case ChargeSelectionMode.FreeCharge:
				menuItemModeFree.SetVisible(visible: false);
				menuItemModePrepaid.SetVisible(visible: true);
				break;
			case ChargeSelectionMode.PrepaidCharge:
				menuItemModeFree.SetVisible(visible: true);
				menuItemModePrepaid.SetVisible(visible: false);
				break;
			default:
				menuItemModeFree.SetVisible(visible: false);
				menuItemModePrepaid.SetVisible(visible: false);
				break;
			}
		}
	}
}
