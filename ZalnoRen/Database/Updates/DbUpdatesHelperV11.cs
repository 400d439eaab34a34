/*
 * Moves the database from schema version 10 to 11 on the shared connection held by
 * SQLiteDbHelper.DBHelper. Inside one transaction, Update rebuilds MovementsExport and then
 * Movements, replacing technician and farm ids with personal numbers and farm numbers. It then
 * stamps user_version 11 and rewrites one FTP setting, and it commits only if all four steps
 * succeed. Both rebuilds use the rename, create, copy, drop sequence, and each stage runs only
 * after the previous one returned a non-negative result. The table helpers log the stage in
 * progress and turn exceptions into false.
 */
using System;
using Mono.Data.Sqlcipher;
using System.Linq;
using System.Data;


namespace ZalnoRen.Database.Updates
{
	//Database version 10 -> version 11
	public class DbUpdatesHelperV11 : IUpdateDatabase
	{
		/// <summary>
		/// Taken from the shared helper at construction; every command here goes through its
		/// ConnectionCipher, which has to be open before Update begins a transaction on it.
		/// </summary>
		private SQLiteDbHelper _dbHelper;
		/// <summary>
		/// Log lines from this class appear under the logger name given here.
		/// </summary>
		log4net.ILog _logger = log4net.LogManager.GetLogger("DBUpdateHelperV2");

		/// <summary>
		/// Initializes a new instance of the <see cref="DbUpdatesHelperV11"/> class.
		/// </summary>
		public DbUpdatesHelperV11()
		{
			_dbHelper = SQLiteDbHelper.DBHelper;
		}
		/// <summary>
		/// Changes the version of database.
		/// </summary>
		/// <returns><c>true</c>, if version of database was changed, <c>false</c> otherwise.</returns>
		public bool ChangeVersionOfDatabase()
		{
			_logger.InfoFormat("Change Version of Database to 11");
			int RetVal = -1;
			// Created from the connection that holds the transaction, so the stamp is undone if
			// Update does not commit.
			using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
			{
				cmd.CommandText = "PRAGMA user_version=11;";
				RetVal = cmd.ExecuteNonQuery();
			}
			if (RetVal >= 0)
				return true;
			else
				return false;
		}

        /// <summary>
        /// Update Database from Version10 to version 11
        /// </summary>
        /// <returns><c>true</c>, if version of database was changed, <c>false</c> otherwise.</returns>
        public bool Update()
        {
            bool result = false;
            using (SqliteTransaction tr = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                // Short-circuit order: MovementsExport is rebuilt first, and Movements is never
                // touched if that rebuild fails.
                if (ChangeMovementExportTable() && ChangeMovementTable())
                {
                    if (ChangeVersionOfDatabase())
                    {
                        // The settings rewrite runs after the version stamp but still inside the
                        // transaction, so a failure here also rolls back the stamp and both table
                        // rebuilds.
                        if (FixFtpServerForJALNOVIA())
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
                return false;
            }
        }


		/// <summary>
		/// Changes the movement export table(TechnicianId = > TechnicianNumber, FarmId => FarmNumber Field)
		/// </summary>
		/// <returns><c>true</c>, if movement export table was changed, <c>false</c> otherwise.</returns>
		bool ChangeMovementExportTable()
		{
			bool RetVal = false;
			int resultInt = -1;
			string currCommand = "ALTER TABLE Movements";
			_logger.InfoFormat("Start Update of Database to Version 2:");
			_logger.InfoFormat("Step2: Change MovementsExport-Table, change Field TechnicianId to TechnicianNumber and FarmId to Farmnumber for " +
								" Fields: regularTechnician,outflowStorageTechnician,outflowStorageFarm,inflowStorageTechnician,inflowStorageFarm");
			try
			{
				using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
				{
					// Renaming keeps the old rows readable as MovementsExportOld, while a table
					// with the new column types takes the original name.
					cmd.CommandText = "ALTER TABLE MovementsExport RENAME TO MovementsExportOld;";
					resultInt = cmd.ExecuteNonQuery();
				}

                if (resultInt >= 0)
					 {

					currCommand = "CREATE new TABLE Movements";
					resultInt = -1;
					using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
					{
						// Technician columns become CHAR(4) and farm columns CHAR(8).
						// regularTechnician stays NOT NULL; the other technician and farm columns
						// accept NULL.
						cmd.CommandText = "CREATE TABLE MovementsExport (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, regularTechnician CHAR(4) NOT NULL, outflowStorageTechnician CHAR(4), outflowStorageFarm CHAR(8), inflowStorageTechnician CHAR(4), inflowStorageFarm CHAR(8), bullNumber CHAR(8) NOT NULL CONSTRAINT bullNumber REFERENCES Bulls(numberOfBull) ON DELETE CASCADE ON UPDATE NO ACTION, chargeNumber CHAR, portions INTEGER, numberOfDeliveryOrder CHAR(8) NOT NULL, sequenceNumber INTEGER(4), date DATETIME, bookingType INTEGER, movementType INTEGER, reasonOfLoss INTEGER, inseminationDataset CHAR, status BOOLEAN);";
						resultInt = cmd.ExecuteNonQuery();
					}
					if (resultInt >= 0)
					{
                        
						currCommand = "INSERT old values INTO new MovementsExport";
						resultInt = -1;
						using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
						{
							// Each id is resolved by a correlated subquery: technician ids map to
							// Users.personalNumber and farm ids to Farms.numberOfFarm. For
							// example, a regularTechnicianId of 3 becomes the personalNumber of
							// the user with id 3, and an id with no match becomes NULL. The WHERE
							// clause uses the regularTechnician alias, which SQLite resolves to
							// the subquery. Rows whose regular technician has no user are
							// therefore not copied instead of breaking the NOT NULL column, and
							// they are gone once the old table is dropped.
							cmd.CommandText = "INSERT INTO MovementsExport " +
								" SELECT id,  (SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsExportOld].[regularTechnicianId]) as regularTechnician, " +
								"(SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsExportOld].[outflowStorageTechnicianId]) as outflowStorageTechnician, " +
								"(SELECT numberOfFarm FROM Farms WHERE Farms.[id]=[MovementsExportOld].[outFlowStorageFarmId]) as outFlowStorageFarm, " +
								"(SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsExportOld].[inflowStorageTechnicianId]) as inflowStorageTechnician, " +
								"(SELECT numberOfFarm FROM Farms WHERE Farms.[id]=[MovementsExportOld].[inflowStorageFarmId]) as inflowStorageFarm, " +
								"bullNumber,chargeNumber, portions, numberOfDeliveryOrder, sequenceNumber, date, bookingType, movementType, reasonOfLoss, inseminationDataset, status " +
								                        		" FROM MovementsExportOld WHERE regularTechnician IS NOT NULL;";
							resultInt = cmd.ExecuteNonQuery();
						}
						if (resultInt >= 0)
						{
							resultInt = -1;
							currCommand = "DROP TABLE MovementsExportOld";
							using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
							{
								// Runs only after the copy; if an earlier stage fails, the old
								// data remains in MovementsExportOld.
								cmd.CommandText = "DROP TABLE MovementsExportOld;";
								resultInt = cmd.ExecuteNonQuery();
							}
						}
					}
				}
				// Each stage resets resultInt to -1 before executing, so the final value comes
				// from the last stage that ran.
				if (resultInt >= 0)
					RetVal = true;
				else
					RetVal = false;

			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Exception in DBUpdatesHelperV2:ChangeMovementExportTable:while" + currCommand + ", Exception:" + ex.Message);
				RetVal = false;
			}
			return RetVal;
		}
		/// <summary>
		/// Changes the movement table(TechnicianId = > TechnicianNumber, FarmId => FarmNumber Field)
		/// </summary>
		/// <returns><c>true</c>, if movement table was changed, <c>false</c> otherwise.</returns>
		bool ChangeMovementTable()
		{
			bool RetVal = false;
			int resultInt = -1;
			string currCommand = "ALTER TABLE Movements";
			_logger.InfoFormat("Start Update of Database to Version 2:");
            _logger.InfoFormat("Step2: Change Movements-Table, change Field bullId to BullNumber and change Foreign-Key Constrain from bullId to BullNumber");
			try
			{
				using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
				{
					// The same rebuild as for MovementsExport, applied to Movements with an
					// identical column layout.
					cmd.CommandText = "ALTER TABLE Movements RENAME TO MovementsOld;";
					resultInt = cmd.ExecuteNonQuery();
				}

                if (resultInt >= 0)
					 {

					currCommand = "CREATE new TABLE Movements";
					resultInt = -1;
					using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
					{
						cmd.CommandText = "CREATE TABLE Movements (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, regularTechnician CHAR(4) NOT NULL, outflowStorageTechnician CHAR(4), outflowStorageFarm CHAR(8), inflowStorageTechnician CHAR(4), inflowStorageFarm CHAR(8), bullNumber CHAR(8) NOT NULL CONSTRAINT bullNumber REFERENCES Bulls(numberOfBull) ON DELETE CASCADE ON UPDATE NO ACTION, chargeNumber CHAR, portions INTEGER, numberOfDeliveryOrder CHAR(8) NOT NULL, sequenceNumber INTEGER(4), date DATETIME, bookingType INTEGER, movementType INTEGER, reasonOfLoss INTEGER, inseminationDataset CHAR, status BOOLEAN);";
						resultInt = cmd.ExecuteNonQuery();
					}
					if (resultInt >= 0)
					{
						currCommand = "INSERT old values INTO new Movements";
						resultInt = -1;
						using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
						{
							// Same id-to-number translation and the same alias filter, so
							// Movements rows without a resolvable regular technician are not
							// carried over.
							cmd.CommandText = "INSERT INTO Movements " +
								" SELECT id,  (SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsOld].[regularTechnicianId]) as regularTechnician, " +
								"(SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsOld].[outflowStorageTechnicianId]) as outflowStorageTechnician, " +
								"(SELECT numberOfFarm FROM Farms WHERE Farms.[id]=[MovementsOld].[outFlowStorageFarmId]) as outFlowStorageFarm, " +
								"(SELECT personalNumber FROM Users WHERE Users.[id]=[MovementsOld].[inflowStorageTechnicianId]) as inflowStorageTechnician, " +
								"(SELECT numberOfFarm FROM Farms WHERE Farms.[id]=[MovementsOld].[inflowStorageFarmId]) as inflowStorageFarm, " +
								"bullNumber, chargeNumber, portions, numberOfDeliveryOrder, sequenceNumber, date, bookingType, movementType, reasonOfLoss, inseminationDataset, status " +
														" FROM MovementsOld WHERE regularTechnician IS NOT NULL;";
							resultInt = cmd.ExecuteNonQuery();
						}
						if (resultInt >= 0)
						{
							resultInt = -1;
							currCommand = "DROP TABLE MovementsOld";
							using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
							{
								// Drops the renamed table only after the copy into the new
								// Movements succeeded.
								cmd.CommandText = "DROP TABLE MovementsOld;";
								resultInt = cmd.ExecuteNonQuery();
							}
						}
					}
				}
				if (resultInt >= 0)
					RetVal = true;
				else
					RetVal = false;

			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Exception in DBUpdatesHelperV2:ChangeMovementTable:while" + currCommand + ", Exception:" + ex.Message);
				RetVal = false;
			}
			return RetVal;
		}

        /// <summary>
        /// Replaces the old FTP server address in the settings with the new one.
        /// </summary>
        /// <returns><c>true</c>, if FTP Server was changed successfull, <c>false</c> otherwise.</returns>
        bool FixFtpServerForJALNOVIA()
        {
            try
            {
                int resultInt = -1;
                int oldIPAdressVal = 0;
                using (var cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // Counts settings rows in group FTP with description FTP_SERVER that still
                    // hold the old server value. The values are bound as parameters rather than
                    // placed in the SQL text.
                    cmd.CommandText = "SELECT count(*) FROM Settings WHERE settingGroup=@settingGroup AND settingDescription=@settingDescription AND settingValue=@settingOldValue;";
                    cmd.Parameters.Add("@settingGroup", DbType.String).Value = "FTP";
                    cmd.Parameters.Add("@settingDescription", DbType.String).Value = "FTP_SERVER";
                    cmd.Parameters.Add("@settingOldValue", DbType.String).Value = "203.0.113.10";
                    oldIPAdressVal = Convert.ToInt32(cmd.ExecuteScalar());
                }
                // Only a count of exactly one triggers the rewrite. A count of 0, or of more than
                // one, skips the update and sets resultInt to 1, so the method still reports
                // success; for example, count 0 gives resultInt 1 and returns true.
                if (oldIPAdressVal == 1)
                {
                    using (var cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                    {
                        // Repeats the full match, including the old value, so only the row counted
                        // above is rewritten.
                        cmd.CommandText = "UPDATE Settings SET settingValue=@settingValue WHERE settingGroup=@settingGroup AND settingDescription=@settingDescription AND settingValue=@settingOldValue;";
                        cmd.Parameters.Add("@settingGroup", DbType.String).Value = "FTP";
                        cmd.Parameters.Add("@settingDescription", DbType.String).Value = "FTP_SERVER";
                        cmd.Parameters.Add("@settingValue", DbType.String).Value = "ftp-server.example";
                        cmd.Parameters.Add("@settingOldValue", DbType.String).Value = "203.0.113.10";
                        // Expected to be 1 here. A 0 would still pass the non-negative check
                        // below.
                        resultInt = cmd.ExecuteNonQuery();
                    }
                }
                else
                    resultInt = 1;

                if (resultInt >= 0)
                    return true;
                else
                    return false;

            }
            catch (SqliteException exSQL)
            {
                // Only SqliteException is caught and logged, through the shared helper's logger.
                // Other exceptions propagate out of Update while the transaction is still
                // uncommitted.
                _dbHelper.Logger.ErrorFormat("DbUPdateHelperV11:FixFtpServerForJALNOVIA:(): " + exSQL.Message);
                return false;
            }
        }
    }
}
