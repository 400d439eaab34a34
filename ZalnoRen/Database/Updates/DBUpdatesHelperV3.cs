/*
 * Moves a database from schema version 2 to 3 by adding a send flag to the Insemination and
 * Services tables and filling it for existing rows. Update wraps ChangeTables and the user_version
 * stamp in one transaction on the caller's connection. It commits only when both succeed.
 */
using System;
using Mono.Data.Sqlcipher;
using log4net;

namespace ZalnoRen.Database.Updates
{
    /// <summary>
    /// Db update helper v3.
    /// </summary>
    //Database version 2 -> version 3
    class DBUpdatesHelperV3
    {
		private SqliteConnection _connectionToOldDb;
		log4net.ILog _logger = log4net.LogManager.GetLogger("DBUpdatesHelperV3");

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalnoRen.Database.Updates.DBUpdatesHelperV3"/> class.
        /// </summary>
        /// <param name="ConnectionToOldDb">Connection to old db.</param>
		public DBUpdatesHelperV3(SqliteConnection ConnectionToOldDb)
        {
            _connectionToOldDb = ConnectionToOldDb;
        }

        /// <summary>
        /// Update database from version2 to version 3
        /// </summary>
        /// <returns><c>true</c>, if was updated, <c>false</c> otherwise.</returns>
		public bool Update()
		{
			using (SqliteTransaction tr = _connectionToOldDb.BeginTransaction())
			{
				if (ChangeTables())
				{
					if (ChangeVersionOfDatabase())
					{
						_logger.InfoFormat("Update was successfull Commit current Transaction");
						tr.Commit();
						return true;
					}
					else
					{
						_logger.ErrorFormat("Update failed Rollback current Transaction");
						tr.Rollback();
						return false;
					}
				}
				else
					return false;
			}
		}

		/// <summary>
		/// RetVal starts true and is only ever cleared, so a failed count on Insemination does not
		/// stop the Services change; both ALTERs are attempted and any failure makes the result
		/// false. An exception skips whatever is left.
		/// </summary>
		private bool ChangeTables()
		{
			bool RetVal = true;
			int NumberOfChangedRows = -1;
			string currCommand = "";

			try
			{
				currCommand = "Add Field Send to Inseminations Table";
				using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
				{
					// The new column is NULL in existing rows, which is why the UPDATE below fills
					// it.
					cmd.CommandText = "ALTER TABLE Insemination ADD COLUMN send BOOL;";
					NumberOfChangedRows = cmd.ExecuteNonQuery();
				}

				if(NumberOfChangedRows >= 0)
				{
					using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
					{
						// Writes the text 'false' into every existing row. The returned count
						// equals the row count, so an empty table gives 0, which still counts as
						// success.
						cmd.CommandText = "UPDATE Insemination SET send='false';";
						NumberOfChangedRows = cmd.ExecuteNonQuery();
					}
				}
				if (NumberOfChangedRows < 0)
					RetVal = false;

				currCommand = "Add Field Send to Services Table";
				using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
				{
					cmd.CommandText = "ALTER TABLE Services ADD COLUMN send BOOL; ";
					NumberOfChangedRows = cmd.ExecuteNonQuery();
				}
				if (NumberOfChangedRows >= 0)
				{
					using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
					{
						// Same initialisation for Services, so rows that existed before the
						// upgrade are marked as not sent.
						cmd.CommandText = "UPDATE Services SET send='false';";
						NumberOfChangedRows = cmd.ExecuteNonQuery();
					}
				}
				if (NumberOfChangedRows < 0)
					RetVal = false;
			}
			catch(Exception ex)
			{
				_logger.ErrorFormat("Failed to"+currCommand+", ex:" + ex.ToString());
				RetVal = false;
			}
			return RetVal;
		}

		/// <summary>
		/// Stamps user_version 3 on the same connection, so the stamp is undone together with the
		/// table changes if the transaction is not committed.
		/// </summary>
		private bool ChangeVersionOfDatabase()
		{
			_logger.InfoFormat("Change Version of Database to 3");
			int RetVal = -1;
			using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
			{
				cmd.CommandText = "PRAGMA user_version=3;";
				RetVal = cmd.ExecuteNonQuery();
			}
			if (RetVal >= 0)
				return true;
			else
				return false;
		}

    }
}
