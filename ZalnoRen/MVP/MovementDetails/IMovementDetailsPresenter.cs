/*
 * Single callback the movement details view raises to go back to movement selection.
 */
namespace ZalnoRen.MVP.MovementDetails
{
    public interface IMovementDetailsPresenter
    {
        void OnBackToMovementSelection();
    }
}
