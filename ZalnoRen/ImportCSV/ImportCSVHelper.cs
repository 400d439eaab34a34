/*
 * Imports a batch of CSV and settings files from the app's import directory into the SQLite
 * repositories on a background thread, then cleans up and reports the outcome.
 * StartImportOfCSVFiles checks that a regular technician exists and that the import directory
 * holds files, starts a progress bar and launches StartImport on a new thread unless the previous
 * one is still alive. StartImport optionally backs up unsent inseminations and movements, then
 * runs ImportReceivedFiles, which calls one helper per data kind in a fixed order and collects
 * their error entries. Afterwards it writes ErrorProtocol.txt, shows a toast, deletes the non-PDF
 * import files and raises FinishParsingImportedData with the restart decision. Most helpers
 * receive the repository instances held in this object's fields.
 */
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using static ZalnoRen.Database.SQLiteDbHelper;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV.animals;
using ZalnoRen.ImportCSV.bullStocks;
using ZalnoRen.ImportCSV.bulls;
using ZalnoRen.ImportCSV.breedValues;
using ZalnoRen.ImportCSV.charges;
using ZalnoRen.ImportCSV.codesets;
using ZalnoRen.ImportCSV.farms;
using ZalnoRen.ImportCSV.masterdata;
using ZalnoRen.ImportCSV.inseminationDatasets;
using ZalnoRen.ImportCSV.servicefees;
using ZalnoRen.ImportCSV.storageForBulls;
using ZalnoRen.ImportCSV.storageForFarms;
using ZalnoRen.ImportCSV.technician;
using ZalnoRen.ImportCSV.ftpSettings;
using ZalnoRen.ImportCSV.subSettings;
using ZalnoRen.MVP.FarmsOverview;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace ZalnoRen.ImportCSV
{
    public class ImportCSVHelper
    {
        /// <summary>
        /// Dialogs, toasts, the progress bar, view switching and the import and export directory
        /// paths all come from this view helper; calls made from the worker thread go through its
        /// MainUI and RunOnUiThread methods.
        /// </summary>
        private IViewHelper _viewHelper;
        /// <summary>
        /// Holds the last started worker, so StartImportOfCSVFiles does not start a second import
        /// while that thread is alive.
        /// </summary>
        private Thread currentImportThread;
        /// <summary>
        /// Holds the User returned by SettingsHelper.GetRegularTechnician; it is read at each start
        /// and handed to every import helper.
        /// </summary>
        private User _currentRegularTechnicianNumber;
        /// <summary>
        /// Set from the constructor's automatic argument; when true, StartImport does not open the
        /// farm storages view after the import.
        /// </summary>
        private bool _automaticDatatransfer;
        private string _importFilesPath = "";
        private string _exportFilesPath = "";
        /// <summary>
        /// Lives in the export directory, not the import directory, so DeleteAllImportFiles does
        /// not remove it.
        /// </summary>
        private string _errorProtocolFilePath = "";
        private string _currentEmployeeNumber = "";
        /// <summary>
        /// Copied from the master settings helper after its import; when true, RemoveFilesRestart
        /// resets the regular technician file setting and the database key.
        /// </summary>
        private bool _createNewDatabase = false;
        private bool _restartTheApp = false;
        private ILog _logger = LogManager.GetLogger("ImportCSVHelper");  
        /// <summary>
        /// Target encoding used by ChangeEncodingForAllImportFiles when it rewrites the import
        /// files.
        /// </summary>
        private Encoding _encodingType = Encoding.UTF8;

        // Repositories
        private IRepositoryCodesets _codesetsRepo = new RepositoryCodesetsSqlite();

        private IRepositoryFarms _farmsRepo = new RepositoryFarmsSqlite();

        private IRepositoryAnimals _animalsRepo = new RepositoryAnimalsSqlite();

        private IRepositoryUsers _usersRepo = new RepositoryUsersSqlite();

        private IRepositoryBulls _bullsRepo = new RepositoryBullsSqlite();

        private IRepositoryServiceFee _serviceFeesRepo = new RepositoryServiceFeeSqlite();

        private IRepositorySettings _settingsRepo = new RepositorySettingsSqlite();

        private IRepositoryBullStocks _bullStocksRepo = new RepositoryBullStocksSqlite();

        private IRepositoryInseminations _inseminationsRepo = new RepositoryInseminationsSqlite();

        private IRepositoryServices _miscellaneousServicesRepo = new RepositoryServicesSqlite();

        private IRepositoryProcess _processRepo = new RepositoryProcessSqlite();

        private IRepositoryCharge _chargesRepo = new RepositoryChargeSqlite();

        private IRepositoryBreedValues _breedValuesRepo = new RepositoryBreedValuesSqlite();

        private IRepositoryFarmStorages _farmStorageRepo = new RepositoryFarmStoragesSqlite();

        private IRepositoryBullStorages _bullStoragesRepo = new RepositoryBullStoragesSqlite();

        private IRepositoryDataEntryLogSqlite _dataEntryLogRepo = new RepositoryDataEntryLogSqlite();

        private RepositoryExportTablesSqlite _exportTablesRepo = new RepositoryExportTablesSqlite();

        /// <summary>
        /// Defines if the not yet sent data will be backed up before import
        /// </summary>
        public bool justReceive;

        /// <summary>
        /// Computed near the end of StartImport and also passed to FinishParsingImportedData;
        /// reading it before the worker has finished gives the value of an earlier run, or false.
        /// </summary>
        public bool RestartTheApp
        {
            get { return _restartTheApp; }
            set { _restartTheApp = value; }
        }

        /// <summary>
        /// Raised as the last step of StartImport, on the worker thread, with the restart decision
        /// as argument, so handlers run on that thread.
        /// </summary>
        public event Action<bool> FinishParsingImportedData;

        /// <summary>
        /// Creates the import directory if it is missing and deletes any ErrorProtocol.txt in the
        /// export directory, so WriteErrorToProtocolFile, which opens with OpenOrCreate and does
        /// not truncate, starts from an empty file.
        /// </summary>
        public ImportCSVHelper(IViewHelper viewHelper, bool justReceive, bool automatic = false)
        {
            this.justReceive = justReceive;
            _automaticDatatransfer = automatic;
            _viewHelper = viewHelper;
            _importFilesPath = _viewHelper.DirectoryImport;
            _exportFilesPath = _viewHelper.DirectoryExport;
            _errorProtocolFilePath = Path.Combine(_exportFilesPath, "ErrorProtocol.txt");

            if (!Directory.Exists(_importFilesPath))
            {
                Directory.CreateDirectory(_importFilesPath);
            }

            if (File.Exists(_errorProtocolFilePath))
            {
                File.Delete(_errorProtocolFilePath);
            }
        } // Import Constructor

        #region Start import
        /// <summary>
        /// dataWasImported becomes true as soon as the import directory contains any file, before
        /// the worker runs, so it tells the caller an import was started, not that it succeeded; it
        /// is left unchanged when no technician is found or the directory is missing.
        /// </summary>
        public void StartImportOfCSVFiles(ref bool dataWasImported)
        {
            SettingsHelper settingsHelper = new SettingsHelper();

            _currentRegularTechnicianNumber = settingsHelper.GetRegularTechnician();
            _currentEmployeeNumber = settingsHelper.GetCurrentNumberOfEmployee();

            // Without a regular technician the helpers would receive null, so the method stops
            // here with a warning and starts nothing.
            if (_currentRegularTechnicianNumber == null)
            {
                _viewHelper.ShowDialogMessageMainUI(Application.Context.GetString(Resource.String.HeaderWarning),
                    Application.Context.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));

                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCurrentTechnicianWasNotFound));

                return;
            }


            if (Directory.Exists(_importFilesPath))
            {
                // "*.*" counts every file, including PDFs and version.txt, so a directory holding
                // only such files still starts an import.
                if (Directory.GetFiles(_importFilesPath, "*.*").Length > 0)
                {
                    dataWasImported = true;

                    _viewHelper.ProgressBarStart(Application.Context.GetString(Resource.String.MessageImportRunning));
                    

                    // If the previous worker is still alive no new thread starts, yet the progress
                    // bar above has already been started and dataWasImported set to true.
                    if (currentImportThread == null || !currentImportThread.IsAlive)
                    {
                        Thread thread = new Thread(new ThreadStart(StartImport));
                        // A background thread does not keep the process alive, so closing the app
                        // ends a running import.
                        thread.IsBackground = true;
                        thread.Name = "ImportCSVData";
                        thread.Start();
                        // The full memory barrier keeps the assignment of currentImportThread
                        // below from being reordered ahead of the start call.
                        Thread.MemoryBarrier();
                        currentImportThread = thread;
                    }
                }
                else
                {
                    dataWasImported = false;
                    _viewHelper.ShowDialogMessageMainUI(Application.Context.GetString(Resource.String.HeaderWarning),
                        Application.Context.GetString(Resource.String.ErrorMessageNoDataToImport));
                    _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNoDataToImport));
                }
            }
            else
            {
                _viewHelper.ShowDialogMessageMainUI(Application.Context.GetString(Resource.String.HeaderWarning),
                    Application.Context.GetString(Resource.String.ErrorMessageImportDirMissing));
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportDirMissing));
            }
        }

        /// <summary>
        /// Change encoding of all csv files
        /// </summary>
        private void ChangeEncodingForAllImportFiles()
        {
           

            try
            {
                // ChangeEncoding catches its own exceptions, so a file that fails to convert does
                // not stop the others; this catch mainly covers a failure while listing the
                // directory.
                if (Directory.Exists(_importFilesPath))
                {
                    string[] importFiles = Directory.GetFiles(_importFilesPath, "*.*");

                    foreach (string currentFile in importFiles)
                    {
                        ChangeEncoding(currentFile, _encodingType);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("Failed to change encoding for import files: " + e.Message);
            }
        }

        /// <summary>
        /// Change encoding
        /// </summary>
        /// <param name="currentFile"></param>
        /// <param name="_encodingType"></param>
        private void ChangeEncoding(string currentFile, Encoding _encodingType)
        {
            try
            {
                // The original is renamed to a .proback copy first so the rewritten file can take
                // the original name; the copy is deleted only after both streams are closed.
                File.Move(@currentFile, currentFile + ".proback");
                StreamWriter sw;
                // The second argument lets StreamReader detect the source encoding from a byte
                // order mark, falling back to UTF-8 when there is none.
                StreamReader sr = new StreamReader(currentFile + ".proback", true);

                // Each branch writes with the requested encoding and any encoding not listed falls
                // through to Encoding.Default. Lines are copied with WriteLine, so every output
                // line, including a last line that had no terminator, ends with
                // Environment.NewLine whatever break the source used.
                if (_encodingType.Equals(Encoding.BigEndianUnicode))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.BigEndianUnicode);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else if (_encodingType.Equals(Encoding.Unicode))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.Unicode);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else if (_encodingType.Equals(Encoding.UTF32))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.UTF32);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else if (_encodingType.Equals(Encoding.UTF7))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.UTF7);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else if (_encodingType.Equals(Encoding.UTF8))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.UTF8);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else if (_encodingType.Equals(Encoding.ASCII))
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.ASCII);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                else
                {
                    sw = new StreamWriter(@currentFile, false, System.Text.Encoding.Default);
                    while (!sr.EndOfStream)
                        sw.WriteLine(sr.ReadLine());
                }
                /*
                 * Close The Read and Write
                 */
                sw.Close();
                sr.Dispose();
                sw.Dispose();
                File.Delete(currentFile + ".proback");
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("Failed to change Encoding for ImportFiles: " + e.Message);
            }
        }

        /// <summary>
        /// Import für alle Stammdaten
        /// </summary>
        private void StartImport()
        {
            // Measures the whole run, from backup to the UI follow-up, for the duration written to
            // the log at the end.
            Stopwatch watch = new Stopwatch();
            watch.Start();

            // importFailed records whether any helper returned false; the three success flags feed
            // the restart decision; openFarmStoragesView is filled from the bull stocks helper.
            bool importFailed = false;
            bool openFarmStoragesView = false;
            bool successFullMasterSettingsImport = false;
            bool successFullFTPImport = false;
            bool successFullSubImport = false;

            List<ImportErrorProtocol> listOfErrors = new List<ImportErrorProtocol>();


            // These three helpers are created here rather than inside ImportReceivedFiles because
            // their FileWasFound properties are read after the import to decide on a restart.
            ImportMasterSettingsHelper importMasterDataHelper = new ImportMasterSettingsHelper(_settingsRepo, _usersRepo);
            ImportFTPSettingsHelper importFTPSettingsHelper = new ImportFTPSettingsHelper(_settingsRepo);
            ImportSubSettingsHelper importSubSettingsHelper = new ImportSubSettingsHelper(_settingsRepo, _codesetsRepo);

            //Backup für Platz schaffen
            if (justReceive)
            {
                // BackupDataForImport first clears the export tables and then fills them with
                // unsent inseminations and movements, before any imported data is written.
                BackupDataForImport();
            }
                

            // Import 
            bool wasSuccessfull = false;
            // The result is false only when the codeset import fails, which skips every later
            // step; failures of the other helpers leave it true and show up only in importFailed.
            wasSuccessfull = ImportReceivedFiles(ref importFailed, ref successFullSubImport, ref successFullFTPImport,
                ref successFullMasterSettingsImport, ref openFarmStoragesView, importMasterDataHelper, importFTPSettingsHelper, importSubSettingsHelper,
                ref listOfErrors);


            //Back to Normal
            if (wasSuccessfull)
            {
                // Runs whenever the codeset import passed, clearing the export tables again,
                // including rows BackupDataForImport put there.
                _exportTablesRepo.CleanExportTables();
            }
            
            
            // AnalyzeDatabase runs whether or not the import succeeded.
            DBHelper.AnalyzeDatabase();
            // Only Restart App if Regular Technician File was sucessfully imported
            // Or if the SubSettings or FTPSettings was sucessfully imported
            RestartTheApp = (successFullMasterSettingsImport && importMasterDataHelper.FileWasFound)
                || (successFullFTPImport && importFTPSettingsHelper.FileWasFound)
                || (successFullSubImport && importSubSettingsHelper.FileWasFound);

            if (!importFailed)
            {
                // Write all errors to ErrorProtocol.txt documents
                WriteErrorToProtocolFile(listOfErrors);
            }
            else
            {
                // Write all errors to ErrorProtocol.txt documents
                WriteErrorToProtocolFile(listOfErrors);
            }

            //Prüfen ob Import erfolgreich war
            if (!importFailed && wasSuccessfull)
            {
                _logger.InfoFormat(Application.Context.GetString(Resource.String.MessageImportWasSuccesfull));
            }
            else
            {
                _logger.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllDataWasSuccessfullyImported));
            }

            // Zeige Toast an
            if (wasSuccessfull)
            {
                _viewHelper.ShowToastMessageMainUI(R.GetString(Resource.String.InfoMessageImportComplete));
            }
            else
            {
                _viewHelper.ShowToastMessageMainUI(R.GetString(Resource.String.ErrorMessageWhileImport));
            }


            // Import files other than PDFs are deleted whatever the result, so a failed run cannot
            // be repeated from the same files without providing them again.
            RemoveFilesRestart(RestartTheApp, importFailed);

            watch.Stop();
            Console.WriteLine("Import finished in -> " + watch.ElapsedMilliseconds + "ms");
            _logger.InfoFormat("Import abgeschlossen, Dauer -> " + watch.ElapsedMilliseconds + "ms");

            SettingsHelper settingsHelper = new SettingsHelper();
            // The farm storages view opens only when no restart is pending, the bull stocks import
            // asked for it, the session user is an admin and the transfer was not automatic; the
            // presenter is created on the UI thread because it switches the current view.
            UserRole roleOfSessionUser = settingsHelper.GetRoleForCurrentUserSession();
            // Main Controller soll die MainUI neuladen
            if (!RestartTheApp
                && openFarmStoragesView
                && roleOfSessionUser == UserRole.Admin
                && !_automaticDatatransfer)
            {
                _logger.InfoFormat("Kein neu start ist erfordert, die Lagerorte Betriebe müssen vorbereitet werden.");
                _viewHelper.RunOnUiThread(() =>
                {
                    FarmStoragesOverviewPresenter farmStoragesOverview =
                        new FarmStoragesOverviewPresenter(
                            _viewHelper.SwitchView(ViewDefinitions.FarmStoragesOverview, false) as IFarmStoragesOverviewView,
                            _viewHelper);
                });
            }

            // The event fires after the error protocol, the file deletion and any queued view
            // switch.
            FinishParsingImportedData?.Invoke(RestartTheApp);
        } // StartImport

        #region All Imports

        /// <summary>
        /// Runs each import helper in a fixed order against the same import directory. Every helper
        /// receives fileEntries by reference, and MergeErrorEntries after each call moves its
        /// entries into listOfErrors and gives fileEntries a fresh list. Only a codeset failure
        /// ends the method early with false; any other failure sets importFailed and the sequence
        /// continues.
        /// </summary>
        private bool ImportReceivedFiles(ref bool importFailed, ref bool successFullSubImport,
            ref bool successFullFTPImport, ref bool successFullMasterSettingsImport, ref bool openFarmStoragesView,
            ImportMasterSettingsHelper masterDataHelper,
            ImportFTPSettingsHelper ftpSettingsHelper, ImportSubSettingsHelper subSettingsHelper,
            ref List<ImportErrorProtocol> listOfErrors)
        {
            List<ImportErrorProtocol> fileEntries = new List<ImportErrorProtocol>();

            // Import Codesets            
            if (
                !new ImportCodesetsHelper().Import(
                    _importFilesPath,
                    _viewHelper,
                    _currentRegularTechnicianNumber,
                    _currentEmployeeNumber,
                    ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfCodesetsFailed));
                importFailed = true;
                _viewHelper.ShowDialogMessageMainUI("Fehler",
                    Application.Context.GetString(Resource.String.ErrorMessageImportOfCodesetsFailed));
                // Returning here skips every later helper, many of which are given _codesetsRepo.
                return false;
            }
            // The cache is refreshed before any later helper runs, so values written by the
            // codeset import are visible to them.
            _codesetsRepo.RefreshCodesetCache();
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import ServiceFee
            if (
                !new ImportServiceFeeHelper(_codesetsRepo, _serviceFeesRepo)
                    .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfServiceFeeFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import Users            
            if (
                !new ImportTechnicianHelper(_usersRepo, _codesetsRepo)
                    .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfUsersFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import Farms                        
            if (
                !new ImportFarmsHelper(_farmsRepo, _codesetsRepo, _usersRepo, _animalsRepo)
                    .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfFarmsFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            //Delete abfragen animals            
            if (
                !new ImportDeleteAnimalsHelper(_codesetsRepo, _farmsRepo, _animalsRepo)
                .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                // Both animal steps log failure with the same message resource, so the log does
                // not tell them apart.
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfAnimalsFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import Animals                        
            if (
                !new ImportAnimalsHelper(_codesetsRepo, _farmsRepo, _animalsRepo)
                    .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfAnimalsFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import Bulls                        
            if (
                !new ImportBullsHelper(_bullsRepo, _codesetsRepo)
                    .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfBullsFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Zuerst Lagerbestände importieren
            ImportBullStocksHelper importBullStocksHelper = new ImportBullStocksHelper(_bullStocksRepo, _bullsRepo, _farmsRepo, _inseminationsRepo, _farmStorageRepo, _bullStoragesRepo, _dataEntryLogRepo);
            if (!importBullStocksHelper.Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfBullsFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);
            // Read even when the bull stocks import failed, so the flag holds whatever the helper
            // set.
            openFarmStoragesView = importBullStocksHelper.OpenFarmStoragesView;

            //Then Inseminations
            if (
            !new ImportInseminationHelper(_inseminationsRepo, _miscellaneousServicesRepo, _codesetsRepo, 
                _processRepo, _animalsRepo, _farmsRepo)
                .Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinImportOfInseminations));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import BreedValues
            if (!new ImportBreedValuesHelper(_breedValuesRepo).Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBreedValuesWereImported));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import MasterData 
            if (!masterDataHelper.Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfMasterDataFailed));
                importFailed = true;
                successFullMasterSettingsImport = false;
            }
            else
            {
                successFullMasterSettingsImport = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);
            // Copied whether or not the master settings import succeeded.
            _createNewDatabase = masterDataHelper.NewRegularTechinician;

            // Import FTPSettings 
            if (!ftpSettingsHelper.Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfFTPDataFailed));
                importFailed = true;
                successFullFTPImport = false;

            }
            else
            {
                successFullFTPImport = true;
            }

            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import SubSettings 
            if (!subSettingsHelper.Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfSubDataFailed));
                importFailed = true;
                successFullSubImport = false;
            }
            else
            {
                successFullSubImport = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import FarmsStorages
            if (!new ImportFarmsStoragesHelper().Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfFarmStoragesFailed));
                importFailed = true;
                successFullSubImport = false;
            }
            else
            {
                successFullSubImport = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import BullStorages
            if (!new ImportStorageForBullsHelper().Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfBullStoragesFailed));
                importFailed = true;
                successFullSubImport = false;
            }
            else
            {
                successFullSubImport = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Import Charges
            if (!new ImportChargesHelper(_chargesRepo).Import(_importFilesPath, _viewHelper, _currentRegularTechnicianNumber, _currentEmployeeNumber, ref fileEntries))
            {
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfChargesFailed));
                importFailed = true;
            }
            MergeErrorEntries(ref listOfErrors, ref fileEntries);

            // Check for app updates
            if (ProveForUpdates(fileEntries, _importFilesPath))
            {
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.UpdateAwailable = true;
                });
            }

            return true;
        }

        /// <summary>
        /// Reads version.txt from the import directory as ISO-8859-1; blank lines are skipped, the
        /// first non-blank line is compared with _viewHelper.AppVersion, and the loop ends at the
        /// second non-blank line. A missing file gives false.
        /// </summary>
        private bool ProveForUpdates(List<ImportErrorProtocol> fileEntries, string importPath)
        {
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            string fullpath = Path.Combine(importPath, "version.txt");

            bool flag = false;

            if (File.Exists(fullpath))
            {
                using (FileStream barcodePerMonthFile = new FileStream(fullpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (TextReader reader = new StreamReader(barcodePerMonthFile, encoding))
                    {
                        string line;
                        int headerOfFile = 1;

                        while ((line = reader.ReadLine()) != null)
                        {
                            char pointSeperatorChar = '.';
                            string[] elemente = line.Split(pointSeperatorChar);
                            string[] elementeOrigin = _viewHelper.AppVersion.Split(pointSeperatorChar);

                            //Ignoriere leere Zeilen
                            if ((line.Length > 0) && (line.Trim() != ""))
                            {
                                if (headerOfFile == 1)
                                {
                                    flag = ProveIfUpdateRequired(ref fileEntries, elemente, elementeOrigin);
                                }
                                if (headerOfFile == 2)
                                {
                                    string trimed = line.Trim();
                                    break;
                                }
                                headerOfFile++;
                            }
                        }
                    }
                }
            }

            _logger.ErrorFormat("Error in Version.txt File");

            return flag;
        }

        /// <summary>
        /// Compares a two-part version from the file with the app version part by part from the
        /// left and answers at the first part that differs. Example: file "2.5", app "2.4.1": 2
        /// equals 2, then 4 is lower than 5, so true. File "2.3" against the same app gives false
        /// at the second part; a file line with one or three parts gives false.
        /// </summary>
        private bool ProveIfUpdateRequired(
            ref List<ImportErrorProtocol> fileEntries, 
            string[] elemente, 
            string[] elementeOrigin)
        {
            if (elemente.Length == 2)
            {
                for (int i = 0; i < elemente.Length; i++)
                {
                    int result = -1;
                    int resultOrigin = 0;

                    // A non-numeric part is recorded as an invalid value in fileEntries; TryParse
                    // then leaves result at 0, so the comparison goes on as if the part were 0.
                    if (!int.TryParse(elemente[i], out result))
                    {
                        fileEntries.Add(new ImportErrorProtocol("Version.txt",
                                                                ErrorType.InvalidValue,
                                                                "Ungültiger Inhalt in der Version.txt"));
                    }

                    // The app version part is parsed without a check; a non-numeric part becomes
                    // 0.
                    int.TryParse(elementeOrigin[i], out resultOrigin);

                    if (resultOrigin < result)
                    {
                        return true;
                    }
                    else if (resultOrigin == result)
                    {

                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// All Fehlermeldungen zu einer Gesamtliste adden
        /// </summary>
        /// <param name="fileEntries"></param>
        /// <returns></returns>
        private static List<ImportErrorProtocol> MergeErrorEntries(ref List<ImportErrorProtocol> listOfErrors, ref List<ImportErrorProtocol> fileEntries)
        {
            if (fileEntries != null && fileEntries.Count > 0)
            {
                listOfErrors.AddRange(fileEntries);
            }
            fileEntries = null;
            fileEntries = new List<ImportErrorProtocol>();
            return fileEntries;
        }

        #endregion //All Imports

        /// <summary>
        /// Exportiert alle noch nicht gesendeten Besamungsdaten und Bestandsbuchungen in eine CSV-Datei
        /// </summary>
        private void BackupDataForImport()
        {
            // Clears the export tables before filling them, so they hold only rows from this
            // backup.
            _exportTablesRepo.CleanExportTables();

            RepositoryInseminationsSqlite inseminationsRepo = new RepositoryInseminationsSqlite();
            RepositoryMovementsSqlite movementsRepo = new RepositoryMovementsSqlite();

            bool successfulInseminationsExport = true;
            bool successfulMovementsExport = true;

            // The count is read for the log; the export runs only when at least one insemination
            // is unsent, otherwise the success flag stays true.
            int numberOfInseminationsNotSend = inseminationsRepo.GetAllNotSendInseminations().Count;
            if (inseminationsRepo.GetAllNotSendInseminations().Count > 0)
                successfulInseminationsExport = _exportTablesRepo.ExportInseminationsNotSend();

            int numberOfFreeMovementsNotSend = movementsRepo.GetAllDestructionMovementOfFreeBullStocks(true).Count;
            int numberOfPrepaidMovementsNotSend = movementsRepo.GetAllDestructionMovementOfPrepaidBullStocks(true).Count;
            // Movements are exported when either the free or the prepaid list holds unsent
            // destruction movements; with both empty the flag stays true.
            if (numberOfFreeMovementsNotSend > 0 || numberOfPrepaidMovementsNotSend > 0)
                successfulMovementsExport = _exportTablesRepo.ExportMovementsNotSend();

            _logger.InfoFormat("Amount of not send insemination:" + numberOfInseminationsNotSend);
            _logger.InfoFormat("Backup Inseminations to Export:" + successfulInseminationsExport.ToString());
            _logger.InfoFormat("Amount of not send DestructionMovementOfFreeBullStocks:" + numberOfFreeMovementsNotSend);
            _logger.InfoFormat("Amount of not send DestructionMovementOfPrepaidBullStocks:" + numberOfPrepaidMovementsNotSend);
            _logger.InfoFormat("Backup Movements to Export:" + successfulMovementsExport.ToString());
        }

        /// <summary>
        /// Deletes the import files and, if the master settings import reported a new regular
        /// technician, resets the setting found by the description "EINSTELL_STAMMTECHNIKER" and
        /// the database key.
        /// </summary>
        private void RemoveFilesRestart(bool restartApp, bool notAllFilesWereSuccessfullyImported)
        {
            DeleteAllImportFiles();

            if (_createNewDatabase)
            {
                // Zurück in die Config
                Setting regularTechnicianFilenameSetting = _settingsRepo.GetSettingWithDescription("EINSTELL_STAMMTECHNIKER");
                _settingsRepo.ResetRegTechFile(regularTechnicianFilenameSetting);
                _settingsRepo.ResetKeyForDatabase();
            }

        }

        /// <summary>
        /// Deletes every file in the import directory except names ending in ".pdf"; the check is
        /// case-sensitive, so ".PDF" files are deleted. The single try covers the whole loop, so
        /// one failing delete ends it and the remaining files stay.
        /// </summary>
        public void DeleteAllImportFiles()
        {
            try
            {
                var files = Directory.GetFiles(_importFilesPath);
                foreach (string s in files)
                {
                    if (!s.EndsWith(".pdf"))
                    {
                        File.Delete(s);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("ImportCSVHelper::DeleteAllImportFiles:" + e.ToString());
            }
            
        } // DeleteAllImportFiles

        #endregion

        #region Write ErrorProtocol

        /// <summary>
        /// Writes one line per error entry, in the order the helpers ran, with technician number,
        /// file name, failure type as its integer value, field number and current line joined by "
        /// : ". With no entries nothing is written, and the file removed by the constructor stays
        /// absent.
        /// </summary>
        private void WriteErrorToProtocolFile(List<ImportErrorProtocol> listOfErrors)
        {
            _logger.InfoFormat("Erstelle die ErrrorProtocol.txt-Datei");

            //Nur schreiben wenn es auch Fehler gab
            if (listOfErrors.Count > 0)
            {
                _logger.InfoFormat("Anzahl gefudenen fehlerhaften Zeilen:" + listOfErrors.Count);
                _logger.InfoFormat(Application.Context.GetString(Resource.String.StartWritingErrorProtocol));

                // Output file
                StreamWriter sw = new StreamWriter(new FileStream(_errorProtocolFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));

                foreach (ImportErrorProtocol importError in listOfErrors)
                {
                    sw.WriteLine(importError.RegularTechnicianNumber + " : " + importError.Filename + " : " + (int)importError.FailureType + " : " + importError.FieldNumber + " : " + importError.CurrentLine);
                }

                // Closing flushes the buffered lines to the file.
                sw.Close();
            }
            else
            {
                _logger.InfoFormat(Application.Context.GetString(Resource.String.NoErrorsForErrorProtocol));
            }
        }

        #endregion

    }
}
