/*
 * Callbacks for the export protocol table: details by id, sort changes and returning to data
 * transfer; it extends IPresenter, so implementations also supply InitializeView and GUI.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.ExportProtocolOverview
{
    public interface IExportProtocolOverviewPresenter : IPresenter
    {
        void OnShowDetails(int bullId);

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        void OnReturnBackToDatatransfer();
    }
}
