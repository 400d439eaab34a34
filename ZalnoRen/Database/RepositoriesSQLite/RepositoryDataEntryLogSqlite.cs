/*
 * Records inseminations and services as rows of the DataEntryLog table, reads the whole table back
 * as a DataTable of strings, and empties the table. Every method runs its own disposable command
 * on the ConnectionCipher of the shared SQLiteDbHelper.DBHelper instance taken in the constructor.
 * Failures are not thrown to callers from the insert methods: they log the exception message and
 * return false. The read and the reset catch only SqliteException, log it, and then return the
 * rows gathered so far or nothing.
 */
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
using System;
using System.Data;
using System.Text;

namespace ZalnoRen.Database.RepositoriesSQLite
{
	public class RepositoryDataEntryLogSqlite : IRepositoryDataEntryLogSqlite
	{
		/// <summary>
		/// Taken from the static DBHelper, so every repository instance uses the same connection
		/// and logger.
		/// </summary>
		private SQLiteDbHelper _dbHelper;

		public RepositoryDataEntryLogSqlite()
		{
			_dbHelper = SQLiteDbHelper.DBHelper;
		}

		/// <summary>
		/// Inserts the insemination in the DataEntryLog table of the database.
		/// </summary>
		/// <param name="insemination"></param>
		/// <param name="isStockDecreased"></param>
		public bool InsertInseminationLogEntry(Insemination insemination, bool isStockDecreased)
        {
            // Stays -1 only when an exception stops ExecuteNonQuery from returning a row count.
            var updateSuccess = -1;
			try
			{
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO DataEntryLog (date, farmNumber, earNumber, bullNumber, stockDecreased) " +
                        "VALUES (@date, @farmNumber, @earNumber, @bullNumber, @stockDecreased);";
                    // ToShortDateString uses the current culture's short date pattern, so the
                    // stored date text follows the device culture at the time of insert.
                    command.Parameters.Add("@date", DbType.Date).Value = insemination.Date.ToShortDateString();
                    command.Parameters.Add("@farmNumber", DbType.String).Value = insemination.FarmNumber;
                    command.Parameters.Add("@earNumber", DbType.String).Value = insemination.EarNumber;
                    command.Parameters.Add("@bullNumber", DbType.String).Value = insemination.BullNumber;
                    // The flag is stored as the text "1" or "0" and comes back unchanged through
                    // GetAllDataEntries.
                    command.Parameters.Add("@stockDecreased", DbType.String).Value = isStockDecreased ? "1" : "0";
                    updateSuccess = command.ExecuteNonQuery();
                }
			}
			catch (Exception e)
			{
				_dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryDataEntryLogSqlite::InsertInseminationLogEntry(): " + e.Message);
			}
            // Any non-negative row count counts as success, including 0, so false means an
            // exception was caught.
            if(updateSuccess >= 0)
            {
                return true;
            }
            return false;
		}

        /// <summary>
        /// Logs a service in the same columns as an insemination. The service order number goes
        /// into the bullNumber column and stockDecreased is an empty string, while insemination
        /// rows always hold "1" or "0" there.
        /// </summary>
        public bool InsertServiceLogEntry(Service service)
        {
            var updateSuccess = -1;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO DataEntryLog (date, farmNumber, earNumber, bullNumber, stockDecreased) " +
                        "VALUES (@date, @farmNumber, @earNumber, @bullNumber, @stockDecreased);";
                    command.Parameters.Add("@date", DbType.Date).Value = service.Date.ToShortDateString();
                    command.Parameters.Add("@farmNumber", DbType.String).Value = service.FarmNumber;
                    // A null ear number is stored as an empty string.
                    command.Parameters.Add("@earNumber", DbType.String).Value = service.EarNumber != null ? service.EarNumber : "";
                    command.Parameters.Add("@bullNumber", DbType.String).Value = service.OrderNumberService.Value;
                    command.Parameters.Add("@stockDecreased", DbType.String).Value = "";
                    updateSuccess = command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryDataEntryLogSqlite::InsertServiceLogEntry(): " + e.Message);
            }
            if (updateSuccess >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns all entries of the "DataEntryLog" table in the database.
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDataEntries()
		{
            var settingsHelper = new SettingsHelper();
            var role = settingsHelper.GetRoleForCurrentUserSession();

			DataTable dtLog = new DataTable();

            dtLog = new DataTable("DataEntryLog");

            // Every column is a string. Only stockDecreased allows DBNull, but the reading loop
            // writes empty strings in place of nulls anyway.
            dtLog.Columns.Add("Date", typeof(String)).AllowDBNull = false;
            dtLog.Columns.Add("FarmNumber", typeof(String)).AllowDBNull = false;
            dtLog.Columns.Add("EarNumber", typeof(String)).AllowDBNull = false;
            dtLog.Columns.Add("BullNumber", typeof(String)).AllowDBNull = false;
            dtLog.Columns.Add("stockDecreased", typeof(String)).AllowDBNull = true;
			try
			{
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM DataEntryLog;";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow row = dtLog.NewRow();
                            // Columns are read by position from ordinal 1 on, so ordinal 0 of the
                            // SELECT * result is skipped and the table's column order must be
                            // date, farmNumber, earNumber, bullNumber, stockDecreased. A null date
                            // becomes DateTime.MinValue and is shown as "01.01.0001".
                            row["Date"] = (reader.IsDBNull(1) ? DateTime.MinValue : reader.GetDateTime(1)).ToString("dd.MM.yyyy");
                            row["FarmNumber"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            row["EarNumber"] = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                            row["BullNumber"] = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                            row["stockDecreased"] = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);

                            dtLog.Rows.Add(row);
                        }
                        reader.Close();
                    }
                }
			}
			catch (SqliteException e)
			{
				// Only SqliteException is caught here. Other exceptions reach the caller, and rows
				// read before a SqliteException stay in the returned table.
				_dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryDataEntryLogSqlite::GetAllDataEntries(): " + e.Message);
			}

			return dtLog;
		}

        public void ResetAllDataEntries()
        {
            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "DELETE FROM DataEntryLog;";

                    // The affected-row count is discarded, so callers learn neither how many rows
                    // were removed nor whether the delete failed.
                    Convert.ToInt32(command.ExecuteNonQuery());
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryDataEntryLogSqlite::ResetAllDataEntries(): " + e.Message);
            }
        }
    }
}
