/*
 * Base presenter contract: a view initialization step and the GUI, typed only as object.
 */
namespace ZalnoRen.MVP.MvpInterfaces
{
    public interface IPresenter {

        void InitializeView();

        object GUI { get; }
    }
}
