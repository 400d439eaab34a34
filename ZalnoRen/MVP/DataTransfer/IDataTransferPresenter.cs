/*
 * Callbacks of the data transfer screen: send, receive or both, resending within an optional date
 * range, database and file backups, imports, the export protocol overview, support, network state
 * changes and FTP log switching.
 */
using System;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.MVP.DataTransfer
{
    public interface IDataTransferPresenter
    {
        void OnSendAndReceive();

        void OnSend();

        void OnReceive();

        void OnResendData(DateTime? dateMin, DateTime? dateMax);

        /// <summary>
        /// showMessage defaults to true, so OnBackupDB() is OnBackupDB(true).
        /// </summary>
        void OnBackupDB(bool showMessage = true);

        void OnBackupDBFTP();

        void OnBackupExportFiles();

        void OnImportFiles();

        void OnShowExportProtocolOverview();

        bool AdvancedMode { get; set; }

        void OnSupport();

        void NetworkStatusChanged(NetworkState state);

        void FtpLogOn(bool turnFtpOn);
    }
}
