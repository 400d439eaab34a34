using System;
using Mono.Data.Sqlcipher;
using System.Linq;


namespace ZalnoRen.Database.Updates
{
	//Database version 11 -> version 12
	public class DBUpdatesHelperV12 : IUpdateDatabase
	{
		/// <summary>
		/// Works on the shared ConnectionCipher. Upgrade calls this step without a connection.
		/// </summary>
		private SQLiteDbHelper _dbHelper;
		log4net.ILog _logger = log4net.LogManager.GetLogger("DBUpdateHelperV2");

		/// <summary>
		/// Initializes a new instance of the <see cref="DBUpdatesHelperV12"/> class.
		/// </summary>
		public DBUpdatesHelperV12()
		{
			_dbHelper = SQLiteDbHelper.DBHelper;
		}
		/// <summary>
		/// Changes the version of database.
		/// </summary>
		/// <returns><c>true</c>, if version of database was changed, <c>false</c> otherwise.</returns>
		public bool ChangeVersionOfDatabase()
		{
			_logger.InfoFormat("Change Version of Database to 12");
			int RetVal = -1;
			// Runs inside the transaction opened in Update, so a rollback also reverts
			// user_version.
			using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
			{
				cmd.CommandText = "PRAGMA user_version=12;";
				RetVal = cmd.ExecuteNonQuery();
			}
			if (RetVal >= 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Update Database from Version11 to version 12
		/// </summary>
		/// <returns><c>true</c>, if version of database was changed, <c>false</c> otherwise.</returns>
		public bool Update()
		{
			bool result = false;
			// Both tables and the version change share one transaction. The && skips
			// ServicesExport when Services fails. Both tables must already exist: an ALTER on a
			// missing table throws, returns false and rolls everything back.
			using (SqliteTransaction tr = _dbHelper.ConnectionCipher.BeginTransaction())
			{
				if (AddNewFieldToServicesTable() && AddNewFieldToServicesExportTable())
				{
					if (ChangeVersionOfDatabase())
					{
						result = true;
						tr.Commit();
					}
					else
					{
						result = false;
						tr.Rollback();
					}
				}
				else
				{
					result = false;
					tr.Rollback();
				}
			}
			return result;
		}


		/// <summary>
		/// Adds the fields representative and representationType to the Services table
		/// </summary>
		/// <returns><c>true</c>, if the new fields were added to the Services table, <c>false</c> otherwise.</returns>
		bool AddNewFieldToServicesTable()
		{
			bool RetVal = false;
			string currCommand = "ALTER Table Services ADD NEW COLUMN representative CHAR(4) AND representationType INTEGER";
			int resultInt = -1;
			_logger.InfoFormat("Start Update of Database to Version 12:");

           

			_logger.InfoFormat("Add new representative and  representationType");
			try
			{
				using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
				{
					// Two statements in one command. If the second throws, the rollback in Update
					// removes the first column too. Adding a column that already exists throws, so
					// this step cannot run twice on the same file.
					cmd.CommandText = "ALTER TABLE Services ADD COLUMN representative CHAR(4); " +
						"ALTER TABLE Services ADD COLUMN representationType INTEGER;";
					resultInt = cmd.ExecuteNonQuery();
				}

				// ALTER changes no rows, so any count of zero or more counts as success.
				if (resultInt >= 0)
					RetVal = true;
				else
					RetVal = false;

			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Exception in DBUpdatesHelperV12::AddNewFieldToServicesTable()" + currCommand + " Ex:" + ex.Message);
				RetVal = false;
			}
			return RetVal;
		}

		/// <summary>
		/// Adds the fields representative and representationType to the ServicesExport table
		/// </summary>
		/// <returns><c>true</c>, if the new fields were added to the ServicesExport table, <c>false</c> otherwise.</returns>
		bool AddNewFieldToServicesExportTable()
		{
			bool RetVal = false;
			string currCommand = "ALTER Table ServicesExport ADD NEW COLUMN representative CHAR(4) AND representationType INTEGER";
			int resultInt = -1;
			_logger.InfoFormat("Start Update of Database to Version 12:");

			 


			_logger.InfoFormat("Add new representative and  representationType");
			try
			{
				using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
				{
					cmd.CommandText = "ALTER TABLE ServicesExport ADD COLUMN representative CHAR(4); " +
						"ALTER TABLE ServicesExport ADD COLUMN representationType INTEGER;";
					resultInt = cmd.ExecuteNonQuery();
				}

				if (resultInt >= 0)
					RetVal = true;
				else
					RetVal = false;

			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Exception in DBUpdatesHelperV12::AddNewFieldToServicesTable()" + currCommand + " Ex:" + ex.Message);
				RetVal = false;
			}
			return RetVal;
		}






	}
}
