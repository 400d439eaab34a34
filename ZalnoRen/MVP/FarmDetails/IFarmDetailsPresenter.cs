/*
 * Single callback the farm details view raises to return to farm selection.
 */
namespace ZalnoRen.MVP.FarmDetails
{
    public interface IFarmDetailsPresenter
    {
        void OnBackToFarmSelection();
    }
}
