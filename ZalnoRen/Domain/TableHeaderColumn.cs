/*
 * TableHeaderColumn describes one table column: its title, weight, data type, alignment and flags
 * for sorting, buttons, checkboxes and highlighting. The constructor sets the sort defaults and
 * the column kind. IsEditTextColumn, FormatErrorCurrentCell and HighlightTextOfCurrentLine are
 * never set by it, so they start false.
 */
using ZalnoRen.Domain.Enums;
using System;

namespace ZalnoRen.Domain
{
    public class TableHeaderColumn
    {
        // Constructor
        public TableHeaderColumn(string title, int weight, Type dataType, TextAlign alignment, bool isSortable, int searchOffset = 0)
        {
            this.Title = title;
            this.Weight = weight;
            this.Alignment = alignment;
            // A new column is not the active sort column, and it sorts ascending once it is
            // chosen.
            this.IsSelectedSortColumn = false;
            this.IsSortable = isSortable;
            this.IsSortAscending = true;
            // The constructor always creates a plain column, so a button or checkbox column must
            // set these flags after construction.
            this.IsButtonColumn = false;
            this.IsCheckBoxColumn = false;
            // searchOffset defaults to 0 when the caller omits it.
            this.SearchOffset = searchOffset;
            this.DataType = dataType;
        }

        // Properties
        public Type DataType { get; set; }
        public bool IsButtonColumn { get; set; }
        public bool IsCheckBoxColumn { get; set; }
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        public bool IsEditTextColumn { get; set; }
        public bool IsSelectedSortColumn { get; set; }
        public bool IsSortable { get; set; }
        public bool IsSortAscending { get; set; }
        public int SearchOffset { get; set; }
        public string Title { get; set; }
        public int Weight { get; set; }
        public TextAlign Alignment { get; set; }
        public bool FormatErrorCurrentCell { get; set; }
        public bool HighlightTextOfCurrentLine { get; set; }
    }
}
