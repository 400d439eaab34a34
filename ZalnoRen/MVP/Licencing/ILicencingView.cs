/*
 * Licencing dialog contract: Serial is set-only and Code get-only, so the presenter writes the
 * serial, reads the code and reports errors through SetErrorText.
 */
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.Licencing
{
    public interface ILicencingView : IView<ILicencingPresenter>, IFragmentView
    {
        string Serial { set; }

        string Code { get; }

        void SetErrorText(string error);
    }
}
