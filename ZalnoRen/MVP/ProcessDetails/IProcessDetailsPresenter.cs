/*
 * Callbacks for the details of one process: selection with row type and row, farm search, date
 * choice, showing the table, sorting, opening inseminations or services, going back, and switch,
 * save and cancel callbacks for an edit mode.
 */
using System;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.ProcessDetails
{
    public interface IProcessDetailsPresenter
    {
        void OnSaveSelection(int position, string currentSelectedRowType, int currentSelectedRow);

        void OnSearchFarm();

        void OnRegionOfFarmChanged();

        void SearchFarmByNumberAndRegion();

        void OnDateSelected(DateTime date);

        void OnShowTable();

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        void OnViewInsemination(int currentSelectedRow);

        void OnViewService(int currentSelectedRow);

        void OnNavigateBack();

        void OnSwitchToEditMode();

        void OnSaveEdit();

        void OnCancelEdit();
    }
}
