/*
 * Callbacks a bull storages view raises on its presenter: saving the selected row position,
 * changing sort mode, integer edits per row for the free and prepaid container and shelf columns,
 * a storage check and printing.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.BullStoragesOverview
{
    public interface IBullStoragesOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        /// <summary>
        /// position names the table row and value carries the new integer for that row; the three
        /// other edit callbacks share this shape.
        /// </summary>
        void OnFreeContainerChanged(int position, int value);

        void OnFreeShelfChanged(int position, int value);

        void OnPrepaidContainerChanged(int position, int value);

        void OnPrepaidShelfChanged(int position, int value);

        void ProveIfBullsfromStorageStillPresent();

        void OnPrintCalled();
    }
}
