/*
 * Lists bulls in a sortable, filterable table and turns toolbar, row and header taps into
 * presenter calls. OnCreateView inflates the cached layout, adds the command toolbar and raises
 * MyViewCreated; OnCreateOptionsMenu adds the search box, whose text filters the table and is also
 * handed to the presenter. onAttach needs the toolbar and table from OnCreateView, since it
 * subscribes to their events. A row tap stores that row's Tag in currentSelectedRow, which the
 * toolbar commands pass on, and a flag flipped by SetActionFilterLayout tracks the show-all
 * command's state and highlight.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Support.V7.Widget;

using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.BullSelection;

using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

using DorneLor.Helpers;

namespace DorneLor.UI
{
  [Android.Runtime.Preserve(AllMembers = true)]
  public class FragmentBullSelection : Fragment, IBullSelectionView
  {
    private IMenuItem menuItemSearch;
    private Android.Support.V7.Widget.SearchView searchView;

    private Android.Support.V7.Widget.Toolbar toolbarOptions;
    private View toolbarActionSeperator;
    private View toolbarActionDetails;
    private View toolbarActionFilter;

    private WidgetTableView tableView;

    private View view;

    /// <summary>
    /// Holds the Tag of the last tapped row, not its position; it stays 0 until a row is tapped.
    /// </summary>
    private int currentSelectedRow = 0;

    private IBullSelection _presenter;

    /// <summary>
    /// Value sent to OnShowAllBulls. SetActionFilterLayout flips it after painting, so it is the
    /// opposite of the state just drawn.
    /// </summary>
    private bool _noFilterForBulls = false;

    public event Action MyViewCreated;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetHasOptionsMenu(true);
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
      inflater.Inflate(Resource.Menu.mainmenu_list, menu);

      menuItemSearch = menu.FindItem(Resource.Id.action_search);
      // GetActionView returns a plain Java view, so JavaCast is needed to reach the support
      // SearchView API.
      searchView = Android.Support.V4.View.MenuItemCompat.GetActionView(menuItemSearch).JavaCast<Android.Support.V7.Widget.SearchView>();
      searchView.SetIconifiedByDefault(true);
      searchView.QueryHint = GetString(Resource.String.textQueryHintFilter);
      searchView.QueryTextChange += searchView_QueryTextChange;

      FragmentUtils.SetSearchViewTextColor(searchView);


      base.OnCreateOptionsMenu(menu, inflater);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      if (view == null)
      {
        view = inflater.Inflate(Resource.Layout.fragment_bullselection, container, false);
      }

      toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOptions);
      tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);

      // The command menu must be inflated before FindViewById can find its item views.
      toolbarOptions.InflateMenu(Resource.Menu.mainmenu_commands_single);
      toolbarActionSeperator = toolbarOptions.FindViewById(Resource.Id.action_surcharges);
      toolbarActionFilter = toolbarOptions.FindViewById(Resource.Id.action_showallbulls);
      toolbarActionDetails = toolbarOptions.FindViewById(Resource.Id.action_details);

      // With the default false, this paints the highlight and leaves the flag true.
      SetActionFilterLayout();

      tableView.TableHeaderTextColor = Resource.Color.TableHeader;

      // Invoke the created-event
      if (MyViewCreated != null)
        MyViewCreated();

      return view;
    }

    /// <summary>
    /// Only the open action is forwarded, to OnPrintCalled; every item is reported as handled.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      base.OnOptionsItemSelected(item);

      var id = item.ItemId;
      if (id == Resource.Id.action_open)
      {
        _presenter.OnPrintCalled();
      }
      return true;
    }

    /// <summary>
    /// The details, breed-value and apply commands all act on the Tag stored by the last row tap,
    /// or on 0 if no row was tapped.
    /// </summary>
    private void toolbarOptions_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
    {
      switch (e.Item.ItemId)
      {
        case Resource.Id.action_new:
          _presenter.CancelSelection();

          break;
        case Resource.Id.action_details:
          _presenter.OnShowDetails(currentSelectedRow);

          break;
        case Resource.Id.action_surcharges:
          _presenter.OnShowBreedValues(currentSelectedRow);

          break;
        case Resource.Id.action_apply:
          _presenter.OnBullSelected(currentSelectedRow);

          break;
        case Resource.Id.action_showallbulls:
          // The flag is read before SetActionFilterLayout flips it. Example: it is true after
          // setup, so OnShowAllBulls(true) is sent, the button turns transparent and the flag
          // becomes false; the next tap sends false and restores the highlight.
          _presenter.OnShowAllBulls(_noFilterForBulls);
          SetActionFilterLayout();

          break;
      }
    }

    private void SetActionFilterLayout()
    {
      if (_noFilterForBulls)
      {
        toolbarActionFilter.SetBackgroundColor(Android.Graphics.Color.Transparent);
      }
      else
      {
        toolbarActionFilter.SetBackgroundColor(Resources.GetColor(Resource.Color.customButtonCommandsBackgroundColor));
      }
      _noFilterForBulls = !_noFilterForBulls;
    }

    /// <summary>
    /// Filters the table on every text change and hands the same text to the presenter.
    /// </summary>
    private void searchView_QueryTextChange(object sender, global::Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
    {
      tableView.FilterText = e.NewText;
      _presenter.SaveFilterText(e.NewText);
    }

    public string FilterText()
    {
      return tableView.FilterText;
    }

    public List<TableContentRow> TableContentRows
    {
      get { return tableView.TableContentRows; }
    }
    /// <summary>
    /// Hides the show-all command entirely when false; Gone also frees its space in the toolbar.
    /// </summary>
    public bool ShowAdditionalFilter
    {
      set
      {
        toolbarActionFilter.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
      }
    }
    /// <summary>
    /// Stores the value, then repaints through SetActionFilterLayout, which flips it. Setting true
    /// paints the button transparent and leaves the stored flag false; setting false paints the
    /// highlight and leaves it true.
    /// </summary>
    public bool NoFilterForBulls
    {
      set
      {
        _noFilterForBulls = value;
        SetActionFilterLayout();
      }
    }
    public void RestoreSelection(int position)
    {
      tableView.SetSelection(position);
    }
    /// <summary>
    /// Rebuilds the table, then sets the search keyboard to numeric if the sorted column holds
    /// Int32 values and to text otherwise. NumberOfColumn must index into listOfHeaders, and
    /// OnCreateOptionsMenu must already have created the search box.
    /// </summary>
    public void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
    {
      tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);

      Type type = listOfHeaders[sortingType.NumberOfColumn].DataType;
      if (type == typeof(Int32))
        searchView.InputType = (int)Android.Text.InputTypes.ClassNumber;
      else
        searchView.InputType = (int)Android.Text.InputTypes.ClassText;

      // A non-empty filter carried in the sorting mode is written back into the search box; null
      // or empty leaves the box as it is.
      if (sortingType.FilterText != null && sortingType.FilterText.Length > 0)
      {
        FragmentUtils.SetSearchViewText(searchView, sortingType.FilterText);
      }
    }

    /// <summary>
    /// Subscribes the toolbar and table handlers; calling it twice would subscribe them twice.
    /// </summary>
    public void onAttach(IBullSelection presenter)
    {
      _presenter = presenter;

      toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

      // The row's Tag is kept for the toolbar commands, while the presenter receives the row
      // position.
      tableView.OnRowClick += (position) =>
      {
        currentSelectedRow = tableView.TableContentRows[position].Tag;
        presenter.OnSaveSelection(position);
      };

      // t is the row position used to fetch the row's Tag. Only button values 3 and 4 react; both
      // open stock lists and differ only in the boolean, and any other value is ignored.
      tableView.OnRowButtonClick += (t, p) =>
      {
        switch (p)
        {
          case 3: // Bullden Free
            presenter.OnShowBullStocks(tableView.TableContentRows[t].Tag, false);
            break;

          case 4: // Bullden Prepaid
            presenter.OnShowBullStocks(tableView.TableContentRows[t].Tag, true);
            break;
        }
      };

      // A header tap changes the sorting, so the search box is emptied, unfocused, collapsed and
      // switched to the keyboard for the new column's type before the presenter receives the new
      // mode. The filter text in that mode is read from the table after the query has been
      // cleared.
      tableView.OnHeaderClick += (column, asc, type) =>
      {
        searchView.SetQuery("", false);
        searchView.ClearFocus();

        if (type == typeof(Int32))
          searchView.InputType = (int)Android.Text.InputTypes.ClassNumber;
        else
          searchView.InputType = (int)Android.Text.InputTypes.ClassText;

        searchView.Iconified = true;

        presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.BULLSELECTION, column, asc, tableView.FilterText));
      };
    }
  }
}
