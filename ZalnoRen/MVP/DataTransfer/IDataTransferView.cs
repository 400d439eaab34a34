/*
 * Data transfer screen contract: a read-write status text, element enabling by mode, a read-write
 * FTP log switch, and RemoveFunctionsWithSD taking a hide flag.
 */
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.DataTransfer
{
    public interface IDataTransferView : IView<IDataTransferPresenter>, IFragmentView
    {
        string Status { get; set; }

        void EnableViewElements(int mode, bool enabled);

        bool TurnFtpLogOn { get; set; }

        void RemoveFunctionsWithSD(bool hide);
    }
}
