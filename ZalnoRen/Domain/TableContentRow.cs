/*
 * TableContentRow is one table row with a tag, the cell values kept as data and the strings shown.
 * The two-argument constructor makes both lists the same instance, so later additions to one
 * appear in the other.
 */
using System.Collections.Generic;

namespace ZalnoRen.Domain
{
    public class TableContentRow
    {
        public TableContentRow(int tag, List<string> cellsData, List<string> cellsDisplay)
        {
            this.Tag = tag;
            this.CellsData = cellsData;
            this.CellsDisplay = cellsDisplay;
        }

        public TableContentRow(int tag, List<string> cellsData)
        {
            this.Tag = tag;
            this.CellsData = cellsData;
            // Both properties now point to the same list, so a change through either one shows in
            // both.
            this.CellsDisplay = cellsData;
        }

        public List<string> CellsData { get; set; }
        public List<string> CellsDisplay { get; set; }
        public int Tag { get; set; }

        /// <summary>
        /// Appends to CellsData. After the two-argument constructor, CellsDisplay grows too,
        /// because it is the same list.
        /// </summary>
        public void SetDataToRow(string cellData)
        {
            this.CellsData.Add(cellData);
        }
    }
}
