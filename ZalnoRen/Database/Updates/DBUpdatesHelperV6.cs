using System;
using System.Collections.Generic;

using Mono.Data.Sqlcipher;
using log4net;


namespace ZalnoRen.Database.Updates
{
    class DBUpdatesHelperV6 : IUpdateDatabase
    {

        //This Database connection is already initialized
        SQLiteDbHelper _dbHelper;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV6");

        public DBUpdatesHelperV6()
        {

            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase()
        {

            _logger.InfoFormat("Change Version of Database to 6");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
            {

                cmd.CommandText = "PRAGMA user_version=6;";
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

                // If a table step fails, Update returns false without Commit or Rollback, and the
                // using block disposes the uncommitted transaction.
                if (AddMovementsAndInseminationsTableForExport())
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


        /// <summary>
        /// CREATE TABLE throws if a table of that name already exists, so this step can succeed
        /// only once per database. The exception is logged with cmdText and turned into false.
        /// </summary>
        private bool AddMovementsAndInseminationsTableForExport()
        {

            bool returnValue = false;
            string cmdText = "neue Tabelle InseminationsExport, Neue Tabelle MovementsExport, neue Tabelle ServicesExport";
            int rowsAffected = -1;
            List<string> cmdTextList = new List<string>();

            // processNumber references Processes with ON DELETE CASCADE, so deleting a process
            // deletes its export rows when SQLite foreign keys are enabled. The ON CONFLICT
            // ROLLBACK on dataset makes a NULL dataset on insert roll back the whole surrounding
            // transaction, not just the statement.
            cmdTextList.Add("CREATE TABLE InseminationExport (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, processNumber CHAR(10) NOT NULL CONSTRAINT processNumber REFERENCES Processes(processNumber) ON DELETE CASCADE ON UPDATE NO ACTION, dataset CHAR(8) NOT NULL ON CONFLICT ROLLBACK, date DATETIME NOT NULL, technicianNumber CHAR(4) NOT NULL, farmNumber CHAR(8) NOT NULL, earNumber CHAR(15) NOT NULL, animalType INTEGER, counter INTEGER, bullNumber CHAR(8) NOT NULL, barnNumber CHAR(5), animalName CHAR(30), fee DECIMAL, portion INTEGER, representationType INTEGER, representative CHAR(4), paymentMethod INTEGER, paidBy INTEGER, container CHAR(4), embryoTransfer INTEGER, chargeNumber CHAR(30), datasetStatus INTEGER NOT NULL, timestamp DATETIME, send BOOLEAN);");

            // bullNumber references Bulls(numberOfBull), again with cascade on delete, so removing
            // a bull removes its movement rows when foreign keys are enforced.
            cmdTextList.Add("CREATE TABLE MovementsExport (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, regularTechnicianId INTEGER NOT NULL, outflowStorageTechnicianId INTEGER, outflowStorageFarmId INTEGER, inflowStorageTechnicianId INTEGER, inflowStorageFarmId INTEGER, bullNumber CHAR(8) NOT NULL CONSTRAINT bullNumber REFERENCES Bulls(numberOfBull) ON DELETE CASCADE ON UPDATE NO ACTION, chargeNumber CHAR, portions INTEGER, numberOfDeliveryOrder CHAR(8) NOT NULL, sequenceNumber INTEGER(4), date DATETIME, bookingType INTEGER, movementType INTEGER, reasonOfLoss INTEGER, inseminationDataset CHAR, status BOOLEAN);");

            _logger.InfoFormat("Start Update of Database to Version 6:");
            _logger.InfoFormat("Step1: Add new Table InseminationExport:");

            try
            {

                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    // The same command object is reused, and only CommandText changes per
                    // statement. The list order is kept, so InseminationExport is created before
                    // MovementsExport.
                    foreach (var item in cmdTextList)
                    {

                        cmd.CommandText = item;
                        rowsAffected = cmd.ExecuteNonQuery();

                        if (rowsAffected < 0)
                            returnValue = false;
                    }
                }

                // The result is taken from the last statement's count after the loop. An exception
                // from any statement leaves the loop early and goes to the catch.
                if (rowsAffected >= 0)
                    returnValue = true;
                else
                    returnValue = false;
            }

            catch (Exception e)
            {
                _logger.ErrorFormat("Exception in DBUpdatesHelperV6:AddMovementsAndInseminationsTableForExport:Exception while" + cmdText + " Ex:" + e.Message);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
