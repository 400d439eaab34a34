/*
 * Presenter actions for the animals overview: searching a farm by number and region, searching an
 * animal, changing the region, and showing the recommended copulation.
 */
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.AnimalsOverview
{
    public interface IAnimalsOverviewPresenter
    {
        void SearchFarmByNumberAndRegion();
        void OnSearchFarm();
        void OnSearchAnimal();
        void OnRegionOfFarmChanged();
        void OnShowRecommendedCopulation();
    }
}
