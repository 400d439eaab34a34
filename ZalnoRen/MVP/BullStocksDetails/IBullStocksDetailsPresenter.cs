/*
 * Presenter for bull stock details with a single OK action.
 */
namespace ZalnoRen.MVP.BullStocksDetails
{
    public interface IBullStocksDetailsPresenter
    {
        void OnOkClicked();
    }
}
