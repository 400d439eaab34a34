/*
 * Licencing dialog callbacks: save, cancel and checking the entered code.
 */
namespace ZalnoRen.MVP.Licencing
{
    public interface ILicencingPresenter
    {
        void OnSave();

        void OnCancel();

        void OnCheckCode();
    }
}
