/*
 * Breed values presenter that extends IPresenter with one action, going back to bull selection.
 */
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.BreedValues
{
    public interface IBreedValuesPresenter : IPresenter
    {
        void OnBackToBullSelection();
    }
}
