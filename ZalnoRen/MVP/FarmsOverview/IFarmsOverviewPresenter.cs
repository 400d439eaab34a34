/*
 * Farms overview callbacks: saving the selected row, opening details for a farm id, and changing
 * the sort mode.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.FarmsOverview
{
    public interface IFarmsOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnShowDetails(int farmId);

        void OnTableSortingModeChanged(TableSortingMode sortingType);
    }
}
