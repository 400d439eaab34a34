/*
 * Assembles a list of default application settings in memory and inserts them into the Settings
 * table inside one transaction. AddRequiredSettings builds the list in a fixed order and appends
 * the FTP group through SetFTPServerForEbb between the APP and EINSTELL entries. It then hands the
 * list to AddSettingsToDatabase, which turns each setting into one INSERT of group, description
 * and value. All rows are committed together or rolled back together, using the shared
 * SQLiteDbHelper connection taken in the constructor.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using System.Data;
using Mono.Data.Sqlcipher;
using ZalnoRen.Domain;
using ZalnoRen.Helper;

namespace ZalnoRen.Database.UpdateDatabase
{
    internal class RequiredDataManager
    {
        /// <summary>
        /// This shared helper from SQLiteDbHelper.DBHelper supplies both the transaction and the
        /// command through its cipher connection, and its logger receives insert failures.
        /// </summary>
        SQLiteDbHelper _dbHelper;

        RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();

        public RequiredDataManager()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /**
         * Creates the EBB Settings for FTP etc. in the database
         */
        public void AddRequiredSettings()
        {
            //1. Put all settings intyo your list
            List<Setting> listOfSettings = new List<Setting>();

            // Every value is passed as a string, so numeric and time settings such as "5" or
            // "11:02" are written as text exactly as given.
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_PROGRAMMART", "EBB"));

            // empty 0 values means that the server should not correct this Values
            listOfSettings.Add(new Setting("EXPORT", "EXPORT_DATASET_MIN", "0"));
            listOfSettings.Add(new Setting("EXPORT", "EXPORT_DATASET_MAX", "0"));
            listOfSettings.Add(new Setting("EXPORT", "EXPORT_INSEMINATIONS_AMOUNT", "0"));
            listOfSettings.Add(new Setting("EXPORT", "EXPORT_SERVICES_AMOUNT", "0"));
            listOfSettings.Add(new Setting("EXPORT", "EXPORT_MOVEMENTS_AMOUNT", "0"));
            // These keys match the DATATRANSFER codesets seeded by CodesetsManager under the same
            // group and key names.
            listOfSettings.Add(new Setting("DATATRANSFER", "DATATRANSFER_TIME", "11:02"));
            listOfSettings.Add(new Setting("DATATRANSFER", "DATATRANSFER_INTERVAL", "2"));
            listOfSettings.Add(new Setting("DATATRANSFER", "DATATRANSFER_LIMIT", "5"));
            listOfSettings.Add(new Setting("DATATRANSFER", "DATATRANSFER_ACTIVE", "0"));

            //mustn't be updated from the server
            listOfSettings.Add(new Setting("APP", "LAST_INTERACTION_TIME", "1"));
            listOfSettings.Add(new Setting("APP", "DATATRANSFER_COUNTER", "0"));

            listOfSettings.Add(new Setting("APP", "EINSTELL_REGION_CURRENT", ""));
            listOfSettings.Add(new Setting("APP", "EINSTELL_TECHNIKER_CURRENT", ""));

            // Because the call sits here, the four FTP rows land between the APP and EINSTELL rows
            // in insert order; moving it changes only that order.
            SetFTPServerForEbb(listOfSettings);


            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_TECHNIKER", ""));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_REGION", ""));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_STAMMTECHNIKER", ""));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_MITARBEITERNR", "01"));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_CONTAINER", ""));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_LFDBELEG", "0"));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_LFDDATENSATZ", "0"));
            listOfSettings.Add(new Setting("EINSTELL", "EINSTELL_VORGANG_NR", "0"));
            


            //2. Add settings to devices database
            AddSettingsToDatabase(listOfSettings);
        }


        private void SetFTPServerForEbb(List<Setting> listOfSettings)
        {
            listOfSettings.Add(new Setting("FTP", "FTP_SERVER", "ftp.ebb-server.example"));
            listOfSettings.Add(new Setting("FTP", "FTP_PFAD", ""));
            listOfSettings.Add(new Setting("FTP", "FTP_NUTZER", "<FTP_USER>"));
            listOfSettings.Add(new Setting("FTP", "FTP_PASSWORT", "<FTP_PASSWORD>"));
        }

        /// <summary>
        /// Adds the same four FTP keys as SetFTPServerForEbb with different values, so calling both
        /// on one list would queue each FTP key twice.
        /// </summary>
        private static void SetFTPServerForTechnician(List<Setting> listOfSettings)
        {
            listOfSettings.Add(new Setting("FTP", "FTP_SERVER", "ftp.technician-server.example"));
            listOfSettings.Add(new Setting("FTP", "FTP_PFAD", "Techniker-Test"));
            listOfSettings.Add(new Setting("FTP", "FTP_NUTZER", "<FTP_USER>"));
            listOfSettings.Add(new Setting("FTP", "FTP_PASSWORT", "<FTP_PASSWORD>"));
        }


        /// <summary>
        /// Inserts every entry without any existence check in the code, so running it twice against
        /// the same table attempts a second row for each setting.
        /// </summary>
        private void AddSettingsToDatabase(List<Setting> listOfSettings)
        {
            // Starts true and only ever changes to false, so one failed row is enough to roll back
            // every row inserted earlier in the loop.
            bool transactionSuccess = true;

            using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    try
                    {
                        foreach (Setting setting in listOfSettings)
                        {
                            // Clearing per row keeps the previous setting's values from carrying
                            // over when the three named parameters are added again.
                            command.Parameters.Clear();

                            command.CommandText = "INSERT INTO Settings (settingGroup,settingDescription, settingValue) " +
                                                  "VALUES (@settingGroup, @settingDescription, @settingValue);";
                            command.Parameters.Clear();
                            command.Parameters.Add("@settingGroup", DbType.String).Value = setting.Group;
                            command.Parameters.Add("@settingDescription", DbType.String).Value = setting.Description;
                            command.Parameters.Add("@settingValue", DbType.String).Value = setting.Value;

                            // ExecuteNonQuery returns the affected row count; a negative value
                            // marks the whole batch as failed, while 0 still counts as success.
                            if (command.ExecuteNonQuery() < 0)
                            {
                                transactionSuccess = false;
                            }
                        }


                    }
                    catch (SqliteException e)
                    {
                        // Only SqliteException is caught; the loop stops at the first such error,
                        // so later settings are never attempted, and the flag forces a rollback.
                        _dbHelper.Logger.ErrorFormat("FillRequiredDataToDatabase::AddSettingsToDatabase()" + R.GetString(Resource.String.ExceptionCantUpdateCodesets) + e.Message);
                        transactionSuccess = false;
                    }
                }

                // Example: of the 26 settings built above, if the 10th insert throws, rows 1 to 9
                // are discarded by Rollback and none of them remain.
                if (transactionSuccess)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }
        }
    }
}
