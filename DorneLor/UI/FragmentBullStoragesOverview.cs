/*
 * Shows a sortable, filterable table of bull storages and passes the user's edits on to a
 * presenter. OnCreateView inflates the layout and raises MyViewCreated, and OnCreateOptionsMenu
 * builds the search box. onAttach then connects row clicks, header sorting and cell edits to the
 * presenter. Numeric cells open a number-picker dialog through the view helper, and the chosen
 * value goes to the presenter before the table is redrawn. Typing in the search box sets the
 * table's filter text directly.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.BullStoragesOverview;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.UI
{
	public class FragmentBullStoragesOverview : Fragment, IBullStorageOverviewView, IView<IBullStoragesOverviewPresenter>, IFragmentView
	{
		/// <summary>
		/// Stops a second picker from opening while one is showing. It is cleared once the dialog
		/// is requested and set again by the dialog's confirm or cancel callback.
		/// </summary>
		private bool enableNumberPicker = true;

		private IBullStoragesOverviewPresenter _presenter;

		private IViewHelper _viewHelper;

		/// <summary>
		/// Picker bounds: edit columns 2 and 4 use the container range 1 to 9, and columns 3 and 5
		/// use the shelf range 1 to 999.
		/// </summary>
		private int _maxValueContainer = 9;

		private int _maxValueShelf = 999;

		private int _minValueShelf = 1;

		private int _minValueContainer = 1;

		/// <summary>
		/// Holds the clicked row's Tag, not its position in the list.
		/// </summary>
		private int currentSelectedRow;

		private IMenuItem menuItemSearch;

		private Android.Support.V7.Widget.SearchView searchView;

		private WidgetTableView tableView;

		private View view;

		public event Action MyViewCreated;

		public FragmentBullStoragesOverview(IViewHelper viewHelper)
		{
			_viewHelper = viewHelper;
		}

		/// <summary>
		/// Reads tableView, which OnCreateView assigns, so this must run after the view exists.
		/// Each call adds the three handlers again.
		/// </summary>
		public void onAttach(IBullStoragesOverviewPresenter presenter)
		{
			_presenter = presenter;
			tableView.OnRowClick += delegate(int position)
			{
				currentSelectedRow = tableView.TableContentRows[position].Tag;
				// The presenter gets the list position, while the field above keeps the row's tag.
				presenter.OnSaveSelection(position);
			};
			tableView.OnHeaderClick += delegate(int column, bool asc, Type type)
			{
				searchView.SetQuery("", submit: false);
				searchView.ClearFocus();
				searchView.InputType = ((type == typeof(int)) ? 2 : 1);
				searchView.Iconified = true;
				TableSortingMode sortingType = new TableSortingMode((ViewDefinitions)35, column, asc);
				presenter.OnTableSortingModeChanged(sortingType);
			};
			tableView.OnEditTextChanged += delegate(int position, int editTextNumber, string editTextValue)
			{
				string empty = "";
				// Columns 2 and 4 share the container title and range, and columns 3 and 5 share
				// the shelf ones. Any other column number is ignored.
				switch (editTextNumber)
				{
				case 2:
					empty = R.GetString(Resource.String.FieldBehaelter);
					ShowNumberPickerForEditText(position, editTextNumber, editTextValue, empty, _maxValueContainer, _minValueContainer);
					break;
				case 3:
					empty = R.GetString(Resource.String.FieldShelf);
					ShowNumberPickerForEditText(position, editTextNumber, editTextValue, empty, _maxValueShelf, _minValueShelf);
					break;
				case 4:
					empty = R.GetString(Resource.String.FieldBehaelter);
					ShowNumberPickerForEditText(position, editTextNumber, editTextValue, empty, _maxValueContainer, _minValueContainer);
					break;
				case 5:
					empty = R.GetString(Resource.String.FieldShelf);
					ShowNumberPickerForEditText(position, editTextNumber, editTextValue, empty, _maxValueShelf, _minValueShelf);
					break;
				}
			};
		}

		/// <summary>
		/// When the text fails to parse, TryParse leaves outResult at 0, which becomes minValue. An
		/// empty shelf cell therefore opens the picker at 1, while a cell showing "7" opens it at
		/// 7.
		/// </summary>
		private void ShowNumberPickerForEditText(int position, int editTextNumber, string editTextValue, string titleOfNumberPicker, int maxValue, int minValue)
		{
			int outResult = 1;
			int.TryParse(editTextValue, out outResult);
			if (enableNumberPicker)
			{
				if (outResult == 0)
				{
					outResult = minValue;
				}
				_viewHelper.ShowDialogWithNumberPicker(outResult, titleOfNumberPicker, delegate(int value)
				{
					// A value below minValue is dropped without reaching the presenter, but the
					// guard is still reset below.
					if (value >= minValue)
					{
						switch (editTextNumber)
						{
						case 2:
							_presenter.OnFreeContainerChanged(position, value);
							tableView.NotifyDataChanged();
							break;
						case 3:
							_presenter.OnFreeShelfChanged(position, value);
							tableView.NotifyDataChanged();
							break;
						case 4:
							_presenter.OnPrepaidContainerChanged(position, value);
							tableView.NotifyDataChanged();
							break;
						case 5:
							_presenter.OnPrepaidShelfChanged(position, value);
							tableView.NotifyDataChanged();
							break;
						}
					}
					enableNumberPicker = true;
				}, delegate
				{
					enableNumberPicker = true;
				}, minValue, maxValue);
				enableNumberPicker = false;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetHasOptionsMenu(hasMenu: true);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.MenuSearchPrint, menu);
			menuItemSearch = menu.FindItem(Resource.Id.MenuActionSearch);
			searchView = Android.Support.V4.View.MenuItemCompat.GetActionView(menuItemSearch).JavaCast<Android.Support.V7.Widget.SearchView>();
			searchView.SetIconifiedByDefault(iconified: true);
			searchView.QueryHint = GetString(Resource.String.ActionSearch);
			searchView.QueryTextChange += searchView_QueryTextChange;
			FragmentUtils.SetSearchViewTextColor(searchView);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The inflated view is kept and reused when the view is recreated, but tableView is
			// looked up again each time.
			if (view == null)
			{
				view = inflater.Inflate(Resource.Layout.FragmentStoragesOverview, container, attachToRoot: false);
			}
			tableView = view.FindViewById<WidgetTableView>(Resource.Id.TableViewFarms);
			tableView.TableHeaderTextColor = Resource.Color.TableHeader;
			// Raised only after tableView is assigned, so subscribers can go on to call onAttach
			// or ShowTableOfBulls.
			MyViewCreated?.Invoke();
			return view;
		}

		public override void OnDetach()
		{
			// Calls the presenter set by onAttach before the fragment detaches, so onAttach must
			// have run first.
			_presenter.ProveIfBullsfromStorageStillPresent();
			base.OnDetach();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);
			int itemId = item.ItemId;
			if (itemId == Resource.Id.MenuActionPrint)
			{
				_presenter.OnPrintCalled();
			}
			// Always reports the item as handled, though only the print item triggers an action.
			return true;
		}

		public void RestoreSelection(int position)
		{
			tableView.SetSelection(position);
		}

		private void searchView_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
		{
			// The filter updates on every keystroke, not only on submit.
			tableView.FilterText = e.NewText;
		}

		public string FilterText()
		{
			return tableView.FilterText;
		}

		public List<TableContentRow> TableContentRows => tableView.TableContentRows;

		/// <summary>
		/// Uses searchView, which OnCreateOptionsMenu creates, so the menu must exist before rows
		/// are shown. The search input type follows the data type of the column the table is sorted
		/// by.
		/// </summary>
		public void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
			tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);
			Type dataType = listOfHeaders[sortingType.NumberOfColumn].DataType;
			searchView.InputType = ((dataType == typeof(int)) ? 2 : 1);
		}
	}
}
