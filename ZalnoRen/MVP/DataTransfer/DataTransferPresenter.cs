/*
 * Moves field data between the device and an FTP server, and backs up the database and export
 * files to the SD card. Each FTP operation (send, receive, send-and-receive, resend, database
 * backup, support upload, app update) runs on a worker thread guarded by currentThread and is a
 * chain of callbacks: refresh the shared log.pr2 file, fetch the technician's .pl2 protocol, write
 * and upload CSV export files, mark records as sent, then download and import new files. One
 * FtpClient is shared and reopened on demand by PrepareFtpConnection, because most steps
 * disconnect when they finish. The FTP folder paths are built by GetRequiredDirectories once the
 * first connection check has run. No operation starts through CheckConnection until
 * NetworkStatusChanged has reported a Wi-Fi or mobile connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Export;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV;
using ZalnoRen.MVP.ExportProtocolOverview;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using FluentFTP;

namespace ZalnoRen.MVP.DataTransfer
{
    /// <summary>
    /// Implements both the data-transfer presenter contract and the general presenter contract.
    /// Nothing runs until the view raises MyViewCreated, which calls InitializeView and starts the
    /// first FTP connection check.
    /// </summary>
    public class DataTransferPresenter : IDataTransferPresenter, IPresenter
    {
        /// <summary>
        /// Set to true only when version.txt is found in the technician's own Update folder.
        /// LoadNewApk then downloads the installation file from that folder instead of the public
        /// one. Nothing in this class sets it back to false.
        /// </summary>
        private bool _localUpdateFound;
        /// <summary>
        /// These folder names are combined under _ftpPfad by GetRequiredDirectories. Data the
        /// device sends goes to the technician's "Download" folder, and data the device receives
        /// comes from the technician's "Upload" folder.
        /// </summary>
        private const string FOLDER_NAME_BACKUP = "Backup";
        private const string FOLDER_NAME_DOWNLOAD = "Download";
        private const string FOLDER_NAME_PUBLIC = "public";
        private const string FOLDER_NAME_UPLOAD = "Upload";
        private const string FOLDER_NAME_UPDATE = "Update";

        public bool AdvancedMode
        {
            get => _advancedMode;
            set => _advancedMode = value;
        }

        /// <summary>
        /// All remote folder paths start empty and are filled only by GetRequiredDirectories. A
        /// transfer that runs before that call would use these empty paths.
        /// </summary>
        private string _technicianDownloadFolderFTP = "";
        private string _technicianUploadFolderFTP = "";
        private string _technicianBackupFolderFTP = "";
        private string _technicianUpdateFolderFTP = "";
        private string _technicianMainFolderFTP = "";
        private string _publicFolderFTP = "";
        private string _publicUpdateFolderFTP = "";
        private ILog _logger = LogManager.GetLogger("DataTransfer");

        /// <summary>
        /// Both values default to the construction time. OnResendData replaces them with whole-day
        /// bounds, and ExecuteUploadFilesToResend passes them to ExportHelper.
        /// </summary>
        private DateTime _dateTimeMax = DateTime.Now;
        private DateTime _dateTimeMin = DateTime.Now;
        private SettingsHelper _settingsHelper = new SettingsHelper();

        /// <summary>
        /// Filled through out parameters by DataTransferHelper.ParseSettings from the "FTP"
        /// settings group, each time PrepareFtpConnection has to build a new client.
        /// </summary>
        private string _ftpHostname;
        private string _ftpPassword;
        private string _ftpPfad;
        private string _ftpUserName;
        /// <summary>
        /// Holds the last connection state seen by PrepareFtpConnection. It is cleared after a
        /// successful CloseConnection in the execute methods.
        /// </summary>
        private bool _ftpConnectionIsOpen = false;

        /// <summary>
        /// Stays null until PrepareFtpConnection has parsed the settings and built a client.
        /// Several entry points refuse to start while it is null, so the first client normally
        /// comes from ProveFtpConnection.
        /// </summary>
        private FtpClient _ftpClient = null;
        private IDataTransferView _dataTransferView;
        private NetworkState _networkState;
        /// <summary>
        /// The most recently started worker thread. The guarded operations start a new worker only
        /// when this is null or no longer alive, so at most one of them runs at a time. A request
        /// made while a worker is alive is dropped without any message.
        /// </summary>
        private Thread currentThread;
        private IViewHelper _viewHelper;

        private bool _advancedMode;
        private ExportedFilesRepository _exportedFilesRep = new ExportedFilesRepository();
        /// <summary>
        /// Written only by NetworkStatusChanged and starts as false. CheckConnection runs an
        /// operation only while it is true.
        /// </summary>
        private bool _networkConnectionAvailable;
        /// <summary>
        /// Set by the FinishParsingImportedData callbacks of the CSV import. It decides whether the
        /// success message is shown and whether the user is asked to restart the app.
        /// </summary>
        private bool _restartApp;
        private bool _viewNotActive;
        /// <summary>
        /// Passed by ref to every StartImportOfCSVFiles call, so the import helper can update it.
        /// </summary>
        private bool _someDataToImportIsPresent;
        private RepositoryExportProtocolSqlite _exportProtocolRep = new RepositoryExportProtocolSqlite();
        /// <summary>
        /// Filled through ref by ExportHelper.CreateCsvData and read by the export-complete
        /// dialogs. It stays null until a CSV export has run, so those dialogs must come after one.
        /// </summary>
        private ExportProtocol _exportProtocol;
        private List<string> _exportedFiles;
        private string _mainTechnicianNr;
        private string _numberOfEmployee;
        private RepositoryExportTablesSqlite _exportTablesRep = new RepositoryExportTablesSqlite();
        private RepositoryInseminationsSqlite _inseminationsRep = new RepositoryInseminationsSqlite();
        private RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();
        private RepositoryServicesSqlite _servicesRep = new RepositoryServicesSqlite();
        private RepositorySettingsSqlite _settingRep = new RepositorySettingsSqlite();
        private RepositoryProcessSqlite _proccessRep = new RepositoryProcessSqlite();


        #region Constructors

        /// <summary>
        /// Keeps the view and view helper. Subscribing InitializeView to MyViewCreated puts all
        /// setup after view creation rather than in the constructor.
        /// </summary>
        public DataTransferPresenter(IDataTransferView view, IViewHelper viewManager)
        {
            _dataTransferView = view;
            _viewHelper = viewManager;
            _dataTransferView.MyViewCreated += InitializeView;
        }

        #endregion

        #region private methods

        /// <summary>
        /// ProveFtpConnection returns at once and finishes on a worker thread, so the checks below
        /// run before the connection result is known. The functions are enabled first, because
        /// IsAnyProcessActive can then disable them again when a process is running.
        /// </summary>
        private void SetDefaultValues()
        {
            ProveFtpConnection();
            var role = _settingsHelper.GetRoleForCurrentUserSession();
            _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, true);

            if (role != UserRole.TECHNICIAN)
            {
                _dataTransferView.RemoveFunctionsWithSD(true);
            }

            if (IsAnyProcessActive())
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderAttention), R.GetString(Resource.String.MessageDataTransferNotPossibleProcessIsRunning));
            }

            IsSdCardPresent();
        }

        /// <summary>
        /// The worker thread connects, then hands back to the UI thread to stop the progress bar
        /// and warn on failure. GetRequiredDirectories runs on success and on failure alike, so
        /// folder paths are still built whenever the FTP settings could be parsed.
        /// </summary>
        private void ProveFtpConnection()
        {
            _viewHelper.ProgressBarStart("FTP-Verbindung wird geprüft...");
            Thread thread = new Thread(() =>
            {
                bool connectionValid = PrepareFtpConnection();

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    if (!connectionValid)
                    {
                        // The confirmation callback does nothing; the dialog only informs the
                        // user.
                        _viewHelper.ShowConfirmationDialog("Warnung", R.GetString(Resource.String.ErrorMessageFailedConnectToFTP), () => { return; });
                        _dataTransferView.Status = R.GetString(Resource.String.FieldFTPConnectionStatusFailed);
                    }

                    GetRequiredDirectories();
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Returning from the export protocol overview creates a new view instance. The handler is
        /// subscribed again so InitializeView reattaches this presenter to that instance and
        /// repeats the default setup.
        /// </summary>
        private void ExportProtocolOverviewPresenter_ReturnToDataTransfer()
        {
            _dataTransferView = (IDataTransferView)_viewHelper.SwitchView(ViewDefinitions.DataTransfer, false);
            _dataTransferView.MyViewCreated += InitializeView;
        }

        /// <summary>
        /// Builds every remote path from the settings path and the regular technician's personal
        /// number. For example, _ftpPfad "/data" and number "123" give "/data/123/Backup",
        /// "/data/123/Upload" and "/data/public/Update". A null path or null personal number makes
        /// Path.Combine throw; the exception is logged and all folder fields keep their previous
        /// values.
        /// </summary>
        private void GetRequiredDirectories()
        {
            try
            {
                _numberOfEmployee = _settingsHelper.GetCurrentNumberOfEmployee();
                _mainTechnicianNr = _settingsHelper.GetRegularTechnician()?.PersonalNumber;
                _technicianMainFolderFTP = Path.Combine(_ftpPfad, _mainTechnicianNr);
                _technicianBackupFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_BACKUP);
                _technicianDownloadFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_DOWNLOAD);
                _technicianUploadFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_UPLOAD);
                _technicianUpdateFolderFTP = Path.Combine(_technicianMainFolderFTP, FOLDER_NAME_UPDATE);
                _publicFolderFTP = Path.Combine(_ftpPfad, FOLDER_NAME_PUBLIC);
                _publicUpdateFolderFTP = Path.Combine(_publicFolderFTP, FOLDER_NAME_UPDATE);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Fehler in der DataTrasnferPresenter:GetRequiredDirectories()" + ex.ToString());
            }
        }


        /// <summary>
        /// Sends FluentFTP trace output to ftp_log.txt in the app directory, leaving user names,
        /// passwords, IP addresses and function names out of it. BackupForSupport later uploads
        /// this same file.
        /// </summary>
        private void CreateLogFile()
        {
            FtpTrace.LogToFile = Path.Combine(_viewHelper.DirectoryApp, "ftp_log.txt");
            FtpTrace.LogUserName = false;
            FtpTrace.LogPassword = false;
            FtpTrace.LogIP = false;
            FtpTrace.LogFunctions = false;
        }
       
        /// <summary>
        /// Reuses the client while it is still connected. Otherwise it reparses the FTP settings
        /// and builds a new client, so a changed setting takes effect on the next reconnect. It
        /// returns false, and leaves the client unchanged, when the settings can't be parsed. Any
        /// exception during connect is logged and also gives false.
        /// </summary>
        private bool PrepareFtpConnection()
        {
            try
            {
                // The condition means "no client yet, or the client is disconnected"; the non-null
                // test in the second part is redundant but harmless.
                if (_ftpClient == null || _ftpClient != null && !_ftpClient.IsConnected)
                {
                    if (!DataTransferHelper.ParseSettings(_settingRep.GetSettingsWithGroup("FTP"), out _ftpHostname, out _ftpPfad,
                        out _ftpUserName, out _ftpPassword, _viewHelper, _logger))
                    {
                        return false;
                    }

                    _ftpClient = new FtpClient(_ftpHostname);   // host name
                    _ftpClient.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
                    _ftpClient.Connect();

                    // The retry count is set after Connect, so it affects later transfers and not
                    // this first connection attempt.
                    _ftpClient.RetryAttempts = 1;
                }
                _ftpConnectionIsOpen = _ftpClient.IsConnected;
                return _ftpClient.IsConnected;
            }

            catch (Exception ex)
            {
                _logger.ErrorFormat("Das Aufbau eine FTP-Verbindung ist fehlgeschlagen, ein Fehler in PrepareFtpConnection() ex:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when there is no client. Otherwise it disconnects and reports whether the
        /// client really is disconnected. The client object is kept, and PrepareFtpConnection
        /// replaces it on the next connect.
        /// </summary>
        private bool CloseConnection()
        {
            if (_ftpClient != null)
            {
                _ftpClient.Disconnect();
                return !_ftpClient.IsConnected;
            }

            return true;
        }

        /// <summary>
        /// Users with role PROGRAMMART_EBB are never blocked, whatever process is running. For
        /// every other role, a running process with Status true disables the function buttons and
        /// returns true. This method never enables the buttons again; the callers do that.
        /// </summary>
        private bool IsAnyProcessActive()
        {
            Process activeProcess = null;
            _proccessRep.GetRunningProcess(out activeProcess);

            if (_settingsHelper.GetRoleForCurrentUserSession()!=UserRole.PROGRAMMART_EBB)
            {
                if (activeProcess != null && activeProcess.Status)
                {
                    _logger.InfoFormat("Ein Vorgang ist aktiv");
                    _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, false);
                    return true;
                }
                else
                {
                    _logger.InfoFormat("Kein Vorgang ist aktiv");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Only technicians get the SD-card functions. They are enabled when DirectoryBackup is
        /// non-empty, which the code treats as "an SD card is present".
        /// </summary>
        private void IsSdCardPresent()
        {
            if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.TECHNICIAN)
            {
                _dataTransferView.EnableViewElements(DataTransferViewElements.SD_CARD, _viewHelper.DirectoryBackup != string.Empty);
            }
        }

        /// <summary>
        /// Formats the protocol time as "dd.MM.yyyy HH:mm", for example 05.03.2024 14:07. The
        /// counts are converted to strings, and the current user's personal number is passed as
        /// null when there is no user. _exportProtocol must already be filled by a CSV export.
        /// </summary>
        private void ShowExportCompleteDialog()
        {
            _logger.InfoFormat("get all settings");
            _viewHelper.ShowDialogExport(_exportProtocol.TimeStamp.ToString("dd.MM.yyyy HH:mm"),
                _exportProtocol.AmountOfInseminations.ToString(),
                _exportProtocol.AmountOfServices.ToString(),
                _exportProtocol.AmountOfMovements.ToString(),
                _settingsHelper.GetCurrentUser()?.PersonalNumber, _exportProtocol.SmallestDataset, _exportProtocol.BiggestDataset);
            _logger.InfoFormat("show export dialog");
        }

        /// <summary>
        /// Same dialog as ShowExportCompleteDialog, but the action runs when the user confirms.
        /// Send-and-receive uses it to offer the update or the restart only after the user has seen
        /// the export summary.
        /// </summary>
        private void ShowExportCompleteDialogAndSubmitRestart(Action ExecuteOnSubmit)
        {
            _logger.InfoFormat("ShowExportCompleteDialogAndSubmitRestart () start");
            _viewHelper.ShowDialogExportAndSubmit(_exportProtocol.TimeStamp.ToString("dd.MM.yyyy HH:mm"),
                _exportProtocol.AmountOfInseminations.ToString(),
                _exportProtocol.AmountOfServices.ToString(),
                _exportProtocol.AmountOfMovements.ToString(),
                _settingsHelper.GetCurrentUser()?.PersonalNumber, _exportProtocol.SmallestDataset, _exportProtocol.BiggestDataset, ExecuteOnSubmit);
            _logger.InfoFormat("ShowExportCompleteDialogAndSubmitRestart show export dialog");
        }



        /// <summary>
        /// Walks one remote directory listing and asks the server for each file's size and for
        /// every entry's modification time.
        /// </summary>
        private void GetDirectoryItems(string currentFtpWorkingDirectory)
        {
            foreach (var item in _ftpClient.GetListing(currentFtpWorkingDirectory))
            {
                if (item.Type == FtpFileSystemObjectType.File)
                {
                    var fileSize = _ftpClient.GetFileSize(item.FullName);
                }

                _ftpClient.GetModifiedTime(item.FullName);
            }
        }

        /// <summary>
        /// Removes files that an earlier, interrupted upload left in the technician's Download
        /// folder. UploadData records each file name in the exported-files table before uploading
        /// it, and this method walks those names. A recorded .pl2 file is replaced with the local
        /// .pl2.backup copy, if one exists, so the server gets back the protocol that was
        /// downloaded before the failed session. The table is emptied afterwards, and on an
        /// exception as well.
        /// </summary>
        private void CleanUpTechnicianDirectory()
        {
            try
            {
                User user = _settingsHelper.GetRegularTechnician();
                var backupClosingProtocolFile = Path.Combine(_viewHelper.DirectoryApp, $"{user.PersonalNumber}.pl2.old");
                _logger.InfoFormat("Start to clean Technician Directory:");

                _logger.InfoFormat("Remove old files from last failed Session");
                var exportedFiles = _exportedFilesRep.GetAllFilesFromExportedFiles();
                var countExportedFilesCleaned = 0;
                var demoTechnicianProtocolLogFile = $"{_mainTechnicianNr}.pl2";
                var backupDownloadedProtocolLogFile = Path.Combine(_viewHelper.DirectoryImport, demoTechnicianProtocolLogFile) + ".backup";

                if (exportedFiles.Count > 0)
                {
                    if (PrepareFtpConnection())
                    {
                        foreach (var exportedFileName in exportedFiles)
                        {
                            var remoteNameFile = Path.Combine(_technicianDownloadFolderFTP, exportedFileName);

                            // Example: recorded "123.pl2" with "123.pl2.backup" in the import
                            // directory means the remote file is deleted and the backup is
                            // uploaded under the same name. Recorded "x.dl2" means the remote file
                            // is only deleted.
                            if (exportedFileName.EndsWith(".pl2") && File.Exists(backupDownloadedProtocolLogFile))
                            {
                                if (_ftpClient.FileExists(remoteNameFile))
                                {
                                    _ftpClient.DeleteFile(remoteNameFile);
                                }

                                countExportedFilesCleaned++;      
                                _ftpClient.UploadFile(backupDownloadedProtocolLogFile, remoteNameFile);
                            }
                            else
                            {
                                if (_ftpClient.FileExists(remoteNameFile))
                                {
                                    _ftpClient.DeleteFile(remoteNameFile);
                                }

                                countExportedFilesCleaned++;
                            }
                        }

                    }

                    if (exportedFiles.Count == countExportedFilesCleaned)
                    {
                        _logger.InfoFormat("All Files from last Session are removed");
                    }

                    _exportedFilesRep.CleanTable();
                }
                else
                {
                    _logger.ErrorFormat("Failed to connect to FTP-Server");
                }

            }
            catch (Exception e)
            {
                _exportedFilesRep.CleanTable();
                _logger.ErrorFormat("Failed to clean up Invalid Files in Technician Directory ex:" + e.ToString());
            }
        }

        #region Export Methods

        /// <summary>
        /// Runs on the worker thread at the end of the UploadFiles chain. The database is marked as
        /// sent only after every file has been uploaded and verified. A failed upload therefore
        /// leaves the records unsent, and they are exported again on the next attempt. Inventory
        /// cleanup and deletion of old export protocols happen only after that marking succeeds.
        /// </summary>
        private void ExecuteUploadFiles(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Start Uploading Files on FTP-Server.");

            var helper = new ExportHelper(_viewHelper, false);
            if (!helper.CreateCsvData(ref _exportProtocol))
            {
                // This failure is reported straight from the worker thread. The failures further
                // down are reported from the UI-thread block.
                failedAction?.Invoke("Ein Fehler bei der Erstellung der Export-Dateien, das Hochladen wird abgebrochen!");
                return;
            }


            _ftpConnectionIsOpen = PrepareFtpConnection();
            var result = UploadData(failedAction);

            if (CloseConnection())
            {
                _ftpConnectionIsOpen = false;
            }


            _viewHelper.RunOnUiThread(() =>
            {
                _viewHelper.ProgressBarStop();
                if (result)
                {
                    if (ResetDataInDatabaseAfterExport())
                    {
                        CleanInventoryEntries();
                        _exportProtocolRep.DeleteOldExportProtocols();
                        successAction?.Invoke();
                    }
                    else
                    {
                        failedAction?.Invoke("Nach dem Export, konnten die versendeten Datensätze nicht als versendet markiert werden!");
                    }
                }
                else
                {
                    failedAction?.Invoke("Beim hochladen der Daten ist ein Fehler aufgetreten!");
                }

            });
            _logger.InfoFormat("Finish Upload of Files...");
        }

        /// <summary>
        /// Appends bare file names, not paths, from the export directory whose names end in one of
        /// the listed extensions or in "ErrorProtocol.txt". For example "/export/123_a.in2" adds
        /// "123_a.in2", and "notes.txt" is skipped. The ending test is case-sensitive. An empty
        /// directory leaves the list unchanged.
        /// </summary>
        private void GetValidFilesToExport(ref List<string> filesToExport)
        {
            string[] files = Directory.GetFiles(_viewHelper.DirectoryExport).ToArray();
            String fileName = "";
            foreach (var fileFullName in files)
            {
                if (fileFullName.EndsWith(".dl2") || fileFullName.EndsWith(".bs2") || fileFullName.EndsWith(".lk2") ||
                    fileFullName.EndsWith(".lb2") || fileFullName.EndsWith(".in2") || fileFullName.EndsWith(".be2") ||
                    fileFullName.EndsWith(".lg2") || fileFullName.EndsWith(".pl2") || fileFullName.EndsWith("ErrorProtocol.txt"))
                {
                    fileName = Path.GetFileName(fileFullName);
                    if (fileName.Length > 0) filesToExport.Add(fileName);
                }

                fileName = "";
            }
        }

        /// <summary>
        /// Lists the files to send, then needs an existing client and a live connection. It first
        /// runs CleanUpTechnicianDirectory and then uploads each file into the technician's
        /// Download folder. Per-file failures return false without calling failedAction, and the
        /// caller reports them. With no files to send it returns true after the cleanup.
        /// </summary>
        private bool UploadData(Action<string> failedAction)
        {
            try
            {
                
                List<string> exportedFiles = new List<string>();
                GetValidFilesToExport(ref exportedFiles);
                if (_ftpClient != null && PrepareFtpConnection()) 
                {
                    CleanUpTechnicianDirectory();
                    int countExportedFiles = 0;
                    foreach (var file in exportedFiles)
                    {
                        _logger.InfoFormat($"Die Datei{file} auf den FTP-Server hochladen.");
                        var fileNameLocal = Path.Combine(_viewHelper.DirectoryExport, file);
                        var fileNameRemote = Path.Combine(_technicianDownloadFolderFTP, file);

                        var localdest = new FileInfo(fileNameLocal);

                        // The name is recorded before the upload starts, so a file left
                        // half-written by a crash or dropped connection is deleted by the next
                        // CleanUpTechnicianDirectory.
                        _exportedFilesRep.SaveFileInDatabase(file);
                        if (_ftpClient.UploadFile(fileNameLocal, fileNameRemote) != FtpStatus.Success)
                        {
                            CloseConnection();
                            _logger.ErrorFormat($"Die Datei {file} kann nicht auf den FTP-Server hochgeladen werden! Verbindung wird geschlossen.");
                            return false;
                        }

                        var fileLength = _ftpClient.GetFileSize(fileNameRemote);

                        // A file counts as sent only when the server's size equals the local size.
                        // For example, 2048 bytes local and 2048 bytes remote continues the loop,
                        // while 1024 bytes remote is logged and stops the whole upload. The names
                        // recorded so far stay in the table for the next cleanup.
                        if (_ftpClient.FileExists(fileNameRemote) && fileLength == localdest?.Length)
                        {
                            ++countExportedFiles;
                            continue;
                        }

                        _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                        CloseConnection();

                        return false;
                    }

                    // The table is emptied only when every file was verified. Otherwise the
                    // recorded names remain for cleanup.
                    if (exportedFiles.Count == countExportedFiles)
                    {
                        _exportedFilesRep.CleanTable();
                    }

                   
                    // After a complete upload, the backup of the downloaded technician protocol is
                    // no longer restored by cleanup, so it is deleted. The next
                    // DownloadProtocolFile will create a fresh backup.
                    var demoTechnicianProtocolLogFile = $"{_mainTechnicianNr}.pl2";
                    var backupDownloadedProtocolLogFile = Path.Combine(_viewHelper.DirectoryImport, demoTechnicianProtocolLogFile) + ".backup";

                    if (File.Exists(backupDownloadedProtocolLogFile))
                    {
                        File.Delete(backupDownloadedProtocolLogFile);
                    }

                    _logger.InfoFormat("Finish cleaning ExportedFiles Table");

                    CloseConnection();
                    return true;
                }
                
                
                _logger.InfoFormat("FTP-Connection Failed in UploadData()");
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                return false;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("UploadData():Ein unerwarteter Fehler ist beim hochladen der Export-Dateien auf den FTP-Server aufgetreten! ex:" + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                return false;
            }
        }

        /// <summary>
        /// Chains three steps on one background worker: refresh log.pr2, fetch the technician's
        /// .pl2 protocol, then export and upload. Each step calls the next only on success, and any
        /// failure goes straight to failedAction. As a background thread, the worker doesn't keep
        /// the process alive.
        /// </summary>
        private void UploadFiles(Action actionSuccess, Action<string> failedAction)
        {
            
            if (currentThread == null || !currentThread.IsAlive)
            {
                
                _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageUploadingData));
                Thread thread = new Thread(() =>
                {
                    DownloadConnectionProtocolFile(() =>
                    {
                        DownloadProtocolFile(() =>
                        {
                            ExecuteUploadFiles(actionSuccess, failedAction);
                        },
                            failedAction);
                    },failedAction);
                });
                thread.IsBackground = true;
                thread.Name = "UploadFiles";
                thread.Start();
                // The thread is stored only after it has started, so later IsAlive checks see a
                // running worker.
                Thread.MemoryBarrier();
                currentThread = thread;
            }
        }
        #endregion

        #region Import Methods

        /// <summary>
        /// Looks for version.txt first in the technician's own Update folder and only then in the
        /// public Update folder, downloading it into localDest. A hit in the technician folder sets
        /// _localUpdateFound, so LoadNewApk takes the installation file from the same folder.
        /// </summary>
        private bool CheckForUpdateFile(Action<string> failedAction, string localDest)
        {
            var fileName = "version.txt";

            var source_file = Path.Combine(localDest, fileName);
            var dest_file_technician = Path.Combine(_technicianUpdateFolderFTP, fileName);
            var dest_file_public = Path.Combine(_publicUpdateFolderFTP, fileName);

            var resultTechnician = CheckForUpdateInUpdateFolder(failedAction, source_file, dest_file_technician, _technicianUpdateFolderFTP);

            if (resultTechnician == false)
                resultTechnician = CheckForUpdateInUpdateFolder(failedAction, source_file, dest_file_public, _publicUpdateFolderFTP);
            else
                _localUpdateFound = true;
            return resultTechnician;

        }

        /// <summary>
        /// The local version file is deleted first, so a copy from an earlier run can't be mistaken
        /// for a new download. It returns false without calling failedAction when the remote folder
        /// or file is missing. A failed download, or a size that differs from the remote file,
        /// calls failedAction. The connection is closed after a download attempt but left open when
        /// nothing was found.
        /// </summary>
        private bool CheckForUpdateInUpdateFolder(Action<string> failedAction, string localVersionFile, string remoteVersionFile, string remoteUpdateFolder)
        {
            FileInfo localdest = new FileInfo(localVersionFile);

            if (File.Exists(localVersionFile))
                File.Delete(localVersionFile);

            if (PrepareFtpConnection())
            {
                if (_ftpClient.DirectoryExists(remoteUpdateFolder))
                {
                    if (_ftpClient.FileExists(remoteVersionFile))
                    {
                        bool result = _ftpClient.DownloadFile(localVersionFile, remoteVersionFile, FtpLocalExists.Overwrite) == FtpStatus.Success;
                        var fileLength = _ftpClient.GetFileSize(remoteVersionFile);

                        // Treated as failed when the download did not succeed, or when the remote
                        // file still exists and its size differs from the local copy.
                        if (!result || result && _ftpClient.FileExists(remoteVersionFile) && localdest?.Length != fileLength)
                        {
                            failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                            _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                            CloseConnection();
                            return false;
                        }

                        CloseConnection();
                        return result;
                    }
                }

                return false;
            }

            _logger.InfoFormat("FTP-Connection Failed in CheckForUpdateFile");
            failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));



            return false;
        }

        /// <summary>
        /// Deletes every file in the import directory except those ending in .pdf, .pl2, .pl2.temp
        /// and .pl2.backup. For example, "log.pr2" and "a.in2" are removed, while "123.pl2.backup"
        /// is kept for the upload cleanup. Errors are only logged, so a failed cleanup doesn't stop
        /// the transfer that called it.
        /// </summary>
        private void CleanLocalImportDirectory()
        {
            try
            {
                if (Directory.Exists(_viewHelper.DirectoryImport))
                {
                    var files = Directory.GetFiles(_viewHelper.DirectoryImport);
                    foreach (var Loadedfile in files)
                    {
                        if (!Loadedfile.EndsWith(".pdf") && !Loadedfile.EndsWith(".pl2")
                            && !Loadedfile.EndsWith(".pl2.temp") && !Loadedfile.EndsWith(".pl2.backup"))
                        {
                            File.Delete(Loadedfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("CleanLocalImportDirectory(): Der lokale Import-Verzeichniss kann nicht bereinigt werden! Ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Downloads in three phases. First the typed technician files, which are deleted on the
        /// server once verified. Then any PDFs in the technician's Upload folder, also deleted.
        /// Then the typed public files, which are kept on the server. The first failed or
        /// size-mismatched download returns false at once; files already downloaded stay in the
        /// import directory.
        /// </summary>
        private bool DownloadData(Action<string> failedAction)
        {
            _logger.InfoFormat("Die Daten vom FTP-Sever importieren");
            
            int countDownloadedFiles = 0;
            try
            {
                if (PrepareFtpConnection())
                {
                    var technicianFolder = _ftpClient.GetListing(_technicianUploadFolderFTP);
                    foreach (DownloadFileTechnicianEnums dftEnum in Enum.GetValues(typeof(DownloadFileTechnicianEnums)))
                    {
                        // A file type is skipped when the listing has an entry whose name equals
                        // the enum member's name exactly. Otherwise DataTransferHelper.FoundFile
                        // picks the matching file, using the technician and employee numbers.
                        if (technicianFolder.Any(item => string.Compare(item.Name, Enum.GetName(typeof(DownloadFileTechnicianEnums), dftEnum)) == 0))
                            continue;

                        var fileNameOut = "";
                        if (
                            !DataTransferHelper.FoundFile(dftEnum, _mainTechnicianNr, _numberOfEmployee, technicianFolder,
                                out fileNameOut)) continue;
                        var fileNameRemote = Path.Combine(_technicianUploadFolderFTP, fileNameOut);
                        var fileNameLocal = Path.Combine(_viewHelper.DirectoryImport, fileNameOut);
                        _logger.InfoFormat("Downloading file, from technician directory:" + fileNameOut);


                        if (_ftpClient.FileExists(fileNameRemote))
                        {
                            bool result = _ftpClient.DownloadFile(fileNameLocal, fileNameRemote, FtpLocalExists.Overwrite) == FtpStatus.Success;
                            var localdest = new FileInfo(fileNameLocal);
                            var fileLength = _ftpClient.GetFileSize(fileNameRemote);

                            // The condition means "download failed, or the local size differs from
                            // the server size".
                            if (!result || result && localdest?.Length != fileLength)
                            {
                                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                                _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                                return false;
                            }

                            // The remote file is deleted only after its size has been verified, so
                            // an interrupted download leaves it on the server for the next
                            // attempt.
                            _ftpClient.DeleteFile(fileNameRemote);
                            countDownloadedFiles++;
                        }
                    }

                    if (countDownloadedFiles == 0)
                    {
                        _logger.InfoFormat("Keine Daten im Techniker-Verzeichnis" + _mainTechnicianNr + "wurden zum herunterladen gefunden!");
                    }

                    foreach (var file in technicianFolder)
                    {
                        var fileNameLocal = Path.Combine(_viewHelper.DirectoryImport, file.Name);
                        // Matches on the text after the last dot, case-sensitively. "report.pdf"
                        // is downloaded, but "report.PDF" is not.
                        if (file.Name.Split('.').Last() == "pdf")
                        {
                            if (!_ftpClient.FileExists(file.FullName)) continue;
                            bool result = _ftpClient.DownloadFile(fileNameLocal, file.FullName, FtpLocalExists.Overwrite, FtpVerify.Retry) == FtpStatus.Success;
                            var localdest = new FileInfo(fileNameLocal);
                            var fileLength = _ftpClient.GetFileSize(file.FullName);

                            if (!result || result && localdest?.Length != fileLength)
                            {
                                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                                _logger.InfoFormat("Size of PDF-File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                                return false;
                            }

                            _ftpClient.DeleteFile(file.FullName);
                        }
                    }

                    // The counter is reused for the public phase. Public files are never deleted
                    // here because they are not specific to this technician.
                    countDownloadedFiles = 0;
                    var publicFolder = _ftpClient.GetListing(_publicFolderFTP);
                    _logger.InfoFormat("Lade die Daten für Techniker, vom " + _mainTechnicianNr + "-Verzeichnis");
                    foreach (DownloadFilePublicEnums dfpEnum in Enum.GetValues(typeof(DownloadFilePublicEnums)))
                    {
                        if (
                            publicFolder.Any(
                                item =>
                                    string.Compare(item.Name, Enum.GetName(typeof(DownloadFilePublicEnums), dfpEnum)) ==
                                    0))
                            continue;
                        string fileOut = "";
                        if (!DataTransferHelper.FoundFile(dfpEnum, publicFolder, out fileOut)) continue;
                        string fileNameRemote = Path.Combine(_publicFolderFTP, fileOut);
                        string fileNameLocal = Path.Combine(_viewHelper.DirectoryImport, fileOut);

                        _logger.InfoFormat("Downloading file, from public directory:" + fileOut);

                        if (!_ftpClient.FileExists(fileNameRemote)) continue;
                        bool result = _ftpClient.DownloadFile(fileNameLocal, fileNameRemote, FtpLocalExists.Overwrite) == FtpStatus.Success;
                        var localdest = new FileInfo(fileNameLocal);
                        var fileLength = _ftpClient.GetFileSize(fileNameRemote);

                        if (!result || result && localdest?.Length != fileLength)
                        {
                            failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                            _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                            return false;
                        }

                        countDownloadedFiles++;
                    }

                    if (countDownloadedFiles == 0)
                    {
                        _logger.InfoFormat("Keine Daten im Public-Verzeichnis wurden zum herunterladen gefunden!");
                    }


                    // DownloadData returns true whether or not an update file is found. The update
                    // check can still call failedAction on its own.
                    CheckForUpdateFile(failedAction, _viewHelper.DirectoryImport);
                    return true;
                }

                _logger.InfoFormat("FTP-Connection Failed in DownloadData()");
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                return false;
            }
            catch (Exception ex)
            {
                _logger.InfoFormat("DownloadData():Ein Fehler ist beim Laden der Daten vom FTP-Server aufgetreten, Ex:" + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                return false;
            }
        }

        /// <summary>
        /// Unlike UploadFiles, this connects on the calling thread before starting the worker and
        /// reports a connection failure straight away. A request made while a worker is alive does
        /// nothing. The chain refreshes log.pr2 and then downloads; the technician's .pl2 protocol
        /// is not fetched on this path.
        /// </summary>
        private void DownloadFiles(Action actionAfterFinish, Action<string> failedAction)
        {
            if (_ftpClient != null && PrepareFtpConnection())
            {
                if (currentThread == null || !currentThread.IsAlive)
                {
                    _logger.InfoFormat("Starte die Dateien vom FTP-Server zu laden...");
                    _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageDownloadingData));
                    Thread thread = new Thread(() =>
                    {
                        DownloadConnectionProtocolFile(() =>
                        {
                            ExecuteDownloadFiles(actionAfterFinish, failedAction);
                        },
                            failedAction);
                    });
                    thread.IsBackground = true;
                    thread.Name = "DownloadFiles";
                    thread.Start();
                    Thread.MemoryBarrier();
                    currentThread = thread;
                }



            }
            else
            {
                _logger.InfoFormat("FTP-Connection Failed in DownloadFiles()");
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
            }
        }

        /// <summary>
        /// Cleans the import directory first, so files from an earlier run are not imported again.
        /// After the download it closes the connection and goes to the UI thread, where documents
        /// are imported first and CSV files second. The handler is attached before the import
        /// starts, so _restartApp is set before successAction runs. A download failure calls
        /// failedAction here as well, after DownloadData may already have reported its own message.
        /// </summary>
        private void ExecuteDownloadFiles(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Die Import-Dateien herunterladen");
            try
            {

                CleanLocalImportDirectory();

                var result = DownloadData(failedAction);
                if (CloseConnection())
                { 
                    _ftpConnectionIsOpen = false;
                }

                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();

                    if(result)
                        { 
                        var documentsImporter = new ImportDocumentsHelper(_viewHelper);
                        documentsImporter.StartImportOfDocuments();

                        var importHelper = new ImportCSVHelper(_viewHelper, true, false);
                        importHelper.FinishParsingImportedData += restartApp =>
                        {
                            _restartApp = restartApp;
                            _logger.InfoFormat("Das Einlesen der Import-Dateien wurde ausgeführt, prüfe ob eine ExportError.txt Datei etstanden ist...");
                            successAction?.Invoke();
                        };

                        importHelper.StartImportOfCSVFiles(ref _someDataToImportIsPresent);
                    }
                    else
                    {
                        failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.InfoFormat("ExecuteDownloadFiles():Exception while Download of Files ex:" + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
            }

            _logger.InfoFormat("Finish Download of Files...");
        }

        /// <summary>
        /// When a restart is needed, a confirmation dialog restarts the app on confirm. Otherwise
        /// navigation is reinitialised, except on devices the helper reports as older than
        /// Lollipop. The log line is written in both cases.
        /// </summary>
        private void RestartApplicationIfNeeded(bool restartTheApp)
        {
            _logger.InfoFormat("Neu Einstellungen wurden importiert.");
            if (restartTheApp)
            {
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ShowConfirmationDialog(Android.App.Application.Context.GetString(Resource.String.HeaderImport), Android.App.Application.Context.GetString(Resource.String.InfoMessageRestartApplication), () =>
                    {

                        _viewHelper.ApplicationRestart();
                    });
                });
            }
            else
            {
                _viewHelper.RunOnUiThread(() =>
                {
                    if (!_viewHelper.IsSdkOlderThenLolipop)
                    {
                        _viewHelper.InitializeNavigation();
                    }
                });
            }
        }




        /// <summary>
        /// Every FTP chain starts here, and it needs a client created earlier. The server's log.pr2
        /// from the root folder is downloaded into the import directory and kept as a fallback. A
        /// new log.pr2 is then created in the export directory and uploaded in place of the remote
        /// one. When the server has no log.pr2, a new one is still created and uploaded.
        /// successAction runs on the same worker thread and continues the chain.
        /// </summary>
        public void DownloadConnectionProtocolFile(Action successAction, Action<string> failedAction)
        {
            var result = true;
            try
            {
                if (_ftpClient == null || PrepareFtpConnection() == false)
                {
                    _logger.InfoFormat("FTP-Connection Failed in DownloadConnectionProtocolFile");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return;
                }

                var demoLocalProtocolLogFile = "log.pr2";
                var localProtocolLogFileForImport = Path.Combine(_viewHelper.DirectoryImport, demoLocalProtocolLogFile);
                var localProtocolLogFileForExport = Path.Combine(_viewHelper.DirectoryExport, demoLocalProtocolLogFile);
                var protocolLogFileNameRemote = Path.Combine(_ftpPfad, demoLocalProtocolLogFile);

                // Both local copies are removed first, so a file left by an earlier run can't be
                // uploaded or restored by mistake.
                if (File.Exists(localProtocolLogFileForImport))
                {
                    File.Delete(localProtocolLogFileForImport);
                }

                if (File.Exists(localProtocolLogFileForExport))
                {
                    File.Delete(localProtocolLogFileForExport);
                }

       

                var helper = new ExportHelper(_viewHelper, false);

                _logger.InfoFormat("Download Connection-Protocol-File: log.pr2");

                if (_ftpClient.FileExists(protocolLogFileNameRemote))
                {
                    bool resultDownlad = _ftpClient.DownloadFile(localProtocolLogFileForImport, protocolLogFileNameRemote, FtpLocalExists.Overwrite, FtpVerify.Retry) == FtpStatus.Success;

                    var localdest = new FileInfo(localProtocolLogFileForImport);
                    var fileLength = _ftpClient.GetFileSize(protocolLogFileNameRemote);

                    if (!resultDownlad || resultDownlad && localdest?.Length != fileLength)
                    {
                        failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                        _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                        result = false;
                        // A failed or short download stops the chain here, before any new protocol
                        // is written to the server.
                        return;
                    }
                    _logger.Info("Die Datei log.pr2 wurde heruntergeladen!");

                    result = CreateConnectionProtocolFile(result, protocolLogFileNameRemote, localProtocolLogFileForImport, localProtocolLogFileForExport, helper);
                    
                }
                else
                {
                    result = CreateConnectionProtocolFile(result, protocolLogFileNameRemote, localProtocolLogFileForImport, localProtocolLogFileForExport, helper);
                }

                if (!result)
                {
                    _logger.InfoFormat("Die Log.pr2-Datei konnte nicht aktualisiert werden!");
                    failedAction?.Invoke("Fehler beim Herunterladen der Log.pr2 vom FTP-Server!");
                }
                else
                {
                    successAction?.Invoke();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat($"DownloadConnectionProtocolFile(): Fehler beim Herunterladen der Daten vom FTP-Server Exception:" + ex.Message);
                failedAction?.Invoke("Fehler beim Herunterladen der Daten vom FTP-Server!");
            }
        }

        /// <summary>
        /// Uploads the local database to the technician's Backup folder under a fixed name,
        /// creating the folder when it is missing and deleting any old remote copy first. The
        /// upload counts only when the remote size equals the local size. The connection stays
        /// open, and BackupDatabaseToFTP closes it.
        /// </summary>
        private bool BackupDBOnFTP(Action<string> failedAction)
        {

            _logger.InfoFormat("Die Datenbank wird auf den FTP-Server gesichert");
            var localDB = _viewHelper.DatabaseInNewHiddenDirectory;
            try
            {
                var databaseNameRemote = FtpHelper.CombineVirtualPath(_technicianBackupFolderFTP, "norsavan.db");
                if (_ftpClient != null && PrepareFtpConnection())
                {
                    if (!_ftpClient.DirectoryExists(_technicianBackupFolderFTP))
                        _ftpClient.CreateDirectory(_technicianBackupFolderFTP);

                    if (_ftpClient.FileExists(databaseNameRemote))
                    {
                        _ftpClient.DeleteFile(databaseNameRemote);
                    }

                    bool response = _ftpClient.UploadFile(localDB, databaseNameRemote) == FtpStatus.Success;
                    var localdest = new FileInfo(localDB);
                    var fileLength = _ftpClient.GetFileSize(databaseNameRemote);

                    if (!response || response && localdest?.Length != fileLength)
                    {
                        failedAction?.Invoke("Bei der Sicherung der Datenbank auf dem FTP-Server ist ein Fehler aufgetreten!");
                        _logger.InfoFormat("Size of Database-File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                        return false;
                    }

                }
                else
                {
                    _logger.InfoFormat("FTP-Connection Failed in BackupDBOnFTP");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    return false;
                }
                _logger.InfoFormat(R.GetString(Resource.String.MessageBackupDBSuccessfull));
                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoFormat("BackupDBOnFTP(): Ein unerwartete Fehler ist beim Sichern der Datenbank auf dem FTP-Server aufgerteten, Ex:" + ex.Message);
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedtoBackupDB));
                return false;
            }
        }

        /// <summary>
        /// The incoming success flag is always overwritten, so the result depends only on the
        /// helper and the upload. It expects ExportHelper to write the new file at localExportFile.
        /// When the upload fails or the sizes differ, the downloaded copy is put back on the
        /// server. If that restore works, true is returned and the chain goes on with the old
        /// protocol on the server.
        /// </summary>
        private bool CreateConnectionProtocolFile(bool success, string connectionProtocolFileNameRemote, string localImportFile,
                string localExportFile, ExportHelper helper)
        {
            if (helper.CreateConnectionProtocolFile(false))
            {
                var localdest = new FileInfo(localExportFile);

                if (_ftpClient.FileExists(connectionProtocolFileNameRemote))
                {
                    _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
                }
                bool uploadResult = _ftpClient.UploadFile(localExportFile, connectionProtocolFileNameRemote) == FtpStatus.Success;
                localdest = new FileInfo(localExportFile);
                var fileLength = _ftpClient.GetFileSize(connectionProtocolFileNameRemote);

                if (!uploadResult || uploadResult && localdest?.Length != fileLength)
                {
                    _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                    if (!RestoreBackupProtocolFileToServer(connectionProtocolFileNameRemote))
                    {
                            CloseConnection();
                            success = false;

                    }
                    else
                    {
                         success = true;
                    }

                }
                else
                {
                    success = true;
                }
            }
            else
            {
                success = false;
                _logger.InfoFormat("Keine neue Log.pr2-Datei konnte für das Aktualisieren erstellet werden.");
            }

            return success;
        }

        /// <summary>
        /// Uploads the log.pr2 copy that was downloaded into the import directory, replacing
        /// whatever is on the server. If that upload fails or the size is wrong, the partial remote
        /// file is deleted, the connection is closed, and the result is whether the remote file
        /// still exists.
        /// </summary>
        private bool RestoreBackupProtocolFileToServer(string connectionProtocolFileNameRemote)
        {
            var localImportFile = Path.Combine(_viewHelper.DirectoryImport, "log.pr2");

            if (_ftpClient.FileExists(connectionProtocolFileNameRemote))
            {
                _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
            }

            bool uploadResult = _ftpClient.UploadFile(localImportFile, connectionProtocolFileNameRemote) == FtpStatus.Success;
            var localdest = new FileInfo(localImportFile);
            var fileLength = _ftpClient.GetFileSize(connectionProtocolFileNameRemote);

            if (!uploadResult || uploadResult && localdest?.Length != fileLength)
            {
                _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);
                if (_ftpClient.FileExists(connectionProtocolFileNameRemote))
                {
                    _logger.InfoFormat("Delete log-pr2 on Server");
                    _ftpClient.DeleteFile(connectionProtocolFileNameRemote);
                }

                CloseConnection();
                return _ftpClient.FileExists(connectionProtocolFileNameRemote);
            }

            return true;
        }

        /// <summary>
        /// Downloads "&lt;number&gt;.pl2" for the regular technician, for example "123.pl2", from
        /// the technician's Download folder into the import directory. A missing remote file still
        /// counts as success. After a verified download, a ".pl2.backup" copy is made only when
        /// none exists yet. The backup therefore keeps the copy taken before any failed upload, and
        /// CleanUpTechnicianDirectory can restore it. A failed download removes the local file and
        /// reports an FTP connection error.
        /// </summary>
        private void DownloadProtocolFile(Action successAction, Action<string> failedAction)
        {
            var success = true;
            try
            {
                if (_ftpClient != null && PrepareFtpConnection())
                {
                    var demoDesTechnicianProtocolLogFile = $"{_mainTechnicianNr}.pl2";
                    var localProtocolLogFile = Path.Combine(_viewHelper.DirectoryImport, demoDesTechnicianProtocolLogFile);
                    var backupDownloadedProtocolLogFile = Path.Combine(_viewHelper.DirectoryImport, demoDesTechnicianProtocolLogFile) + ".backup";
                    var protocolLogFileNameRemote = Path.Combine(_technicianDownloadFolderFTP,   demoDesTechnicianProtocolLogFile);

                    _logger.InfoFormat($"Download Protocol-File:{_mainTechnicianNr}.pl2");

                    if (File.Exists(localProtocolLogFile))
                    {
                        File.Delete(localProtocolLogFile);
                    }


                    if (_ftpClient.FileExists(protocolLogFileNameRemote))
                    {
                        //Download Protokoll-file    
                        bool result = _ftpClient.DownloadFile(localProtocolLogFile, protocolLogFileNameRemote) == FtpStatus.Success;

                        var localdest = new FileInfo(localProtocolLogFile);
                        var fileLength = _ftpClient.GetFileSize(protocolLogFileNameRemote);

                        if (!result || result && localdest?.Length != fileLength)
                        {
                            _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest?.Length);

                            if (File.Exists(localProtocolLogFile))
                            {
                                File.Delete(localProtocolLogFile);
                            }

                            CloseConnection();
                            success = false;
                        }
                        else
                        {
                            if (!File.Exists(backupDownloadedProtocolLogFile))
                            {
                                File.Copy(localProtocolLogFile, backupDownloadedProtocolLogFile);
                            }
                        }
                    }


                    if (success)
                    {
                        successAction?.Invoke();
                    }
                    else
                    {
                        failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                    }
                }
                else
                {
                    _logger.InfoFormat("FTP-Connection Failed in DownloadProtocolFile");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                }
            }
            catch (Exception e)
            {
                _logger.InfoFormat("DownloadProtocolFile(): Exception failed to load pl2-File  " + e.Message);
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
            }
        }

        /// <summary>
        /// Sends the local ErrorProtocol.txt, if there is one, to the technician's Download folder,
        /// replacing the remote copy. The local file is deleted after a verified upload, so it is
        /// not sent twice. successAction runs after a verified upload, and also when there is no
        /// file at all.
        /// </summary>
        private bool UploadErrorProtocolFile(Action successAction, Action<string> failedAction)
        {
            var fileNameLocal = Path.Combine(_viewHelper.DirectoryExport, "ErrorProtocol.txt");
            var fileNameRemote = Path.Combine(_technicianDownloadFolderFTP, "ErrorProtocol.txt");
            FileInfo localdest = new FileInfo(fileNameLocal);

            try
            {

                if (File.Exists(fileNameLocal))
                {
                    _logger.InfoFormat("Die ErrorProtocol.txt wird auf den FTP-Server übertragen.");
                    if (PrepareFtpConnection())
                    {
                        if (_ftpClient.FileExists(fileNameRemote))
                        {
                            _ftpClient.DeleteFile(fileNameRemote);
                        }

                        bool result = _ftpClient.UploadFile(fileNameLocal, fileNameRemote) == FtpStatus.Success;
                        var localdest2 = new FileInfo(fileNameLocal);
                        var fileLength = _ftpClient.GetFileSize(fileNameRemote);

                        if (!result || result && localdest2?.Length != fileLength)
                        {
                            _logger.ErrorFormat("Can't Upload File on FTP-Server");
                            CloseConnection();

                            return false;
                        }

                        File.Delete(fileNameLocal);
                    }
                    else
                    {
                        _logger.InfoFormat("FTP-Connection Failed in UploadErrorProtocolFile");
                        failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                        return false;
                    }

                    var infMsg = R.GetString(Resource.String.MessageBackupDBSuccessfull);
                    _logger.InfoFormat(infMsg);
                    successAction?.Invoke();
                    return true;
                }
                else
                {
                    _logger.InfoFormat("Es wurde keine ErrorProtocol.txt-Datei gefunden!");
                    successAction?.Invoke();
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("UploadErrorProtocolFile(): ErrorPtocotol.txt cann nicht hochgeladen werden" + e.Message);
                failedAction?.Invoke("Fehler beim Hochladen der Daten auf den FTP-Server!");
                return false;
            }
        }

        /// <summary>
        /// Deletion of old inventory entries is left to the repository. It runs only after exported
        /// data has been marked as sent.
        /// </summary>
        private void CleanInventoryEntries()
        {
            _logger.InfoFormat("Inventur-tabelle nach dem der manuelle Datenübertragung bereinigen");
            var inventoryRep = new RepositoryInventorySqlite();
            inventoryRep.FindOldEntriesFromLastYearAndDelete();
        }

        /// <summary>
        /// Inseminations, services and movements are marked as sent in one transaction through the
        /// insemination repository. The data-entry log is reset only when that transaction
        /// succeeded, and the method returns only the transaction's result.
        /// </summary>
        private bool ResetDataInDatabaseAfterExport()
        {
            var insemRep = new RepositoryInseminationsSqlite();
            var serviceRep = new RepositoryServicesSqlite();
            var movementsRep = new RepositoryMovementsSqlite();
            var dataLogRep = new RepositoryDataEntryLogSqlite();
            _logger.InfoFormat("Schritt1.Daten als versendet markieren");

            var result = insemRep.ResetStatusForInseminationsServiceAndsMovementsInOneTransaction();

            if (result)
            {
                dataLogRep.ResetAllDataEntries();
            }

            return result;
        }

        /// <summary>
        /// Used only on the resend path. There inventories are set to sent, and the status of
        /// inseminations, services and movements is left unchanged.
        /// </summary>
        private bool SetInventoriesToSend()
        {
            _logger.InfoFormat("Inventur-tabelle nach dem der manuelle Datenübertragung bereinigen");
            var inventoryRep = new RepositoryInventorySqlite();
            return inventoryRep.SetInventoriesToSend();


        }
        #endregion

        #endregion

        # region IPresenter Implementation



        /// <summary>
        /// Gets the View to display.
        /// </summary>
        public object GUI => _dataTransferView;

        /// <summary>
        /// Used to trigger the View's OnAttach method.
        /// </summary>
        public void InitializeView()
        {
            // The presenter is attached before the defaults are applied, so the view has its
            // presenter before any elements are switched on or off.
            _dataTransferView.onAttach(this);
            SetDefaultValues();

        }

        public void CheckConnection(Action connected, Action badConnection)
        {
            // The flag starts as false, so no operation runs until NetworkStatusChanged has
            // reported Wi-Fi or mobile data.
            if (_networkConnectionAvailable)
            {
                connected?.Invoke();
            }
        }

        /// <summary>
        /// Backup of the database on the SD-Card, if present.
        /// </summary>
        public void OnBackupDB(bool showMessage = true)
        {
            try
            {
                _logger.InfoFormat("Datenbanksicherung auf die SD-Karte starten...");
                // An empty backup directory is taken to mean there is no SD card.
                if (_viewHelper.DirectoryBackup != string.Empty)
                {
                    var localSource = _viewHelper.DatabaseInNewHiddenDirectory;

                    // Day, month and year are joined without padding. For example, 5 March 2024
                    // gives "Backup-532024.db". A second backup on the same day deletes and
                    // replaces the earlier file.
                    string localDest = Path.Combine(_viewHelper.DirectoryBackup, ("Backup-" + DateTime.Now.Day) + DateTime.Now.Month +
                                                           DateTime.Now.Year + ".db");
                    if (File.Exists(localDest))
                        File.Delete(localDest);

                    File.Copy(localSource, localDest);
                    // Success is judged only by whether the target file exists after the copy.
                    if (File.Exists(localDest))
                    {
                        // The transfer chains pass false, so the SD-card backup before each
                        // transfer runs without a dialog.
                        if (showMessage)
                        {
                            _viewHelper.ShowConfirmationDialog(R.GetString(Resource.String.HeaderInfo),
                                R.GetString(Resource.String.MessageBackupDBSuccessfull) + "\n" + "\n" + "Pfad:" + localDest, () =>
                                {
                                    _logger.InfoFormat("Datenbank erfolgreich auf die SD-Karte gesichert!");
                                    _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                                });
                        }
                        else
                        {
                            _logger.InfoFormat("Datenbank erfolgreich auf die SD-Karte gesichert!");
                            _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");

                        }
                    }
                    else if (showMessage)
                    {
                        _viewHelper.ShowConfirmationDialog(R.GetString(Resource.String.HeaderError),
                            R.GetString(Resource.String.MessageBackupDBFailed), () =>
                            {
                                _logger.InfoFormat("Datenbank konnte nicht auf der SD-Karte gesichert werden!");
                                _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");

                            });
                    }
                    else
                    {
                        _logger.InfoFormat("Datenbank konnte nicht auf der SD-Karte gesichert werden!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");

                    }
                }
                else
                {
                    if (showMessage)
                    {
                        _viewHelper.ShowConfirmationDialog(R.GetString(Resource.String.HeaderError),
                            R.GetString(Resource.String.MessageBackupDBNoSDCard), () =>
                            {
                                _logger.InfoFormat("Keine SD-Karte für die Sicherung der Datenbank wurde gefunden!");
                                _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");
                            });
                    }
                    else
                    {
                        _logger.InfoFormat("Keine SD-Karte für die Sicherung der Datenbank wurde gefunden!");
                        _logger.InfoFormat("Datenbanksicherung auf die SD-Karte wurde abgeschlossen.");

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("OnBackupDB(): Datenbanksicherung auf die SD-Karte ist fehlgeschlagen!" + ex.Message);
                if (showMessage)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError),
                        R.GetString(Resource.String.ErrorMessageFailedtoBackupDB));
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread that is not guarded by currentThread. It writes fresh CSV export
        /// files and copies every valid export file into an "Export" folder on the SD card,
        /// replacing older copies. Records are not marked as sent here, so the same data still goes
        /// out with the next FTP send.
        /// </summary>
        public void OnBackupExportFiles()
        {
            _logger.InfoFormat("Die Sicherung der Export-Dateien auf die SD-Karte starten...");

            _viewHelper.ProgressBarStart(R.GetString(Resource.String.InfoMessageStartBackupExportFiles));
            Thread thread = new Thread(() =>
            {
                var backupDir = Path.Combine(_viewHelper.DirectoryBackup, "Export");
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                    _logger.InfoFormat("Ein Export-Verzeichniss erstellen:" + backupDir);
                }

                _logger.InfoFormat("Die Export-Dateien erstellen");
                var helper = new ExportHelper(_viewHelper,false);
                if (!helper.CreateCsvData(ref _exportProtocol))
                {
                    _viewHelper.ShowDialogMessageMainUI("Fehler",
                        "Beim Erstellen der Export-Dateien ist ein Fehler aufgetreten, das Hochladen wird abgebrochen!");
                    return;
                }



                // The list is built only after the CSV export, so it contains the files that
                // export has just written.
                var exportedFiles = new List<string>();
                GetValidFilesToExport(ref exportedFiles);
                if (exportedFiles.Count > 0)
                {
                    foreach (var file in exportedFiles)
                    {
                        var targetFileName = Path.Combine(backupDir, file);
                        var sourceFileName = Path.Combine(_viewHelper.DirectoryExport, file);


                        if (File.Exists(targetFileName))
                            File.Delete(targetFileName);

                        _logger.InfoFormat("Die " + file + "-Datei auf die SD-Karte sichern!");
                        File.Copy(sourceFileName, targetFileName);
                    }

                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                    });
                    _viewHelper.ShowDialogMessageMainUI(R.GetString(Resource.String.HeaderExport),
                        R.GetString(Resource.String.InfoMessageBackOfExportFilesComplete) + "\n" + backupDir);
                }
                else
                {
                    _logger.InfoFormat("Keine Export-Dateien wurden für die Sicherung gefunden!");
                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ProgressBarStop();
                    });
                    _viewHelper.ShowDialogMessageMainUI(R.GetString(Resource.String.HeaderWarning),
                        R.GetString(Resource.String.MessageExportFilesMissing));
                }

                _logger.InfoFormat("Die Sicherung der Export-Dateien auf die SD-Karte wurde abgeschlossen.");
            });
            thread.Start();
        }

        /// <summary>
        /// Imports files already in the import directory without any FTP transfer.
        /// ImportCSVHelper_FinishParsingImportedData handles completion, and only a required
        /// restart leads to further action.
        /// </summary>
        public void OnImportFiles()
        {
            _logger.InfoFormat("Lokales einlesen der Import-Daten starten...");
            var importHelper = new ImportCSVHelper(_viewHelper, false){justReceive = true};
            _logger.InfoFormat("Calling StartImportOfCSVFiles");
            importHelper.FinishParsingImportedData += ImportCSVHelper_FinishParsingImportedData;
            importHelper.StartImportOfCSVFiles(ref _someDataToImportIsPresent);
            _logger.InfoFormat("Lokales einlesen der Import-Daten wurde abgeschlossen.");
        }

        /// <summary>
        /// Through CallOnReceive: a silent SD backup, then the download and import, then the upload
        /// of ErrorProtocol.txt. On success the UI shows a message, unless a restart is pending,
        /// and cleans the import directory. An available update is offered first; otherwise the
        /// restart handling follows. On failure the import directory is also cleaned, so partly
        /// downloaded files are not imported later.
        /// </summary>
        public void OnReceive()
        {
            CallOnReceive(() =>
            {
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _logger.InfoFormat("Das Exportieren der Daten auf den FTP-Server wurde abgeschlossen.");
                    _viewHelper.ProgressBarStop();
                    if (!_restartApp)
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderImport),
                            R.GetString(Resource.String.MessageSuccessfulDownloadingData));

                    CleanLocalImportDirectory();

                    if (_viewHelper.UpdateAwailable == true)
                    {
                        _viewHelper.RunOnUiThread(LoadInstallationFile);
                    }
                    else
                    {
                        RestartApplicationIfNeeded(_restartApp);
                    }

                    CloseConnection();
                });
            }, errMsg =>
            {
                CloseConnection();
                CleanLocalImportDirectory(); 
                _viewHelper.RunOnUiThread(() =>
                {
                    CloseConnection();
                    _viewHelper.ProgressBarStop();
                    ShowMessageCloseProgressBar(errMsg);
                });
            });
        }

        /// <summary>
        /// Asks whether to install an available update. "Yes" downloads the installation file on a
        /// guarded worker and hands the local path to the installer. "No" goes on with the normal
        /// restart handling. When a worker is still alive, "Yes" does nothing.
        /// </summary>
        private void LoadInstallationFile()
        {
            _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderInfo), R.GetString(Resource.String.MessageUpdateIsAwailable), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
            {
                if (_ftpClient != null)
                {
                    if (currentThread == null || !currentThread.IsAlive)
                    {
                        _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageLoadingInstallationFile));
                        Thread thread = new Thread(() =>
                        {
                            LoadNewAppVersionAndUpdate(errMsg =>
                            {
                                _viewHelper.RunOnUiThread(() =>
                                {
                                    _viewHelper.ProgressBarStop();
                                    ShowMessageCloseProgressBar(errMsg);
                                });
                            }, () =>
                            {
                                _viewHelper.ProgressBarStop();
                                var fileName = "Examplesoft.Norsavan.Pellevik-Signed.apk";
                                var localdest = Path.Combine(_viewHelper.DirectoryApp, fileName);

                                _viewHelper.StartInstallation(localdest);
                            });
                        });
                        thread.IsBackground = true;
                        thread.Name = "UploadFiles";
                        thread.Start();
                        Thread.MemoryBarrier();
                        currentThread = thread;
                    }

                }
            }, () =>
            {
                RestartApplicationIfNeeded(_restartApp);
            }
                    );
        }

        /// <summary>
        /// Through CallOnSend: a silent SD backup, then the UploadFiles chain. On success it shows
        /// the export summary taken from _exportProtocol, then the success message.
        /// </summary>
        public void OnSend()
        {
            CallOnSend(() =>
            {
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    ShowExportCompleteDialog();
                    _logger.InfoFormat("Senden der Daten wurde abgeschlossen.");
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExport),
                        R.GetString(Resource.String.MessageUploadingDataSuccessfull));
                });
            }, errMsg =>
            {
                
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    ShowMessageCloseProgressBar(errMsg);
                });
            });
        }

        /// <summary>
        /// Through CallSendAndReceive: a silent SD backup, then upload and download, then the
        /// upload of ErrorProtocol.txt. The export summary dialog decides what follows: confirming
        /// it offers the update when one is available, and otherwise runs the restart handling with
        /// the _restartApp value set by the import.
        /// </summary>
        public void OnSendAndReceive()
        {
            _logger.InfoFormat("Senden und Empfangen der Daten starten...");
            CallSendAndReceive(() =>
            {
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();

                    if (!_restartApp)
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExport),
                            R.GetString(Resource.String.MessageUploadingDataSuccessfull));

        
                    CleanLocalImportDirectory();

                    if (_viewHelper.UpdateAwailable == true)
                    { 
                        ShowExportCompleteDialogAndSubmitRestart(() =>
                        {
                            LoadInstallationFile();
                        });
                    }
                    else
                    {
                        ShowExportCompleteDialogAndSubmitRestart(() =>  RestartApplicationIfNeeded(_restartApp));
                    }
                    _logger.InfoFormat("Senden der Daten wurde abgeschlossen.");

                });
            }, errMsg =>
            {
                CloseConnection();
                CleanLocalImportDirectory();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    ShowMessageCloseProgressBar(errMsg);
                });
            });
        }

        /// <summary>
        /// Switches to the export protocol overview with its own presenter. Its
        /// ReturnToDataTransfer event brings this view back through
        /// ExportProtocolOverviewPresenter_ReturnToDataTransfer.
        /// </summary>
        public void OnShowExportProtocolOverview()
        {
            var exportProtocolOverviewPresenter = new ExportProtocolOverviewPresenter((IExportProtocolOverviewView)_viewHelper.SwitchView(ViewDefinitions.ExportProtocolOverview, false), _viewHelper);
            exportProtocolOverviewPresenter.ReturnToDataTransfer += ExportProtocolOverviewPresenter_ReturnToDataTransfer;
        }

        #region Import "new" Export "new"

        /// <summary>
        /// Needs a client from an earlier connection. Otherwise it warns about a missing internet
        /// connection. The guarded worker refreshes log.pr2 and fetches the .pl2 protocol, then
        /// cleans the import directory, exports CSV data and uploads it. The download starts only
        /// after the upload succeeded and the records were marked as sent.
        /// </summary>
        public void UploadFilesAndDownloadFiles(Action successAction, Action<string> failedAction)
        {
            if (_ftpClient != null)
            {

                if (currentThread == null || !currentThread.IsAlive)
                {
                    _logger.InfoFormat("Start Download/Upload of Files...");
                    _viewHelper.RunOnUiThread(() =>
                    {
                        // The progress bar is started through RunOnUiThread, so this public method
                        // also works when called from a non-UI thread.
                        _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageUploadingData));
                    });
                    Thread thread = new Thread(() =>
                    {
                        DownloadConnectionProtocolFile(() =>
                        {
                            DownloadProtocolFile(() =>
                            {
                                CleanLocalImportDirectory();

                                _logger.InfoFormat("Start Uploading Files...");
                                // This export passes true as the helper's second argument; the
                                // send-only and backup paths pass false.
                                var helper = new ExportHelper(_viewHelper, true);
                                if (!helper.CreateCsvData(ref _exportProtocol))
                                {
                                    _logger.ErrorFormat("Beim Erstellen der Export-Dateien ist ein Fehler aufgetreten!");
                                    failedAction?.Invoke("Beim Erstellen der Export-Dateien ist ein Fehler aufgetreten, das Hochladen wird abgebrochen!");
                                    return;
                                }

                                // The connection result is not checked here because UploadData
                                // tests the connection again and reports a failure itself.
                                PrepareFtpConnection();
                                var resultUpload = UploadData(failedAction);

                                CloseConnection();

                                if (resultUpload)
                                {
                                    if (ResetDataInDatabaseAfterExport())
                                    {
                                        CleanInventoryEntries();
                                        DownloadDataAfterSuccessfullUpload(successAction, failedAction);
                                    }
                                    else
                                    {
                                        failedAction?.Invoke("Nach dem Export, konnten die versendeten Datensätze nicht als versendet markiert werden!");
                                    }
                                }
                                else
                                {
                                    _logger.InfoFormat("Failed to Upload some Files to Server Error");
                                    failedAction?.Invoke(R.GetString(Resource.String.FailedToUploadAllData));
                                }
                            },
                            failedAction);
                        },
                        failedAction);
                    });
                    thread.IsBackground = true;
                    thread.Name = "DownloadUploadFiles";
                    thread.Start();
                    Thread.MemoryBarrier();
                    currentThread = thread;
                }


            }
            else
            {
                _viewHelper.ShowDialogMessage("Warnung",
                    "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                _logger.ErrorFormat("Failed to Connect to FTP in UploadFilesAndDownloadFiles");
            }
        }

        /// <summary>
        /// Order: a silent SD backup, then DownloadFiles. ErrorProtocol.txt is uploaded only after
        /// the download and import finished and raised their success callback.
        /// </summary>
        private void CallOnReceive(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Das Exportieren der Daten auf den FTP-Server starten...");

            CheckConnection(
                () =>
                {
                    OnBackupDB(false);
                    DownloadFiles(() =>
                    {
                        UploadErrorProtocolFile(successAction, failedAction);
                    },
                    failedAction);
                }, () =>
                {
                    CloseConnection();
                    _viewHelper.ShowDialogMessage("Warnung", "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                });
        }

        /// <summary>
        /// A silent SD backup comes before the upload chain, so a local copy of the database exists
        /// before any records are marked as sent.
        /// </summary>
        private void CallOnSend(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Senden der Daten starten...");
            CheckConnection(
                () =>
                {
                    OnBackupDB(false);
                    UploadFiles(successAction, failedAction);
                }, () =>
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                });
        }

        /// <summary>
        /// The ErrorProtocol.txt upload is chained after the full upload-and-download run. Its
        /// callbacks receive the caller's success and failure actions.
        /// </summary>
        private void CallSendAndReceive(Action successAction, Action<string> failedAction)
        {
            CheckConnection(() =>
            {
                OnBackupDB(false);
                UploadFilesAndDownloadFiles(() =>
                {
                    UploadErrorProtocolFile(successAction, failedAction);
                    _logger.InfoFormat("Senden und Empfangen der Daten wurde abgeschlossen.");
                }, failedAction);
            },
           () =>
           {
               _viewHelper.ShowDialogMessage("Warnung",
                   "Internetverbindung fehlt, oder sehr schlechter Empfang!");
           });
        }

        /// <summary>
        /// Runs on the worker thread. Old export protocols are deleted, the progress text switches
        /// to "downloading", and the data is downloaded. On the UI thread, documents are imported
        /// whether or not the download succeeded. CSV files are then imported on success, or every
        /// import file is deleted on failure, so an incomplete set is never parsed.
        /// </summary>
        private void DownloadDataAfterSuccessfullUpload(Action successAction, Action<string> failedAction)
        {

            _exportProtocolRep.DeleteOldExportProtocols();
            _logger.InfoFormat("Finish Uploading of Files...");
            _viewHelper.RunOnUiThread(() =>
            {
                _viewHelper.ProgressBarStop();
                _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageDownloadingData));
            });
            bool result = false;
            result = DownloadData(failedAction);

            CloseConnection();

            _viewHelper.RunOnUiThread(() =>
            {
                _viewHelper.ProgressBarStop();

                var documentsImporter = new ImportDocumentsHelper(_viewHelper);
                documentsImporter.StartImportOfDocuments();

                var importer = new ImportCSVHelper(_viewHelper, false);
                if (result)
                {
                    // successAction is deferred until parsing finishes, so _restartApp holds the
                    // import's result when OnSendAndReceive reads it.
                    importer.FinishParsingImportedData += restart =>
                    {
                        _viewHelper.ProgressBarStop();
                        _restartApp = restart;
                        successAction?.Invoke();
                    };
                    importer.StartImportOfCSVFiles(ref _someDataToImportIsPresent);
                }
                else
                {
                    importer.DeleteAllImportFiles();
                    _logger.InfoFormat("Failed to Download some Files from Server, delete all Imported Files");
                    failedAction?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                }
            });
            _logger.InfoFormat("Finish Download of Files...");
        }

        /// <summary>
        /// Completion handler for the local import: it stops the progress bar and acts further only
        /// when the import asks for a restart.
        /// </summary>
        private void ImportCSVHelper_FinishParsingImportedData(bool restart)
        {
            _viewHelper.ProgressBarStop();
            if (restart)
            {
                _logger.InfoFormat("ImportCSVHelper_FinishParsingImportedData(): Anwendung wird neugestartet....");

                RestartApplicationIfNeeded(restart);
            }
        }

        /// <summary>
        /// Takes the installation file from the technician's Update folder when version.txt was
        /// found there, and from the public Update folder otherwise. The local file is deleted
        /// first, so an old package can't be installed. The download is verified by FluentFTP with
        /// retries and then by comparing sizes. A missing remote folder is reported as
        /// "installation file not found".
        /// </summary>
        private void LoadNewApk(Action<string> DownloadFailed, Action DownloadSuccess)
        {
            try
            {
                if (_ftpClient != null && PrepareFtpConnection())
                {
                    var fileName = "Examplesoft.Norsavan.Pellevik-Signed.apk";
                    var localdest = Path.Combine(_viewHelper.DirectoryApp, fileName);
                    var source_path = "";
                    var source_file = "";
                    if (_localUpdateFound)
                    {
                        source_file = Path.Combine(_technicianUpdateFolderFTP, fileName);
                        source_path = _technicianUpdateFolderFTP;
                    }
                    else
                    {
                        source_file = Path.Combine(_publicUpdateFolderFTP, fileName);
                        source_path = _publicUpdateFolderFTP;
                    }

                    if (File.Exists(localdest))
                        File.Delete(localdest);

                    if (_ftpClient.DirectoryExists(source_path))
                    {
                        if (_ftpClient.FileExists(source_file))
                        { 
                        bool result = _ftpClient.DownloadFile(localdest, source_file, FtpLocalExists.Overwrite, FtpVerify.Retry) == FtpStatus.Success;
                        var localdest2 = new FileInfo(localdest);
                        var fileLength = _ftpClient.GetFileSize(source_file);

                        if (!result || result && localdest2?.Length != fileLength)
                        {
                            DownloadFailed?.Invoke(R.GetString(Resource.String.FailedToDownloadAllData));
                            _logger.InfoFormat("Size of File on Server=" + fileLength + ", Downloaded local File =" + localdest2?.Length);
                        }
                        else
                        {
                            DownloadSuccess?.Invoke();
                        }
                    }
                    }
                    else
                    {
                        DownloadFailed?.Invoke("Die Installations-Datei wurde nicht gefunden!");
                    }
                }
                else
                {
                    _logger.InfoFormat("FTP-Connection Failed in LoadNewApk()");
                    DownloadFailed?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                }
            }
            catch (Exception e)
            {
                DownloadFailed?.Invoke("Cant Download Installation File ex:" + e.Message);
                _logger.ErrorFormat("Cant Download Installation File ex:" + e.Message);
            }
        }

        /// <summary>
        /// Thin wrapper around LoadNewApk, keeping the same callbacks.
        /// </summary>
        private void LoadNewAppVersionAndUpdate(Action<string> downloadFailed, Action downloadSuccess)
        {
            LoadNewApk(downloadFailed, downloadSuccess);
        }

        #endregion

        #region  Support Functions

        /// <summary>
        /// Runs on the worker thread after log.pr2 was refreshed. BackupDBOnFTP reports its own
        /// failures. The connection is closed afterwards, and successAction is sent to the UI
        /// thread only when the backup succeeded.
        /// </summary>
        public void BackupDatabaseToFTP(Action successAction, Action<string> failedAction)
        {
            bool result = false;
            try
            {
                _logger.InfoFormat("Start Upload Database to FTP-Server...");
                result = BackupDBOnFTP(failedAction);

                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    if (result)
                        successAction?.Invoke();
                });
                _logger.InfoFormat("Finish Upload Database.");
            }
            catch (Exception e)
            {
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedtoBackupDB));
                _logger.ErrorFormat("BackupDatabaseToFTP():Failed to BackupDB to FTP result:" + result + "ex:" +
                                 e.ToString());
            }

        }
        /// <summary>
        /// The success callback already runs on the UI thread because BackupDatabaseToFTP posts it
        /// there. Failures reach ShowMessageCloseProgressBar, which posts to the UI thread itself.
        /// </summary>
        public void OnBackupDBFTP()
        {
            CallBackupDatabase(() =>
            {
                CloseConnection();
                _viewHelper.ProgressBarStop();
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExport),
                    R.GetString(Resource.String.MessageBackupDBSuccessfull));
            }, errMsg =>
            {
                CloseConnection();
                ShowMessageCloseProgressBar(errMsg);
            });
        }

        /// <summary>
        /// Guarded worker: refresh log.pr2 first, then upload the database. Nothing starts when no
        /// client exists yet or when another worker is still alive.
        /// </summary>
        private void CallBackupDatabase(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Das Sichern der Datatenbank auf den FTP-Server starten...");

            CheckConnection(
                () =>
                {
                    if (_ftpClient != null)
                    {

                        if (currentThread == null || !currentThread.IsAlive)
                        {
                            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageUploadingData));
                            Thread thread = new Thread(() =>
                            {
                                DownloadConnectionProtocolFile(() =>
                                {
                                    BackupDatabaseToFTP(successAction, failedAction);
                                    _logger.InfoFormat("Das Sichern der Datatenbank auf den FTP-Server abgeschlossen.");
                                }, failedAction);
                            });
                            thread.IsBackground = true;
                            thread.Name = "UploadFiles";
                            thread.Start();
                            Thread.MemoryBarrier();
                            currentThread = thread;
                        }

                    }
                }, () =>
                {
                    _viewHelper.ShowDialogMessage("Warnung",
                        "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                });
        }

        /// <summary>
        /// Posts to the UI thread, so it can be called from worker threads. It closes the
        /// connection, stops the progress bar and shows msg as a warning.
        /// </summary>
        private void ShowMessageCloseProgressBar(string msg)
        {
            _viewHelper.RunOnUiThread(() =>
            {
                CloseConnection();
                _viewHelper.ProgressBarStop();
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), msg);
            });
        }

        /// <summary>
        /// The flag is cleared first and set again only for the two connected states. With a
        /// connection, the functions stay disabled while IsAnyProcessActive reports a running
        /// process. For example, on Wi-Fi with an active process and a role other than
        /// PROGRAMMART_EBB, the flag is true but the buttons stay off.
        /// </summary>
        public void NetworkStatusChanged(NetworkState state)
        {
            _networkConnectionAvailable = false;

            switch (state)
            {

                case NetworkState.Unknown:
                    _networkConnectionAvailable = false;
                    _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, false);
                    _dataTransferView.Status = "Internetverbindung: Unbekannt";
                    _logger.InfoFormat("Internetverbindung: Unbekannt");
                    break;
                case NetworkState.ConnectedWifi:
                    _networkConnectionAvailable = true;

                    if (!IsAnyProcessActive())
                    {
                        _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, true);
                    }
                    else
                    {
                        _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, false);
                    }
                    _dataTransferView.Status = "Internetverbindung: Verbunden (Wifi)";
                    _logger.InfoFormat("Internetverbindung: Verbunden (Wifi)");
                    break;
                case NetworkState.ConnectedData:
                    _networkConnectionAvailable = true;

                    if (!IsAnyProcessActive())
                    {
                        _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, true);
                    }
                    else
                    {
                        _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, false);
                    }
                    _dataTransferView.Status = "Internetverbindung: Verbunden (Mobil)";
                    _logger.InfoFormat("Internetverbindung: Verbunden (Mobil)");
                    break;
                case NetworkState.Disconnected:
                    _networkConnectionAvailable = false;
                    _dataTransferView.EnableViewElements(DataTransferViewElements.FUNCTIONS, false);
                    _dataTransferView.Status = "Internetverbindung: Getrennt";
                    _logger.InfoFormat("Internetverbindung: Getrennt");
                    break;
            }
        }

        /// <summary>
        /// Uploads the database, log.txt and the FTP trace log for support. It uses the same
        /// guarded worker pattern as the database backup, and reports the result on the UI thread.
        /// </summary>
        public void OnSupport()
        {
            CallUploadSupportFiles(() =>
            {
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExport),
                        R.GetString(Resource.String.MessageBackupDBAndLogSuccessfull));
                });
            }, errMsg =>
            {
                CloseConnection();
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.ProgressBarStop();
                    ShowMessageCloseProgressBar(errMsg);
                });
            });
        }

        /// <summary>
        /// LogManager.Shutdown closes all log4net appenders before the log file is uploaded, so
        /// _logger writes nothing while this runs. Messages meant for the log are collected in
        /// cashedLogs, and RestartLogger writes them on the success and exception paths. Missing
        /// local files are skipped. The first upload that fails or has the wrong size ends the
        /// method through failedAction.
        /// </summary>
        private void BackupForSupport(Action successAction, Action<string> failedAction)
        {
            
            LogManager.Shutdown();
            var cashedLogs = new StringBuilder();
            cashedLogs.Append("Start cashing log-Entries...");

            var localDB = _viewHelper.DatabaseInNewHiddenDirectory;
            var localLog = Path.Combine(_viewHelper.DirectoryApp, "log.txt");
            var localFtpLog = Path.Combine(_viewHelper.DirectoryApp, "ftp_log.txt");
            try
            {
                var databaseNameRemote = FtpHelper.CombineVirtualPath(_technicianBackupFolderFTP, "norsavan.db");
                var logFileRemote = FtpHelper.CombineVirtualPath(_technicianBackupFolderFTP, "log.txt");
                var ftpLogFileRemote = FtpHelper.CombineVirtualPath(_technicianBackupFolderFTP, "ftp_log.txt");
                if (_ftpClient != null && PrepareFtpConnection())
                {
                    if (!_ftpClient.DirectoryExists(_technicianBackupFolderFTP))
                        _ftpClient.CreateDirectory(_technicianBackupFolderFTP);
                    if (File.Exists(localDB))
                    {
                        if (_ftpClient.FileExists(databaseNameRemote))
                        {
                            _ftpClient.DeleteFile(databaseNameRemote);
                        }

                        bool response = _ftpClient.UploadFile(localDB, databaseNameRemote) == FtpStatus.Success;
                        var localdest = new FileInfo(localDB);
                        var fileLength = _ftpClient.GetFileSize(databaseNameRemote);

                        if (!response || response && localdest?.Length != fileLength)
                        {
                            cashedLogs.Append("Datenbank wurde nicht vollständig übertragen, die Grösse der Datanbank auf dem Server ist anderes als die lokale auf dem Gerät \n");
                            failedAction?.Invoke(
                                "Bei der Sicherung der Datenbank auf dem FTP-Server ist ein Fehler aufgetreten!");
                            return;
                        }
                    }


                    if (File.Exists(localLog))
                    {
                        if (_ftpClient.FileExists(logFileRemote))
                        {
                            _ftpClient.DeleteFile(logFileRemote);
                        }

                        bool response = _ftpClient.UploadFile(localLog, logFileRemote) == FtpStatus.Success;
                        var localdest = new FileInfo(localLog);
                        var fileLength = _ftpClient.GetFileSize(logFileRemote);
                        if (!response || response && localdest?.Length != fileLength)
                        {
                            cashedLogs.Append("Log-Datei wurde nicht vollständig übertragen, die Grösse der Datanbank auf dem Server ist anderes als die lokale auf dem Gerät \n");
                            failedAction?.Invoke(
                                "Bei der Sicherung der Log.txt auf dem FTP-Server ist ein Fehler aufgetreten!");
                            return;
                        }
                    }

                    if (File.Exists(localFtpLog))
                    {
                        // The trace file is copied into the import directory and the copy is
                        // uploaded. Tracing may still be writing to ftp_log.txt during the
                        // transfer itself.
                        var localFtpLogWithNewName = Path.Combine(_viewHelper.DirectoryImport, "ftp_log.txt");

                        File.Copy(localFtpLog, localFtpLogWithNewName, true);

                        if (File.Exists(localFtpLogWithNewName))
                        {
                            if (_ftpClient.FileExists(ftpLogFileRemote))
                            {
                                _ftpClient.DeleteFile(ftpLogFileRemote);
                            }

                            bool response = _ftpClient.UploadFile(localFtpLogWithNewName, ftpLogFileRemote) == FtpStatus.Success;
                            var localdest = new FileInfo(localFtpLogWithNewName);
                            var fileLength = _ftpClient.GetFileSize(ftpLogFileRemote);
                            if (!response || response && localdest?.Length != fileLength)
                            {
                                cashedLogs.Append("Log-Datei wurde nicht vollständig übertragen, die Grösse der Datanbank auf dem Server ist anderes als die lokale auf dem Gerät \n");
                                failedAction?.Invoke(
                                    "Bei der Sicherung der Log.txt auf dem FTP-Server ist ein Fehler aufgetreten!");
                                return;
                            }
                        }
                    }


                    CloseConnection();
                    RestartLogger(cashedLogs);
                    _logger.InfoFormat("Finish Upload Database.");
                    successAction?.Invoke();
                }
                else
                {
                    _logger.InfoFormat("FTP-Connection Failed in BackupForSupport()");
                    failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in BackupForSupport()" + e.Message);
                RestartLogger(cashedLogs);

                _logger.InfoFormat("Ein unerwartete Fehler ist beim Sichern der Datenbank auf dem FTP-Server aufgerteten, Ex:" + e.Message);
                failedAction?.Invoke(R.GetString(Resource.String.FailedToUploadAllData));
            }
        }

        /// <summary>
        /// Guarded worker: refresh log.pr2 first, then run the support upload. Nothing starts
        /// without a client or while another worker is alive.
        /// </summary>
        private void CallUploadSupportFiles(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Das Sichern der Datatenbank auf den FTP-Server starten...");

            CheckConnection(
                () =>
                {
                    if (_ftpClient != null)
                    {

                        if (currentThread == null || !currentThread.IsAlive)
                        {
                            _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageUploadingData));
                            Thread thread = new Thread(() =>
                            {
                                DownloadConnectionProtocolFile(() =>
                                {
                                    BackupForSupport(successAction, failedAction);
                                    _logger.InfoFormat("Das Sichern der Datatenbank und Log.txt für Supportzwecke auf den FTP-Server ist abgeschlossen.");
                                }, failedAction);
                            });
                            thread.IsBackground = true;
                            thread.Name = "UploadFiles";
                            thread.Start();
                            Thread.MemoryBarrier();
                            currentThread = thread;
                        }

                    }
                }, () =>
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                });
        }

        /// <summary>
        /// The view helper sets up logging again, and a fresh logger is fetched because the old one
        /// was shut down. All cached messages are written as a single error entry.
        /// </summary>
        private void RestartLogger(StringBuilder logs)
        {
            _viewHelper.InitLogger();
            _logger = LogManager.GetLogger("Datatransfer");
            _logger.InfoFormat("Logger wurde erneut initialisiert");
            _logger.InfoFormat("Write cashed Log-Entries to DB wurde erneut initialisiert");
            _logger.ErrorFormat(logs.ToString());
        }

        /// <summary>
        /// Counts records already sent in the interval and stops with a warning when there are
        /// none. Otherwise the dates are widened to whole days. For example, a start of 5 March
        /// 14:20 becomes 5 March 00:00:00, and an end of 7 March 09:00 becomes 7 March 23:59:59.
        /// Both dates must have values once any count is non-zero. The export tables are cleaned
        /// after success and after failure.
        /// </summary>
        public void OnResendData(DateTime? dateMin, DateTime? dateMax)
        {
            var insCount = _inseminationsRep.AmountOfSendInseminationsInTimeIntervall(dateMin, dateMax);
            var serCount = _servicesRep.AmountOfSendServicesInTimeIntervall(dateMin, dateMax);
            var movCount = _movementsRep.AmountOfMovementsInTimeIntervall(dateMin, dateMax);
            if (insCount == 0 && serCount == 0 && movCount == 0)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageNoInseminationsOrServicesToResend));
                return;
            }
            _dateTimeMin = new DateTime(dateMin.Value.Year, dateMin.Value.Month, dateMin.Value.Day, 0, 0, 0);
            _dateTimeMax = new DateTime(dateMax.Value.Year, dateMax.Value.Month, dateMax.Value.Day, 23, 59, 59);
            _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderExport), R.GetString(Resource.String.ConfirmResendData), R.GetString(Resource.String.ButtonTextOK),
                         R.GetString(Resource.String.ButtonTextCancel),() =>
                     {
                         CallOnReSend(() =>
                         {
                             _viewHelper.RunOnUiThread(() =>
                             {
                                 _viewHelper.ProgressBarStop();
                                 ShowExportCompleteDialog();
                                 _exportTablesRep.CleanExportTables();
                                 _logger.InfoFormat("Senden der Daten wurde abgeschlossen.");
                                 _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderExport),
                                     R.GetString(Resource.String.MessageUploadingDataSuccessfull));
                             });
                         }, errMsg =>
                         {
                             _viewHelper.RunOnUiThread(() =>
                             {
                                 _viewHelper.ProgressBarStop();
                                 ShowMessageCloseProgressBar(errMsg);
                                 _exportTablesRep.CleanExportTables();
                             });
                         });
                     }, () => { return; });

           
        }

        /// <summary>
        /// No SD backup runs before a resend, unlike a normal send.
        /// </summary>
        private void CallOnReSend(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Senden der Daten starten...");
            CheckConnection(
                () =>
                {
                    UploadFilesResend(successAction, failedAction);
                }, () =>
                {
                    _viewHelper.ShowDialogMessage("Warnung", "Internetverbindung fehlt, oder sehr schlechter Empfang!");
                });
        }

        /// <summary>
        /// The helper is given the third argument true and the day range from OnResendData, so only
        /// data in that range is exported again. No connection is opened here because UploadData
        /// connects itself. After the upload, inventories are set to sent; the send status of the
        /// other records is left unchanged.
        /// </summary>
        private void ExecuteUploadFilesToResend(Action successAction, Action<string> failedAction)
        {
            _logger.InfoFormat("Start Uploading Files on FTP-Server.");

            var helper = new ExportHelper(_viewHelper, false, true)
            {DateTimeMax = _dateTimeMax, DateTimeMin = _dateTimeMin};
            if (!helper.CreateCsvData(ref _exportProtocol))
            {
                failedAction?.Invoke("Beim Erstellen der Export-Dateien ist ein Fehler aufgetreten, das Hochladen wird abgebrochen!");
                return;
            }

            var result = UploadData(failedAction);
            CloseConnection();

            _viewHelper.RunOnUiThread(() =>
            {
                _viewHelper.ProgressBarStop();
                if (result)
                {
                    if (SetInventoriesToSend())
                    {

                            CleanInventoryEntries();
                            _exportProtocolRep.DeleteOldExportProtocols();
                            successAction?.Invoke();

                    }
                    else
                    {
                        failedAction?.Invoke("Inventureinträge konnten nicht auf versendet gesetzt werden!");
                    }

                }
                else
                {
                    failedAction?.Invoke("Beim Hochladen der Daten ist ein Fehler aufgetreten!");
                }
            });

            _logger.InfoFormat("Finish Upload of Files...");
        }
        /// <summary>
        /// Same three-step chain as UploadFiles, ending in the resend export instead of the normal
        /// one. Without a client it reports an FTP connection error at once.
        /// </summary>
        private void UploadFilesResend(Action actionSuccess, Action<string> failedAction)
        {
            if (_ftpClient != null)
            {

                if (currentThread == null || !currentThread.IsAlive)
                {
                    _viewHelper.ProgressBarStart(R.GetString(Resource.String.MessageUploadingData));
                    Thread thread = new Thread(() =>
                    {
                        DownloadConnectionProtocolFile(() =>
                        {
                            DownloadProtocolFile(() =>
                            {
                                ExecuteUploadFilesToResend(actionSuccess, failedAction);
                            },
                               failedAction);
                        },
                        failedAction);
                    });
                    thread.IsBackground = true;
                    thread.Name = "UploadFiles";
                    thread.Start();
                    Thread.MemoryBarrier();
                    currentThread = thread;
                }


            }
            else
            {
                _logger.InfoFormat("FTP-Connection Failed in UploadFiles");
                failedAction?.Invoke(R.GetString(Resource.String.ErrorMessageFailedConnectToFTP));
            }
        }




        #endregion




        #endregion

        #region Log to File from FTP

        /// <summary>
        /// Turning tracing on first points FtpTrace at ftp_log.txt in the app directory and then
        /// enables it. Turning it off clears the tracing flag and shows a message saying it will be
        /// deactivated after the app restarts.
        /// </summary>
        public void FtpLogOn(bool turnFtpOn)
        {
            if (turnFtpOn)
            {
                CreateLogFile();
                FtpTrace.EnableTracing = true;

            }
            else
            {
                FtpTrace.EnableTracing = false;
                _viewHelper.ShowDialogMessage("Warnung", "Wird nach dem Neustart der App deaktiviert.");
            }
        }


        #endregion
    }

}
