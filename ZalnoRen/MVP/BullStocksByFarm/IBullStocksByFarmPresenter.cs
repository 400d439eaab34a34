/*
 * Presenter actions for the bull stocks of a farm: selection, printing, sorting and filtering,
 * farm lookup and region change, and opening stocks, details or breed values for a bull id.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.BullStocksByFarm
{
    public interface IBullStocksByFarmPresenter
    {
        void OnSaveSelection(int position);
        void OnPrintCalled();
        /// <summary>
        /// Takes the bull id together with a prepaid flag.
        /// </summary>
        void OnShowBullStocks(int bullId, bool prepaid);
        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void SaveFilterText(string filterText);

        void SearchFarmByNumberAndRegion();
        void SelectFarmFromListOfFarms();
        void RegionNumberChanged();
        void OnShowDetails(int bullId);
        void OnShowBreedValues(int bullId);
    }
}
