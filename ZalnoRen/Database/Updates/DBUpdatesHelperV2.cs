/*
 * Migrates a SQLCipher database from schema version 1 to 2 on a connection supplied by the caller.
 * Update opens one transaction and rebuilds DataEntryLog so earNumber and bullNumber accept NULL.
 * It then rebuilds Movements so it stores a bull number instead of a bull id, and only after that
 * stamps user_version 2. Both rebuilds follow the same rename, create, copy, drop sequence, and
 * each stage runs only if the previous one reported a non-negative result. Any exception inside a
 * rebuild is logged with the stage in progress and turned into false, so Update does not commit.
 */
using System;
using Mono.Data.Sqlcipher;
using System.Linq;

namespace ZalnoRen.Database.Updates
{
	//Database version 1 -> version 2
	public class DBUpdatesHelperV2 : IUpdateDatabase
	{
		/// <summary>
		/// Every command and the transaction run on this connection; BeginTransaction in Update
		/// needs it to be open already.
		/// </summary>
		private SqliteConnection _connectionToOldDb;
		log4net.ILog _logger = log4net.LogManager.GetLogger("DBUpdateHelperV2");
		/// <summary>
		/// Initializes a new instance of the <see cref="DBUpdatesHelperV2"/> class.
		/// </summary>
		/// <param name="ConnectionToOldDb">Connection to old db.</param>
		public DBUpdatesHelperV2(SqliteConnection ConnectionToOldDb)
		{
			_connectionToOldDb = ConnectionToOldDb;
		}
		/// <summary>
		/// Changes the version of database.
		/// </summary>
		/// <returns><c>true</c>, if version of database was changed, <c>false</c> otherwise.</returns>
		public bool ChangeVersionOfDatabase()
		{
			_logger.InfoFormat("Change Version of Database to 2");
			int RetVal = -1;
			// Runs on the same connection as the migration, so inside Update the version stamp is
			// part of the transaction and is undone with it.
			using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
			{
				cmd.CommandText = "PRAGMA user_version=2;";
				RetVal = cmd.ExecuteNonQuery();
			}
			// Any non-negative count is success. SQL errors arrive as exceptions, which this
			// method does not catch, so they propagate to Update.
			if (RetVal >= 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Update Database from Version1 to version 2
		/// </summary>
		/// <remarks>
		/// change table DataEntryLog (remove NOT NULL for earNumber and bullNumber)
		/// change table Movements (bullId to bullNumber)
		/// </remarks>
		/// <returns><c>true</c>, if was updated, <c>false</c> otherwise.</returns>
		public bool Update()
		{
			using (SqliteTransaction tr = _connectionToOldDb.BeginTransaction())
			{
				// The && short-circuits: if the DataEntryLog rebuild fails, Movements is never
				// touched.
				if (ChangeEntryLogTable() && ChangeMovementTable())
				{
					// The version is stamped last, so a database that reaches user_version 2 has
					// both table changes.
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
		/// Changes the entry log table.(Remove NOT NULL CONSTRAIN for EarNumber and bullNumber Fields)
		/// </summary>
		/// <returns><c>true</c>, if entry log table was changed, <c>false</c> otherwise.</returns>
		bool ChangeEntryLogTable()
		{
			bool RetVal = false;
			int resultInt = -1;
			// Names the stage in progress for the error log only, and is reassigned before most
			// later stages.
			string currCommand = "ALTER TABLE DataEntryLog ";
			_logger.InfoFormat("Start Update of Database to Version 2:");
			_logger.InfoFormat("Step1: Change NOT NULL CONSTRAIN for EarNumber and bullNumber Fields in DataEntryLog-Table");
			try
			{
				using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
				{
					// SQLite's ALTER TABLE cannot drop a NOT NULL constraint in place, so the
					// table is renamed and rebuilt, which frees the original name for the new
					// definition.
					cmd.CommandText = "ALTER TABLE DataEntryLog RENAME TO DataEntryLogOld;";
					resultInt = cmd.ExecuteNonQuery();
				}
                
				if (resultInt >= 0)
					{

					currCommand = "CREATE TABLE DataEntryLog ";
					resultInt = -1;
					using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
					{
						// Same columns as before, but earNumber and bullNumber no longer carry NOT
						// NULL.
						cmd.CommandText = "CREATE TABLE DataEntryLog (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, date DATETIME NOT NULL,farmNumber CHAR(8) NOT NULL,earNumber CHAR(15),bullNumber CHAR(8),stockDecreased CHAR(8));";
						resultInt = cmd.ExecuteNonQuery();
					}
					if (resultInt >= 0)
					{
						currCommand = "INSERT old values INTO new DataEntryLog  ";
						resultInt = -1;
						using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
						{
							// Copies rows by column position and keeps the original ids, so this
							// select list must match the new table's column order.
							cmd.CommandText = "INSERT INTO DataEntryLog SELECT id, date, farmNumber,earNumber,bullNumber,stockDecreased FROM DataEntryLogOld;";
                            resultInt = cmd.ExecuteNonQuery();
						}
						if (resultInt >= 0)
						{
							resultInt = -1;
							using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
							{
								// Dropped only after the copy succeeded; if an earlier stage
								// fails, the data still sits in DataEntryLogOld.
								cmd.CommandText = "DROP TABLE DataEntryLogOld;";
								resultInt = cmd.ExecuteNonQuery();
							}
						}
					}
				}
				// Each stage resets resultInt to -1 before it runs, so this value comes from the
				// last stage that executed.
				if (resultInt >= 0)
					RetVal = true;
				else
					RetVal = false;

			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Exception in DBUpdatesHelperV2:ChangeEntryLogTable:while" + currCommand + ", Exception:" + ex.Message);
				RetVal = false;
			}
			return RetVal;		}
		/// <summary>
		/// Changes the movement table where the Bullid to BullNumber is changed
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
				using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
				{
					// Same rebuild pattern as DataEntryLog; renaming first keeps the old rows
					// readable for the copy.
					cmd.CommandText = "ALTER TABLE Movements RENAME TO MovementsOld;";
					resultInt = cmd.ExecuteNonQuery();
				}

                if (resultInt >= 0)
					 {

					currCommand = "CREATE new TABLE Movements";
					resultInt = -1;
					using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
					{
						// bullNumber replaces bullId as a NOT NULL text key that references
						// Bulls(numberOfBull) and cascades on delete.
						cmd.CommandText = "CREATE TABLE Movements (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, regularTechnicianId INTEGER NOT NULL, outflowStorageTechnicianId INTEGER, outflowStorageFarmId INTEGER, inflowStorageTechnicianId INTEGER, inflowStorageFarmId INTEGER, bullNumber CHAR(8) NOT NULL CONSTRAINT bullNumber REFERENCES Bulls(numberOfBull) ON DELETE CASCADE ON UPDATE NO ACTION, chargeNumber CHAR, portions INTEGER, numberOfDeliveryOrder CHAR(8) NOT NULL, sequenceNumber INTEGER(4), date DATETIME, bookingType INTEGER, movementType INTEGER, reasonOfLoss INTEGER, inseminationDataset CHAR, status BOOLEAN);";
						resultInt = cmd.ExecuteNonQuery();
					}
					if (resultInt >= 0)
					{
						currCommand = "INSERT old values INTO new Movements";
						resultInt = -1;
						using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
						{
							// A correlated subquery turns each old bullId into the bull's
							// numberOfBull. For example, a row with bullId 7 gets the numberOfBull
							// of the Bulls row whose id is 7. If no bull matches, the subquery
							// yields NULL, the NOT NULL column rejects the insert, and the
							// exception path returns false.
							cmd.CommandText = "INSERT INTO Movements " +
								" SELECT id, regularTechnicianId, outflowStorageTechnicianId, outFlowStorageFarmId, inflowStorageTechnicianId, " +
								" inflowStorageFarmId, " +
								" (SELECT numberOfBull FROM Bulls WHERE Bulls.[id]=[MovementsOld].[bullId]) as bullNumber, " + 
								" chargeNumber, portions, numberOfDeliveryOrder, sequenceNumber, date, bookingType, movementType, reasonOfLoss, inseminationDataset, status " +
														" FROM MovementsOld;";
							resultInt = cmd.ExecuteNonQuery();
						}
						if (resultInt >= 0)
						{
							resultInt = -1;
							currCommand = "DROP TABLE MovementsOld";
							using (SqliteCommand cmd = new SqliteCommand(_connectionToOldDb))
							{
								// Runs only after every row was copied into the new Movements
								// table.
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
	}
}
