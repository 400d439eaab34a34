using System;
using System.Collections.Generic;

using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates {
    class DBUpdatesHelperV8 : IUpdateDatabase {

        //This Database connection is already initialized
        SQLiteDbHelper _dbHelper;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV8");

        public DBUpdatesHelperV8() {

            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase() {

            _logger.InfoFormat("Change Version of Database to 8");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher)) {

                cmd.CommandText = "PRAGMA user_version=8;";
                rowsAffected = cmd.ExecuteNonQuery();
            }

            if (rowsAffected >= 0) {
                return true;
            }
            return false;
        }

        public bool Update() {

            using (SqliteTransaction _myTransaction = _dbHelper.ConnectionCipher.BeginTransaction()) {

                // If the table step fails, false is returned without Commit or Rollback, and the
                // transaction ends with the using block.
                if (AddExportedFilesLogTable()) {

                    if (ChangeVersionOfDatabase()) {
                        _logger.InfoFormat("Update was successfull Commit current Transaction");
                        _myTransaction.Commit();
                        return true;
                    }
                    else {
                        _logger.ErrorFormat("Update failed Rollback current Transaction");
                        _myTransaction.Rollback();
                        return false;
                    }

                }
                else
                    return false;
            }
        }


        private bool AddExportedFilesLogTable() {

            bool returnValue = false;
            string cmdText = "neue Tabelle ServicesExport";
            int rowsAffected = -1;
            List<string> cmdTextList = new List<string>();

            // fileName is UNIQUE and NOT NULL, so inserting the same file name twice fails. SQLite
            // does not enforce CHAR lengths, so names longer than 50 characters are still stored.
            cmdTextList.Add("CREATE TABLE ExportedFiles (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, fileName CHAR(50) NOT NULL UNIQUE); ");

            _logger.InfoFormat("Start Update of Database to Version 8:");
            _logger.InfoFormat("Step1: Add new Table ExportedFiles:");

            try {

                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher)) {

                    foreach (var item in cmdTextList) {

                        cmd.CommandText = item;
                        rowsAffected = cmd.ExecuteNonQuery();

                        if (rowsAffected < 0)
                            returnValue = false;
                    }
                }

                // Only the count of the single CREATE TABLE decides the result. An exception, for
                // example when the table already exists, makes the catch return false.
                returnValue = rowsAffected >= 0;
            }

            catch (Exception e) {
                _logger.ErrorFormat("Exception in DBUpdatesHelperV8:AddExportedFilesLogTable:Exception while" + cmdText + " Ex:" + e.Message);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
