/*
 * Movements table callbacks: saving the selection, printing, opening details by id, going back to
 * Movements and changing the sort mode.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.MovementsOverview
{
    public interface IMovementsOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnPrintCalled();

        void OnShowDetails(int bullId);

        void OnBackToMovements();

        void OnTableSortingModeChanged(TableSortingMode sortingType);
    }
}
