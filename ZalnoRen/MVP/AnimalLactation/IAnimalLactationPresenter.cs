/*
 * Actions the lactation view triggers: showing the recommended copulation or the counter
 * selection, selecting a lactation, and cancelling.
 */
namespace ZalnoRen.MVP.AnimalLactation
{
    public interface IAnimalLactationPresenter
    {
        void OnShowRecommendedCopulation();
        void OnShowCounterSelection();
        void OnLactationSelected();
        void CancelSelection();
    }
}
