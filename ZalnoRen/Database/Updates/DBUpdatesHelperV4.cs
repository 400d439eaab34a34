using System;

using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates
{
    /// <summary>
    /// Implements IUpdateDatabase for the step to version 4. Unlike the later helpers, it works on
    /// a connection passed to the constructor rather than on SQLiteDbHelper.
    /// </summary>
    public class DBUpdatesHelperV4: IUpdateDatabase
    {

        //This Database connection is already initialized
        SqliteConnection _connectionToOldDb;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV3");

        public DBUpdatesHelperV4(SqliteConnection ConnectionToOldDb)
        {
            _connectionToOldDb = ConnectionToOldDb;
        }

        /// <summary>
        /// Writes the version into the SQLite user_version header field and treats any non-negative
        /// count as success. There is no try/catch here, so an exception leaves Update through its
        /// using block without a commit.
        /// </summary>
        public bool ChangeVersionOfDatabase()
        {
            _logger.InfoFormat("Change Version of Database to 4");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
            {

                cmd.CommandText = "PRAGMA user_version=4;";
                rowsAffected = cmd.ExecuteNonQuery();
            }

            if (rowsAffected >= 0)
            {
                return true;
            }
            return false;       
        }

        public bool Update()
        {

            // The table rebuild and the version change both run inside this one transaction, so a
            // rollback also undoes the rename, the copy and the drop.
            using (SqliteTransaction _myTransaction = _connectionToOldDb.BeginTransaction())
            {

                if (ChangeBreedValuesTable())
                {

                    if (ChangeVersionOfDatabase())
                    {
                        _logger.InfoFormat("Update was successfull Commit current Transaction");
                        _myTransaction.Commit();
                        return true;
                    }
                    else
                    {
                        _logger.ErrorFormat("Update failed Rollback current Transaction");
                        // Rollback here also reverts the rebuild done by ChangeBreedValuesTable in
                        // the same transaction.
                        _myTransaction.Rollback();
                        return false;
                    }

                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Runs the four rebuild statements in order, each only if the previous one reported a
        /// non-negative count. cmdText names the current step so the catch can log where it failed.
        /// </summary>
        private bool ChangeBreedValuesTable()
        {

            bool returnValue = false;
            string cmdText = "ALTER Table Zuchtwerte";
            // -1 is the failure value. It is reset before each step so the check after the chain
            // reflects the last step that ran.
            int rowsAffected = -1;

            _logger.InfoFormat("Start Update of Database to Version 4:");
            _logger.InfoFormat("Step1: Change some Fieldnames in the Zuchtwerte-Table:");

            try
            {

                using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
                {

                    cmd.CommandText = "ALTER TABLE Zuchtwerte RENAME TO ZuchtwerteOld;";
                    rowsAffected = cmd.ExecuteNonQuery();

                }

                if (rowsAffected >= 0)
                {

                    cmdText = "CREATE new TABLE Zuchtwerte";
                    rowsAffected = -1;

                    using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
                    {

                        // The new table must exist before the copy below writes into it. Because
                        // of the unique index on bullenNummer, duplicate bull numbers in the old
                        // table make the copy throw. NULLs in the old values for the NOT NULL
                        // INTEGER columns do the same.
                        cmd.CommandText = "CREATE TABLE Zuchtwerte (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, bullenNummer CHAR(8), genomisch CHAR, geburtsdatum CHAR, zuechter CHAR, besitzer CHAR, vater CHAR, vaterVater CHAR, mutter CHAR, mutterVater CHAR, mutterMutter CHAR, mutterMutterVater CHAR, mutterMutterMutter CHAR, RZM CHAR, RZE CHAR, RZS CHAR, RZN CHAR, RZR CHAR, RZG CHAR, RZMSicherheit CHAR, RZESicherheit CHAR, RZSSicherheit CHAR, RZNSicherheit CHAR, RZRSicherheit CHAR, RZGSicherheit CHAR, Eigenschaft1 CHAR, Eigenschaft2 CHAR, Eigenschaft3 CHAR, Eigenschaft4 CHAR, Eigenschaft5 CHAR, milchKg CHAR, fettProz CHAR, fettKg CHAR, eiweissProz CHAR, eiweissKg CHAR, milchTyp CHAR, koerper CHAR, fundament CHAR, euter CHAR, groesse INTEGER NOT NULL, milchcharakter INTEGER NOT NULL, koerpertiefe INTEGER NOT NULL, staerke INTEGER NOT NULL, beckenneigung INTEGER NOT NULL, beckenbreite INTEGER NOT NULL, hinterbeinwinklung INTEGER NOT NULL, klauenwinkel INTEGER NOT NULL, sprunggelenk INTEGER NOT NULL, hinterbeinstellung INTEGER NOT NULL, bewegung INTEGER NOT NULL, hintereuterhoehe INTEGER NOT NULL, zentralband INTEGER NOT NULL,strichplazierungVorne INTEGER NOT NULL, strichplazierungHinten INTEGER NOT NULL, vordereuterAufhaengung INTEGER NOT NULL, eutertiefe INTEGER NOT NULL, strichlaenge INTEGER NOT NULL, aAaCode CHAR, RZD CHAR, RZKm CHAR, RZKd CHAR, RZDSicherheit CHAR, RZKmSicherheit CHAR,RZKdSicherheit CHAR);  CREATE UNIQUE INDEX BullNumberZuchtwerte ON Zuchtwerte (bullenNummer);";
                        rowsAffected = cmd.ExecuteNonQuery();
                    }

                    if (rowsAffected >= 0)
                    {

                        cmdText = "INSERT old values to new Zuchtwerte";
                        _logger.InfoFormat("Step2: Move data from Zuchtwerteold Tabl to new Zuchtwerte:");

                        rowsAffected = -1;

                        using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
                        {

                            // The INSERT has no column list, so values land by position. The
                            // SELECT must list exactly the columns of the CREATE above, in the
                            // same order; the aliases such as vatername as vater do not affect
                            // placement. For example, the seventh selected value, vatername, fills
                            // the seventh column, vater.
                            cmd.CommandText = "INSERT INTO Zuchtwerte SELECT id,bullenNummer, genomisch, geburtsdatum, zuechter , besitzer , vatername as vater , vatersVatername as vaterVater, muttersName as mutter, muttersVatername as mutterVater, muttersMuttername as mutterMutter, abstammungS3Z1 as mutterMutterVater , abstammungS3Z2 as mutterMutterMutter, RZM , RZE , RZS , RZN , RZR , RZG , RZMSicherheit , RZESicherheit , RZSSicherheit , RZNSicherheit , RZRSicherheit , RZGSicherheit , Eigenschaft1 , Eigenschaft2 , Eigenschaft3 , Eigenschaft4 , Eigenschaft5 , milchKg , fettProz , fettKg , eiweissProz , eiweissKg , milchTyp , koerper , fundament , euter , groesse, milchcharakter , koerpertiefe , staerke , beckenneigung , beckenbreite , hinterbeinwinklung , klauenwinkel , sprunggelenk , hinterbeinstellung , bewegung , hintereuterhoehe , zentralband ,strichplazierungVorne , strichplazierungHinten , vordereuterAufhaengung , eutertiefe , strichlaenge , aAaCode , RZD , RZKm , RZKd , RZDSicherheit , RZKmSicherheit ,RZKdSicherheit FROM ZuchtwerteOld;";
                            rowsAffected = cmd.ExecuteNonQuery();
                        }

                        if (rowsAffected >= 0)
                        {

                            cmdText = "DROP TABLE ZuchtwerteOld";
                            rowsAffected = -1;

                            using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
                            {

                                // The drop comes last, so the old data is removed only after the
                                // copy has succeeded.
                                cmd.CommandText = "DROP TABLE ZuchtwerteOld;";
                                rowsAffected = cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Example: rename 0, create 0, copy 250 rows, drop 0 leaves rowsAffected at 0 and
                // returns true. A negative count at any step skips the rest, stays here and
                // returns false.
                if (rowsAffected >= 0)
                    returnValue = true;
                else
                    returnValue = false;
            }

            catch (Exception e)
            {
                // Any exception from the four statements ends up here, with cmdText naming the
                // step that was running. The exception is not rethrown, so Update just sees false.
                _logger.ErrorFormat("Exception in DBUpdatesHelperV3:ChangeBreedValuesTable:Exception while" + cmdText + " Ex:" + e.Message);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
