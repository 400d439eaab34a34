/*
 * TableSortingMode stores the sort and filter state for one ViewDefinitions value: the column
 * number, the direction and an optional filter text. The three-argument constructor leaves
 * FilterText null.
 */
using Android.Widget;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Domain
{
    public class TableSortingMode
    {
        public TableSortingMode(ViewDefinitions viewDefinition, int numberOfColumn, bool ascColumn, string filterText)
        {
            this.ViewDefinition = viewDefinition;
            this.NumberOfColumn = numberOfColumn;
            // The ascColumn argument is stored in the property spelled AcsColumn.
            this.AcsColumn = ascColumn;
            this.FilterText = filterText;
        }

        /// <summary>
        /// Without a filter, so FilterText stays null.
        /// </summary>
        public TableSortingMode(ViewDefinitions viewDefinition, int numberOfColumn, bool ascColumn)
        {
            this.ViewDefinition = viewDefinition;
            this.NumberOfColumn = numberOfColumn;
            this.AcsColumn = ascColumn;
        }

        public bool AcsColumn { get; set; }
        public int NumberOfColumn { get; set; }
        public ViewDefinitions ViewDefinition { get; set; }

        public string FilterText { get; set; }
    }
}
