/*
 * Shows bull stock for one farm: farm fields for region, number, name and shelf above a
 * filterable, sortable table, with lookups left to the presenter. MyViewCreated is raised from
 * OnCreateOptionsMenu, after the search box exists, and not from OnCreateView. onAttach wires the
 * farm picker button, the two farm-key text boxes, the toolbar and the table. Once the region
 * holds 2 characters and the number 6, the search box is reset and the presenter is asked to find
 * the farm. The toolbar's detail commands use the Tag of the last tapped row.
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
using ZalnoRen.MVP.BullStocksByFarm;

using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

using DorneLor.Helpers;

using Android.Text;
using Android.Support.V7.Widget;

namespace DorneLor.UI
{
  [Android.Runtime.Preserve(AllMembers = true)]
  public class FragmentBullStocksByFarm : Fragment, IBullStocksByFarmView
  {
    #region Views
    private View view;

    private IMenuItem menuItemSearch;
    private Android.Support.V7.Widget.SearchView searchView;
    private WidgetTableView tableView;

    private TextView textViewFarmName;
    private EditText editTextFarmRegion;
    private EditText editTextFarmNumber;
    private EditText editTextFarmShelf;

    private ImageButton imageButtonSelectFarm;
    #endregion

    private IBullStocksByFarmPresenter _presenter;
    public event Action MyViewCreated;

    private Android.Support.V7.Widget.Toolbar toolbarOptions;
    private View toolbarActionSeperator;
    private View toolbarActionDetails;

    /// <summary>
    /// Tag of the last tapped row, passed by the toolbar commands; 0 until a row is tapped.
    /// </summary>
    private int currentSelectedRow = 0;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // Required for the framework to call the menu callbacks below.
      SetHasOptionsMenu(true);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      // Only the first call inflates; the lookups below run on every call.
      if (view == null)
      {
        view = inflater.Inflate(Resource.Layout.fragment_bullstocksbyfarm, container, false);
      }

      toolbarOptions = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarOptions);
      tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);

      textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmName);
      editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextFarmRegion);
      editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextFarmNumber);
      editTextFarmShelf = view.FindViewById<EditText>(Resource.Id.editTextFarmShelf);

      imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectFarm);

      // No item views are looked up afterwards, so the toolbar handler matches taps by item id
      // alone.
      toolbarOptions.InflateMenu(Resource.Menu.mainmenu_commands_singleupload);

      tableView.TableHeaderTextColor = Resource.Color.TableHeader;

      // MyViewCreated is not raised here; OnCreateOptionsMenu raises it once the search box
      // exists.
      return view;
    }

    public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
    {
      inflater.Inflate(Resource.Menu.mainmenu_list, menu);

      menuItemSearch = menu.FindItem(Resource.Id.action_search);
      searchView = Android.Support.V4.View.MenuItemCompat.GetActionView(menuItemSearch).JavaCast<Android.Support.V7.Widget.SearchView>();
      searchView.SetIconifiedByDefault(true);
      searchView.QueryHint = GetString(Resource.String.textQueryHintFilter);
      searchView.QueryTextChange += searchView_QueryTextChange;

      // Runs before the created event below, so the search box is fully set up when listeners
      // react.
      FragmentUtils.SetSearchViewTextColor(searchView);

      // Invoke the created-event
      if (MyViewCreated != null)
        MyViewCreated();

      // The event fires after searchView is assigned, so a listener can call ShowTableOfBulls,
      // which writes to the search box.
      base.OnCreateOptionsMenu(menu, inflater);
    }

    /// <summary>
    /// Forwards only the open action, to OnPrintCalled; every item is reported as handled.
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
    /// Filters the table locally on each change and hands the text to the presenter.
    /// </summary>
    private void searchView_QueryTextChange(object sender, global::Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
    {
      tableView.FilterText = e.NewText;
      _presenter.SaveFilterText(e.NewText);
    }

    /// <summary>
    /// Rebuilds the table and matches the search keyboard to the sorted column's type: numeric for
    /// Int32, text otherwise. A non-empty filter from the sorting mode is then put back into the
    /// search box.
    /// </summary>
    public void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
    {
      tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);

      Type type = listOfHeaders[sortingType.NumberOfColumn].DataType;
      if (type == typeof(Int32))
        searchView.InputType = (int)Android.Text.InputTypes.ClassNumber;
      else
        searchView.InputType = (int)Android.Text.InputTypes.ClassText;

      if (sortingType.FilterText != null && sortingType.FilterText.Length > 0)
      {
        FragmentUtils.SetSearchViewText(searchView, sortingType.FilterText);
      }
    }
    public void RestoreSelection(int position)
    {
      tableView.SetSelection(position);
    }

    /// <summary>
    /// Needs the widgets from OnCreateView. The text and header handlers also use searchView when
    /// they fire, so OnCreateOptionsMenu must have run by then.
    /// </summary>
    public void onAttach(IBullStocksByFarmPresenter presenter)
    {
      _presenter = presenter;

      toolbarOptions.MenuItemClick += toolbarOptions_MenuItemClick;

      imageButtonSelectFarm.Click += (s, e) =>
      {
          presenter.SelectFarmFromListOfFarms();
      };

  
      // Runs after every region edit. The presenter is told first; only at exactly 2 characters
      // does focus move to the farm number, and a lookup starts only if that number already has 6
      // characters. Example: with '123456' in the number box, typing the region to 2 characters
      // starts the lookup, while a third region character does nothing beyond the presenter call.
      editTextFarmRegion.AfterTextChanged += (s, e) =>
      {
        presenter.RegionNumberChanged();

        if (editTextFarmRegion.Text.Length == 2) // Go to editTextFarmNumber
        {
          // Puts the cursor after any existing digits so typing continues at the end.
          editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
          editTextFarmNumber.RequestFocus();

          //----- Get Name and Shelf-Number, if FarmNr and FarmBest already complete-----
          if (editTextFarmNumber.Text.Length == 6)
          {
            // Clears and collapses the table filter before the farm lookup.
            searchView.SetQuery("", false);
            searchView.ClearFocus();
            searchView.Iconified = true;

            presenter.SearchFarmByNumberAndRegion();
          }
        }
      };


      // Starts the lookup when the number reaches 6 characters while the region holds 2; edits at
      // any other lengths do nothing here.
      editTextFarmNumber.AfterTextChanged += (s, e) =>
      {
        //----- Get Name and Shelf-Number, if FarmNr and FarmBest already complete-----
        if (editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2)
        {
          searchView.SetQuery("", false);
          searchView.ClearFocus();
          searchView.Iconified = true;

          presenter.SearchFarmByNumberAndRegion();
        }
      };
   

      tableView.OnRowClick += (position) =>
      {
        // The Tag goes to the toolbar commands; the presenter receives the row position.
        currentSelectedRow = tableView.TableContentRows[position].Tag;
        presenter.OnSaveSelection(position);
      };

      // Only button value 3 reacts, always with true; other values are ignored.
      tableView.OnRowButtonClick += (t, p) =>
      {
        switch (p)
        {
          case 3: // Details
            presenter.OnShowBullStocks(tableView.TableContentRows[t].Tag, true);
            break;
        }
      };

      // On re-sort, the search box is emptied and collapsed and its keyboard matched to the new
      // column's type. The new sorting mode is built without filter text.
      tableView.OnHeaderClick += (column, asc, type) =>
      {
        searchView.SetQuery("", false);
        searchView.ClearFocus();

        if (type == typeof(Int32))
          searchView.InputType = (int)Android.Text.InputTypes.ClassNumber;
        else
          searchView.InputType = (int)Android.Text.InputTypes.ClassText;

        searchView.Iconified = true;

        presenter.OnTableSortingModeChanged(new TableSortingMode(ViewDefinitions.BULLSELECTION, column, asc));
      };
    }
    #region Properties

    /// <summary>
    /// Farm properties pass straight through to their widgets; the name is shown in a TextView,
    /// while the other three are editable.
    /// </summary>
    public string FarmNumber
    {
      get { return  editTextFarmNumber.Text ; }
      set { editTextFarmNumber.Text = value; }
    }

    public string FarmRegion
    {
      get { return editTextFarmRegion.Text ; }
      set { editTextFarmRegion.Text = value; }
    }

    public string FarmName
    {
      get { return textViewFarmName.Text; }
      set { textViewFarmName.Text = value; }
    }

    public string FarmShelf
    {
      set { editTextFarmShelf.Text = value; }
      get { return  editTextFarmShelf.Text; }
    }

    public string FilterText()
    {
      return tableView.FilterText;
    }

    /// <summary>
    /// Only the details and breed-value items react; both act on the stored Tag.
    /// </summary>
    private void toolbarOptions_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
    {
      switch (e.Item.ItemId)
      {
        case Resource.Id.action_details:
          _presenter.OnShowDetails(currentSelectedRow);
          break;
        case Resource.Id.action_surcharges:
          _presenter.OnShowBreedValues(currentSelectedRow);
          break;
      }
    }


    #endregion
  }
}
