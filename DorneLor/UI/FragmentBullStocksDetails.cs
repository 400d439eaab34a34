/*
 * Shows a stock table for one bull in a fixed order and reports the back menu action to the
 * presenter through OnOkClicked. OnCreateView inflates and caches the layout, finds the table and
 * then raises MyViewCreated. onAttach stores the presenter and hooks empty row, button and header
 * handlers, so taps in the table have no effect.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.BullsOverview;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.BullStocksDetails;

namespace DorneLor.UI
{
  [Android.Runtime.Preserve(AllMembers = true)]
  class FragmentBullStocksDetails : Fragment, IBullStocksDetailsView
  {
    private View view;

    // Our implementation of IcallbacksToView
    private IBullStocksDetailsPresenter presenterCallbacks = null;
    public event Action MyViewCreated;

    private WidgetTableView tableViewBullStocks;

    /// <summary>
    /// Needed for the menu callbacks below to be called.
    /// </summary>
    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetHasOptionsMenu(true);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Inflates once and reuses the tree when the view is created again.
      if (view == null)
      {
        view = inflater.Inflate(Resource.Layout.fragment_bullstocks, container, false);
      }

      tableViewBullStocks = view.FindViewById<WidgetTableView>(Resource.Id.tableViewBullStocks);

      tableViewBullStocks.TableHeaderTextColor = Resource.Color.TableHeader;

      // Invoke the created-event
      if (MyViewCreated != null)
        MyViewCreated();

      return view;
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
      inflater.Inflate(Resource.Menu.mainmenu_bulldetails, menu); // Hier reicht der Zurück-Button
      base.OnCreateOptionsMenu(menu, inflater);
    }

    /// <summary>
    /// Only the back action is forwarded; every item is reported as handled.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      base.OnOptionsItemSelected(item);
      var id = item.ItemId;
      if (id == Resource.Id.action_back)
      {
        presenterCallbacks.OnOkClicked();
      }
      return true;
    }

    /// <summary>
    /// The sorting mode is fixed at column 0, ascending, with no filter text, whatever rows are
    /// passed.
    /// </summary>
    public void ShowTableOfBullStocks(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders)
    {
      tableViewBullStocks.Initialize(listOfHeaders, listOfRows,
        new TableSortingMode(ViewDefinitions.BULLDETAIL, 0, true), null);
    }

    /// <summary>
    /// Handlers are subscribed but empty, so the table's events are received and ignored.
    /// </summary>
    public void onAttach(IBullStocksDetailsPresenter presenter)   
    {
      presenterCallbacks = presenter;

      tableViewBullStocks.OnRowClick += (position) =>
      {
      };

      tableViewBullStocks.OnRowButtonClick += (t, p) =>
      {
      };

      tableViewBullStocks.OnHeaderClick += (column, asc, type) =>
      {
      };
    }
  }
}
