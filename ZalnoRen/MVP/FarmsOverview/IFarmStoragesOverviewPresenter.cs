/*
 * Callbacks for the farm storages table: saving the selected row, sorting, per-row integer edits
 * of container and shelf, a storage check and printing, with one container and shelf pair where
 * the bull storages presenter has free and prepaid pairs.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.FarmsOverview
{
    public interface IFarmStoragesOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        void OnContainerChanged(int position, int value);

        void OnShelfChanged(int position, int value);

        void ProveIfFarmsfromStorageStillPresent();

        void OnPrintCalled();
    }
}
