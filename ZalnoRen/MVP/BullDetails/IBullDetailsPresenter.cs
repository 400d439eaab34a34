/*
 * Bull details presenter with one action, going back to bull selection.
 */
namespace ZalnoRen.MVP.BullDetails
{
    public interface IBullDetailsPresenter
    {
        void OnBackToBullSelection();
    }
}
