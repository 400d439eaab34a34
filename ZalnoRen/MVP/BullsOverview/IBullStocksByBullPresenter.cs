/*
 * Callbacks for the stocks of one bull: printing, showing stocks by bull id with a prepaid flag,
 * and changing the sort order.
 */
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.BullsOverview
{
    public interface IBullStocksByBullPresenter
    {
        void OnPrintCalled();

        void OnShowBullStocks(int bullId, bool prepaid);

        void OnTableSortingModeChanged(TableSortingMode sortingType);
    }
}
