/*
 * Migrates the encrypted SQLite database to schema version 13 by splitting the single Zuchtwerte
 * table into two new tables, Zuchtwerte1 and Zuchtwerte2, and copying the rows it can read across.
 * Update opens a transaction on the shared ConnectionCipher connection and drives the run.
 * UpdateZuchwerteTable renames the old table to ZuchtwerteOld and creates the two new tables.
 * GetOldBreedValues and TransformReaderToBullCard then read the old rows into Domain.BreedValues
 * objects, MoveBreedValuesToNewTables writes each one out, and ZuchtwerteOld is dropped when no
 * row failed. Only after that does ChangeVersionOfDatabase stamp user_version 13, and the
 * transaction is committed only if both steps report success.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace ZalnoRen.Database.Updates
{
    /// <summary>
    /// Version-13 step behind IUpdateDatabase. It expects an existing table named Zuchtwerte that
    /// has every column TransformReaderToBullCard reads; without it the rename or the read of old
    /// rows fails. Apart from the helper and the logger it keeps no state between calls.
    /// </summary>
    public class DBUpdatesHelperV13 : IUpdateDatabase
    {
        /// <summary>
        /// Shared helper whose ConnectionCipher connection carries every statement in this class
        /// and whose Logger is used by the row-level methods; it is taken once in the constructor
        /// and never replaced.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Logger for the migration steps. GetOldBreedValues and MoveBreedValuesToNewTables log
        /// through _dbHelper.Logger instead of this one.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger("DBUpdateHelperV13");

        public DBUpdatesHelperV13()
        {
            // Only the helper reference is stored here; ConnectionCipher is read later, each time
            // a command or the transaction is created, so the connection has to be usable by the
            // time Update runs rather than at construction.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase()
        {
            _logger.InfoFormat("Change Version of Database to 13");
            // Negative default, which the check below treats as failure if it is never
            // overwritten.
            int result = -1;
            using (var command = _dbHelper.ConnectionCipher.CreateCommand())
            {
                command.CommandText = "PRAGMA user_version=13;";
                result = command.ExecuteNonQuery();
            }
            if (result >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// Runs the whole version-13 migration as one transaction and reports whether it was
        /// committed. UpdateZuchwerteTable runs first, and ChangeVersionOfDatabase runs only if it
        /// returned true. Commit happens only when both return true. Every other outcome, including
        /// an exception thrown by either step, ends in a rollback and a return value of false.
        /// </summary>
        public bool Update()
        {
            // The transaction is begun on the same ConnectionCipher connection that the helper
            // methods later use for their commands, which ties the rename, creates, inserts, drop
            // and version stamp into one unit. On every path Commit or Rollback has already run
            // before the using block disposes it.
            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                try
                {
                    // The version is only changed after the tables were rebuilt, so a database
                    // whose table step failed keeps its previous user_version.
                    if (UpdateZuchwerteTable())
                        if (ChangeVersionOfDatabase())
                        {
                            // Commit makes the rename, the new tables, the copied rows, the drop
                            // of ZuchtwerteOld and user_version 13 permanent together.
                            transaction.Commit();
                            return true;
                        }
                        else
                        {
                            _logger.ErrorFormat("Cant update the version of database to V13");
                            // Rolling back here also undoes the table rebuild that already
                            // succeeded, so the new tables are not kept under the previous version
                            // number.
                            transaction.Rollback();
                            return false;
                        }
                    // Reached when UpdateZuchwerteTable returned false, which happens only when
                    // the rename or the drop of ZuchtwerteOld gave a negative count; nothing is
                    // logged on this path.
                    transaction.Rollback();
                    return false;
                }
                catch (Exception e)
                {
                    // Catches exceptions raised by the rename, create, drop or version commands.
                    // The row-level methods catch their own, so a failed row never arrives here.
                    // e.ToString() writes the exception type, message and stack trace into the log
                    // line.
                    _logger.ErrorFormat("Failed to Update the Table Zuchwerte, DBUpdatesHelperV13: update():" + e.ToString());
                    transaction.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the breed value storage. It renames Zuchtwerte to ZuchtwerteOld, creates
        /// Zuchtwerte1 and Zuchtwerte2, copies every row read from ZuchtwerteOld into both, and
        /// drops ZuchtwerteOld when no row failed to copy. The return value is decided only by
        /// resultRenameTable, which holds the rename's count or, if the drop ran, the drop's count
        /// instead. Example: the rename returns 0, both creates return 0, three rows are read and
        /// all move, so the drop runs, returns 0, and the method returns true. Exceptions from the
        /// rename, creates or drop propagate to Update.
        /// </summary>
        private bool UpdateZuchwerteTable()
        {
            // Each result starts negative, so the combined check before the copy stays false
            // unless the matching command actually ran and returned a non-negative count.
            int resultRenameTable = -1;
            int resultCreateOne = -1;
            int resultCreateTwo = -2;
            using (var command = _dbHelper.ConnectionCipher.CreateCommand())
            {
                // Renaming first frees the name Zuchtwerte and keeps the existing rows readable
                // under ZuchtwerteOld while the new tables are built. In SQLite a rename keeps the
                // table's rows and columns as they were.
                command.CommandText = "ALTER TABLE Zuchtwerte RENAME TO ZuchtwerteOld;";
                resultRenameTable = command.ExecuteNonQuery();
            }
            // The creates and the copy run only after the rename succeeded, so a negative rename
            // count leaves the data where it is and makes the method return false.
            if (resultRenameTable >= 0)
            {
                _logger.InfoFormat("UpdateZuchwerteTable:");
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Zuchtwerte1 takes bullenNummer and the text columns from genomisch through
                    // euter. SQLite gives CHAR columns text affinity and does not enforce the
                    // length in CHAR(8), so a longer bullenNummer is stored in full. The id column
                    // is AUTOINCREMENT and is not copied from the old table, so each copied row
                    // gets a fresh id.
                    command.CommandText = "CREATE TABLE Zuchtwerte1 (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                               "bullenNummer CHAR(8), " +
                               "genomisch CHAR," +
                               "geburtsdatum CHAR, " +
                               "zuechter CHAR," +
                               "besitzer CHAR, " +
                               "vater CHAR," +
                               "vaterVater CHAR, " +
                               "mutter CHAR," +
                               "mutterVater CHAR," +
                               "mutterMutter CHAR," +
                               "mutterMutterVater CHAR, " +
                               "mutterMutterMutter CHAR," +
                               "RZM CHAR, " +
                               "RZE CHAR," +
                               "RZS CHAR, " +
                               "RZN CHAR," +
                               "RZR CHAR, " +
                               "RZG CHAR," +
                               "RZMSicherheit CHAR, " +
                               "RZESicherheit CHAR," +
                               "RZSSicherheit CHAR," +
                               "RZNSicherheit CHAR," +
                               "RZRSicherheit CHAR, " +
                               "RZGSicherheit CHAR," +
                               "Eigenschaft1 CHAR, " +
                               "Eigenschaft2 CHAR," +
                               "Eigenschaft3 CHAR, " +
                               "Eigenschaft4 CHAR," +
                               "Eigenschaft5 CHAR, " +
                               "milchKg CHAR," +
                               "fettProz CHAR, " +
                               "fettKg CHAR," +
                               "eiweissProz CHAR, " +
                               "eiweissKg CHAR," +
                               "milchTyp CHAR, " +
                               "koerper CHAR," +
                               "fundament CHAR, " +
                               "euter CHAR)";
                    resultCreateOne = command.ExecuteNonQuery();
                }
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Zuchtwerte2 holds the INTEGER NOT NULL columns from groesse to strichlaenge,
                    // plus the text columns from aAaCode to RZEuterFitSicherheit.
                    // TransformReaderToBullCard turns an old NULL in those integer columns into 0,
                    // so copied rows do not break the NOT NULL constraint. Rows in the two new
                    // tables share bullenNummer, which MoveBreedValuesToNewTables writes into
                    // both.
                    command.CommandText = "CREATE TABLE Zuchtwerte2 (" +
                        "id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                        "bullenNummer CHAR(8), " +
                        "groesse INTEGER NOT NULL, " +
                        "milchcharakter INTEGER NOT NULL," +
                        "koerpertiefe INTEGER NOT NULL, " +
                        "staerke INTEGER NOT NULL," +
                        "beckenneigung INTEGER NOT NULL, " +
                        "beckenbreite INTEGER NOT NULL," +
                        "hinterbeinwinklung INTEGER NOT NULL, " +
                        "klauenwinkel INTEGER NOT NULL," +
                        "sprunggelenk INTEGER NOT NULL, " +
                        "hinterbeinstellung INTEGER NOT NULL," +
                        "bewegung INTEGER NOT NULL, " +
                        "hintereuterhoehe INTEGER NOT NULL," +
                        "zentralband INTEGER NOT NULL," +
                        "strichplazierungVorne INTEGER NOT NULL," +
                        "strichplazierungHinten INTEGER NOT NULL, " +
                        "vordereuterAufhaengung INTEGER NOT NULL," +
                        "eutertiefe INTEGER NOT NULL, " +
                        "strichlaenge INTEGER NOT NULL," +
                        "aAaCode CHAR, " +
                        "RZD CHAR," +
                        "RZKm CHAR, " +
                        "RZKd CHAR," +
                        "RZDSicherheit CHAR," +
                        "RZKmSicherheit CHAR," +
                        "RZKdSicherheit CHAR," +
                        "RZFit CHAR, " +
                        "RZFitSicherheit CHAR," +
                        "RZRobot CHAR," +
                        "RZRobotSicherheit CHAR," +
                        "MilchleistungTochter CHAR," +
                        "MilchleistungBetrieb CHAR, " +
                        "ExterieurTochter CHAR," +
                        "ExterieurBetrieb CHAR," +
                        "RZGesund CHAR," +
                        "RZGesundSicherheit CHAR," +
                        "RZRepro CHAR," +
                        "RzReproSicherheit CHAR," +
                        "RZMetabol CHAR," +
                        "RZMetabolSicherheit CHAR," +
                        "RZKlauen CHAR," +
                        "RZKlauenSicherheit CHAR," +
                        "DDControl CHAR," +
                        "DDControlSicherheit CHAR," +
                        "RZEuterFit CHAR," +
                        "RZEuterFitSicherheit CHAR)";
                    resultCreateTwo = command.ExecuteNonQuery();
                }
                // Guard before any data is touched: all three DDL steps must have reported a
                // non-negative count. resultRenameTable is already known to be non-negative here,
                // so in effect this tests the two creates.
                if (resultRenameTable >= 0 && resultCreateOne >= 0 && resultCreateTwo >= 0)
                {
                    // Counts the rows whose copy failed; the count decides below whether
                    // ZuchtwerteOld may be dropped.
                    int resultFillTables = 0;
                    // Loads all old rows into memory before any insert, so the reader on
                    // ZuchtwerteOld is already closed when the inserts start. A read error gives
                    // an empty or partial list here rather than an exception.
                    List<Domain.BreedValues> breedValuesList = GetOldBreedValues();
                    if (breedValuesList.Count > 0)
                    {
                        // Every row is tried even after an earlier failure, so the counter ends at
                        // the total number of failed rows; for example, with 10 rows of which 2
                        // fail, resultFillTables ends at 2.
                        foreach (var bV in breedValuesList)
                        {
                            if (MoveBreedValuesToNewTables(bV) == false)
                                resultFillTables++;
                        }
                    }
                    // ZuchtwerteOld is dropped only when every row moved. If any row failed, the
                    // old data stays under the name ZuchtwerteOld and resultRenameTable keeps the
                    // rename's count.
                    if (resultRenameTable >= 0 && resultFillTables == 0)
                    {
                        // Reset before the drop so that the return value now reflects the DROP
                        // statement: a negative count from it makes the method return false.
                        resultRenameTable = -1;
                        using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // The drop runs on the same connection as the open transaction, so a
                            // rollback in Update also restores ZuchtwerteOld.
                            command.CommandText = "DROP TABLE ZuchtwerteOld;";
                            resultRenameTable = command.ExecuteNonQuery();
                        }
                    }
                }
            }
            // Only a negative rename or drop count gives false; the create results and the number
            // of failed rows do not enter the return value directly.
            if (resultRenameTable < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Reads every row of ZuchtwerteOld and maps each one through TransformReaderToBullCard,
        /// returning the objects in the order the reader delivers them. Any exception, from the
        /// query or from mapping a row, is logged through _dbHelper.Logger and not rethrown. The
        /// caller then gets the rows collected before the failure, or an empty list when the table
        /// could not be queried. It names ZuchtwerteOld directly, so it only works after the rename
        /// in UpdateZuchwerteTable.
        /// </summary>
        public List<Domain.BreedValues> GetOldBreedValues()
        {
            List<Domain.BreedValues> breedValuesList = new List<Domain.BreedValues>();
            Domain.BreedValues bv = null;
            try
            {
                // The SqliteCommand is built directly on ConnectionCipher rather than through
                // CreateCommand; either way the query runs on the same connection as the rest of
                // the migration.
                using (var command = new Mono.Data.Sqlcipher.SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // SELECT * makes every column of the old table available by name.
                    // TransformReaderToBullCard looks columns up by name, so their order in the
                    // table does not matter.
                    command.CommandText = "SELECT * FROM ZuchtwerteOld;";
                    using (var reader = command.ExecuteReader())
                    {
                        // Read moves to the next row on each pass and returns false after the last
                        // one, so an empty ZuchtwerteOld gives an empty list and the copy loop
                        // never runs.
                        while (reader.Read())
                        {
                            bv = TransformReaderToBullCard(reader);
                            if (bv != null)
                                breedValuesList.Add(bv);
                        }
                        // The reader is closed here before the list is returned, and the using
                        // block disposes it afterwards.
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Only e.Message is logged here, without the stack trace that the catch in Update
                // records.
                _dbHelper.Logger.ErrorFormat("RepositoryBreedValues::GetBreedValues(): " + e.Message);
            }
            return breedValuesList;
        }

        /// <summary>
        /// Writes one BreedValues object into both new tables with two parameterised INSERT
        /// statements, first Zuchtwerte1 and then Zuchtwerte2. It returns false when either
        /// ExecuteNonQuery gives a negative count or any exception occurs. An exception in the
        /// first insert skips the second, whereas a negative count from the first still lets the
        /// second run. Exceptions are logged through _dbHelper.Logger and not rethrown, so
        /// UpdateZuchwerteTable only sees the boolean and counts it.
        /// </summary>
        public bool MoveBreedValuesToNewTables(Domain.BreedValues bv)
        {
            // Starts true and is only ever lowered, so a single failure in either insert makes the
            // whole row count as failed.
            bool result = true;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // The column list and the VALUES list must stay in the same order and match
                    // the parameter names added below. The id column is left out so that
                    // AUTOINCREMENT assigns it.
                    command.CommandText = "INSERT INTO Zuchtwerte1 (" +
                               "bullenNummer, " +
                               "genomisch, " +
                               "geburtsdatum, " +
                               "zuechter," +
                               "besitzer, " +
                               "vater," +
                               "vaterVater, " +
                               "mutter," +
                               "mutterVater," +
                               "mutterMutter," +
                               "mutterMutterVater, " +
                               "mutterMutterMutter," +
                               "RZM, " +
                               "RZE," +
                               "RZS, " +
                               "RZN," +
                               "RZR, " +
                               "RZG," +
                               "RZMSicherheit, " +
                               "RZESicherheit," +
                               "RZSSicherheit," +
                               "RZNSicherheit," +
                               "RZRSicherheit, " +
                               "RZGSicherheit," +
                               "Eigenschaft1, " +
                               "Eigenschaft2," +
                               "Eigenschaft3, " +
                               "Eigenschaft4," +
                               "Eigenschaft5, " +
                               "milchKg," +
                               "fettProz, " +
                               "fettKg," +
                               "eiweissProz, " +
                               "eiweissKg," +
                               "milchTyp," +
                               "koerper, " +
                               "fundament, " +
                               "euter) " +
                               "VALUES (" +
                               "@bullenNummer, " +
                               "@genomisch, " +
                               "@geburtsdatum, " +
                               "@zuechter, " +
                               "@besitzer, " +
                               "@vater, " +
                               "@vaterVater, " +
                               "@mutter," +
                               "@mutterVater," +
                               "@mutterMutter," +
                               "@mutterMutterVater," +
                               "@mutterMutterMutter," +
                               "@RZM, " +
                               "@RZE, " +
                               "@RZS," +
                               "@RZN, " +
                               "@RZR," +
                               "@RZG, " +
                               "@RZMSicherheit, " +
                               "@RZESicherheit, " +
                               "@RZSSicherheit," +
                               "@RZNSicherheit, " +
                               "@RZRSicherheit," +
                               "@RZGSicherheit," +
                               "@Eigenschaft1, " +
                               "@Eigenschaft2, " +
                               "@Eigenschaft3," +
                               "@Eigenschaft4, " +
                               "@Eigenschaft5," +
                               "@milchKg, " +
                               "@fettProz, " +
                               "@fettKg, " +
                               "@eiweissProz," +
                               "@eiweissKg," +
                               "@milchTyp, " +
                               "@koerper, " +
                               "@fundament, " +
                               "@euter);";
                    // Values are bound as parameters, so text from the old row reaches SQLite as
                    // data and is never spliced into the SQL string; every Zuchtwerte1 column is
                    // bound as DbType.String.
                    command.Parameters.Add("@bullenNummer", System.Data.DbType.String).Value = bv.BullenNummer;
                    command.Parameters.Add("@genomisch", System.Data.DbType.String).Value = bv.Genomisch;
                    command.Parameters.Add("@geburtsdatum", System.Data.DbType.String).Value = bv.Geburtsdatum;
                    command.Parameters.Add("@zuechter", System.Data.DbType.String).Value = bv.Zuechter;
                    command.Parameters.Add("@besitzer", System.Data.DbType.String).Value = bv.Besitzer;
                    command.Parameters.Add("@vater", System.Data.DbType.String).Value = bv.Vater;
                    command.Parameters.Add("@vaterVater", System.Data.DbType.String).Value = bv.VaterVater;
                    command.Parameters.Add("@mutter", System.Data.DbType.String).Value = bv.Mutter;
                    command.Parameters.Add("@mutterVater", System.Data.DbType.String).Value = bv.MutterVater;
                    command.Parameters.Add("@mutterMutter", System.Data.DbType.String).Value = bv.MutterMutter;
                    command.Parameters.Add("@mutterMutterVater", System.Data.DbType.String).Value = bv.MutterMutterVater;
                    command.Parameters.Add("@mutterMutterMutter", System.Data.DbType.String).Value = bv.MutterMutterMutter;
                    command.Parameters.Add("@RZM", System.Data.DbType.String).Value = bv.RZM;
                    command.Parameters.Add("@RZE", System.Data.DbType.String).Value = bv.RZE;
                    command.Parameters.Add("@RZS", System.Data.DbType.String).Value = bv.RZS;
                    command.Parameters.Add("@RZN", System.Data.DbType.String).Value = bv.RZN;
                    command.Parameters.Add("@RZR", System.Data.DbType.String).Value = bv.RZR;
                    command.Parameters.Add("@RZG", System.Data.DbType.String).Value = bv.RZG;
                    command.Parameters.Add("@RZMSicherheit", System.Data.DbType.String).Value = bv.RZMSicherheit;
                    command.Parameters.Add("@RZESicherheit", System.Data.DbType.String).Value = bv.RZESicherheit;
                    command.Parameters.Add("@RZSSicherheit", System.Data.DbType.String).Value = bv.RZSSicherheit;
                    command.Parameters.Add("@RZNSicherheit", System.Data.DbType.String).Value = bv.RZNSicherheit;
                    command.Parameters.Add("@RZRSicherheit", System.Data.DbType.String).Value = bv.RZRSicherheit;
                    command.Parameters.Add("@RZGSicherheit", System.Data.DbType.String).Value = bv.RZGSicherheit;
                    command.Parameters.Add("@Eigenschaft1", System.Data.DbType.String).Value = bv.Eigenschaft1;
                    command.Parameters.Add("@Eigenschaft2", System.Data.DbType.String).Value = bv.Eigenschaft2;
                    command.Parameters.Add("@Eigenschaft3", System.Data.DbType.String).Value = bv.Eigenschaft3;
                    command.Parameters.Add("@Eigenschaft4", System.Data.DbType.String).Value = bv.Eigenschaft4;
                    command.Parameters.Add("@Eigenschaft5", System.Data.DbType.String).Value = bv.Eigenschaft5;
                    command.Parameters.Add("@milchKg", System.Data.DbType.String).Value = bv.MilchKg;
                    command.Parameters.Add("@fettProz", System.Data.DbType.String).Value = bv.FettProz;
                    command.Parameters.Add("@fettKg", System.Data.DbType.String).Value = bv.FettKg;
                    command.Parameters.Add("@eiweissProz", System.Data.DbType.String).Value = bv.EiweissProz;
                    command.Parameters.Add("@eiweissKg", System.Data.DbType.String).Value = bv.EiweissKg;
                    command.Parameters.Add("@milchTyp", System.Data.DbType.String).Value = bv.MilchTyp;
                    command.Parameters.Add("@koerper", System.Data.DbType.String).Value = bv.Koerper;
                    command.Parameters.Add("@fundament", System.Data.DbType.String).Value = bv.Fundament;
                    command.Parameters.Add("@euter", System.Data.DbType.String).Value = bv.Euter;
                    // A successful single-row INSERT reports one affected row; only a negative
                    // count is treated as failure here.
                    if (command.ExecuteNonQuery() < 0)
                        result = false;
                }
                // A new command is created for the second table, so the parameters bound for
                // Zuchtwerte1 do not carry over to it.
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // bullenNummer is written here again, so rows in both tables can be matched by
                    // it. The extra space before RZKlauenSicherheit and @RZKlauenSicherheit is
                    // whitespace between SQL tokens and does not change the names.
                    command.CommandText = "INSERT INTO Zuchtwerte2 (" +
                       "bullenNummer, " +
                        "groesse, " +
                        "milchcharakter, " +
                        "koerpertiefe, " +
                        "staerke, " +
                        "beckenneigung, " +
                        "beckenbreite, " +
                        "hinterbeinwinklung, " +
                        "klauenwinkel," +
                        "sprunggelenk," +
                        "hinterbeinstellung," +
                        "bewegung," +
                        "hintereuterhoehe," +
                        "zentralband, " +
                        "strichplazierungVorne, " +
                        "strichplazierungHinten, " +
                        "vordereuterAufhaengung, " +
                        "eutertiefe," +
                        "strichlaenge," +
                        "aAaCode," +
                        "RZD," +
                        "RZKm," +
                        "RZKd, " +
                        "RZDSicherheit, " +
                        "RZKmSicherheit, " +
                        "RZKdSicherheit, " +
                        "RZFit, " +
                        "RZFitSicherheit, " +
                        "RZRobot, " +
                        "RZRobotSicherheit, " +
                        "MilchleistungTochter, " +
                        "MilchleistungBetrieb, " +
                        "ExterieurTochter, " +
                        "ExterieurBetrieb, " +
                        "RZGesund, " +
                        "RZGesundSicherheit, " +
                        "RZRepro, " +
                        "RzReproSicherheit, " +
                        "RZMetabol, " +
                        "RZMetabolSicherheit, " +
                        "RZKlauen, " +
                        " RZKlauenSicherheit, " +
                        "DDControl, " +
                        "DDControlSicherheit, " +
                        "RZEuterFit, " +
                        "RZEuterFitSicherheit " +
                        ") " +
                        "VALUES (" +
                        "@bullenNummer, " +
                        "@groesse, " +
                        "@milchcharakter, " +
                        "@koerpertiefe, " +
                        "@staerke, " +
                        "@beckenneigung, " +
                        "@beckenbreite, " +
                        "@hinterbeinwinklung, " +
                        "@klauenwinkel," +
                        "@sprunggelenk," +
                        "@hinterbeinstellung," +
                        "@bewegung," +
                        "@hintereuterhoehe," +
                        "@zentralband, " +
                        "@strichplazierungVorne, " +
                        "@strichplazierungHinten, " +
                        "@vordereuterAufhaengung, " +
                        "@eutertiefe," +
                        "@strichlaenge," +
                        "@aAaCode," +
                        "@RZD," +
                        "@RZKm, " +
                        "@RZKd, " +
                        "@RZDSicherheit, " +
                        "@RZKmSicherheit, " +
                        "@RZKdSicherheit, " +
                        "@RZFit, " +
                        "@RZFitSicherheit, " +
                        "@RZRobot, " +
                        "@RZRobotSicherheit, " +
                        "@MilchleistungTochter, " +
                        "@MilchleistungBetrieb, " +
                        "@ExterieurTochter, " +
                        "@ExterieurBetrieb, " +
                        "@RZGesund, " +
                        "@RZGesundSicherheit, " +
                        "@RZRepro, " +
                        "@RzReproSicherheit, " +
                        "@RZMetabol, " +
                        "@RZMetabolSicherheit, " +
                        "@RZKlauen, " +
                        " @RZKlauenSicherheit, " +
                        "@DDControl, " +
                        "@DDControlSicherheit, " +
                        "@RZEuterFit, " +
                        "@RZEuterFitSicherheit " + 
                        ")";
                    command.Parameters.Add("@bullenNummer", System.Data.DbType.String).Value = bv.BullenNummer;
                    // The columns from groesse through strichlaenge are bound as DbType.Int64 to
                    // match the INTEGER NOT NULL columns. TransformReaderToBullCard fills these
                    // fields either from GetInt32 or with 0.
                    command.Parameters.Add("@groesse", System.Data.DbType.Int64).Value = bv.Groesse;
                    command.Parameters.Add("@milchcharakter", System.Data.DbType.Int64).Value = bv.Milchcharakter;
                    command.Parameters.Add("@koerpertiefe", System.Data.DbType.Int64).Value = bv.Koerpertiefe;
                    command.Parameters.Add("@staerke", System.Data.DbType.Int64).Value = bv.Staerke;
                    command.Parameters.Add("@beckenneigung", System.Data.DbType.Int64).Value = bv.Beckenneigung;
                    command.Parameters.Add("@beckenbreite", System.Data.DbType.Int64).Value = bv.Beckenbreite;
                    command.Parameters.Add("@hinterbeinwinklung", System.Data.DbType.Int64).Value = bv.Hinterbeinwinklung;
                    command.Parameters.Add("@klauenwinkel",System.Data.DbType.Int64).Value = bv.Klauenwinkel;
                    command.Parameters.Add("@sprunggelenk", System.Data.DbType.Int64).Value = bv.Sprunggelenk;
                    command.Parameters.Add("@hinterbeinstellung", System.Data.DbType.Int64).Value = bv.Hinterbeinstellung;
                    command.Parameters.Add("@bewegung", System.Data.DbType.Int64).Value = bv.Bewegung;
                    command.Parameters.Add("@hintereuterhoehe", System.Data.DbType.Int64).Value = bv.Hintereuterhoehe;
                    command.Parameters.Add("@zentralband", System.Data.DbType.Int64).Value = bv.Zentralband;
                    command.Parameters.Add("@strichplazierungVorne", System.Data.DbType.Int64).Value = bv.StrichplazierungVorne;
                    command.Parameters.Add("@strichplazierungHinten", System.Data.DbType.Int64).Value = bv.StrichplazierungHinten;
                    command.Parameters.Add("@vordereuterAufhaengung", System.Data.DbType.Int64).Value = bv.VordereuterAufhaengung;
                    command.Parameters.Add("@eutertiefe", System.Data.DbType.Int64).Value = bv.Eutertiefe;
                    command.Parameters.Add("@strichlaenge", System.Data.DbType.Int64).Value = bv.Strichlaenge;
                    // From aAaCode onward the columns are text again and bound as DbType.String.
                    // TransformReaderToBullCard does not set RZGesund or any field after it, so
                    // those are written with whatever value the BreedValues object holds after
                    // construction.
                    command.Parameters.Add("@aAaCode", System.Data.DbType.String).Value = bv.AAaCode;
                    command.Parameters.Add("@RZD", System.Data.DbType.String).Value = bv.RZD;
                    command.Parameters.Add("@RZKm", System.Data.DbType.String).Value = bv.RZKm;
                    command.Parameters.Add("@RZKd", System.Data.DbType.String).Value = bv.RZKd;
                    command.Parameters.Add("@RZDSicherheit", System.Data.DbType.String).Value = bv.RZDSicherheit;
                    command.Parameters.Add("@RZKmSicherheit", System.Data.DbType.String).Value = bv.RZKmSicherheit;
                    command.Parameters.Add("@RZKdSicherheit", System.Data.DbType.String).Value = bv.RZKdSicherheit;
                    command.Parameters.Add("@RZFit", System.Data.DbType.String).Value = bv.RZFit;
                    command.Parameters.Add("@RZFitSicherheit", System.Data.DbType.String).Value = bv.RZFitSicherheit;
                    command.Parameters.Add("@RZRobot", System.Data.DbType.String).Value = bv.RZRobot;
                    command.Parameters.Add("@RZRobotSicherheit", System.Data.DbType.String).Value = bv.RZRobotSicherheit;
                    command.Parameters.Add("@MilchleistungTochter", System.Data.DbType.String).Value = bv.MilchleistungTochter;
                    command.Parameters.Add("@MilchleistungBetrieb", System.Data.DbType.String).Value = bv.MilchleistungBetrieb;
                    command.Parameters.Add("@ExterieurTochter", System.Data.DbType.String).Value = bv.ExterieurTochter;
                    command.Parameters.Add("@ExterieurBetrieb", System.Data.DbType.String).Value = bv.ExterieurBetrieb;
                    command.Parameters.Add("@RZGesund", System.Data.DbType.String).Value = bv.RZGesund;
                    command.Parameters.Add("@RZGesundSicherheit", System.Data.DbType.String).Value = bv.RZGesundSicherheit;
                    command.Parameters.Add("@RZRepro", System.Data.DbType.String).Value = bv.RzRepro;
                    command.Parameters.Add("@RzReproSicherheit", System.Data.DbType.String).Value = bv.RzReproSicherheit;
                    command.Parameters.Add("@RZMetabol", System.Data.DbType.String).Value = bv.RZMetabol;
                    command.Parameters.Add("@RZMetabolSicherheit", System.Data.DbType.String).Value = bv.RZMetabolSicherheit;
                    command.Parameters.Add("@RZKlauen", System.Data.DbType.String).Value = bv.RZKlauen;
                    command.Parameters.Add("@RZKlauenSicherheit", System.Data.DbType.String).Value = bv.RZKlauenSicherheit;
                    command.Parameters.Add("@DDControl", System.Data.DbType.String).Value = bv.DDControl;
                    command.Parameters.Add("@DDControlSicherheit", System.Data.DbType.String).Value = bv.DDControlSicherheit;
                    command.Parameters.Add("@RZEuterFit", System.Data.DbType.String).Value = bv.RZEuterFit;
                    command.Parameters.Add("@RZEuterFitSicherheit", System.Data.DbType.String).Value = bv.RZEuterFitSicherheit;
                    // Same rule as for Zuchtwerte1: a negative count marks the row as failed. This
                    // method does not remove the Zuchtwerte1 row already written when this insert
                    // fails.
                    if (command.ExecuteNonQuery() < 0)
                        result = false;
                }
            }
            catch (Exception e)
            {
                // The log line carries only the exception message; the method then returns false
                // for this row.
                _dbHelper.Logger.ErrorFormat("DBUPdateHelperV13::MoveBreedValuesToNewTables(): " + e.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Builds one BreedValues object from the reader's current row, looking up each column by
        /// name. Text columns use the indexer: a NULL comes back as DBNull.Value, which is not
        /// null, and DBNull's ToString() gives an empty string, so NULL text ends up as an empty
        /// string either way. Integer columns are checked with IsDBNull first and turn NULL into 0;
        /// otherwise GetInt32 reads them, so a stored 7 becomes 7 and a NULL groesse becomes 0.
        /// </summary>
        private Domain.BreedValues TransformReaderToBullCard(Mono.Data.Sqlcipher.SqliteDataReader reader)
        {
            // The old table must contain every column named in this initializer. RZGesund and the
            // fields after it are not read from the row at all.
            Domain.BreedValues bv = new Domain.BreedValues()
            {
                BullenNummer = reader["bullenNummer"] != null ? reader["bullenNummer"].ToString() : "",
                Genomisch = reader["genomisch"] != null ? reader["genomisch"].ToString() : "",
                Geburtsdatum = reader["geburtsdatum"] != null ? reader["geburtsdatum"].ToString() : "",
                Zuechter = reader["zuechter"] != null ? reader["zuechter"].ToString() : "",
                Besitzer = reader["besitzer"] != null ? reader["besitzer"].ToString() : "",
                Vater = reader["vater"] != null ? reader["vater"].ToString() : "",
                VaterVater = reader["vaterVater"] != null ? reader["vaterVater"].ToString() : "",
                Mutter = reader["mutter"] != null ? reader["mutter"].ToString() : "",
                MutterVater = reader["mutterVater"] != null ? reader["mutterVater"].ToString() : "",
                MutterMutter = reader["mutterMutter"] != null ? reader["mutterMutter"].ToString() : "",
                MutterMutterVater = reader["mutterMutterVater"] != null ? reader["mutterMutterVater"].ToString() : "",
                MutterMutterMutter = reader["mutterMutterMutter"] != null ? reader["mutterMutterMutter"].ToString() : "",
                RZM = reader["RZM"] != null ? reader["RZM"].ToString() : "",
                RZE = reader["RZE"] != null ? reader["RZE"].ToString() : "",
                RZS = reader["RZS"] != null ? reader["RZS"].ToString() : "",
                RZN = reader["RZN"] != null ? reader["RZN"].ToString() : "",
                RZR = reader["RZR"] != null ? reader["RZR"].ToString() : "",
                RZG = reader["RZG"] != null ? reader["RZG"].ToString() : "",
                RZMSicherheit = reader["RZMSicherheit"] != null ? reader["RZMSicherheit"].ToString() : "",
                RZESicherheit = reader["RZESicherheit"] != null ? reader["RZESicherheit"].ToString() : "",
                RZSSicherheit = reader["RZSSicherheit"] != null ? reader["RZSSicherheit"].ToString() : "",
                RZNSicherheit = reader["RZNSicherheit"] != null ? reader["RZNSicherheit"].ToString() : "",
                RZRSicherheit = reader["RZRSicherheit"] != null ? reader["RZRSicherheit"].ToString() : "",
                RZGSicherheit = reader["RZGSicherheit"] != null ? reader["RZGSicherheit"].ToString() : "",
                Eigenschaft1 = reader["Eigenschaft1"] != null ? reader["Eigenschaft1"].ToString() : "",
                Eigenschaft2 = reader["Eigenschaft2"] != null ? reader["Eigenschaft2"].ToString() : "",
                Eigenschaft3 = reader["Eigenschaft3"] != null ? reader["Eigenschaft3"].ToString() : "",
                Eigenschaft4 = reader["Eigenschaft4"] != null ? reader["Eigenschaft4"].ToString() : "",
                Eigenschaft5 = reader["Eigenschaft5"] != null ? reader["Eigenschaft5"].ToString() : "",
                MilchKg = reader["milchKg"] != null ? reader["milchKg"].ToString() : "",
                FettProz = reader["fettProz"] != null ? reader["fettProz"].ToString() : "",
                FettKg = reader["fettKg"] != null ? reader["fettKg"].ToString() : "",
                EiweissProz = reader["eiweissProz"] != null ? reader["eiweissProz"].ToString() : "",
                EiweissKg = reader["eiweissKg"] != null ? reader["eiweissKg"].ToString() : "",
                MilchTyp = reader["milchTyp"] != null ? reader["milchTyp"].ToString() : "",
                Koerper = reader["koerper"] != null ? reader["koerper"].ToString() : "",
                Fundament = reader["fundament"] != null ? reader["fundament"].ToString() : "",
                Euter = reader["euter"] != null ? reader["euter"].ToString() : "",
                Groesse = reader.IsDBNull(reader.GetOrdinal("groesse")) ? 0 : reader.GetInt32(reader.GetOrdinal("groesse")),
                Milchcharakter = reader.IsDBNull(reader.GetOrdinal("milchcharakter")) ? 0 : reader.GetInt32(reader.GetOrdinal("milchcharakter")),
                Koerpertiefe = reader.IsDBNull(reader.GetOrdinal("koerpertiefe")) ? 0 : reader.GetInt32(reader.GetOrdinal("koerpertiefe")),
                Staerke = reader.IsDBNull(reader.GetOrdinal("staerke")) ? 0 : reader.GetInt32(reader.GetOrdinal("staerke")),
                Beckenneigung = reader.IsDBNull(reader.GetOrdinal("beckenneigung")) ? 0 : reader.GetInt32(reader.GetOrdinal("beckenneigung")),
                Beckenbreite = reader.IsDBNull(reader.GetOrdinal("beckenbreite")) ? 0 : reader.GetInt32(reader.GetOrdinal("beckenbreite")),
                Hinterbeinwinklung = reader.IsDBNull(reader.GetOrdinal("hinterbeinwinklung")) ? 0 : reader.GetInt32(reader.GetOrdinal("hinterbeinwinklung")),
                Klauenwinkel = reader.IsDBNull(reader.GetOrdinal("klauenwinkel")) ? 0 : reader.GetInt32(reader.GetOrdinal("klauenwinkel")),
                Sprunggelenk = reader.IsDBNull(reader.GetOrdinal("sprunggelenk")) ? 0 : reader.GetInt32(reader.GetOrdinal("sprunggelenk")),
                Hinterbeinstellung = reader.IsDBNull(reader.GetOrdinal("hinterbeinstellung")) ? 0 : reader.GetInt32(reader.GetOrdinal("hinterbeinstellung")),
                Bewegung = reader.IsDBNull(reader.GetOrdinal("bewegung")) ? 0 : reader.GetInt32(reader.GetOrdinal("bewegung")),
                Hintereuterhoehe = reader.IsDBNull(reader.GetOrdinal("hintereuterhoehe")) ? 0 : reader.GetInt32(reader.GetOrdinal("hintereuterhoehe")),
                Zentralband = reader.IsDBNull(reader.GetOrdinal("zentralband")) ? 0 : reader.GetInt32(reader.GetOrdinal("zentralband")),
                StrichplazierungVorne = reader.IsDBNull(reader.GetOrdinal("strichplazierungVorne")) ? 0 : reader.GetInt32(reader.GetOrdinal("strichplazierungVorne")),
                StrichplazierungHinten = reader.IsDBNull(reader.GetOrdinal("strichplazierungHinten")) ? 0 : reader.GetInt32(reader.GetOrdinal("strichplazierungHinten")),
                VordereuterAufhaengung = reader.IsDBNull(reader.GetOrdinal("vordereuterAufhaengung")) ? 0 : reader.GetInt32(reader.GetOrdinal("vordereuterAufhaengung")),
                Eutertiefe = reader.IsDBNull(reader.GetOrdinal("eutertiefe")) ? 0 : reader.GetInt32(reader.GetOrdinal("eutertiefe")),
                Strichlaenge = reader.IsDBNull(reader.GetOrdinal("strichlaenge")) ? 0 : reader.GetInt32(reader.GetOrdinal("strichlaenge")),
                AAaCode = reader["aAaCode"] != null ? reader["aAaCode"].ToString() : "",
                RZD = reader["RZD"] != null ? reader["RZD"].ToString() : "",
                RZKm = reader["RZKm"] != null ? reader["RZKm"].ToString() : "",
                RZKd = reader["RZKd"] != null ? reader["RZKd"].ToString() : "",
                RZDSicherheit = reader["RZDSicherheit"] != null ? reader["RZDSicherheit"].ToString() : "",
                RZKmSicherheit = reader["RZKmSicherheit"] != null ? reader["RZKmSicherheit"].ToString() : "",
                RZKdSicherheit = reader["RZKdSicherheit"] != null ? reader["RZKdSicherheit"].ToString() : "",
                RZFit = reader["RZFit"] != null ? reader["RZFit"].ToString() : "",
                RZFitSicherheit = reader["RZFitSicherheit"] != null ? reader["RZFitSicherheit"].ToString() : "",
                RZRobot = reader["RZRobot"] != null ? reader["RZRobot"].ToString() : "",
                RZRobotSicherheit = reader["RZRobotSicherheit"] != null ? reader["RZRobotSicherheit"].ToString() : "",
                MilchleistungTochter = reader["MilchleistungTochter"] != null ? reader["MilchleistungTochter"].ToString() : "",
                MilchleistungBetrieb = reader["MilchleistungBetrieb"] != null ? reader["MilchleistungBetrieb"].ToString() : "",
                ExterieurTochter = reader["ExterieurTochter"] != null ? reader["ExterieurTochter"].ToString() : "",
                ExterieurBetrieb = reader["ExterieurBetrieb"] != null ? reader["ExterieurBetrieb"].ToString() : ""
            };
            // A new object is returned for every row. Any exception raised while reading a column
            // propagates to GetOldBreedValues, which catches it and stops reading further rows.
            return bv;
        }
    }
}
