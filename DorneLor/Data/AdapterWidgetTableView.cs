/*
 * Renders table rows as horizontal LinearLayouts whose cells are built column by column from the
 * header definitions, each header choosing a Button, a CheckBox, a non-focusable EditText or a
 * plain TextView. Touching a cell raises one of three events with the row position and column
 * index and leaves every data change to the subscriber. SelectedRow is only stored here; drawing
 * never reads it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace DorneLor.Data
{
    /// <summary>
    /// Zeilen der Tabelle (WidgetTableView): je Spalte ein Text, eine Schaltfläche, ein Auswahlkästchen oder ein Eingabefeld.
    /// </summary>
    public class AdapterWidgetTableView : BaseAdapter<TableContentRow>
    {
        #region Private fields

        private readonly Context _context;
        private readonly List<TableHeaderColumn> _tableHeaderColumns;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterWidgetTableView"/> class.
        /// </summary>
        public AdapterWidgetTableView(Context context, List<TableHeaderColumn> tableHeaderColumns, List<TableContentRow> tableContentRows)
        {
            _context = context;
            _tableHeaderColumns = tableHeaderColumns;
            TableContentRows = tableContentRows;
            // -1 means no row is selected; the adapter itself never changes this value.
            SelectedRow = -1;
        }

        #endregion Constructor

        #region Properties and events

        /// <summary>
        /// Die angezeigten Zeilen.
        /// </summary>
        public List<TableContentRow> TableContentRows { get; private set; }

        /// <summary>
        /// Die ausgewählte Zeile, -1 ohne Auswahl.
        /// </summary>
        public int SelectedRow { get; set; }

        /// <summary>
        /// Schaltfläche in Zeile (1. Argument) und Spalte (2. Argument) wurde gedrückt.
        /// </summary>
        public event Action<int, int> OnButtonClick;

        /// <summary>
        /// Auswahlkästchen in Zeile und Spalte wurde umgeschaltet.
        /// </summary>
        public event Action<int, int> OnCheckBoxChecked;

        /// <summary>
        /// Eingabefeld in Zeile und Spalte wurde angetippt, mit seinem aktuellen Text.
        /// </summary>
        public event Action<int, int, string> OnEditTextChanged;

        #endregion Properties and events

        #region Adapter

        /// <inheritdoc />
        public override int Count
        {
            get { return TableContentRows.Count; }
        }

        /// <inheritdoc />
        public override TableContentRow this[int position]
        {
            get { return TableContentRows[position]; }
        }

        /// <inheritdoc />
        public override long GetItemId(int position)
        {
            return TableContentRows[position].Tag;
        }

        /// <inheritdoc />
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = TableContentRows[position];
            // A new layout is built on every call and convertView is not reused, so the click
            // handlers created below always capture the current position.
            var layout = new LinearLayout(_context) { Orientation = Orientation.Horizontal };
            // Stops at the shorter of header count and display cell count, e.g. 5 headers and 3
            // display cells draw 3 cells, so a short row never indexes past CellsDisplay.
            for (var column = 0; column < _tableHeaderColumns.Count && column < row.CellsDisplay.Count; column++)
            {
                // Width 0 combined with the header's Weight shares the row width among the cells
                // in proportion to their weights, e.g. weights 1 and 3 give one quarter and three
                // quarters.
                layout.AddView(CreateCell(_tableHeaderColumns[column], row, position, column),
                    new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, _tableHeaderColumns[column].Weight));
            }
            return layout;
        }

        #endregion Adapter

        #region Cells

        private View CreateCell(TableHeaderColumn header, TableContentRow row, int position, int column)
        {
            var text = row.CellsDisplay[column];
            if (header.IsButtonColumn)
            {
                var button = new Button(_context) { Text = text };
                button.Click += (s, e) => OnButtonClick?.Invoke(position, column);
                return button;
            }
            if (header.IsCheckBoxColumn)
            {
                // The checked state comes from CellsData, not CellsDisplay, and only the exact
                // string "1" counts as checked. The click event reports only the position, so the
                // subscriber must update CellsData, or the box shows its old state on the next
                // redraw.
                var checkBox = new CheckBox(_context) { Checked = row.CellsData[column] == "1" };
                checkBox.Click += (s, e) => OnCheckBoxChecked?.Invoke(position, column);
                return checkBox;
            }
            // The EditText is not focusable, so nothing can be typed into it here; a tap instead
            // raises OnEditTextChanged with the shown text and leaves the editing to the
            // subscriber.
            TextView textView = header.IsEditTextColumn ? new EditText(_context) { Focusable = false } : new TextView(_context);
            textView.Text = text;
            // RIGHT and CENTER are mapped explicitly; any other alignment falls back to left.
            textView.Gravity = header.Alignment == TextAlign.RIGHT ? GravityFlags.Right : header.Alignment == TextAlign.CENTER ? GravityFlags.Center : GravityFlags.Left;
            if (header.IsEditTextColumn)
            {
                textView.Click += (s, e) => OnEditTextChanged?.Invoke(position, column, textView.Text);
            }
            return textView;
        }

        #endregion Cells
    }
}
