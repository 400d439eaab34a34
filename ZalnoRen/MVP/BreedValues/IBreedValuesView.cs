using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.BreedValues
{
    public interface IBreedValuesView : IView<IBreedValuesPresenter>, IFragmentView
    {
        /// <summary>
        /// The type is fully qualified because inside this namespace the name BreedValues resolves
        /// to the namespace itself.
        /// </summary>
        void ShowBreedValues(ZalnoRen.Domain.BreedValues values, Bull bull);
    }
}
