/*
 * Callbacks for the process list: farm search, nullable date bounds, applying or resetting the
 * filter, sorting, saving the selection, and viewing or resuming a process by id.
 */
using System;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.ProcessOverview
{
    public interface IProcessOverviewPresenter
    {
        void OnSaveSelection(int position);

        void OnSearchFarm();

        void OnRegionOfFarmChanged();

        void SearchFarmByNumberAndRegion();

        void OnDateMinSelected(DateTime? date);

        void OnDateMaxSelected(DateTime? date);

        void OnSetFilter();

        void OnResetView(int mode);

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        void OnViewDetails(int processId);

        void OnResumeProcess(int processId);
    }
}
