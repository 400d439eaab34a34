/*
 * Exercises the app's SQLCipher database layer through the shared App fixture. A version-one plain
 * database is built on disk, and startup is expected to move it into an encrypted file keyed by
 * the stored technician number. Each upgrade step is checked by diffing the schema before and
 * after it, a mismatched key is expected to be reported as NotADatabase, and the bulls overview is
 * read as a veterinarian. SQLiteDbHelper.DBHelper is a singleton shared with the running app, so
 * every test that repoints it runs inside Elsewhere, which sets aside its connection and paths and
 * restores them afterwards. Query and Schema read through whatever connection the singleton holds
 * at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DorneLor.Helpers;
using DorneLor.UI;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Mono.Data.Sqlcipher;
using Xunit;
using ZalnoRen.Database;
using ZalnoRen.Database.RepositoriesSQLite;

namespace NORSAVAN.Tests
{
    /// <summary>Database: an old plain database encrypted at the start, the upgrade chain, keys, the vet's bulls query.</summary>
    [Collection("App")]
    public class DatabaseTests : IDisposable
    {
        private readonly App _app;
        /// <summary>
        /// A fresh folder for each test instance under the temp path. xUnit builds a new instance
        /// per test, so no two tests share files, and Dispose removes the folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "norsavan-db-" + Guid.NewGuid().ToString("N"));

        public DatabaseTests(App app)
        {
            _app = app;
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                // Recursive delete, because the tests leave nested directories behind, such as
                // files and sdcard with its hidden subfolder.
                Directory.Delete(_folder, true);
            }
        }

        #region Jobs

        [Fact]
        public void OldPlainDatabaseIsEncryptedAtStart()
        {
            // Device storage for this test is a subfolder. Elsewhere points
            // ANDROID_EXTERNAL_STORAGE at it, and the test expects the encrypted database and
            // RegTech.xml in its hidden .NORSAVAN_PELLEVIK folder.
            var storage = Path.Combine(_folder, "sdcard");
            var hidden = Path.Combine(storage, ".NORSAVAN_PELLEVIK");
            var plain = Path.Combine(_folder, "files", "norsavan.db");
            Directory.CreateDirectory(Path.GetDirectoryName(plain));
            // Writes an unencrypted database with the version-one schema and one setting, user,
            // farm, bull and movement each, so the upgrade steps have rows to carry over.
            using (var connection = new SqliteConnection("Data Source=" + plain))
            {
                connection.Open();
                Execute(connection, SchemaVersionOne()
                    + "INSERT INTO Settings(settingGroup, settingDescription, settingValue) VALUES ('EINSTELL', 'EINSTELL_STAMMTECHNIKER', '0815');"
                    + "INSERT INTO Users(id, name, personalNumber) VALUES (1, 'Alter Techniker', '0815');"
                    + "INSERT INTO Farms(id, numberOfFarm, nameOfFarm) VALUES (1, '01230001', 'Althof');"
                    + "INSERT INTO Bulls(id, numberOfBull, nameOfBull) VALUES (1, '01234567', 'Altbulle');"
                    + "INSERT INTO Movements(regularTechnicianId, inflowStorageFarmId, bullId, portions, numberOfDeliveryOrder) VALUES (1, 1, 1, 5, '00000001');");
            }

            Elsewhere(storage, a =>
            {
                // The app directory is the folder of the plain file, which is where startup is
                // expected to find the old database.
                var viewHelper = new ViewHelper(a) { InternalAppDirectory = Path.GetDirectoryName(plain), InternalDatasebaseDirectory = Path.Combine(_folder, "encdb") };
                Assert.True(viewHelper.Initialize(out var error), error);
                Assert.Equal("0815", new RepositorySettingsSqlite().GetSettingWithDescription("EINSTELL_STAMMTECHNIKER").Value);
                Assert.Equal("Althof", new RepositoryFarmsSqlite().GetFarmWithFarmNumber("01230001").Name);
                // One string checks two things. The final user_version must be 13, the last step
                // in the upgrade theory. The movement's id columns must have been replaced by
                // numbers: user 1 became 0815, bull 1 became 01234567 and farm 1 became 01230001.
                Assert.Equal("13 0815/01234567/01230001/5", string.Join(" ", Query("PRAGMA user_version;"))
                    + " " + string.Join(" ", Query("SELECT regularTechnician || '/' || bullNumber || '/' || inflowStorageFarm || '/' || portions FROM Movements;")));
            });

            var encrypted = Path.Combine(hidden, "norsavan.db");
            // After startup the plain file must be gone. The new file must not start with the
            // header that unencrypted SQLite files carry in their first 16 bytes.
            Assert.False(File.Exists(plain));
            Assert.DoesNotContain("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(encrypted), 0, 16));
            Assert.Contains("<Stammtechniker>0815</Stammtechniker>", File.ReadAllText(Path.Combine(hidden, "RegTech.xml")));
            // The key is the technician number from the old Settings row, not the fixture's
            // technician, so opening with App.Technician must fail.
            Assert.True(Steps.Opens(encrypted, "0815"));
            Assert.False(Steps.Opens(encrypted, App.Technician));

        }

        [Fact]
        public void VeterinarianSeesTheBullsOverview()
        {
            _app.WithMasterData();
            Steps.LoggedIn(_app);
            Steps.WithRole(_app, "TIERARZT", () =>
            {
                // WaitFor holds until the last bull, Danny 91111114, is shown. The drawer index of
                // the Bullen entry is read from the home menu screen.
                var overview = _app.WaitFor("Danny | 91111114", "pick listViewNavigation " + Steps.Entry(_app.Do("menu home"), "Bullen"));
                Assert.Contains("Arian | 91111111 |", overview);
                Assert.Contains("Boris | 91111112 | P |", overview);
                Assert.DoesNotContain("Fehler", overview);
            });
        }

        #endregion Jobs

        #region Rules

        /// <summary>
        /// Each row names one upgrade step and the changes it must make. A leading + marks a
        /// Table.column or a Codesets=group/name entry that appears, and a leading - marks one that
        /// disappears. Other changes are allowed, because only containment in the diff is checked.
        /// </summary>
        [Theory]
        [InlineData(2, "-Movements.bullId +Movements.bullNumber")]
        [InlineData(3, "+Insemination.send +Services.send")]
        [InlineData(4, "-Zuchtwerte.vatername +Zuchtwerte.vater -Zuchtwerte.muttersName +Zuchtwerte.mutter")]
        [InlineData(5, "+Zuchtwerte.RZFit +Zuchtwerte.RZRobot +Zuchtwerte.MilchleistungTochter +Zuchtwerte.ExterieurBetrieb")]
        [InlineData(6, "+InseminationExport.send +MovementsExport.bullNumber")]
        [InlineData(7, "+ServicesExport.send")]
        [InlineData(8, "+ExportedFiles.fileName")]
        [InlineData(9, "+Inventory.send")]
        [InlineData(10, "+Codesets=PROGRAMMART/PROGRAMMART_EBB")]
        [InlineData(11, "-Movements.regularTechnicianId +Movements.regularTechnician -MovementsExport.inflowStorageFarmId +MovementsExport.inflowStorageFarm")]
        [InlineData(12, "+Services.representative +Services.representationType +ServicesExport.representative +ServicesExport.representationType")]
        [InlineData(13, "-Zuchtwerte.id +Zuchtwerte1.RZM +Zuchtwerte2.RZGesund")]
        public void UpgradeStepAddsItsTablesAndColumns(int version, string changes)
        {
            Elsewhere(_folder, a =>
            {
                // A new encrypted database is upgraded first to the step before the one under
                // test, so the first snapshot is the schema that step starts from.
                // CurrentDatabaseVersion is set as the target before each UpgradeDatabase call.
                var database = OnFolder(_folder);
                Assert.True(database.CreateNewEncryptedDatabase());
                database.CurrentDatabaseVersion = version - 1;
                Assert.True(database.UpgradeDatabase());
                var before = Schema();

                database.CurrentDatabaseVersion = version;
                Assert.True(database.UpgradeDatabase());
                var after = Schema();
                Assert.Equal(version.ToString(), Query("PRAGMA user_version;").Single());
                // Signed difference of the two snapshots. For step 13, dropping Zuchtwerte.id
                // gives -Zuchtwerte.id, and the RZM column of the new Zuchtwerte1 table gives
                // +Zuchtwerte1.RZM.
                var diff = after.Except(before).Select(s => "+" + s).Concat(before.Except(after).Select(s => "-" + s)).ToList();
                Assert.All(changes.Split(' '), change => Assert.Contains(change, diff));
            });
        }

        [Fact]
        public void WrongKeyIsNotADatabase()
        {
            var hidden = Path.Combine(_folder, ".NORSAVAN_PELLEVIK");
            Elsewhere(_folder, a => Assert.True(OnFolder(hidden).CreateNewEncryptedDatabase()));
            // RegTech.xml is then overwritten with another technician number, 0816, so the next
            // start is expected to use a key that does not match the one the database was created
            // with.
            File.WriteAllText(Path.Combine(hidden, "RegTech.xml"), "<RegTech><Stammtechniker>0816</Stammtechniker></RegTech>");

            Elsewhere(_folder, a =>
            {
                // Both directories point at the folder, whose hidden subfolder holds the database.
                // Startup must fail with the German message, and the helper's own check must
                // report the SQLite error NotADatabase.
                Assert.False(new ViewHelper(a) { InternalAppDirectory = _folder, InternalDatasebaseDirectory = _folder }.Initialize(out var error));
                Assert.Equal("Die Datenbank kann nicht geöffnet werden!\nMögliche Ursachen sind eine beschädigte Datenbank oder ein ungültiger Schlüssel zur Datenbank.", error);
                Assert.False(SQLiteDbHelper.DBHelper.IsSqiteConnectionValid(out var reason));
                Assert.Equal("NotADatabase", reason);
            });
        }

        #endregion Rules

        #region Helpers

        /// <summary>
        /// Runs the action on the UI thread with the device storage and the database singleton elsewhere (no connection open),
        /// then gives the shared app its storage, database paths, connection and log back.
        /// </summary>
        private void Elsewhere(string storage, Action<ActivityMain> action)
        {
            _app.OnUi(a =>
            {
                var database = SQLiteDbHelper.DBHelper;
                // The connection sits in a private field, so it is read by reflection and kept to
                // be put back unchanged. Clearing the field means the action starts without the
                // shared app's connection.
                var field = typeof(SQLiteDbHelper).GetField("_connectionCipher", BindingFlags.NonPublic | BindingFlags.Instance);
                var connection = field.GetValue(database);
                // Paths and version are saved together, because OnFolder and the upgrade theory
                // change them on the singleton.
                var (current, directory, old, regTech, version) = (database.PathToCurrentDatabase, database.PathToCurrentDatabaseDirectory,
                    database.PathToOldDatabase, database.PathToRegTechFile, database.CurrentDatabaseVersion);
                field.SetValue(database, null);
                // The action runs with ANDROID_EXTERNAL_STORAGE set to the given folder. The
                // finally block sets it back to the app's storage.
                Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", storage);
                try
                {
                    action(a);
                }
                finally
                {
                    ((SqliteConnection)field.GetValue(database))?.Dispose();
                    // Any connection the action left in the field is disposed first, so its file
                    // is released before Dispose deletes the folder. Then the app's own connection
                    // is restored.
                    field.SetValue(database, connection);
                    (database.PathToCurrentDatabase, database.PathToCurrentDatabaseDirectory, database.PathToOldDatabase,
                        database.PathToRegTechFile, database.CurrentDatabaseVersion) = (current, directory, old, regTech, version);
                    Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", _app.Storage);
                    // a ViewHelper logs to its storage: that log ends with it
                    var root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
                    // ToList copies the matching appenders before removal, so the collection is
                    // not changed while it is being enumerated. Closing each appender releases its
                    // log file under the storage folder.
                    foreach (var appender in root.Appenders.OfType<FileAppender>().Where(f => f.File.StartsWith(storage)).ToList())
                    {
                        root.RemoveAppender(appender);
                        appender.Close();
                    }
                }
            });
        }

        /// <summary>The database singleton on norsavan.db and RegTech.xml in the folder.</summary>
        private static SQLiteDbHelper OnFolder(string folder)
        {
            // Only the directory, database and RegTech paths are set. The singleton itself is
            // returned, so the change stays in effect globally until Elsewhere restores it.
            var database = SQLiteDbHelper.DBHelper;
            database.PathToCurrentDatabaseDirectory = folder;
            database.PathToCurrentDatabase = Path.Combine(folder, "norsavan.db");
            database.PathToRegTechFile = Path.Combine(folder, "RegTech.xml");
            return database;
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = new SqliteCommand(connection))
            {
                command.CommandText = sql;
                // The plain-database setup passes several semicolon-separated statements through
                // this one call.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A column (the first by default) of a query's rows on the database singleton's connection.</summary>
        private static List<string> Query(string sql, int column = 0)
        {
            var rows = new List<string>();
            using (var command = new SqliteCommand(SQLiteDbHelper.DBHelper.ConnectionCipher))
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each value is turned into text, so callers can compare numbers such as
                        // user_version with strings.
                        rows.Add(reader.GetValue(column)?.ToString());
                    }
                }
            }
            return rows;
        }

        /// <summary>Every table's columns (Table.column) and the codesets (Codesets=group/name).</summary>
        private static HashSet<string> Schema()
        {
            // Codesets rows are part of the snapshot, so the codeset added by step 10 shows in the
            // diff the same way a column does.
            var schema = new HashSet<string>(Query("SELECT 'Codesets=' || codesetGroup || '/' || codesetName FROM Codesets;"));
            foreach (var table in Query("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';"))
            {
                schema.UnionWith(Query("PRAGMA table_info(" + table + ");", 1).Select(c => table + "." + c));
            }
            return schema;
        }

        /// <summary>The app's schema of version 1 (SQLiteDbSchema.VersionOne).</summary>
        private static string SchemaVersionOne()
        {
            // The schema string is read by reflection from a static field of SQLiteDbSchema in the
            // database assembly, so the test builds exactly the app's version-one tables.
            return (string)typeof(SQLiteDbHelper).Assembly.GetType("ZalnoRen.Database.SQLiteDbSchema").GetField("VersionOne").GetValue(null);
        }

        #endregion Helpers
    }
}
