/*
 * Keeps yearly inventory records in the Inventory table, using the encrypted SQLite connection
 * held by a shared helper. New rows are inserted with a send flag of 0, and GetAllInventoryEntries
 * lists them filtered on that flag. SetInventoriesToSend later flips every 0 flag to 1. Other
 * methods check whether any row falls in the current calendar year and delete rows dated before
 * it. Database errors are logged through the helper's logger and turned into false, or into an
 * empty or partial table, instead of propagating.
 */
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryInventorySqlite : IRepositoryInventory
    {
        /// <summary>
        /// Shared helper whose ConnectionCipher runs every command here; this class disposes its
        /// commands but never opens or closes that connection.
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        /// <summary>
        /// Instantiate RepositoryInventorySqlite
        /// </summary>
        public RepositoryInventorySqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Checks for existing inventory this year
        /// </summary>
        /// <returns>True if user already did the inventory this year.</returns>
        public bool CheckForExistingInventory()
        {
            bool existingInventory = false;
            // Both bounds are midnight values built from the current local year: January 1 and
            // December 31.
            DateTime dateMin = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime dateMax = new DateTime(DateTime.Now.Year, 12, 31);
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM Inventory WHERE date BETWEEN @dateMin AND @dateMax";
                    cmd.Parameters.Add(new SqliteParameter("@dateMin", dateMin));
                    cmd.Parameters.Add(new SqliteParameter("@dateMax", dateMax));
                    // COUNT(*) comes back as a boxed integer, so Convert.ToInt32 is used rather
                    // than a direct cast.
                    var result = Convert.ToInt32(cmd.ExecuteScalar());
                    existingInventory = result > 0 ? true : false;
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryInventorySqlite::CheckForExistingInventory(): " + ex.Message);
                // A failed query reports that no inventory exists for this year.
                return false;
            }

            return existingInventory;
        }

        /// <summary>
        /// Save inventory to database
        /// </summary>
        /// <param name="dataset"></param>
        /// <param name="date"></param>
        /// <param name="technician"></param>
        /// <param name="personalNumber"></param>
        /// <returns></returns>
        public bool SaveInventory(string dataset, DateTime date, User technician, string personalNumber)
        {
            bool wasSaved = false;
            int rowsAffected = 0;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Each new row starts with send = 0, marking it as pending until
                    // SetInventoriesToSend changes it.
                    cmd.CommandText = "INSERT INTO Inventory (dataset, date, technicianNumber, personalNumber,send) VALUES(@dataset, @date, @technicianNumber, @personalNumber,@send);";
                    cmd.Parameters.Add("@dataset", DbType.String).Value = dataset;
                    cmd.Parameters.Add("@date", DbType.DateTime).Value = date;
                    // The technician's own PersonalNumber is stored as technicianNumber, separate
                    // from the personalNumber argument; a null technician throws here and ends in
                    // the catch below, returning false.
                    cmd.Parameters.Add("@technicianNumber", DbType.String).Value = technician.PersonalNumber;
                    cmd.Parameters.Add("@personalNumber", DbType.String).Value = personalNumber;
                    cmd.Parameters.Add("@send", DbType.Int32).Value = 0;

                    rowsAffected = cmd.ExecuteNonQuery();
                }
                // A single-row insert reports 1 affected row, which gives true; 0 gives false.
                if (rowsAffected > 0)
                {
                    wasSaved = true;
                }
                return wasSaved;
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInventorySqlite::SaveInventory: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Retrieves all inventory entries from database and returns them in a datatable
        /// </summary>
        /// <param name="notSend"></param>
        /// <returns></returns>
        public DataTable GetAllInventoryEntries(bool notSend = false)
        {
            // The five output columns are all strings that disallow null, so every database null
            // is mapped to an empty string below.
            DataTable DT = new DataTable();

            DT = new DataTable("Inventory");
            DataColumn nDC = DT.Columns.Add("technicianNumber", typeof(String));
            nDC.AllowDBNull = false;
            nDC = DT.Columns.Add("employeeNumber", typeof(String));
            nDC.AllowDBNull = false;
            nDC = DT.Columns.Add("lastDatasetNumber", typeof(String));
            nDC.AllowDBNull = false;
            nDC = DT.Columns.Add("date", typeof(String));
            nDC.AllowDBNull = false;
            nDC = DT.Columns.Add("time", typeof(String));
            nDC.AllowDBNull = false;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The flag is inverted against the parameter name: true selects pending rows
                    // (send = 0), while the default false selects rows already marked sent (send =
                    // 1).
                    if (notSend)
                    {
                        cmd.CommandText = "SELECT * FROM Inventory WHERE send=@send;";
                        cmd.Parameters.Add("@send", DbType.Int32).Value = 0;
                    }
                    else
                    {
                        cmd.CommandText = "SELECT * FROM Inventory WHERE send=@send;";
                        cmd.Parameters.Add("@send", DbType.Int32).Value = 1;
                    }


                    using (SqliteDataReader DR = cmd.ExecuteReader())
                    {
                        while (DR.Read())
                        {
                            DataRow DRow = DT.NewRow();

                            // Values are read by position from SELECT *, so this relies on the
                            // table's column order: 1 dataset, 2 date, 3 technicianNumber, 4
                            // personalNumber; column 0 is not read.
                            DRow["technicianNumber"] = DR.IsDBNull(3) ? string.Empty : DR.GetString(3);
                            DRow["employeeNumber"] = DR.IsDBNull(4) ? string.Empty : DR.GetString(4);
                            DRow["lastDatasetNumber"] = DR.IsDBNull(1) ? string.Empty : DR.GetString(1).ToString();
                            // One stored timestamp fills two columns; for example, 5 March at
                            // 14:07 becomes date "05.03.<year>" and time "14:07".
                            DRow["date"] = DR.IsDBNull(2) ? string.Empty : DR.GetDateTime(2).ToString("dd.MM.yyyy");
                            DRow["time"] = DR.IsDBNull(2) ? string.Empty : DR.GetDateTime(2).ToString("HH:mm");
                            DT.Rows.Add(DRow);
                        }
                        DR.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryBullStoragesSqlite::GetAllStoragesDT(): " + ex.Message);
            }

            // After a SqliteException, the rows read so far are still returned.
            return DT;
        }

        /// <summary>
        /// Finds old inventory entries from last year and deletes them
        /// </summary>
        public void FindOldEntriesFromLastYearAndDelete()
        {
            try
            {
                // The cutoff is midnight on January 1 of the current year, so after the delete
                // only rows from this year remain.
                DateTime startOfYear = new DateTime(DateTime.Now.Year, 1, 1);
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "Delete FROM Inventory WHERE Inventory.date < @date;";
                    cmd.Parameters.Add("@date", DbType.DateTime).Value = startOfYear;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the caller cannot tell whether anything was deleted.
                _dbHelper.Logger.ErrorFormat("RepositoryInventorySqlite::FindOldEntriesFromLastYearAndDelete:" + e.Message);
            }
        }

        /// <summary>
        /// Sets Inventory Entries to send in db
        /// </summary>
        /// <returns></returns>
        public bool SetInventoriesToSend()
        {
            int rowsAffected = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Marks every row whose flag is 0 when the statement runs, whether or not a
                    // caller read those rows earlier through GetAllInventoryEntries.
                    cmd.CommandText = "UPDATE Inventory SET send = @sendNew WHERE send = @sendOld;";
                    cmd.Parameters.Add("@sendNew", DbType.Int32).Value = 1;
                    cmd.Parameters.Add("@sendOld", DbType.Int32).Value = 0;
                    rowsAffected = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::ResetStatusOfAllNotSendInseminationToSend():" + e.Message);
                return false;
            }
            // An UPDATE reports zero or more rows, so true means the statement ran even if nothing
            // changed; the -1 start value only stays if ExecuteNonQuery never completes, and that
            // path already returns in the catch.
            if (rowsAffected < 0)
            {
                return false;
            }
            return true;
        }
    }
}
