/*
 * Shows service fees in a read-only table. OnCreateView inflates the layout once, sets the header
 * color and raises MyViewCreated. The presenter then pushes rows in through
 * ShowTableOfServiceFees, and no user input is wired to it.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DorneLor;
using ZalnoRen.Domain;
using ZalnoRen;
using ZalnoRen.MVP.ServiceFeesOverview;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{
	public class FragmentServiceFeesOverview : Fragment, IServiceFeesOverviewView, IFragmentView
	{
		#region Bindings & Fields

		public event Action MyViewCreated;

        private WidgetTableView tableView;
        private View view;

        private IServiceFeesOverviewPresenter _serviceFeesOverviewPresenterCallbacks;

        #endregion

        #region Android

        public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            // Inflated only once; later calls reuse the cached view.
            if (view == null)
                view = inflater.Inflate(Resource.Layout.fragment_service_fees_overview, container, false);

            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);
            // The header color is set again each time the view is created.
            tableView.TableHeaderTextColor = Resource.Color.cbos_white;
            
            MyViewCreated?.Invoke();

            return view;
		}

		#endregion

		#region Attach presenter callbacks

		public void ShowTableOfServiceFees (List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders)
		{
            // Sorting is always fixed to column 0, ascending, under AccruedServiceFees, whatever
            // order the presenter built the rows in.
            tableView.Initialize(listOfHeaders, listOfRows, new TableSortingMode(ZalnoRen.Domain.Enums.ViewDefinitions.AccruedServiceFees, 0, true));
		}

		/// <summary>
		/// Only stores the presenter; unlike the other views, it subscribes no widget events.
		/// </summary>
		public void onAttach (IServiceFeesOverviewPresenter presenter)
		{
			this._serviceFeesOverviewPresenterCallbacks = presenter;
		}

		#endregion
	}
}
