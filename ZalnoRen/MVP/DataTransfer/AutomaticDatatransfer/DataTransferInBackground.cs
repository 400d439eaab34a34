/*
 * Moves data between the device and an FTP server. Export files are written, uploaded into the
 * technician's Download folder and size-checked, and the sent records are then marked as sent in
 * SQLite. Only after that are files pulled from the technician's Upload folder and the public
 * folder and handed to the CSV and document importers. A single FluentFTP client is shared by the
 * methods: PrepareFtpConnection creates or reopens it on demand, and many steps close it again, so
 * the next step reconnects. File names are stored in an ExportedFiles table before each upload, so
 * a later run can remove what an interrupted session left on the server; side tasks exchange
 * protocol files, upload an error protocol and back up the database to the server or to local
 * storage.
 */
using Android.Content;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Export;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using FluentFTP;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.DataTransfer.AutomaticDatatransfer {
    /// <summary>
    /// Holds the connection, the remote folder paths derived from the settings and the repositories
    /// for one device; the transfer methods report their outcome through success and failure
    /// callbacks.
    /// </summary>
    public class DataTransferInBackground {

        #region private member vars
        #region molule private constants
        private Context _context;
        private ILog _logger = LogManager.GetLogger("DataTransferInBackground");


        /// <summary>
        /// Filled by reference from ExportHelper.CreateCsvData in CreateExportFiles and read there
        /// only for the log summary; it starts as null.
        /// </summary>
        private ExportProtocol _finalExportProtocol;
        private readonly IViewHelper _viewHelper;

        /// <summary>
        /// Subfolder names appended either to the technician folder (Backup, Download, Upload,
        /// Update) or to the base path (public) in GetRequiredDirectories.
        /// </summary>
        private const string FOLDER_NAME_BACKUP = "Backup";
        private const string FOLDER_NAME_DOWNLOAD = "Download";
        private const string FOLDER_NAME_PUBLIC = "public";
        private const string FOLDER_NAME_UPLOAD = "Upload";
        private const string FOLDER_NAME_UPDATE = "Update";
        #endregion

        /// <summary>
        /// Remote paths are built once, in the constructor; they are not rebuilt if the settings or
        /// the regular technician change later in the lifetime of this object.
        /// </summary>
        private string _technicianDownloadFolderFTP = "";
        private string _technicianUploadFolderFTP = "";
        private string _technicianBackupFolderFTP = "";
        private string _technicianUpdateFolderFTP = "";
        private string _technicianMainFolderFTP = "";
        private string _publicFolderFTP = "";

        /// <summary>
        /// Shared by all FTP methods and replaced by a new instance whenever PrepareFtpConnection
        /// finds it disconnected, which is how work continues after each CloseConnection call.
        /// </summary>
        private FluentFTP.FtpClient _ftpClient;       
        /// <summary>
        /// Mirrors the last IsConnected value seen by PrepareFtpConnection; UploadData also assigns
        /// it from that call's result, and CloseConnection does not reset it.
        /// </summary>
        private bool _ftpConnectionIsOpen = false;
        /// <summary>
        /// The worker started by ReceiveAndSendInBackground; while it is alive, further calls to
        /// that method start nothing.
        /// </summary>
        private Thread currentThread;

        //repository
        private RepositoryInseminationsSqlite _inseminationsRep = new RepositoryInseminationsSqlite();
        private RepositoryServicesSqlite _servicesRep = new RepositoryServicesSqlite();
        private RepositorySettingsSqlite _settingRep = new RepositorySettingsSqlite();
        private RepositoryProcessSqlite _proccessRep = new RepositoryProcessSqlite();
        private RepositoryExportProtocolSqlite _exportProtocolRep = new RepositoryExportProtocolSqlite();
        private RepositoryMovementsSqlite _movementsRepo = new RepositoryMovementsSqlite();
        /// <summary>
        /// Keeps the names of files being uploaded, so CleanUpTechnicianDirectory can remove them
        /// from the server if a run stops before every upload was verified.
        /// </summary>
        private ExportedFilesRepository _exportedFilesRep = new ExportedFilesRepository();
        private SettingsHelper _settingsHelper = new SettingsHelper();


        /// <summary>
        /// Passed by reference to StartImportOfCSVFiles in DownloadDataAfterSuccessfullUpload.
        /// </summary>
        private bool _someDataToImportIsPresent = false;
        private List<string> _exportedFiles;
        private string _ftpHostname;
        private string _ftpPassword;
        /// <summary>
        /// Base remote directory from the FTP settings group; the technician and public folders are
        /// built under it, and log.pr2 lives directly in it.
        /// </summary>
        private string _ftpPfad;
        private string _ftpUserName;
        private Uri _ftpUri;
        /// <summary>
        /// Personal number of the regular technician; it names the technician folder and the
        /// protocol file, so 123 gives 123.pl2. When it is null the empty string is used and the
        /// technician folder becomes the base path itself.
        /// </summary>
        private string _mainTechnicianNr;
        private string _numberOfEmployee;
        /// <summary>
        /// Set by the CSV importer's FinishParsingImportedData event and passed on to the callback
        /// of UploadErrorProtocolFile.
        /// </summary>
        private bool _restartApp = false;
        #endregion

        /// <summary>
        /// Connects first and then derives the folder paths, both on the constructing thread, so
        /// creating this object waits for the connection attempt to end.
        /// </summary>
        public DataTransferInBackground(Context context, IViewHelper viewHelper) {
            _viewHelper = viewHelper;
            _context = context;
            // Must come before GetRequiredDirectories, because ParseSettings, reached through this
            // call, is what assigns _ftpPfad. A failed connection is not reported here; later
            // methods notice it through their own PrepareFtpConnection checks.
            PrepareFtpConnection();
            GetRequiredDirectories();
        }

        /// <summary>
        /// Reads the employee number and the regular technician and composes every remote folder
        /// path from the base path; null parts are replaced by empty strings before Path.Combine.
        /// </summary>
        private void GetRequiredDirectories() {
            _numberOfEmployee = _settingsHelper.GetCurrentNumberOfEmployee();
            _mainTechnicianNr = _settingsHelper.GetRegularTechnician()?.PersonalNumber;
            // With base path root and technician 123, the main folder is root/123 and the download
            // folder root/123/Download, using the platform's separator.
            _technicianMainFolderFTP = Path.Combine(_ftpPfad ?? string.Empty, _mainTechnicianNr ?? string.Empty);
            _technicianBackupFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_BACKUP);
            _technicianDownloadFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_DOWNLOAD);
            _technicianUploadFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_UPLOAD);
            _technicianUpdateFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_UPDATE);
            _publicFolderFTP = Path.Combine(_ftpPfad ?? string.Empty, FOLDER_NAME_PUBLIC);
        }

        /// <summary>
        /// Sends the FluentFTP trace to ftp_log.txt in the app directory and keeps user name,
        /// password and IP address out of that trace.
        /// </summary>
        private void CreateLogFile() {
            FtpTrace.LogToFile = Path.Combine(_viewHelper.DirectoryApp, "ftp_log.txt");
            FtpTrace.LogUserName = false;
            FtpTrace.LogPassword = false;
            FtpTrace.LogIP = false;
        }

        /// <summary>
        /// Returns true only when the shared client is connected after the call. A connected client
        /// is reused without reading the settings again; otherwise the FTP settings are parsed and
        /// a new client is built and connected. Any exception is logged and turned into false.
        /// </summary>
        private bool PrepareFtpConnection() {
            try {
                // The second operand already implies a non-null client, so the test amounts to
                // null or not connected.
                if (_ftpClient == null || (_ftpClient != null && !_ftpClient.IsConnected)) {
                    // ParseSettings fills host, base path, user and password; when it fails no
                    // client is created and _ftpClient keeps its previous value.
                    if (!DataTransferHelper.ParseSettings(_settingRep.GetSettingsWithGroup("FTP"), out _ftpHostname, out _ftpPfad, out _ftpUserName, out _ftpPassword, _viewHelper, _logger)) {
                        return false;
                    }
                    // The client is assigned before Connect, so it is non-null afterwards even if
                    // Connect throws; the null guards in the public methods therefore only block
                    // calls when no client was ever built.
                    _ftpClient = new FtpClient(_ftpHostname) { Credentials = new NetworkCredential(_ftpUserName, _ftpPassword) };
                    _ftpClient.Connect();
                    // Set after connecting, so it applies to later transfers, including the
                    // downloads that pass FtpVerify.Retry.
                    _ftpClient.RetryAttempts = 2;
                }
                _ftpConnectionIsOpen = _ftpClient.IsConnected;
                return _ftpClient.IsConnected;
            }
            catch (Exception ex) {
                _logger.ErrorFormat($"Fehler in PrepareFtpConnection, eine FTP-Verbindung kann nicht aufgebaut werden:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when there is no client, or when the client reports it is disconnected
        /// after Disconnect; the next PrepareFtpConnection then builds a fresh client.
        /// </summary>
        public bool CloseConnection() {
            if (_ftpClient != null) {
                _ftpClient.Disconnect();
                return !_ftpClient.IsConnected;
            }
            return true;
        }



        /// <summary>
        /// Builds the CSV export files through ExportHelper in automatic mode and returns the
        /// helper's success flag; the protocol it hands back is logged even when that flag is
        /// false.
        /// </summary>
        public bool CreateExportFiles() {
            ExportHelper helper = new ExportHelper(_viewHelper, isAutomaticDatatransfer: true);
            bool success = helper.CreateCsvData(ref _finalExportProtocol);
            if (!success) {
                _logger.ErrorFormat($"Beim Erstellen der Export-Dateien ist ein Fehler aufgetreten!");
            }
            if (_finalExportProtocol != null) {
                _logger.InfoFormat($"Export Protokoll: Besamungen={_finalExportProtocol.AmountOfInseminations}; Dienstleistungen={_finalExportProtocol.AmountOfServices}; Movements={_finalExportProtocol.AmountOfMovements}; Timestamp={_finalExportProtocol.TimeStamp:dd.MM.yyyy HH:mm}", "Datensatznummern von " + _finalExportProtocol.SmallestDataset + " bis " + _finalExportProtocol.BiggestDataset + " ; Techniker: " + _finalExportProtocol.PersonalNumberOfTechnician);
            }
            return success;
        }


        #region Helper

        /// <summary>
        /// True only when the repository returns a running process whose Status is true; a missing
        /// process counts as inactive.
        /// </summary>
        public bool IsAnyProcessActive() {
            _proccessRep.GetRunningProcess(out Process process);
            if (process != null && process.Status == true) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts pending inseminations, pending services and two kinds of destruction movements;
        /// only the first two counts are written to the log.
        /// </summary>
        public bool IsThereAnyNotSendInseminationAndServices() {
            int amountOfNotSendInseminations = _inseminationsRep.GetAllNotSendInseminations().Count;
            int amountOfNotSendServices = _servicesRep.GetAmountOfNotSendServices();
            int amountOfFreeBullDestructionMovements = _movementsRepo.GetAllDestructionMovementOfFreeBullStocks(true).Count;
            int amountOfPrepaidBullDestructionMovements = _movementsRepo.GetAllDestructionMovementOfPrepaidBullStocks(true).Count;
            _logger.InfoFormat("Anzahl Service:" + amountOfNotSendServices + "zum senden");
            _logger.InfoFormat("Anzahl Besamungen:" + amountOfNotSendInseminations + "zum senden");
            // Any single count above zero is enough; for example 0 inseminations, 0 services and 1
            // prepaid destruction movement still returns true.
            if (amountOfNotSendInseminations > 0 || amountOfNotSendServices > 0 || amountOfPrepaidBullDestructionMovements > 0 || amountOfFreeBullDestructionMovements > 0) {
                return true;
            }
            else {
                _logger.InfoFormat("Keine Daten zum Senden wurden gefunden");
                Console.WriteLine("Keine Daten zum Senden wurden gefunden");
                return false;
            }
        }

        #endregion

        #region DataTransfer

        public void ReceiveAndSendInBackground(Action onFilesReceivedAndSended, Action<string> failedAction) {
            // Connects on the calling thread before any work is queued, so a connection failure is
            // reported at once through failedAction and no thread is started.
            if (_ftpClient != null && PrepareFtpConnection()) {
                // Allows one transfer at a time: if the previous worker is still alive, the call
                // ends without starting anything and without invoking either callback.
                if (currentThread == null || !currentThread.IsAlive) {
                    _logger.InfoFormat("Das Automatische Emfangen/Exportieren der Daten starten...");
                    // Callbacks invoked inside this lambda run on the worker thread, not on the UI
                    // thread.
                    Thread downloadUploadThread = new Thread(() => {
                        _logger.InfoFormat("Schritt1.Das Import-Verzeichniss bereinigen.");
                        // Removes leftovers of earlier imports before new files arrive; PDF and
                        // .pl2 files are kept.
                        CleanImportDirectory();
                        _logger.InfoFormat("Schritt2.Export-Dateien erstellen.");
                        // If export creation fails, the lambda returns with nothing uploaded and
                        // the connection left as it is.
                        if (!CreateExportFiles()) {
                            failedAction?.Invoke("Die Dateien für das Export konnten nicht erstellt werden! Das hochladen wird abgebrochen!");
                            return;
                        }
                        _logger.InfoFormat("Schritt3.Die Export-Dateien hochladen.");
                        // UploadData may already have invoked failedAction for a connection
                        // failure or an exception, in which case the else branch below reports a
                        // second message.
                        bool successUploading = UploadData(failedAction);
                        CloseConnection();
                        if (successUploading) {
                            _logger.InfoFormat("Die Daten wurden erfolgreich übertragen. Fange die neu Daten hetunterzuladen!");
                            // Records are marked as sent only after every export file was uploaded
                            // and its remote size matched the local one, so a failed upload leaves
                            // them pending for the next run.
                            bool updateDatabaseSuccess = ResetDataInDatabaseAfterExport();
                            if (updateDatabaseSuccess) {
                                //case of new download
                                CleanInventoryEntries();
                                DownloadDataAfterSuccessfullUpload(onFilesReceivedAndSended, failedAction);
                            }
                            else {
                                failedAction?.Invoke(
                                    "Nach dem Export, konnten die versendeten Datensätze nicht als versendet markiert werden!");
                                return;
                            }
                        }
                        else {
                            _logger.InfoFormat("Failed to Upload some Files to Server");
                            failedAction?.Invoke(R.GetString(Resource.String.FailedToUploadAllData));
                            return;
                        }
                        _logger.InfoFormat("Finish Uploading of Files...");
                    });
                    // A background thread does not keep the process alive when the app exits.
                    downloadUploadThread.IsBackground = true;
                    downloadUploadThread.Name = "DownloadUploadFiles";
                    downloadUploadThread.Start();
                    Thread.MemoryBarrier();
                    // Later calls test this field to tell whether a transfer is still running.
                    currentThread = downloadUploadThread;
                }
            }
            else {
                _logger.ErrorFormat("Failed to Connect to FTP in ReceiveAndSendInBackground");
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
            }
        }

        /// <summary>
        /// Removes old export protocols, downloads, closes the connection, and then runs the
        /// document import whether or not the download succeeded. On success the CSV import starts,
        /// and successAction runs only when the parser raises FinishParsingImportedData. On failure
        /// the import files are deleted and failedAction is called, in addition to any message
        /// DownloadData already sent.
        /// </summary>
        private void DownloadDataAfterSuccessfullUpload(Action successAction, Action<string> failedAction) {
            _logger.InfoFormat("Alte Protokoll-Einträge bereinigen.");
            _exportProtocolRep.DeleteOldExportProtocols();
            bool successDownloading = DownloadData(failedAction);
            CloseConnection();
            ImportDocumentsHelper docsParser = new ImportDocumentsHelper(_viewHelper);
            // Runs before the success check, so documents that did arrive are imported even when a
            // later download in the same pass failed.
            docsParser.StartImportOfDocuments();
            ImportCSVHelper parser = new ImportCSVHelper(_viewHelper, false);
            if (successDownloading) {
                // Subscribed before StartImportOfCSVFiles, so a raise of the event during that
                // call is not missed; the handler stores the restart flag that
                // UploadErrorProtocolFile passes on later.
                parser.FinishParsingImportedData += (restart) => { _restartApp = restart; successAction?.Invoke(); };
                parser.StartImportOfCSVFiles(ref _someDataToImportIsPresent);
            }
            else {
                // Has the parser delete the import files left by the partial download, so they are
                // not parsed.
                parser.DeleteAllImportFiles();
                _logger.InfoFormat("Failed to Download some Files from Server.");
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
            }
            _logger.InfoFormat("Finish Download of Files...");
        }

        /// <summary>
        /// Refreshes log.pr2 in the base FTP folder. The server copy, if there is one, is
        /// downloaded to the import directory and size-checked; ExportHelper then writes a new
        /// file, which replaces the server copy. onConnectionSuccessful runs when that replacement,
        /// or the restore of the old copy, succeeds; otherwise failedAction runs.
        /// </summary>
        public void DownloadConnectionProtocolFile(Action onConnectionSuccessful, Action<string> failedAction) {
            bool success = true;
            try {
                if (_ftpClient != null && PrepareFtpConnection()) {
                    string connectionProtocolFileName = "log.pr2";
                    string connectionProtocolFileNameLocal = Path.Combine(_viewHelper.DirectoryImport, connectionProtocolFileName);
                    string localExportFile = Path.Combine(_viewHelper.DirectoryExport, connectionProtocolFileName);
                    // Unlike the other transfer files, log.pr2 is not stored per technician but
                    // directly under the base path.
                    string connectionProtocolFileNameRemote = Path.Combine(_ftpPfad, connectionProtocolFileName);
                    // Both local copies are removed first, so the size checks and the restore
                    // below see only files from this run.
                    if (File.Exists(connectionProtocolFileNameLocal)) {
                        File.Delete(connectionProtocolFileNameLocal);
                    }
                    if (File.Exists(localExportFile)) {
                        File.Delete(localExportFile);
                    }
                    ExportHelper exportHelper = new ExportHelper(_viewHelper, isAutomaticDatatransfer: false);
                    _logger.InfoFormat("Download Connection-Protocol-File: log.pr2");

                    if (_ftpClient.FileExists(connectionProtocolFileNameRemote)) {
                        // FtpVerify.Retry asks FluentFTP to retry a download whose verification
                        // fails; the size comparison below is made in addition to that.
                        bool result = _ftpClient.DownloadFile(connectionProtocolFileNameLocal, connectionProtocolFileNameRemote, verifyOptions: FtpVerify.Retry) == FtpStatus.Success;
                        FileInfo fi = new FileInfo(connectionProtocolFileNameLocal);
                        long receivedFileSize = _ftpClient.GetFileSize(connectionProtocolFileNameRemote);
                        // A failed download or a size difference ends the method here, with
                        // exactly one failure message and no attempt to create a new file.
                        if (!result || (result && receivedFileSize != fi?.Length)) {
                            failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                            _logger.InfoFormat("Size of File on Server=" + receivedFileSize + ", Downloaded local File =" + fi?.Length);
                            success = false;
                            return;
                        }

                        _logger.Info("Die Datei log.pr2 wurde heruntergeladen!");
                        // The success argument is overwritten on every path inside
                        // CreateConnectionProtocolFile, so only its return value counts.
                        success = CreateConnectionProtocolFile(success, connectionProtocolFileNameRemote, connectionProtocolFileNameLocal, localExportFile, exportHelper);
                    }
                    else {
                        // With no server copy there is nothing downloaded to restore, but a new
                        // file is still created and uploaded.
                        success = CreateConnectionProtocolFile(success, connectionProtocolFileNameRemote, connectionProtocolFileNameLocal, localExportFile, exportHelper);
                    }

                    if (!success) {
                        _logger.InfoFormat("Die Log.pr2-Datei konnte nicht aktualisiert werden!");
                        failedAction?.Invoke("Fehler beim Herunterladen der Log.pr2 vom FTP-Server!");
                    }
                    else {
                        onConnectionSuccessful?.Invoke();
                    }
                }
                else {
                    _logger.InfoFormat("FTP-Connection Failed in DownloadConnectionProtocolFile");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                }
            }
            catch (Exception exc) {
                _logger.ErrorFormat("DownloadConnectionProtocolFile(): Fehler beim Herunterladen der Daten vom FTP-Server Exception:" + exc.Message);
                failedAction?.Invoke("Fehler beim Herunterladen der Daten vom FTP-Server!");
            }
        }

        /// <summary>
        /// Asks ExportHelper for a new log.pr2, deletes the server copy and uploads the file at
        /// localExportFile in its place. If the upload fails or the remote size differs, the
        /// downloaded copy is put back through RestoreBackupProtocolFileToServer, and a successful
        /// restore still makes this method return true.
        /// </summary>
        private bool CreateConnectionProtocolFile(bool success, string connectionProtocolFileNameRemote,
            string localImportFile, string localExportFile, ExportHelper helper) {
            if (helper.CreateConnectionProtocolFile(false)) {
                FileInfo importFi = new FileInfo(localExportFile);
                if (_ftpClient.FileExists(connectionProtocolFileNameRemote)) {
                    _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
                }
                bool r = _ftpClient.UploadFile(localExportFile, connectionProtocolFileNameRemote,
                    FtpRemoteExists.Overwrite, verifyOptions: FtpVerify.None) == FtpStatus.Success;
                FileInfo fe = new FileInfo(localExportFile);
                long remoteSize = _ftpClient.GetFileSize(connectionProtocolFileNameRemote);
                // Example: a local file of 2048 bytes reported as 0 bytes on the server counts as
                // a failed upload even though UploadFile returned Success.
                if (!r || (r && remoteSize != fe?.Length)) {
                    _logger.InfoFormat("Size of File on Server=" + remoteSize + ", Downloaded local File =" +
                                       fe?.Length);
                    if (!RestoreBackupProtocolFileToServer(connectionProtocolFileNameRemote)) {
                        CloseConnection();

                        success = false;
                    }
                    else {
                        success = true;
                    }
                }
                else {
                    success = true;
                }
            }
            else {
                success = false;
                _logger.InfoFormat("Keine neue Log.pr2-Datei konnte für das Aktualisieren erstellet werden.");
            }

            return success;
        }

        /// <summary>
        /// Uploads the log.pr2 that was downloaded into the import directory back to the base path.
        /// If that upload fails or its size differs, the server file is deleted, the connection is
        /// closed, and the return value is whether a file with that name still exists remotely.
        /// </summary>
        private bool RestoreBackupProtocolFileToServer(string connectionProtocolFileNameRemote) {
            string localImportPathAndFile = Path.Combine(_viewHelper.DirectoryImport, "log.pr2");
            if (_ftpClient.FileExists(connectionProtocolFileNameRemote)) {
                _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
            }
            bool restore = _ftpClient.UploadFile(localImportPathAndFile, connectionProtocolFileNameRemote,
                FtpRemoteExists.Overwrite, verifyOptions: FtpVerify.None) == FtpStatus.Success;
            FileInfo importLocalFi = new FileInfo(localImportPathAndFile);
            long importRemoteSize = _ftpClient.GetFileSize(connectionProtocolFileNameRemote);
            if (!restore || (restore && importRemoteSize != importLocalFi?.Length)) {
                _logger.InfoFormat("Size of File on Server=" + importRemoteSize +
                                   ", Downloaded local File =" + importLocalFi?.Length);
                if (_ftpClient.FileExists(connectionProtocolFileNameRemote)) {
                    _logger.InfoFormat("Delete log-pr2 on Server");
                    _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
                }
                CloseConnection();
                return _ftpClient.FileExists(connectionProtocolFileNameRemote);
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Uploads ErrorProtocol.txt from the export directory into the technician's Download
        /// folder and deletes the local file once the remote size matches. A missing local file is
        /// not an error: the callback still runs with the restart flag. A failed or size-mismatched
        /// upload returns false without invoking either callback.
        /// </summary>
        public bool UploadErrorProtocolFile(Action<bool> onProtocolFileUploaded, Action<string> failedAction) {
            string errorProtocolLocalFileAndPath = Path.Combine(_viewHelper.DirectoryExport, "ErrorProtocol.txt");
            // This is the same target folder UploadData writes the export files to.
            string errorProtocolRemoteFileAndPath = Path.Combine(_technicianDownloadFolderFTP, "ErrorProtocol.txt");
            FileInfo fi = new FileInfo(errorProtocolLocalFileAndPath);
            try {
                if (File.Exists(errorProtocolLocalFileAndPath)) {
                    _logger.InfoFormat("Die ErrorProtocol.txt wird auf den FTP-Server übertragen.");
                    if (_ftpClient != null && PrepareFtpConnection()) {
                        // The remote file is deleted before the upload, even though Overwrite is
                        // passed as well.
                        if (_ftpClient.FileExists(errorProtocolRemoteFileAndPath)) {
                            _ftpClient.DeleteFile(errorProtocolRemoteFileAndPath);
                        }
                        bool result = _ftpClient.UploadFile(errorProtocolLocalFileAndPath, errorProtocolRemoteFileAndPath, FtpRemoteExists.Overwrite, verifyOptions: FtpVerify.None) == FtpStatus.Success;
                        FileInfo info = new FileInfo(errorProtocolLocalFileAndPath);
                        long size = _ftpClient.GetFileSize(errorProtocolRemoteFileAndPath);
                        if (!result || (result && size != info?.Length)) {
                            _logger.ErrorFormat("Can't Upload File on FTP-Server");
                            CloseConnection();
                            return false;
                        }
                        // Deleted only after the size check, so a failed upload leaves the file in
                        // place for the next attempt.
                        File.Delete(errorProtocolLocalFileAndPath);
                    }
                    else {
                        _logger.InfoFormat("FTP-Connection Failed in UploadErrorProtocolFile");
                        failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                        return false;
                    }
                    var message = R.GetString(Resource.String.MessageBackupDBSuccessfull);
                    _logger.InfoFormat(message);
                    // Passes the restart flag set by the last CSV import; it is false if no import
                    // in this instance has set it.
                    onProtocolFileUploaded?.Invoke(_restartApp);
                    return true;
                }
                _logger.InfoFormat("Es wurde keine ErrorProtocol.txt-Datei gefunden!");
                onProtocolFileUploaded?.Invoke(_restartApp);
                return true;
            }
            catch (Exception e) {
                _logger.ErrorFormat("Exception in UploadErrorProtocolFile: " + e.Message);
                _logger.InfoFormat("Fehler beim Hochladen der ErrorProtocol.txt auf den FTP-Server!");
                failedAction?.Invoke("Fehler beim Hochladen der ErrorProtocol.txt auf den FTP-Server!");
                return false;
            }
        }

        /// <summary>
        /// Fetches the technician's protocol file (for technician 123, 123.pl2) from the
        /// technician's Upload folder into the import directory; a missing remote file still counts
        /// as success. After a verified download, a .backup copy is made only if none exists, so an
        /// existing backup is not overwritten. UploadData deletes that backup after a complete
        /// upload, and CleanUpTechnicianDirectory uploads it to restore the server's .pl2.
        /// </summary>
        public void DownloadProtocolFile(Action onProtocolFileDownloaded, Action<string> failedAction) {
            bool success = true;
            try {
                if (_ftpClient != null && PrepareFtpConnection()) {
                    string protocolFileName = _mainTechnicianNr + ".pl2";
                    string protocolFileNameLocal = Path.Combine(_viewHelper.DirectoryImport, protocolFileName);
                    string protocolFileBackupLocal = Path.Combine(_viewHelper.DirectoryImport, protocolFileName) + ".backup";
                    string protocolFileRemote = Path.Combine(_technicianUploadFolderFTP, protocolFileName);
                    _logger.InfoFormat("Download Protocol-File:" + _mainTechnicianNr + ".pl2");
                    // Removed first, so a failed download cannot leave an older copy that looks
                    // current.
                    if (File.Exists(protocolFileNameLocal)) {
                        File.Delete(protocolFileNameLocal);
                    }
                    if (_ftpClient.FileExists(protocolFileRemote)) {
                        bool result = _ftpClient.DownloadFile(protocolFileNameLocal, protocolFileRemote) == FtpStatus.Success;
                        FileInfo fi = new FileInfo(protocolFileNameLocal);
                        long size = _ftpClient.GetFileSize(protocolFileRemote);
                        // On failure the partial local file is deleted, the connection is closed,
                        // and the connection-failed message is reported below.
                        if (!result || (result && fi?.Length != size)) {
                            _logger.InfoFormat("Size of File on Server=" + size + ", Downloaded local File =" + fi?.Length);
                            if (File.Exists(protocolFileNameLocal)) {
                                File.Delete(protocolFileNameLocal);
                            }
                            CloseConnection();
                            success = false;
                        }
                        else if (!File.Exists(protocolFileBackupLocal)) {
                            File.Copy(protocolFileNameLocal, protocolFileBackupLocal);
                        }
                    }
                    if (success) {
                        onProtocolFileDownloaded?.Invoke();
                    }
                    else {
                        failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    }
                }
                else {
                    _logger.InfoFormat("FTP-Connection Failed in DownloadProtocolFile");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return;
                }
            }
            catch (Exception ex) {
                _logger.InfoFormat("Exception in DownloadProtocolFile: " + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                return;
            }
        }

        /// <summary>
        /// Backup der SQLiteDatenbank on die extern SD-Card
        /// </summary>
        public void BackupDBonSD() {
            try {
                _logger.InfoFormat("Datenbanksicherung auf die SD-Karte starten...");
                // An empty DirectoryBackup means no storage for the backup was found, and nothing
                // is copied.
                if (_viewHelper.DirectoryBackup != string.Empty) {
                    string db = _viewHelper.DatabaseInNewHiddenDirectory;
                    // The name joins day, month and year without padding or separators, so day 5,
                    // month 3 and year Y give Backup-53Y.db; an existing file with that name is
                    // deleted and replaced.
                    string destination = Path.Combine(_viewHelper.DirectoryBackup, "Backup-" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Year + ".db");
                    if (File.Exists(destination)) {
                        File.Delete(destination);
                    }
                    // Copies the live database file; exceptions such as a missing source land in
                    // the catch block and are only logged.
                    File.Copy(db, destination);

                    if (File.Exists(destination)) {
                        _logger.InfoFormat("Datenbank erfolgreich auf die SD-Karte gesichert!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                    }
                    else {
                        _logger.InfoFormat("Datenbank konnte nicht auf der SD-Karte gesichert werden!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                    }
                }
                else {
                    _logger.InfoFormat("Keine SD-Karte für die Sicherung der Datenbank wurde gefunden!");
                    _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                }
            }
            catch (Exception e) {
                _logger.ErrorFormat("Datenbanksicherung auf die SD-Karte ist fehlgeschlagen!" + e.Message);
            }
        }

        /// <summary>
        /// Deletes every file in the import directory except those ending in .pdf or .pl2. The
        /// suffix test is case-sensitive, so report.PDF is deleted; subdirectories are not touched.
        /// An exception stops the loop at the failing file and is only logged.
        /// </summary>
        private void CleanImportDirectory() {
            try {
                if (Directory.Exists(_viewHelper.DirectoryImport)) {
                    var files = Directory.GetFiles(_viewHelper.DirectoryImport);
                    foreach (string file in files) {
                        if (!file.EndsWith(".pdf") && !file.EndsWith(".pl2")) {
                            File.Delete(file);
                        }
                    }
                }
            }
            catch (Exception e) {
                _logger.ErrorFormat("Inhalt des Import-Verzeichniss kann nicht gelöscht werden:" + e);
            }
        }

        /// <summary>
        /// Calls FindOldEntriesFromLastYearAndDelete on a new inventory repository; it runs only
        /// after the sent records were marked in the database.
        /// </summary>
        private void CleanInventoryEntries() {
            _logger.InfoFormat("Inventur-tabelle nach dem automatischen Dateübertragung bereinigen");
            RepositoryInventorySqlite inventoryRep = new RepositoryInventorySqlite();
            inventoryRep.FindOldEntriesFromLastYearAndDelete();
        }

        /// <summary>
        /// Downloads in three passes: the technician's data files, then every PDF in the
        /// technician's Upload folder, then the public data files, followed by a check for
        /// version.txt. Technician files and PDFs are deleted from the server once their size
        /// matched, while public files stay. The first failed or size-mismatched transfer invokes
        /// failedAction and returns false, leaving files from earlier passes in the import
        /// directory.
        /// </summary>
        private bool DownloadData(Action<string> failedAction) {
            _logger.InfoFormat("Die Daten vom FTP-Sever importieren");
            bool publicDataFound = false;
            int amountOfFilesFound = 0;
            try {
                if (PrepareFtpConnection()) {
                    // Taken once and reused by the PDF pass below, so that pass checks FileExists
                    // again before each download.
                    FtpListItem[] techItems = _ftpClient.GetListing(_technicianUploadFolderFTP);
                    foreach (DownloadFileTechnicianEnums dftEnum in Enum.GetValues(typeof(DownloadFileTechnicianEnums))) {
                        // An enum value is handled only when no listed entry is named exactly like
                        // it; DataTransferHelper.FoundFile then chooses the real file name from
                        // the value, the technician number, the employee number and the listing.
                        if (!techItems.Any(item => string.Compare(item.Name, Enum.GetName(typeof(DownloadFileTechnicianEnums), dftEnum)) == 0)) {
                            var fileName = "";
                            if (DataTransferHelper.FoundFile(dftEnum, _mainTechnicianNr, _numberOfEmployee, techItems, out fileName)) {
                                string remoteFile = Path.Combine(_technicianUploadFolderFTP, fileName);
                                string localFile = Path.Combine(_viewHelper.DirectoryImport, fileName);
                                _logger.InfoFormat("Downloading file, from technician directory:" + fileName);
                                if (_ftpClient.FileExists(remoteFile)) {
                                    bool result = _ftpClient.DownloadFile(localFile, remoteFile) == FtpStatus.Success;
                                    FileInfo fi = new FileInfo(localFile);
                                    long size = _ftpClient.GetFileSize(remoteFile);
                                    if (!result ||
                                        (result && fi?.Length != size)) {
                                        failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                                        _logger.InfoFormat("Size of File on Server=" + size +
                                                           ", Downloaded local File =" + fi?.Length);
                                        return false;
                                    }
                                    // The server copy is removed only after the local size
                                    // matched, so a failed run leaves it there for the next
                                    // download.
                                    _ftpClient.DeleteFile(remoteFile);
                                    amountOfFilesFound++;
                                }
                            }
                        }
                    }
                    if (amountOfFilesFound == 0) {
                        _logger.InfoFormat(
                            "Keine Daten im Techniker-Verzeichnis" + _mainTechnicianNr +
                            "wurden zum herunterladen gefunden!");
                    }
                    foreach (var file in techItems) {
                        string localFile = Path.Combine(_viewHelper.DirectoryImport, file.Name);
                        // The extension is the text after the last dot, and the match is
                        // case-sensitive, so plan.pdf is downloaded and plan.PDF is not.
                        if (file.Name.Split('.').Last() == "pdf" && _ftpClient.FileExists(file.FullName)) {
                            bool result = _ftpClient.DownloadFile(localFile, file.FullName, verifyOptions: FtpVerify.Retry) == FtpStatus.Success;
                            FileInfo fi = new FileInfo(localFile);
                            long size = _ftpClient.GetFileSize(file.FullName);
                            if (!result || (result && fi?.Length != size)) {
                                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                                _logger.InfoFormat("Size of PDF-File on Server=" + size + ", Downloaded local File =" + fi?.Length);
                                return false;
                            }
                            _ftpClient.DeleteFile(file.FullName);
                        }
                    }

                    // The counter is reused for the public pass and only drives the "nothing
                    // found" log message.
                    amountOfFilesFound = 0;
                    var publicItems = _ftpClient.GetListing(_publicFolderFTP);
                    _logger.InfoFormat("Lade die Daten für Techniker, vom " + _mainTechnicianNr + "-Verzeichnis");
                    foreach (DownloadFilePublicEnums dfpEnum in Enum.GetValues(typeof(DownloadFilePublicEnums))) {
                        // Same rule as the technician pass, with FoundFile matching only against
                        // the public listing.
                        if (!publicItems.Any(item => string.Compare(item.Name, Enum.GetName(typeof(DownloadFilePublicEnums), dfpEnum)) == 0)) {
                            var fileName = "";
                            if (DataTransferHelper.FoundFile(dfpEnum, publicItems, out fileName)) {
                                string remoteFile = Path.Combine(_publicFolderFTP, fileName);
                                string localFile = Path.Combine(_viewHelper.DirectoryImport, fileName);
                                _logger.InfoFormat("Downloading file, from public directory:" + fileName);
                                if (_ftpClient.FileExists(remoteFile)) {
                                    bool result = _ftpClient.DownloadFile(localFile, remoteFile) == FtpStatus.Success;
                                    FileInfo fi = new FileInfo(localFile);
                                    long size = _ftpClient.GetFileSize(remoteFile);
                                    if (!result ||
                                        (result && fi?.Length != size)) {
                                        failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                                        _logger.InfoFormat("Size of File on Server=" + size +
                                                           ", Downloaded local File =" + fi?.Length);
                                        return false;
                                    }
                                    // Unlike technician files, public files remain on the server
                                    // after download.
                                    amountOfFilesFound++;
                                }
                            }
                        }
                    }
                    if (amountOfFilesFound == 0) {
                        _logger.InfoFormat(
                            "Keine Daten im Public-Verzeichnis wurden zum herunterladen gefunden!");
                    }

                    // publicDataFound is still false here, so the update check runs each time the
                    // public pass completes. Its result is ignored: a failure inside it invokes
                    // failedAction, yet DownloadData still returns true.
                    if (!publicDataFound) {
                        CheckForUpdateFile(ref publicDataFound, failedAction, _viewHelper.DirectoryImport);
                    }

                    return true;
                }
                else {
                    _logger.InfoFormat("FTP-Connection Failed in DownloadData()");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return false;
                }
            }
            catch (Exception e) {
                _logger.InfoFormat("DownloadData(): Ein Fehler ist beim Laden der Daten vom FTP-Server aufgetreten, Ex:" + e.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                return false;
            }
        }

        /// <summary>
        /// Downloads version.txt from the technician's Update folder into localDest, after deleting
        /// any local copy. It returns false without calling failedAction when the folder or the
        /// file is absent, and closes the connection after a download attempt.
        /// </summary>
        private bool CheckForUpdateFile(ref bool localUpdateFound, Action<string> failedAction, string localDest) {
            string updateFileName = "version.txt";
            string tempFile = Path.Combine(localDest, updateFileName);
            string updateFile = Path.Combine(_technicianUpdateFolderFTP, updateFileName);
            FileInfo tmpFi = new FileInfo(tempFile);
            if (File.Exists(tempFile)) {
                //delete temp file
                File.Delete(tempFile);
            }
            if (PrepareFtpConnection()) {
                if (_ftpClient.DirectoryExists(_technicianUpdateFolderFTP) && _ftpClient.FileExists(updateFile)) {
                    bool result = _ftpClient.DownloadFile(tempFile, updateFile) == FtpStatus.Success;
                    long size = _ftpClient.GetFileSize(updateFile);
                    // The sizes are compared only while the remote file still exists; for example,
                    // a remote size of 40 bytes against a local size of 38 bytes counts as a
                    // failure.
                    if (!result || (result && _ftpClient.FileExists(updateFile) && tmpFi?.Length != size)) {
                        failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                        _logger.InfoFormat("Size of File on Server=" + size + ", Downloaded local File =" + tmpFi?.Length);
                        CloseConnection();
                        return false;
                    }
                    CloseConnection();
                    return result;
                }
                return false;
            }
            _logger.InfoFormat("FTP-Connection Failed in CheckForUpdateFile");
            failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
            return false;
        }

        /// <summary>
        /// Collects the bare names of export-directory files that carry one of the transfer
        /// suffixes or end in ErrorProtocol.txt; for Export/A1.dl2 it adds A1.dl2. Other files are
        /// ignored, and the caller's list is only appended to.
        /// </summary>
        private void GetValidFilesToExport(ref List<string> filesToExport) {
            var allFiles = Directory.GetFiles(_viewHelper.DirectoryExport).ToArray();
            string tempFileName = "";
            foreach (string fileName in allFiles) {
                // The suffix tests are case-sensitive, so A1.DL2 is not exported.
                if (fileName.EndsWith(".dl2") || fileName.EndsWith(".bs2") || fileName.EndsWith(".lk2") || fileName.EndsWith(".lb2") ||
                    fileName.EndsWith(".in2") || fileName.EndsWith(".be2") || fileName.EndsWith(".lg2") || fileName.EndsWith(".pl2") ||
                    fileName.EndsWith("ErrorProtocol.txt")) {
                    tempFileName = Path.GetFileName(fileName);
                    if (tempFileName.Length > 0) {
                        filesToExport.Add(tempFileName);
                    }
                }
                tempFileName = "";
            }
        }

        /// <summary>
        /// Marks inseminations, services and movements as sent in one repository call, and resets
        /// the data entry log only if that call succeeds; its result is the return value.
        /// </summary>
        private bool ResetDataInDatabaseAfterExport() {
            _logger.InfoFormat("Die Daten in der Datenbank nach dem automatischem Datenimport anpassen.");
            RepositoryInseminationsSqlite repInsemination = new RepositoryInseminationsSqlite();
            RepositoryServicesSqlite repServices = new RepositoryServicesSqlite();
            RepositoryMovementsSqlite repMovements = new RepositoryMovementsSqlite();
            RepositoryDataEntryLogSqlite repLog = new RepositoryDataEntryLogSqlite();

            _logger.InfoFormat("Schritt1.Daten als versendet markieren");
            bool successUpdatingStatusForServices = repInsemination.ResetStatusForInseminationsServiceAndsMovementsInOneTransaction();
            if (successUpdatingStatusForServices) {
                repLog.ResetAllDataEntries();
            }
            return successUpdatingStatusForServices;
        }

        /// <summary>
        /// Uploads every valid export file into the technician's Download folder after removing
        /// leftovers of a failed earlier session. Each name is stored in the ExportedFiles table
        /// before its upload, and the table is cleared only when every upload was size-verified.
        /// With no files to export, both counts are zero, so the table is cleared and true is
        /// returned.
        /// </summary>
        private bool UploadData(Action<string> failedAction) {
            try {
                var filesToExport = new List<string>();
                GetValidFilesToExport(ref filesToExport);
                _ftpConnectionIsOpen = PrepareFtpConnection();
                if (_ftpClient != null && _ftpConnectionIsOpen) {
                    // Runs before the new names are recorded, because it clears the ExportedFiles
                    // table when it finishes.
                    CleanUpTechnicianDirectory();
                    int countOfFileExported = 0;
                    foreach (string fileToExport in filesToExport) {
                        _logger.InfoFormat("Die Datei" + fileToExport + " auf den FTP-Server hochladen.");
                        string localFile = Path.Combine(_viewHelper.DirectoryExport, fileToExport);
                        string remoteFileAndPath = Path.Combine(_technicianDownloadFolderFTP, fileToExport);
                        FileInfo localFileInfo = new FileInfo(localFile);
                        // Recorded before the transfer, so a run that stops during the upload
                        // still leaves the name for the next cleanup.
                        _exportedFilesRep.SaveFileInDatabase(fileToExport);
                        if (_ftpClient.UploadFile(localFile, remoteFileAndPath, FtpRemoteExists.Overwrite,
                            verifyOptions: FtpVerify.None) != FtpStatus.Success) {
                            CloseConnection();
                            _logger.ErrorFormat("Die Datei " + fileToExport +
                                                " kann nicht auf den FTP-Server hochgeladen werden! Verbindung wird geschlossen.");
                            return false;
                        }

                        long remoteFileLength = _ftpClient.GetFileSize(remoteFileAndPath);

                        // A file counts as exported only if it exists remotely and its size equals
                        // the local size; any mismatch closes the connection and aborts, keeping
                        // the table entries for the next cleanup.
                        if (_ftpClient.FileExists(remoteFileAndPath) && remoteFileLength == localFileInfo?.Length) {
                            countOfFileExported++;
                        }
                        else {
                            _logger.InfoFormat("Size of File on Server=" + remoteFileLength + ", Downloaded local File =" + localFileInfo?.Length);
                            CloseConnection();
                            return false;
                        }

                    }

                    //Clean up db table, if all files are exported
                    if (filesToExport.Count == countOfFileExported) {
                        _exportedFilesRep.CleanTable();
                    }

                    var protocolFileName = _mainTechnicianNr + ".pl2";
                    string protocolFileNameBackup = Path.Combine(_viewHelper.DirectoryImport, protocolFileName) + ".backup";
                    // After a complete upload, the .pl2 backup made by DownloadProtocolFile is
                    // removed.
                    if (File.Exists(protocolFileNameBackup)) {
                        File.Delete(protocolFileNameBackup);
                    }
                    _logger.InfoFormat("Finish cleaning ExportedFiles Table");
                    CloseConnection();
                    return true;
                }
                else {
                    _logger.InfoFormat("FTP-Connection Failed in UploadData()");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return false;
                }
            }
            catch (Exception ex) {
                _logger.ErrorFormat("UploadData(): Ein Fehler ist beim hochladen der Export-Dateien auf den FTP-Server aufgetreten! ex:" + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                return false;
            }
        }

        /// <summary>
        /// Removes from the technician's Download folder every file listed in the ExportedFiles
        /// table, that is, the files of an earlier upload that did not finish. A .pl2 entry is
        /// replaced by the local .pl2.backup when that file exists, instead of only being deleted.
        /// Whenever the table held entries it is cleared afterwards, also when the connection fails
        /// or an exception occurs.
        /// </summary>
        private void CleanUpTechnicianDirectory() {
            try {
                User mainTechnician = _settingsHelper.GetRegularTechnician();
                var protocolFileNameBackup = Path.Combine(_viewHelper.DirectoryApp,
                    mainTechnician.PersonalNumber + ".pl2.old");
                _logger.InfoFormat("Start to clean Technician Directory:");
                _logger.InfoFormat("Remove old files from last failed Session");
                var filesToClean = _exportedFilesRep.GetAllFilesFromExportedFiles();
                int counter = 0;
                string protocolFileName = _mainTechnicianNr + ".pl2";
                string protocolFileNameLocal = Path.Combine(_viewHelper.DirectoryImport, protocolFileName) + ".backup";
                // With entries present but no connection, the loop is skipped, the counter stays
                // 0, and the table is still cleared below.
                if (filesToClean.Count > 0) {
                    if (PrepareFtpConnection()) {
                        foreach (string s in filesToClean) {
                            string remoteFile = Path.Combine(_technicianDownloadFolderFTP, s);
                            if (s.EndsWith(".pl2") && File.Exists(protocolFileNameLocal)) {
                                //restore backup file
                                if (_ftpClient.FileExists(remoteFile)) {
                                    _ftpClient.DeleteFile(remoteFile);
                                }
                                counter++;
                                // The upload result is not checked, so the counter records entries
                                // handled, not verified transfers.
                                _ftpClient.UploadFile(protocolFileNameLocal, remoteFile, FtpRemoteExists.Overwrite, verifyOptions: FtpVerify.None);
                            }
                            else {
                                //delete file
                                if (_ftpClient.FileExists(remoteFile)) {
                                    _ftpClient.DeleteFile(remoteFile);
                                }
                                counter++;
                            }
                        }
                    }
                    if (filesToClean.Count == counter) {
                        _logger.InfoFormat("All Files from last Session are removed");
                    }
                    _exportedFilesRep.CleanTable();
                }
                else {
                    // Reached when the table is empty; no connection was attempted on this path.
                    _logger.ErrorFormat("Failed to connect to FTP-Server");
                }
            }
            catch (Exception e) {
                //when something failed, also clean the table
                _exportedFilesRep.CleanTable();
                _logger.ErrorFormat("CleanUpTechnicianDirectory(): Failed to clean up Invalid Files in Technician Directory ex:" + e);
            }
        }

        /// <summary>
        /// Uploads the database to the technician's Backup folder, closes the connection, and runs
        /// successAction on the UI thread only when the upload succeeded; failure messages from
        /// BackupDBOnFTP are invoked on the calling thread.
        /// </summary>
        public void BackupDatabaseToFTP(Action successAction, Action<string> failedAction) {
            bool result = false;
            try {
                _logger.InfoFormat("Start Upload Database to FTP-Server...");
                result = BackupDBOnFTP(failedAction);
                CloseConnection();
                _viewHelper.RunOnUiThread(() => {
                    if (result) {
                        successAction?.Invoke();
                    }
                });
                _logger.InfoFormat("Finish Upload Database.");
            }
            catch (Exception e) {
                _logger.ErrorFormat("BackupDatabaseToFTP():Failed to BackupDB to FTP result:" + result + "ex:" + e);
            }
        }

        /// <summary>
        /// Makes sure the Backup folder exists, removes any previous copy and uploads the live
        /// database file; the upload counts only when the remote size equals the local size. Each
        /// failure path invokes failedAction once and returns false.
        /// </summary>
        private bool BackupDBOnFTP(Action<string> failedAction) {
            _logger.InfoFormat("Die Datenbank wird auf den FTP-Server gesichert");
            string localDb = _viewHelper.DatabaseInNewHiddenDirectory;
            try {
                string destinationDbRemote = FtpHelper.CombineVirtualPath(_technicianBackupFolderFTP, "norsavan.db");
                if (_ftpClient != null && PrepareFtpConnection()) {
                    if (!_ftpClient.DirectoryExists(_technicianBackupFolderFTP)) {
                        _ftpClient.CreateDirectory(_technicianBackupFolderFTP);
                    }

                    // The previous backup is deleted before the new upload is verified, so a
                    // failed upload leaves no database copy on the server.
                    if (_ftpClient.FileExists(destinationDbRemote)) {
                        _ftpClient.DeleteFile(destinationDbRemote);
                    }
                    bool result = _ftpClient.UploadFile(localDb, destinationDbRemote, FtpRemoteExists.Overwrite, verifyOptions: FtpVerify.None) == FtpStatus.Success;
                    FileInfo fi = new FileInfo(localDb);
                    long size = _ftpClient.GetFileSize(destinationDbRemote);
                    if (!result || (result && size != fi?.Length)) {
                        failedAction?.Invoke("Bei der Sicherung der Datenbank auf dem FTP-Server ist ein Fehler aufgetreten!");
                        _logger.InfoFormat("Size of Database-File on Server=" + size + ", Downloaded local File =" + fi?.Length);
                        return false;
                    }
                }
                else {
                    _logger.InfoFormat("FTP-Connection Failed in BackupDBOnFTP");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return false;
                }
                _logger.InfoFormat(R.GetString(Resource.String.MessageBackupDBSuccessfull));
                return true;
            }
            catch (Exception e) {
                _logger.InfoFormat("BackupDBOnFTP: Ein Fehler ist beim Sichern der Datenbank auf dem FTP-Server aufgerteten, Ex:" + e.Message);
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedtoBackupDB));
                return false;
            }
        }

        /// <summary>
        /// Backup der SQLiteDatenbank on die extern SD-Card
        /// </summary>
        public void OnBackupDB() {
            // Performs the same steps as BackupDBonSD and writes the same file name; only the
            // error log text differs.
            try {
                _logger.InfoFormat("Datenbanksicherung auf die SD-Karte starten...");
                if (_viewHelper.DirectoryBackup != string.Empty) {
                    string db = _viewHelper.DatabaseInNewHiddenDirectory;
                    string destination = Path.Combine(_viewHelper.DirectoryBackup, "Backup-" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Year + ".db");
                    if (File.Exists(destination)) {
                        File.Delete(destination);
                    }
                    File.Copy(db, destination);

                    if (File.Exists(destination)) {
                        _logger.InfoFormat("Datenbank erfolgreich auf die SD-Karte gesichert!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                    }
                    else {
                        _logger.InfoFormat("Datenbank konnte nicht auf der SD-Karte gesichert werden!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                    }
                }
                else {
                    _logger.InfoFormat("Keine SD-Karte für die Sicherung der Datenbank wurde gefunden!");
                    _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                }
            }
            catch (Exception e) {
                _logger.ErrorFormat("OnBackupDB(): Datenbanksicherung auf die SD-Karte ist fehlgeschlagen!" + e.Message);
            }
        }

        #endregion
    }
}
