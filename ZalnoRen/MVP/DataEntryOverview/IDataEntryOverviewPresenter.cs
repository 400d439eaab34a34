/*
 * Callbacks for an overview of inseminations and services: farm, animal and bull searches, type
 * and date-range inputs, applying or resetting the filter, sorting, printing, and viewing, editing
 * or deleting an entry by id.
 */
using ZalnoRen.Domain;
using System;

namespace ZalnoRen.MVP.DataEntryOverview
{
    public interface IDataEntryOverviewPresenter 
    {
        /// <summary>
        /// Carries the row type and row tag along with the position, unlike the single-argument
        /// OnSaveSelection of the other overviews.
        /// </summary>
        void OnSaveSelection(int position, string type, int rowTag);

        void OnSearchFarm();

        void OnRegionOfFarmChanged();

        void SearchFarmByNumberAndRegion();

        void OnSearchAnimal();

        void SearchAnimalByFivePositionsEarNumber();

        void OnSearchBull();

        void SearchBullByNumber();

        void OnTypeSelected(int codesetId);

        /// <summary>
        /// Nullable, so a caller can pass null for this bound; OnDateMaxSelected takes the same
        /// type.
        /// </summary>
        void OnDateMinSelected(DateTime? date);

        void OnDateMaxSelected(DateTime? date);

        void OnSetFilter();

        void OnResetView(int mode);

        void OnTableSortingModeChanged(TableSortingMode sortingType);

        void OnPrintCalled();

        void OnViewInsemination(int inseminationId);

        void OnEditInsemination(int inseminationId);

        void OnDeleteInsemination(int inseminationId);

        void OnViewService(int serviceId);

        void OnEditService(int serviceId);

        void OnDeleteService(int serviceId);
    }
}
