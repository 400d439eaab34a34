/*
 * Bull stocks screen: readable farm fields, a bull table with a sorting mode, restoring a selected
 * row, and the current filter text.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.BullStocksByFarm
{
    public interface IBullStocksByFarmView : IView<IBullStocksByFarmPresenter>, IFragmentView
    {
        string FarmNumber { get; set; }
        string FarmRegion { get; set; }
        string FarmName { get; set; }
        string FarmShelf { get; set; }

        void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
        void RestoreSelection(int position);
        /// <summary>
        /// A method rather than a property; its text is what SaveFilterText on the presenter can
        /// store.
        /// </summary>
        string FilterText();
    }
}
