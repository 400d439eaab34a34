/*
 * Bulls overview callbacks: remembering the selected row, printing, opening details, stocks or
 * breed values for a bull id, changing the sort mode and storing the filter text.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.BullsOverview
{
    public interface IBullsOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnPrintCalled();

        void OnShowDetails(int bullId);

        void OnShowBullStocks(int bullId,bool prepaid);

        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void SaveFilterText(string filterText);
        void OnShowBreedValues(int bullId);
    }
}
