/*
 * Prepares the app's encrypted SQLite database at start-up. It configures the shared
 * SQLiteDbHelper instance with file paths and the target schema version, then makes sure a
 * database file exists. If none exists, it either creates a new encrypted database or encrypts an
 * older unencrypted one found in the internal directory. It then checks that the connection opens,
 * upgrades the schema and prepares the contents. InitDatabase reports failure through its return
 * value and a user-facing message, and relies on the paths the constructor sets.
 */
using System;
using System.IO;
using Android.Widget;
using DorneLor.UI;
using DorneLor.Helpers;
using ZalnoRen.Database;
using log4net;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    public class DatabaseHelper
    {
        /// <summary>
        /// File name of the older unencrypted database; it is combined with the directory passed to
        /// the constructor to form _pathToInternalOldDatabase.
        /// </summary>
        private const string _dataBaseName = "norsavan.db";

        private SQLiteDbHelper _databaseHelper;
        private readonly ActivityMain _mainActivity;
        private readonly string _pathToInternalOldDatabase;

        private readonly string _pathToEncryptedDatabase;
        private readonly string _pathToEncryptedDatabaseDirectory;
        private readonly string _pathToRegTechFile;
        private readonly string _appDirectory;
        private readonly ViewHelper _viewHelper;
        private readonly ILog _logger = LogManager.GetLogger("DatabaseHelper");

        /// <summary>
        /// All encrypted-database paths come from the ViewHelper, and the registration file path is
        /// written back to it so both objects refer to the same file.
        /// </summary>
        public DatabaseHelper(ActivityMain mainActivity, string oldInternalDb, string appDirectory, ViewHelper viewHelper)
        {
            _appDirectory = appDirectory;
            _mainActivity = mainActivity;
            _viewHelper = viewHelper;
            _pathToInternalOldDatabase = Path.Combine(oldInternalDb, _dataBaseName);
            
            _pathToEncryptedDatabaseDirectory = _viewHelper.NewHiddenDirectory;
            _pathToEncryptedDatabase = _viewHelper.DatabaseInNewHiddenDirectory;
            _pathToRegTechFile = _viewHelper.RegFileInNewHiddenDirectory;
            _viewHelper.PathToRegularTechFile = _pathToRegTechFile;
        }

        /// <summary>
        /// Returns true only when a database exists, opens and upgrades; errorMessage stays empty
        /// on success and is set on every false return. The helper's paths and version are assigned
        /// first because the creation and encryption calls in CheckIfDatabaseExisting use them.
        /// </summary>
        public bool InitDatabase(out string errorMessage)
        {
            errorMessage = "";
            var isNewDatabase = false;

            _databaseHelper = SQLiteDbHelper.DBHelper;
            _databaseHelper.CurrentDatabaseVersion = CURRENT_DATABASE_VERSION;
            _databaseHelper.PathToCurrentDatabase = _pathToEncryptedDatabase;
            _databaseHelper.PathToCurrentDatabaseDirectory = _pathToEncryptedDatabaseDirectory;
            _databaseHelper.PathToOldDatabase = _pathToInternalOldDatabase;
            _databaseHelper.PathToRegTechFile = _pathToRegTechFile;

            
            if (CheckIfDatabaseExisting(ref isNewDatabase))
            {
                var sqliteConnectionValid = _databaseHelper.IsSqiteConnectionValid(out var failureReason);
                // A failed check with an empty reason does not stop start-up; only a non-empty
                // reason aborts. The reason "NotADatabase" gets a message naming a damaged file or
                // wrong key, and any other reason points to the log file.
                if (!sqliteConnectionValid && failureReason.Length > 0)
                {
                    var usefullInformation = failureReason == "NotADatabase" ? "Mögliche Ursachen sind eine beschädigte Datenbank oder ein ungültiger Schlüssel zur Datenbank."
                        : "Die möglichen Ursachen wurden in Log.txt Datei protokolliert.";
                    errorMessage = "Die Datenbank kann nicht geöffnet werden!\n" + usefullInformation;
                    return false;
                }

                Console.WriteLine("Database already exists.");
                _logger.InfoFormat("Eine Datenbank ist bereits vorhanden, aktualisiere die Datenbank, wenn nötig.");
                var upgradeSuccessfull = _databaseHelper.UpgradeDatabase();

                if (!upgradeSuccessfull)
                {
                    errorMessage = "Die Datenbank konnte nicht aktualisiert werden!";
                    _viewHelper.ShowDialogMessage("Fehler", "Die Datenbank konnte nicht aktualisiert werden!");
                    _logger.ErrorFormat("Die Datenbank konnte nicht aktualisiert werden!");
                    return false;
                }

                _logger.InfoFormat("Aktualisiere die Inhalte der Datenbank, wenn nötig");
                // isNewDatabase is true only when CheckIfDatabaseExisting created a fresh database
                // during this call.
                _databaseHelper.PrepareDatabase(isNewDatabase);
                return true;
            }
            errorMessage = "Die Datenbank konnte nicht erstellt werden!";
            _logger.ErrorFormat("Neu Datenbank konnte nicht erstellt werden!");
            Toast.MakeText(_mainActivity, "Database could not be created!", ToastLength.Short).Show();

            return false;
        }

        /// <summary>
        /// Handles three cases: an encrypted file already exists (success), no database at all
        /// (create one), or only the old unencrypted file (upgrade, encrypt, then delete it).
        /// Success is judged by the expected files being present afterwards.
        /// </summary>
        private bool CheckIfDatabaseExisting(ref bool isNewDatabase)
        {
            bool success;
            if (!File.Exists(_pathToEncryptedDatabase))
            {
                if (!File.Exists(_pathToInternalOldDatabase))
                {
                    var newDatabaseCreated = _databaseHelper.CreateNewEncryptedDatabase();
                    var databaseFileExists = File.Exists(_pathToEncryptedDatabase);
                    // Deleting a partial file after a failed creation means the next start takes
                    // this creation branch again instead of treating the broken file as existing.
                    if (!newDatabaseCreated)
                    {
                        _logger.InfoFormat("Die Datenbank ist fehlerhaft und wird gelöscht.");
                        if (File.Exists(_pathToEncryptedDatabase))
                        {
                            File.Delete(_pathToEncryptedDatabase);
                        }
                    }
                    else
                    {
                        _logger.InfoFormat("Eine neue Datenbank wurde erstellt.");
                        isNewDatabase = true;
                    }

                    success = newDatabaseCreated && databaseFileExists;
                }
                else
                {
                    _logger.InfoFormat(
                        "Eine unverschlüsselte Datenbank wurde gefunden, diese wird aktualisiert und verschlüsselt.");
                    _databaseHelper.UpgradeDatabaseBeforeEncryption();

                    // The unencrypted file is deleted only when encryption reports success, so
                    // after a failure it stays in place.
                    if (EncryptInternalDatabase())
                    {
                        _logger.InfoFormat("Die unverschlüsselte Datenbank wird gelöscht.");
                        File.Delete(_pathToInternalOldDatabase);
                    }

                    // Migration counts as done only if both the encrypted database and the
                    // registration file exist.
                    success = File.Exists(_pathToEncryptedDatabase) && File.Exists(_pathToRegTechFile);
                }
            }
            else
            {
                success = true;
            }
            return success;
        }

        private bool EncryptInternalDatabase()
        {
            return _databaseHelper.EncryptInternalDatabase();
        }

        /// <summary>
        /// Schema version handed to the helper in InitDatabase before UpgradeDatabase runs.
        /// </summary>
        private static int CURRENT_DATABASE_VERSION = 13;
    }
}
