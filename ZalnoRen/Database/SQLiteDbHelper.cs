using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using log4net;
using Mono.Data.Sqlcipher;
using ZalnoRen.Database.UpdateDatabase;
using ZalnoRen.Database.Updates;
using ZalnoRen.Domain;

namespace ZalnoRen.Database
{
    /// <summary>
    /// Holds the connection to the encrypted database (SQLCipher), creates, upgrades and encrypts it.
    /// The key is derived from the regular technician (Stammtechniker) in RegTech.xml; without one the
    /// default key (empty technician number) is used.
    /// </summary>
    public class SQLiteDbHelper
    {
        #region Fields

        /// <summary>
        /// Put in front of the technician number before hashing in GetDatabaseKey. Changing it
        /// changes every key, so existing database files would no longer open.
        /// </summary>
        private const string _keyPrefix = "NORSAVAN_PELLEVIK:";
        /// <summary>
        /// Created once, on first use of the class. The update helpers and RequiredDataManager
        /// share this instance and its single connection.
        /// </summary>
        private static readonly SQLiteDbHelper _dbHelper = new SQLiteDbHelper();
        /// <summary>
        /// Null means closed. CloseConnection resets it, so the next ConnectionCipher access
        /// reopens with the key RegTech.xml holds at that moment.
        /// </summary>
        private SqliteConnection _connectionCipher;

        #endregion Fields

        #region Constructor

        private SQLiteDbHelper()
        {
            Logger = LogManager.GetLogger("SQLiteDbHelper");
        }

        #endregion Constructor

        #region Properties

        /// <summary>The one instance.</summary>
        public static SQLiteDbHelper DBHelper => _dbHelper;

        /// <summary>The open connection to the encrypted database (opened on first use with the key).</summary>
        public SqliteConnection ConnectionCipher
        {
            get
            {
                // The key is read from RegTech.xml only when the connection opens. Rewriting the
                // file has no effect on a connection that is already open.
                if (_connectionCipher == null)
                {
                    // The key consists of hex digits only, so it needs no quoting inside the
                    // connection string.
                    var connection = new SqliteConnection("Data Source=" + PathToCurrentDatabase + ";Password=" + GetDatabaseKey());
                    connection.Open();
                    // Stored only after Open succeeded. A failed open leaves the field null, and
                    // the next access tries again.
                    _connectionCipher = connection;
                }
                return _connectionCipher;
            }
        }

        /// <summary>Version the database must have (PRAGMA user_version).</summary>
        public int CurrentDatabaseVersion { get; set; }

        /// <summary>Logger of the database code.</summary>
        public ILog Logger { get; }

        /// <summary>The encrypted database file.</summary>
        public string PathToCurrentDatabase { get; set; }

        /// <summary>The directory of the encrypted database.</summary>
        public string PathToCurrentDatabaseDirectory { get; set; }

        /// <summary>A former, not encrypted database file.</summary>
        public string PathToOldDatabase { get; set; }

        /// <summary>RegTech.xml: the regular technician the key is derived from.</summary>
        public string PathToRegTechFile { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>Updates the statistics of the query planner (after an import).</summary>
        public void AnalyzeDatabase()
        {
            try
            {
                Execute(ConnectionCipher, "ANALYZE;");
            }
            catch (SqliteException e)
            {
                Logger.ErrorFormat("SQLiteDbHelper::AnalyzeDatabase(): " + e.Message);
            }
        }

        /// <summary>Creates the encrypted database with the schema of version 1.</summary>
        public bool CreateNewEncryptedDatabase()
        {
            try
            {
                Directory.CreateDirectory(PathToCurrentDatabaseDirectory ?? Path.GetDirectoryName(PathToCurrentDatabase));
                // Drops any connection to another file or key, so the getter below opens, and
                // creates, the file at PathToCurrentDatabase.
                CloseConnection();
                using (var transaction = ConnectionCipher.BeginTransaction())
                {
                    using (var command = new SqliteCommand(ConnectionCipher))
                    {
                        command.CommandText = SQLiteDbSchema.VersionOne;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                Logger.InfoFormat("Neue verschlüsselte Datenbank angelegt: " + PathToCurrentDatabase);
                return true;
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("SQLiteDbHelper::CreateNewEncryptedDatabase(): " + e.Message);
                // Disposing the uncommitted transaction rolls it back, but the database file may
                // already exist.
                CloseConnection();
                return false;
            }
        }

        /// <summary>
        /// Copies the not encrypted database (PathToOldDatabase) into the encrypted one and writes RegTech.xml
        /// with its regular technician, whose key encrypts the copy.
        /// </summary>
        public bool EncryptInternalDatabase()
        {
            try
            {
                Directory.CreateDirectory(PathToCurrentDatabaseDirectory ?? Path.GetDirectoryName(PathToCurrentDatabase));
                // Closes the cipher connection so the next access opens the exported file with the
                // key written below.
                CloseConnection();
                using (var oldDb = new SqliteConnection("Data Source=" + PathToOldDatabase))
                {
                    oldDb.Open();
                    // ExecuteScalar gives null when the setting row is missing. The technician
                    // then becomes empty and the default key is used.
                    var regularTechnician = Execute(oldDb, "SELECT settingValue FROM Settings WHERE settingDescription='EINSTELL_STAMMTECHNIKER';") as string;
                    // Must run before GetDatabaseKey in the ATTACH, because the key is derived
                    // from the RegTech.xml written here. If a later step throws, RegTech.xml stays
                    // rewritten.
                    SaveRegularTechnicianForDb(new Setting("EINSTELL", "EINSTELL_STAMMTECHNIKER", regularTechnician ?? ""));
                    // sqlcipher_export does not carry user_version over. It is read here and set
                    // on the copy after the export.
                    var version = Convert.ToInt32(Execute(oldDb, "PRAGMA user_version;"));
                    // ATTACH with KEY creates the encrypted file if it does not exist.
                    Execute(oldDb, "ATTACH DATABASE " + Quote(PathToCurrentDatabase) + " AS encrypted KEY " + Quote(GetDatabaseKey()) + ";");
                    Execute(oldDb, "SELECT sqlcipher_export('encrypted');");
                    Execute(oldDb, "PRAGMA encrypted.user_version=" + version + ";");
                    Execute(oldDb, "DETACH DATABASE encrypted;");
                }
                Logger.InfoFormat("Die Datenbank wurde verschlüsselt: " + PathToCurrentDatabase);
                return true;
            }
            catch (Exception e)
            {
                Logger.ErrorFormat("SQLiteDbHelper::EncryptInternalDatabase(): " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks that the database opens with its key; reason is "NotADatabase" for a wrong key or a damaged file.
        /// </summary>
        public bool IsSqiteConnectionValid(out string reason)
        {
            // Stays empty when the check succeeds.
            reason = "";
            try
            {
                // Reading sqlite_master forces the key to be checked. A wrong key shows up here,
                // not when the connection opens.
                Execute(ConnectionCipher, "SELECT count(*) FROM sqlite_master;");
                return true;
            }
            catch (SqliteException e)
            {
                reason = e.ErrorCode.ToString();
                Logger.ErrorFormat("SQLiteDbHelper::IsSqiteConnectionValid(): " + e.Message);
            }
            catch (Exception e)
            {
                reason = e.GetType().Name;
                Logger.ErrorFormat("SQLiteDbHelper::IsSqiteConnectionValid(): " + e.Message);
            }
            // Drops the failed connection so the next access reopens, for example after
            // RegTech.xml was corrected.
            CloseConnection();
            return false;
        }

        /// <summary>Adds the settings of a new database and the standard codesets.</summary>
        public void PrepareDatabase(bool isNew)
        {
            // Settings are inserted only for a new database, because AddSettingsToDatabase does
            // not look for existing rows. Codesets are handled on every call.
            if (isNew)
            {
                new RequiredDataManager().AddRequiredSettings();
            }
            new CodesetsManager().ManageRequiredCodesetsInDatabase();
        }

        /// <summary>Re-encrypts the database with the key of the regular technician in RegTech.xml.</summary>
        public void ResetKeyForDatabase()
        {
            try
            {
                // The new key comes from RegTech.xml, so that file must be rewritten first. If the
                // connection was closed, the getter already opens with the new key and cannot read
                // the old database. Rekeying therefore needs a connection opened before
                // RegTech.xml changed.
                Execute(ConnectionCipher, "PRAGMA rekey=" + Quote(GetDatabaseKey()) + ";");
                // The next open builds its connection string with the new key.
                CloseConnection();
                Logger.InfoFormat("Der Schlüssel der Datenbank wurde geändert.");
            }
            catch (SqliteException e)
            {
                Logger.ErrorFormat("SQLiteDbHelper::ResetKeyForDatabase(): " + e.Message);
            }
        }

        /// <summary>Writes RegTech.xml with the regular technician (setting EINSTELL_STAMMTECHNIKER).</summary>
        public void SaveRegularTechnicianForDb(Setting setting)
        {
            // Overwrites RegTech.xml. A null setting or value writes an empty technician, which
            // gives the default key.
            new XElement("RegTech", new XElement("Stammtechniker", setting?.Value ?? "")).Save(PathToRegTechFile);
        }

        /// <summary>Runs DBUpdatesHelperV2..V13 from the database's version up to CurrentDatabaseVersion.</summary>
        public bool UpgradeDatabase()
        {
            return Upgrade(ConnectionCipher, CurrentDatabaseVersion);
        }

        /// <summary>Upgrades the not encrypted database (up to version 4, the updates on its own connection).</summary>
        public bool UpgradeDatabaseBeforeEncryption()
        {
            using (var oldDb = new SqliteConnection("Data Source=" + PathToOldDatabase))
            {
                oldDb.Open();
                // Only DBUpdatesHelperV2..V4 take a connection. The later helpers get no
                // connection argument, so they cannot be aimed at this file.
                return Upgrade(oldDb, Math.Min(4, CurrentDatabaseVersion));
            }
        }

        #endregion Public methods

        #region Private methods

        private void CloseConnection()
        {
            _connectionCipher?.Dispose();
            _connectionCipher = null;
        }

        private static object Execute(SqliteConnection connection, string sql)
        {
            using (var command = new SqliteCommand(connection))
            {
                command.CommandText = sql;
                // Returns the first column of the first row, or null when the statement yields no
                // row.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Key: SHA-256 (hex) of "NORSAVAN_PELLEVIK:" + number of the regular technician from RegTech.xml
        /// (empty without RegTech.xml: the default key).
        /// </summary>
        private string GetDatabaseKey()
        {
            // A missing file and a missing Stammtechniker element both give an empty technician,
            // which means the default key.
            var technician = File.Exists(PathToRegTechFile) ? XElement.Load(PathToRegTechFile).Element("Stammtechniker")?.Value ?? "" : "";
            using (var sha = SHA256.Create())
            {
                // Trim makes " 1234 " and "1234" give the same key. ToHexString yields 64
                // upper-case hex characters from the 32 hash bytes. The passphrase is this text,
                // so switching to lower case would change the key.
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(_keyPrefix + technician.Trim())));
            }
        }

        private static string Quote(string text)
        {
            // Single quotes are doubled for SQL string literals, so it's becomes 'it''s'.
            return "'" + text.Replace("'", "''") + "'";
        }

        private bool Upgrade(SqliteConnection connection, int targetVersion)
        {
            var version = Convert.ToInt32(Execute(connection, "PRAGMA user_version;"));
            Logger.InfoFormat("Datenbankversion " + version + ", benötigt " + targetVersion);
            // Runs one step per version. A database already at or above the target runs nothing
            // and returns true. Version 0 reaches case 1, which has no helper, so it fails. A
            // target above 13 fails at step 14.
            for (var next = version + 1; next <= targetVersion; next++)
            {
                bool success;
                switch (next)
                {
                    // V2..V4 work on the connection passed in. The helpers from V5 on take no
                    // connection.
                    case 2: success = new DBUpdatesHelperV2(connection).Update(); break;
                    case 3: success = new DBUpdatesHelperV3(connection).Update(); break;
                    case 4: success = new DBUpdatesHelperV4(connection).Update(); break;
                    case 5: success = new DBUpdatesHelperV5().Update(); break;
                    case 6: success = new DBUpdatesHelperV6().Update(); break;
                    case 7: success = new DBUpdatesHelperV7().Update(); break;
                    case 8: success = new DBUpdatesHelperV8().Update(); break;
                    case 9: success = new DBUpdatesHelperV9().Update(); break;
                    case 10: success = new DBUpdatesHelperV10().Update(); break;
                    case 11: success = new DbUpdatesHelperV11().Update(); break;
                    case 12: success = new DBUpdatesHelperV12().Update(); break;
                    case 13: success = new DBUpdatesHelperV13().Update(); break;
                    default: success = false; break;
                }
                // Stops at the first failed step. Earlier steps stay applied, since V12 and V13
                // commit their own transactions, so a later run resumes from the stored
                // user_version.
                if (!success)
                {
                    Logger.ErrorFormat("Die Aktualisierung der Datenbank auf Version " + next + " ist fehlgeschlagen.");
                    return false;
                }
            }
            return true;
        }

        #endregion Private methods
    }
}
