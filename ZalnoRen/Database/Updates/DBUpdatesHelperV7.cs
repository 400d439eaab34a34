using System;
using System.Collections.Generic;

using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates
{
    class DBUpdatesHelperV7 : IUpdateDatabase
    {

        //This Database connection is already initialized
        SQLiteDbHelper _dbHelper;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV7");

        public DBUpdatesHelperV7()
        {

            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase()
        {

            _logger.InfoFormat("Change Version of Database to 7");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
            {

                cmd.CommandText = "PRAGMA user_version=7;";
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

                // On failure here, Update returns false without Commit or Rollback and leaves the
                // uncommitted transaction to the using block.
                if (AddServicesTableForExport())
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
                        // Rolling back here also removes the ServicesExport table created earlier
                        // in the same transaction.
                        _myTransaction.Rollback();
                        return false;
                    }

                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Uses the same list-and-loop pattern as the version 6 step, here with a single statement,
        /// so the count of that one CREATE TABLE decides the result.
        /// </summary>
        private bool AddServicesTableForExport()
        {

            bool returnValue = false;
            string cmdText = "neue Tabelle ServicesExport";
            int rowsAffected = -1;
            List<string> cmdTextList = new List<string>();

            // As with InseminationExport, rows are tied to Processes by processNumber with cascade
            // on delete, and a NULL dataset on insert triggers ON CONFLICT ROLLBACK of the whole
            // transaction. CREATE TABLE throws if ServicesExport already exists.
            cmdTextList.Add("CREATE TABLE ServicesExport (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, processNumber CHAR(10) NOT NULL CONSTRAINT processNumber REFERENCES Processes(processNumber) ON DELETE CASCADE ON UPDATE NO ACTION, dataset CHAR(8) NOT NULL ON CONFLICT ROLLBACK, date DATETIME NOT NULL, technicianNumber CHAR(4) NOT NULL, farmNumber CHAR(8) NOT NULL, paymentMethod INTEGER, earNumber CHAR(15), fee DECIMAL, orderNumberBasePrice INTEGER, orderNumberService INTEGER, orderNumberTimeUnit INTEGER, amount INTEGER, timeUnit INTEGER, reason INTEGER, datasetStatus INTEGER NOT NULL, timestamp DATETIME, specialValue INTEGER, send BOOLEAN);");

            _logger.InfoFormat("Start Update of Database to Version 7:");
            _logger.InfoFormat("Step1: Add new Table ServicesExport:");

            try
            {

                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    foreach (var item in cmdTextList)
                    {

                        cmd.CommandText = item;
                        rowsAffected = cmd.ExecuteNonQuery();

                        if (rowsAffected < 0)
                            returnValue = false;
                    }
                }

                // Example: if the CREATE reports 0, then 0 >= 0 yields true; a negative count
                // yields false.
                returnValue = rowsAffected >= 0;
            }

            catch (Exception e)
            {
                _logger.ErrorFormat("Exception in DBUpdatesHelperV7:AddServicesTableForExport:Exception while" + cmdText + " Ex:" + e.Message);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
