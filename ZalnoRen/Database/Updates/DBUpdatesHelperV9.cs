using System;
using System.Text;
using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates {
    public class DBUpdatesHelperV9 : IUpdateDatabase {
        //This Database connection is already initialized
        SQLiteDbHelper _dbHelper;
        ILog _logger = LogManager.GetLogger("DBUpdateHelperV9");

        public DBUpdatesHelperV9() {

            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        public bool ChangeVersionOfDatabase() {

            _logger.InfoFormat("Change Version of Database to 9");

            int rowsAffected = -1;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher)) {

                cmd.CommandText = "PRAGMA user_version=9;";
                rowsAffected = cmd.ExecuteNonQuery();
            }

            if (rowsAffected >= 0) {
                return true;
            }
            return false;
        }

        public bool Update() {

            using (SqliteTransaction _myTransaction = _dbHelper.ConnectionCipher.BeginTransaction()) {

                // Order matters: the UPDATE that sets send needs the column to exist, and the
                // version is written only after the data has been marked.
                if (AddNewFieldToInventoryTable()) {
                    if (SetAllInventoryFieldsToSend()) {
                        _logger.InfoFormat("Update was successfull Commit current Transaction");
                        if (ChangeVersionOfDatabase()) {
                            _myTransaction.Commit();
                            return true;
                        }
                        else {
                            _myTransaction.Rollback();
                            return false;
                        }
                    }
                    else {
                        _logger.ErrorFormat("Update failed Rollback current Transaction");
                        _myTransaction.Rollback();
                        return false;
                    }
                }
                else {
                    _myTransaction.Rollback();
                    return false;
                }
            }
        }

        private bool ProveIfColumnsPresent() {

            _logger.InfoFormat("Change Version of Database to 9");

            bool isPresent = false;

            using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher)) {

                cmd.CommandText = "PRAGMA table_info(Inventory);";

                using (SqliteDataReader dr = cmd.ExecuteReader()) {
                    while (dr.Read()) {
                        var columnID = dr.IsDBNull(0) ? -1 : dr.GetInt32(0);
                        var columnName = dr.IsDBNull(1) ? string.Empty : dr.GetString(1);
                        if (columnName.Equals("send")) {
                            isPresent = true;
                            break;
                        }
                    }

                    dr.Close();
                }
            }
            
            return isPresent;
        }
        /// <summary>
        /// Returns true without running any SQL when the column is already present. Otherwise ADD
        /// COLUMN runs, and any exception is logged and turned into false.
        /// </summary>
        private bool AddNewFieldToInventoryTable() {

            bool returnValue = false;
            if (!ProveIfColumnsPresent()) {
                string cmdText = "ALTER Table Inventory ADD NEW COLUMN send boolean";
                int rowsAffected = -1;

                _logger.InfoFormat("Start Update of Database to Version 9:");
                _logger.InfoFormat("Add new Field Send");

                try {

                    using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher)) {

                        cmd.CommandText = "ALTER TABLE Inventory ADD COLUMN send BOOLEAN; ";
                        rowsAffected = cmd.ExecuteNonQuery();
                    }

                    if (rowsAffected >= 0)
                        returnValue = true;
                    else
                        returnValue = false;
                }

                catch (Exception e) {
                    _logger.ErrorFormat("Exception in DBUpdatesHelperV9::AddNewFieldToInventoryTable()" + cmdText + " Ex:" + e.Message);
                    returnValue = false;
                }
            }
            else {
                returnValue = true;
            }

            return returnValue;
        }

        private bool SetAllInventoryFieldsToSend() {

            bool returnValue = false;
            int rowsaffected = 0;

            try {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand()) {
                    // There is no WHERE clause, so every existing row gets send set. The value 1
                    // is bound as an Int32 into the BOOLEAN column.
                    cmd.CommandText = "UPDATE Inventory SET send=@send;";
                    cmd.Parameters.Add("@send", System.Data.DbType.Int32).Value = 1;

                    rowsaffected = cmd.ExecuteNonQuery();
                }
                // An empty Inventory table updates 0 rows, which still counts as success.
                if (rowsaffected >= 0)
                    returnValue = true;

                return returnValue;
            }
            catch (Exception e) {
                // Errors here go to the SQLiteDbHelper logger instead of this class's logger. The
                // method returns false so that Update rolls back.
                _dbHelper.Logger.ErrorFormat("RepositoryInventorySqlite::Update Inventory Table: " + e.Message);
                return false;
            }
        }
    }
}
