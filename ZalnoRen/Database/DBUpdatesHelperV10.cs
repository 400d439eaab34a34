/*
 * Moves the encrypted SQLite database to schema version 10 inside one transaction. It adds a
 * PROGRAMMART codeset for EBB unless a row with that group and name already has a positive id,
 * sets the EINSTELL_PROGRAMMART setting to EBB, and writes user_version 10. Update runs these
 * steps in that order, and the setting and version steps run only after the codeset step succeeds.
 * All steps use the connection of the shared SQLiteDbHelper instance, the same connection on which
 * the transaction was begun.
 */
using System;
using System.Data;
using ZalnoRen.Database.Updates;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using log4net;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database

{
    class DBUpdatesHelperV10 : IUpdateDatabase
    {
        private SQLiteDbHelper _dbHelper;
        private readonly ILog _logger = LogManager.GetLogger("DBUpdateHelperV9");

        public DBUpdatesHelperV10()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Returns true only after Commit. A false result from AddNewCodeset returns false without
        /// calling Commit or Rollback, leaving the transaction to the using block's disposal.
        /// </summary>
        public bool Update()
        {

            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                if (AddNewCodeset())
                {
                    // The && short-circuits, so the version is not changed when the setting update
                    // reports failure, and both failures take the rollback branch.
                    if (UpdateCurrentSetting() && ChangeVersionOfDatabase())
                    {
                        _logger.InfoFormat("Update was successfull Commit current Transaction");
                        
                        transaction.Commit();
                        return true;
                    }
                    else
                    {
                        _logger.ErrorFormat("Update failed Rollback current Transaction");

                        transaction.Rollback();
                        return false;
                    }
                }
                return false;
            }
         
        }

        private bool AddNewCodeset()
        {
            bool success = true;
            Codeset codesetProgrammArt = new Codeset("PROGRAMMART", UserRole.PROGRAMMART_EBB.ToString(), "EBB", "", "", "EBB", true, false);
            // An existing codeset skips the insert while success stays true, so running this step
            // against an already updated database still counts as success.
            if (!IsCodesetExisiting(codesetProgrammArt))
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Codesets(codesetGroup, codesetName, codesetDescription,  codesetShortDescription, codesetValue, codesetValueSpecial, codesetRuw, codesetActive) VALUES "
                                          + " (@codesetGroup, @codesetName, @codesetDescription, @codesetShortDescription, @codesetValue, @codesetValueSpecial, @codesetRuw, @codesetActive);";
                    command.Parameters.Add("@codesetGroup", DbType.String).Value = codesetProgrammArt.Group;
                    command.Parameters.Add("@codesetName", DbType.String).Value = codesetProgrammArt.Name;
                    command.Parameters.Add("@codesetDescription", DbType.String).Value = codesetProgrammArt.Description;
                    command.Parameters.Add("@codesetShortDescription", DbType.String).Value = codesetProgrammArt.ShortDescription;
                    command.Parameters.Add("@codesetValue", DbType.String).Value = codesetProgrammArt.Value;
                    command.Parameters.Add("@codesetValueSpecial", DbType.String).Value = codesetProgrammArt.SpecialValue;
                    // Flags are stored as integer 1 or 0 rather than as bool values.
                    command.Parameters.Add("@codesetRuw", DbType.Boolean).Value = codesetProgrammArt.IsCodesetOfRuw ? 1 : 0;
                    command.Parameters.Add("@codesetActive", DbType.Boolean).Value = codesetProgrammArt.IsActive ? 1 : 0;
                    // Only a negative row count is treated as failure here. Exceptions are not
                    // caught in this method and leave Update through its using block.
                    if (command.ExecuteNonQuery() < 0)
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

         public bool UpdateCurrentSetting()
        {
            var currentSetting = new Setting("EINSTELL", "EINSTELL_PROGRAMMART", "EBB");
            int rowsChanged = -1;
            // Any exception is logged and leaves rowsChanged at -1, which makes this method return
            // false.
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "UPDATE Settings SET settingValue=@settingValue WHERE settingDescription=@settingDescription AND settingGroup=@settingGroup;";
                    command.Parameters.Add("@settingGroup", DbType.String).Value = currentSetting.Group;
                    command.Parameters.Add("@settingDescription", DbType.String).Value = currentSetting.Description;
                    command.Parameters.Add("@settingValue", DbType.String).Value = currentSetting.Value;
                    rowsChanged = command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantUpdateSetting) + currentSetting.Id + e.Message);
            }
            

            // Zero is accepted, so a missing EINSTELL_PROGRAMMART row, which matches no row, still
            // counts as success.
            if (rowsChanged >= 0)
            {
                return true;
            }
            return false;
        }

        private bool IsCodesetExisiting(Codeset codeset)
        {
            // Stays -1 when the query returns no rows, so the codeset is then reported as missing.
            int? codesetId = -1;
            using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
            {
                command.CommandText = "SELECT * FROM Codesets WHERE codesetGroup=@codesetGroup AND codesetName=@codesetName;";
                command.Parameters.Add("@codesetGroup", DbType.String).Value = codeset.Group;
                command.Parameters.Add("@codesetName", DbType.String).Value = codeset.Name;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads the first column of each matching row, and the last row read wins.
                        // A NULL in that column becomes -1.
                        codesetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                    }
                    reader.Close();
                }
            }

            // Only a positive id counts as existing. For example, an id of 5 returns true, while
            // an id of 0, a NULL id or no row returns false.
            if (codesetId != null && codesetId > 0)
            {
                return true;
            }

            return false;
        }
        public bool ChangeVersionOfDatabase()
        {
            _logger.InfoFormat("Change Version of Database to 10");
            int rowsChanged = -1;
            using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
            {

                command.CommandText = "PRAGMA user_version=10;";
                rowsChanged = command.ExecuteNonQuery();
            }
            // Only a negative result from ExecuteNonQuery is treated as failure.
            if (rowsChanged >= 0)
            {
                return true;
            }
            return false;
        }


    }
}
