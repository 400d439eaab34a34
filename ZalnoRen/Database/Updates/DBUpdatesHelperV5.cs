using System;

using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates
{
    class DBUpdatesHelperV5 : IUpdateDatabase
    {

        //This Database connection is already initialized
        SQLiteDbHelper _dbHelper;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV5");

        /// <summary>
        /// Takes the helper from SQLiteDbHelper.DBHelper once. Update, ChangeVersionOfDatabase and
        /// ChangeBreedValuesTable all use its ConnectionCipher, so the transaction covers all their
        /// commands.
        /// </summary>
        public DBUpdatesHelperV5()
        {

            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase()
        {
            _logger.InfoFormat("Change Version of Database to 5");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
            {

                cmd.CommandText = "PRAGMA user_version=5;";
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

            using (SqliteTransaction _myTransaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {

                // If adding the columns fails, Update returns false without Commit or Rollback,
                // leaving the uncommitted transaction to the end of the using block.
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
                        _myTransaction.Rollback();
                        return false;
                    }

                }
                else
                    return false;
            }
        }


        private bool ChangeBreedValuesTable()
        {

            bool returnValue = false;
            string cmdText = "ALTER Table Zuchtwerte ADD NEW COLUMNS";
            int rowsAffected = -1;

            _logger.InfoFormat("Start Update of Database to Version 5:");
            _logger.InfoFormat("Step1: Add new Fields into Zuchtwerte-Table:");

            try
            {

                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    // All eight ALTER statements are sent as one command text. ADD COLUMN fails
                    // when the column already exists, so running this on a table that already has
                    // any of these columns throws, and the method returns false.
                    cmd.CommandText = "ALTER TABLE Zuchtwerte ADD COLUMN RZFit CHAR; ALTER TABLE Zuchtwerte ADD COLUMN RZFitSicherheit CHAR; ALTER TABLE Zuchtwerte ADD COLUMN RZRobot CHAR; ALTER TABLE Zuchtwerte ADD COLUMN RZRobotSicherheit CHAR; ALTER TABLE Zuchtwerte ADD COLUMN MilchleistungTochter CHAR; ALTER TABLE Zuchtwerte ADD COLUMN MilchleistungBetrieb CHAR; ALTER TABLE Zuchtwerte ADD COLUMN ExterieurTochter CHAR; ALTER TABLE Zuchtwerte ADD COLUMN ExterieurBetrieb CHAR; ";
                    rowsAffected = cmd.ExecuteNonQuery();
                }

                // Success is any non-negative count reported for the command. An exception skips
                // this check, and the catch returns false.
                if (rowsAffected >= 0)
                    returnValue = true;
                else
                    returnValue = false;
            }

            catch (Exception e)
            {
                _logger.ErrorFormat("Exception in DBUpdatesHelperV5:ChangeBreedValuesTable:Exception while" + cmdText + " Ex:" + e.Message);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
