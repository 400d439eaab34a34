/*
 * A table control built from a header row of text views and a ListView whose rows come from an
 * AdapterWidgetTableView. Initialize stores the columns, rows and sorting mode and builds both
 * parts; members that use tableAdapter need it to have run. The shared sortingMode ties the parts
 * together: header clicks change it, and InitializeHeader draws the arrow and records the column
 * index. SortTable orders the full row list by that column, and FilterTable searches it. Selection
 * is kept as an index plus the row object so it can be found again after sorting or filtering.
 * Adapter callbacks are re-raised as public events after the selection is updated.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using DorneLor.Data;

namespace DorneLor.UI
{
    public class WidgetTableView : LinearLayout
    {
        private string filterText = "";
        /// <summary>
        /// -1 means no row is selected; selectedRowItem keeps the selected row object so its index
        /// can be recomputed after the order or the visible subset changes.
        /// </summary>
        private int selectedRow = -1;
        private List<TableContentRow> tableContentRows = new List<TableContentRow>();
        List<TableHeaderColumn> tableHeaderColumns = new List<TableHeaderColumn>();

        /// <summary>
        /// These are static, so all table instances share the values computed by the most recent
        /// constructor; they hold pixel sizes derived from density-independent units.
        /// </summary>
        private static int HEIGHT_ROW;
        private static int MARGIN_CELL;
        private static float SCREEN_DENSITY;

        private Context context;
        private LinearLayout linearlayoutHeader;
        private ListView listView;
        private TableContentRow selectedRowItem;
        private TableSortingMode sortingMode;

        private AdapterWidgetTableView tableAdapter;
        /// <summary>
        /// Holds a color resource id, not a color value, because InitializeHeader resolves it with
        /// Resources.GetColor.
        /// </summary>
        private int tableHeaderTextColor = Android.Resource.Color.Black;

        private bool isFiltered;
        private bool _dontSortByDefault;

        public WidgetTableView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.context = context;
            SCREEN_DENSITY = context.Resources.DisplayMetrics.Density;

            // Converts dp to pixels: at density 2.0 a row is 72 px high and a cell margin is 10
            // px.
            HEIGHT_ROW = (int)(36 * SCREEN_DENSITY);
            MARGIN_CELL = (int)(5 * SCREEN_DENSITY);

            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.WidgetTableView, this);

            linearlayoutHeader = FindViewById<LinearLayout>(Resource.Id.linearlayoutWidgetTableViewHeader);
            listView = FindViewById<ListView>(Resource.Id.listWidgetTableView);
            listView.ChoiceMode = ChoiceMode.Single;
            listView.SmoothScrollbarEnabled = false;
            listView.ScrollingCacheEnabled = false;
            listView.AnimationCacheEnabled = false;
        }

        public event Action<int, bool, Type> OnHeaderClick;

        public event Action<int, int> OnRowButtonClick;

        public event Action<int, int> OnCheckBoxChecked;

        public event Action<int, int, string> OnEditTextChanged;

        public event Action<int> OnRowClick;

        /// <summary>
        /// Setting the text filters the table at once; an empty string shows all rows again.
        /// </summary>
        public string FilterText
        {
            get { return filterText; }
            set
            {
                filterText = value;
                FilterTable(filterText);
            }
        }

        /// <summary>
        /// Returns the adapter's rows, which are the rows currently shown, so after filtering only
        /// the matching subset; it requires Initialize to have run.
        /// </summary>
        public List<TableContentRow> TableContentRows
        {
            get { return tableAdapter.TableContentRows; }
        }

        public List<TableHeaderColumn> TableHeaderColumns
        {
            get { return tableHeaderColumns; }
        }

        public int TableHeaderTextColor
        {
            get { return tableHeaderTextColor; }
            set { tableHeaderTextColor = value; }
        }

        public bool DontSortByDefault
        {
            get { return _dontSortByDefault; }
            set { _dontSortByDefault = value; }
        }

        /// <summary>
        /// The header is built before the table because InitializeHeader sets
        /// sortingMode.NumberOfColumn from the column flagged IsSelectedSortColumn, and SortTable
        /// then uses that index.
        /// </summary>
        public void Initialize(List<TableHeaderColumn> tableHeaderColumns, List<TableContentRow> tableContentRows, TableSortingMode sortingMode, IViewHelper viewHelper = null)
        {
            this.sortingMode = sortingMode;
            this.tableHeaderColumns = tableHeaderColumns;
            this.tableContentRows = tableContentRows;

            InitializeHeader();
            InitializeTable(this.tableContentRows);
        }

        /// <summary>
        /// Ignores positions outside 0 to row count minus 1. A valid selection also raises
        /// OnRowClick, so selecting in code notifies listeners the same way as a tap.
        /// </summary>
        public void SetSelection(int position)
        {
            if (position > -1 & position < tableContentRows.Count)
            {
                tableAdapter.SelectedRow = position;
                selectedRow = position;
                selectedRowItem = tableAdapter.TableContentRows[position];
                if (OnRowClick != null)
                {
                    OnRowClick(position);
                }
                listView.SetItemChecked(selectedRow, true);
                listView.SetSelection(position);
            }
        }

        public void RemovePreviousSelection()
        {
            tableAdapter.SelectedRow = -1;
            listView.SetItemChecked(-1, true);
            listView.SetSelection(-1);
        }

        /// <summary>
        /// A string that fails to parse leaves DateTime.MinValue, so unparseable or empty dates
        /// sort before all real dates.
        /// </summary>
        private static int CompareDate(string x, string y)
        {
            DateTime dateTimeX, dateTimeY;

            DateTime.TryParse(x, out dateTimeX);
            DateTime.TryParse(y, out dateTimeY);
            return dateTimeX.CompareTo(dateTimeY);
        }

        /// <summary>
        /// Empty cells count as 0; text that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        private static int CompareInt(string x, string y)
        {
            var xDigit = Convert.ToInt32(x == string.Empty ? "0" : x);
            var yDigit = Convert.ToInt32(y == string.Empty ? "0" : y);

            return xDigit.CompareTo(yDigit);
        }

        /// <summary>
        /// Keeps rows whose cell in the current sort column starts with the search text, ignoring
        /// case, after skipping that column's SearchOffset characters. The text is regex-escaped so
        /// it matches literally. Example: with SearchOffset 2, the cell "AB1234" matches the search
        /// "12". Cells no longer than the offset are checked whole. Without a sortingMode, all rows
        /// are shown.
        /// </summary>
        private void FilterTable(string searchText)
        {
            if (searchText.Length > 0 & sortingMode != null)
            {
                var rows = new List<TableContentRow>();
                foreach (var row in tableContentRows)
                {
                    var columnToSort = sortingMode.NumberOfColumn;
                    var searchOffset = tableHeaderColumns[columnToSort].SearchOffset;
                    string stringToCheck = row.CellsData[columnToSort].Length > searchOffset ? row.CellsData[columnToSort].Substring(searchOffset) : row.CellsData[columnToSort];
                    if (Regex.IsMatch(stringToCheck, "^(" + Regex.Escape(searchText) + ")", RegexOptions.IgnoreCase))
                    {
                        rows.Add(row);
                    }
                }

                // The adapter is rebuilt with the subset, so the previous selection is looked up
                // again by row object; if it was filtered out, the selection is cleared.
                InitializeTable(rows);
                if (selectedRow > -1)
                {
                    if (tableAdapter.TableContentRows.Contains(selectedRowItem))
                    {
                        selectedRow = tableAdapter.TableContentRows.IndexOf(selectedRowItem);
                        SetSelection(selectedRow);
                    }
                    else
                    {
                        selectedRow = -1;
                        selectedRowItem = null;
                    }
                }
                isFiltered = true;
            }
            else
            {
                InitializeTable(tableContentRows);
                if (selectedRow > -1)
                {
                    selectedRow = tableAdapter.TableContentRows.IndexOf(selectedRowItem);
                    SetSelection(selectedRow);
                }
                isFiltered = false;
            }
        }

        /// <summary>
        /// Rebuilds the header from scratch, so it can be called again after a sort change to move
        /// the arrow.
        /// </summary>
        private void InitializeHeader()
        {
            linearlayoutHeader.RemoveAllViews();

            // A spacer as wide as one cell margin comes first; textViewHeader_Click subtracts one
            // from the child index to account for it.
            var view = new View(context);
            var viewLayoutParameters = new LinearLayout.LayoutParams(MARGIN_CELL, ViewGroup.LayoutParams.MatchParent);
            view.LayoutParameters = viewLayoutParameters;
            linearlayoutHeader.AddView(view);

            for (var i = 0; i < tableHeaderColumns.Count; i++)
            {
                var textView = new TextView(context);
                textView.Text = tableHeaderColumns[i].Title;
                textView.SetTextAppearance(context, Android.Resource.Style.TextAppearanceSmall);
                textView.SetTextColor(Resources.GetColor(tableHeaderTextColor));
                textView.SetTypeface(null, TypefaceStyle.Bold);

                // A width of 0 with a weight shares the row by weight: columns weighted 1 and 3
                // get a quarter and three quarters of the space.
                var layoutParameters = new LinearLayout.LayoutParams(0, HEIGHT_ROW, (float)tableHeaderColumns[i].Weight);

                if (sortingMode != null && tableHeaderColumns[i].IsSelectedSortColumn)
                {
                    // AcsColumn true shows the down arrow and false the up arrow; the flagged
                    // column's index is stored in sortingMode for sorting and filtering.
                    var imageResource = sortingMode.AcsColumn ? Resource.Drawable.ArrowDown : Resource.Drawable.ArrowUp;
                    textView.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, imageResource, 0);
                    sortingMode.NumberOfColumn = i;
                }

                layoutParameters.Gravity = GravityFlags.CenterVertical;
                layoutParameters.SetMargins(MARGIN_CELL, 0, MARGIN_CELL, 0);
                textView.LayoutParameters = layoutParameters;
                textView.SetSingleLine();
                textView.Gravity = GravityFlags.CenterVertical;

                if (tableHeaderColumns[i].IsSortable)
                {
                    textView.Click += textViewHeader_Click;
                }

                linearlayoutHeader.AddView(textView);
            }
        }

        /// <summary>
        /// Sorts the full row list unless DontSortByDefault is set, then replaces the adapter with
        /// a new one for the given rows and attaches its events. The list's scroll state is saved
        /// before and restored after, so swapping the adapter keeps the scroll position.
        /// </summary>
        private void InitializeTable(List<TableContentRow> rows)
        {
            var savedScrollState = listView.OnSaveInstanceState();
            if (!DontSortByDefault)
            {
                SortTable();
            }
            
            tableAdapter = new AdapterWidgetTableView(context, tableHeaderColumns, rows);
            tableAdapter.OnButtonClick += tableAdapter_OnButtonClick;
            tableAdapter.OnCheckBoxChecked += tableAdapter_OnCheckBoxChecked;
            tableAdapter.OnEditTextChanged += tableAdapter_OnEditTextChanged;
            listView.ItemsCanFocus = true;
            listView.DescendantFocusability = DescendantFocusability.BeforeDescendants;
            listView.Adapter = tableAdapter;
            // Unsubscribing first keeps repeated calls from adding the same handler again, which
            // would raise OnRowClick several times per tap.
            listView.ItemClick -= listView_ItemClick;
            listView.ItemClick += listView_ItemClick;

            listView.OnRestoreInstanceState(savedScrollState);
        }

        #region Events

        /// <summary>
        /// In single choice mode the ListView checks the tapped item itself, so only the stored
        /// selection and the adapter are updated here.
        /// </summary>
        private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            tableAdapter.SelectedRow = e.Position;
            selectedRow = e.Position;
            selectedRowItem = tableAdapter.TableContentRows[e.Position];

            if (OnRowClick != null)
            {
                OnRowClick(e.Position);
            }
        }

        /// <summary>
        /// Sorts tableContentRows in place by the cell of the current sort column. Cells are
        /// compared as dates, integers or culture-sensitive strings according to the column's
        /// DataType, and other types leave the order unchanged. Descending order swaps the
        /// comparison arguments. The selected row is then found again by object and reselected only
        /// when the table is not filtered.
        /// </summary>
        private void SortTable()
        {
            if (sortingMode != null && tableContentRows.Count > 0)
            {
                var type = tableHeaderColumns[sortingMode.NumberOfColumn].DataType;
                if (type == typeof(DateTime))
                {
                    if (sortingMode.AcsColumn)
                    {
                        tableContentRows.Sort(
                            (TableContentRow x, TableContentRow y) =>
                            CompareDate(x.CellsData[sortingMode.NumberOfColumn], y.CellsData[sortingMode.NumberOfColumn]));
                    }
                    else
                    {
                        tableContentRows.Sort(
                            (TableContentRow x, TableContentRow y) =>
                            CompareDate(y.CellsData[sortingMode.NumberOfColumn], x.CellsData[sortingMode.NumberOfColumn]));
                    }
                }
                else if (type == typeof(int))
                {
                    if (sortingMode.AcsColumn)
                    {
                        tableContentRows.Sort(
                            (x, y) =>
                            CompareInt(x.CellsData[sortingMode.NumberOfColumn], y.CellsData[sortingMode.NumberOfColumn]));
                    }
                    else
                    {
                        // The lambda parameters are named in reverse order here, so x and y are
                        // swapped and the result is descending.
                        tableContentRows.Sort(
                            (y, x) =>
                            CompareInt(x.CellsData[sortingMode.NumberOfColumn], y.CellsData[sortingMode.NumberOfColumn]));
                    }
                }
                else if (type == typeof(string))
                {
                    if (sortingMode.AcsColumn)
                    {
                        tableContentRows.Sort(
                            (x, y) =>
                            string.Compare(x.CellsData[sortingMode.NumberOfColumn],
                                           y.CellsData[sortingMode.NumberOfColumn]));
                    }
                    else
                    {
                        tableContentRows.Sort(
                            (x, y) =>
                            string.Compare(y.CellsData[sortingMode.NumberOfColumn],
                                           x.CellsData[sortingMode.NumberOfColumn]));
                    }
                }

                if (selectedRow > -1)
                {
                    selectedRow = tableContentRows.IndexOf(selectedRowItem);
                    if (!isFiltered)
                    {
                        SetSelection(selectedRow);
                    }
                }
            }
        }

        private void tableAdapter_OnButtonClick(int position, int button)
        {
            tableAdapter.SelectedRow = position;
            selectedRow = position;
            SetSelection(selectedRow);

            if (OnRowButtonClick != null)
            {
                OnRowButtonClick(position, button);
            }
        }

        /// <summary>
        /// The listeners run before the selection is reapplied, and NotifyDataSetChanged redraws
        /// the rows afterwards.
        /// </summary>
        private void tableAdapter_OnCheckBoxChecked(int position, int checkBox)
        {
            tableAdapter.SelectedRow = position;
            selectedRow = position;

            if (OnCheckBoxChecked != null)
            {
                OnCheckBoxChecked(position, checkBox);
            }

            SetSelection(selectedRow);
            tableAdapter.NotifyDataSetChanged();
        }

        private void tableAdapter_OnEditTextChanged(int position, int editTextNumber, string textChanged)
        {
            tableAdapter.SelectedRow = position;
            selectedRow = position;

            if (OnEditTextChanged != null)
            {
                OnEditTextChanged(position, editTextNumber, textChanged);
            }
            SetSelection(selectedRow);
        }

        /// <summary>
        /// Clicking a new column sorts it ascending, and clicking the current sort column again
        /// toggles the direction. Example: with column 2 ascending, a click on column 2 gives
        /// descending, and a click on column 0 then gives column 0 ascending.
        /// </summary>
        private void textViewHeader_Click(object sender, EventArgs e)
        {
            var textView = (TextView)sender;
            var numberOfColumn = linearlayoutHeader.IndexOfChild(textView);

            // We added an empty view, if the margin between the cells is compensated...
            numberOfColumn--;

            foreach (var headerColumn in tableHeaderColumns)
            {
                headerColumn.IsSelectedSortColumn = false;
            }

            tableHeaderColumns[numberOfColumn].IsSelectedSortColumn = true;

            if (sortingMode != null)
            {
                sortingMode.AcsColumn = numberOfColumn != sortingMode.NumberOfColumn || !sortingMode.AcsColumn;
                sortingMode.NumberOfColumn = numberOfColumn;

                if (OnHeaderClick != null)
                {
                    OnHeaderClick(sortingMode.NumberOfColumn, sortingMode.AcsColumn,
                                  tableHeaderColumns[sortingMode.NumberOfColumn].DataType);
                }

                SortTable();
            }

            // The adapter is refreshed and the header rebuilt so the arrow moves to the clicked
            // column.
            tableAdapter.NotifyDataSetChanged();
            InitializeHeader();
        }
        #endregion

        /// <summary>
        /// Redraws the rows after callers change row data in place; it requires Initialize to have
        /// run.
        /// </summary>
        public void NotifyDataChanged()
        {
            tableAdapter.NotifyDataSetChanged();
        }

    }
}
