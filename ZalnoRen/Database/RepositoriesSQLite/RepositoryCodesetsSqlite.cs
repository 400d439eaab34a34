/*
 * Reads and writes codeset rows in an encrypted SQLite table and keeps the active rows in an
 * in-memory list for lookups. The constructor fills that list, and RefreshCodesetCache refills it.
 * The lookup methods read only the list. The write methods change only the database.
 * CreateCodesetsInDatabase and UpdateCodesetInDatabase match rows on group plus name, then insert
 * or update each input codeset inside one transaction. CreateCodesetsInDatabase also deactivates
 * RUW-flagged rows that are missing from its input. Callers that need lookups to see written
 * changes must call RefreshCodesetCache after a write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
	public class RepositoryCodesetsSqlite : IRepositoryCodesets
	{
		#region internal fields

		/// <summary>
		/// Shared helper that supplies the encrypted connection and the logger; every command and
		/// transaction in this class runs on its ConnectionCipher.
		/// </summary>
		private SQLiteDbHelper _dbHelper;
		/// <summary>
		/// Holds only rows whose active flag was 1 at load time, in query order. Nothing here
		/// updates it after a write, so it stays stale until RefreshCodesetCache runs.
		/// </summary>
		private List<Codeset> _listCodesets = new List<Codeset>();

		#endregion
		#region constructors

		public RepositoryCodesetsSqlite()
		{
			// Must be assigned before the next line, because GetAllCodesets runs its query through
			// this helper.
			_dbHelper = SQLiteDbHelper.DBHelper;
			// The cache reflects the table as of construction; later inserts, updates and
			// deactivations are invisible to the lookup methods until a refresh.
			_listCodesets = GetAllCodesets();
		}

		#endregion
		#region PrivateMethods

		/// <summary>
		/// Get's a Codeset object from a given SQLiteDataReader. 
		/// </summary>
		/// <returns>Codeste object</returns>
		private Codeset TransformReaderToCodeset(SqliteDataReader reader)
		{
			// Stays null when the row has no positive id, and the caller receives that null.
			Codeset codeset = null;

			// Columns are read by position, so this relies on SELECT * returning id, group, name,
			// description, short description, value, special value, RUW flag, active flag in that
			// order. A NULL text column becomes an empty string.
			var codesetId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
			var group = reader.IsDBNull(1) ? String.Empty : reader.GetString(1);
			var name = reader.IsDBNull(2) ? String.Empty : reader.GetString(2);
			var description = reader.IsDBNull(3) ? String.Empty : reader.GetString(3);
			var shortDescription = reader.IsDBNull(4) ? String.Empty : reader.GetString(4);
			var value = reader.IsDBNull(5) ? String.Empty : reader.GetString(5);
			var specialValue = reader.IsDBNull(6) ? String.Empty : reader.GetString(6);
			// A NULL flag column reads as false, so a row with a NULL active flag is treated as
			// inactive.
			var isCodesetRuw = !reader.IsDBNull(7) && reader.GetBoolean(7);
			var isActive = !reader.IsDBNull(8) && reader.GetBoolean(8);

			// A NULL id maps to -1, and -1 or 0 yields null. The list readers add that null to
			// their result without checking it.
			if (codesetId > 0)
			{
				// The constructor takes value and special value before short description and
				// description, which is not the column order read above.
				codeset = new Codeset(codesetId, group, name, value, specialValue, shortDescription, description, isActive, isCodesetRuw);
			}

			return codeset;
		}

        /// <summary>
        /// Inserts every element as a new row without looking for an existing group and name, all
        /// in one transaction. It returns true only after a commit; a negative row count rolls back
        /// every insert made so far.
        /// </summary>
        internal bool CreateStandardCodesets(List<Codeset> _listOfCodesets)
        {
            var result = true;
            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                foreach (var cElement in _listOfCodesets)
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO Codesets(codesetGroup, codesetName, codesetDescription, " +
                                              " codesetShortDescription, codesetValue, codesetValueSpecial, codesetRuw, codesetActive) VALUES " +
                                              " (@codesetGroup, @codesetName, @codesetDescription, @codesetShortDescription, @codesetValue, @codesetValueSpecial, @codesetRuw, @codesetActive);";
                        command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = cElement.Group;
                        command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = cElement.Name;
                        command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = cElement.Description;
                        command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = cElement.ShortDescription;
                        command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = cElement.Value;
                        command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = cElement.SpecialValue;
                        // Flags are stored as integers 1 or 0, which the readers' "= 1" filters
                        // rely on.
                        command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = cElement.IsCodesetOfRuw ? 1 : 0;
                        command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = cElement.IsActive ? 1 : 0;
                        var rows = command.ExecuteNonQuery();
                        // break leaves the foreach, not just the using block, so the remaining
                        // elements are skipped before the rollback.
                        if (rows < 0)
                        {
                            result = false;
                            break;
                        }

                    }
                }

                if (result)
                {
                    transaction.Commit();
                    return true;
                }
                transaction.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Creates or updates the given Codesets in the database, where key = codesetgroup + codesetname. 
        /// </summary>
        /// <param name="listOfCodesets">List of Codesets: all codesetgroups with codesetname from database</param>
		/// <returns>True if import was successfull, else return false</returns>
		public bool CreateCodesetsInDatabase(List<Codeset> listOfCodesets)
		{
			// Synchronises the table with the input. Each codeset is updated if a row with its
			// group and name exists, otherwise inserted. Then RUW-flagged rows that are absent
			// from the input are marked inactive.
			_dbHelper.Logger.InfoFormat("Start CreateCodesetsInDatabase()");
			var success = true;
			// Reused across loop passes; the existence lookup reassigns it on each pass.
			var codesetId = -1;

			//Get all codesets with flag "codesetRuw"
			var listCodesetsInDatabaseWithFlagRuw = GetAllCodesets().Where(c => c.IsCodesetOfRuw).ToList();
			// Built before the transaction from GetAllCodesets, so it only ever holds rows that
			// were active, and deactivation uses their cached ids.
			List<Codeset> listCodesetForDelete = new List<Codeset>();


			// With null or empty input, nothing is compared or deactivated, yet the later steps
			// still run: an empty transaction is committed and true is returned.
			if (null != listOfCodesets && listOfCodesets.Count > 0) {
				foreach (var cElement in listCodesetsInDatabaseWithFlagRuw) {
					// Exact string match on both group and name. Example: input holds (Status,
					// Open) and the RUW rows are (Status, Open) and (Status, Closed), so only
					// (Status, Closed) is queued for deactivation.
					Codeset element = listOfCodesets.Where(cod => ((cod.Group == cElement.Group) && (cod.Name == cElement.Name))).FirstOrDefault();
					if (null == element) {
						//the codeset was deleted. Set active to false.
						listCodesetForDelete.Add(cElement);
					}
				}
            }


            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
			{
                try
                {
					if (null != listOfCodesets && listOfCodesets.Count > 0) {
						foreach (var codeset in listOfCodesets)
						{
							using (var command = _dbHelper.ConnectionCipher.CreateCommand())
							{
								//check if codeset exist. Read the autoincrement id for updating codeset.
								command.CommandText = "SELECT id FROM Codesets WHERE codesetGroup=@codesetGroup AND codesetName=@codesetName;";
								command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
								command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
								// The lookup ignores both flags, so an inactive row or a non-RUW
								// row with the same group and name is found and updated instead of
								// duplicated. ExecuteScalar yields null when no row matches.
								var id = command.ExecuteScalar();
								if (null != id)
								{
									// TryParse writes 0 when parsing fails, which sends the
									// codeset down the insert path. A returned id of 17 leads to
									// an update of row 17.
									int.TryParse(id.ToString(), out codesetId);
								}
                                else {
									codesetId = -1;
                                }
							}

							// Both "no row found" (-1) and a zero or unparsable id lead to an
							// insert.
							if (codesetId <= 0)
							{
								//new codeset
								codesetId = -1;
								using (var command = _dbHelper.ConnectionCipher.CreateCommand())
								{
									command.CommandText = "INSERT INTO Codesets(codesetGroup, codesetName, codesetDescription, " +
									   " codesetShortDescription, codesetValue, codesetValueSpecial, codesetRuw, codesetActive) VALUES " +
									   " (@codesetGroup, @codesetName, @codesetDescription, @codesetShortDescription, @codesetValue, @codesetValueSpecial, @codesetRuw, @codesetActive);";
									command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
									command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
									command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
									command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
									command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
									command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
									command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = codeset.IsCodesetOfRuw ? 1 : 0;
									command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;
									var rows = command.ExecuteNonQuery();
									// A negative count ends the whole loop and causes the rollback
									// below; zero affected rows does not count as a failure.
									if (rows < 0)
									{
										success = false;
										break;
									}
								}
							}
							else
							{
								//update codeset
								using (var command = _dbHelper.ConnectionCipher.CreateCommand())
								{
									// The WHERE clause also requires the stored RUW flag to equal
									// the input's. Example: the stored flag is 0 and the input
									// flag is 1, so zero rows match, the row stays unchanged, and
									// the loop continues because zero is not negative.
									command.CommandText = "UPDATE Codesets SET codesetGroup=@codesetGroup, codesetName=@codesetName, codesetDescription=@codesetDescription, " +
									 " codesetShortDescription=@codesetShortDescription, codesetValue=@codesetValue,codesetValueSpecial=@codesetValueSpecial, " +
									 " codesetActive=@codesetActive, codesetRuw=@codesetRuw WHERE id=@codesetId AND codesetRuw=@codesetRuw;";
									command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codesetId;
									command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
									command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
									command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
									command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
									command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
									command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
									command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = (codeset.IsCodesetOfRuw) ? 1 : 0;
									command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;
									var rows = command.ExecuteNonQuery();
									if (rows < 0)
									{
										success = false;
										break;
									}
									codesetId = -1;
								}
							}
						}
					}

					// Deactivation runs only when every upsert succeeded. It changes only the
					// active flag, keyed by the id read before the transaction began.
					if (success) {
						foreach (var codeset in listCodesetForDelete)
						{
							using (var command = _dbHelper.ConnectionCipher.CreateCommand())
							{
								command.Parameters.Clear();
								command.CommandText = "UPDATE Codesets SET codesetActive=@codesetActive WHERE id=@codesetId;";

								command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codeset.Id;
								command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = 0;
								var rows = command.ExecuteNonQuery();
								if (rows < 0)
								{
									success = false;
									break;
								}
							}
						}
					}


					// A single commit covers the inserts, updates and deactivations, so either all
					// of them persist or, on rollback, none do.
					if (success)
					{
						transaction.Commit();
					}
					else
					{
						transaction.Rollback();
					}
				}

				catch (SqliteException eSql)
				{
					// Any SqliteException from any command rolls back everything written in this
					// call and returns false. Other exception types are not caught here.
					_dbHelper.Logger.ErrorFormat("RepositoryCodesetsSqlite::CreateCodesetInDatabase():" + eSql.Message);
					if (null != transaction)
					{
						transaction.Rollback();
					}
					return false;
				}
			}

			// Also false after the explicit rollback that follows a negative row count.
			return success;
        }

        /// <summary>
        /// Reloads the active rows; besides the constructor, this is the only way the lookup
        /// methods see database changes.
        /// </summary>
        public void RefreshCodesetCache() {
			_listCodesets = GetAllCodesets();
        }

        /// <summary>
        /// Get's a List of all Codesets from Database. 
        /// </summary>
        /// <returns>Get's a List of all Codesets</returns>
        public List<Codeset> GetAllCodesetsWithAnyStatus()
        {
            // Returns every row regardless of flags and bypasses the cache. On a SqliteException
            // it logs and returns the rows read before the failure, so an error can look like a
            // short or empty table.
            var listCodesets = new List<Codeset>();
            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM Codesets;";
                    using (var SqlReader = command.ExecuteReader())
                    {
                        while (SqlReader.Read())
                        {
                            listCodesets.Add(TransformReaderToCodeset(SqlReader));
                        }
                        SqlReader.Close();
                    }
                }
            }
            catch (SqliteException eSql)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + eSql.Message);
            }
            return listCodesets;
        }

		/// <summary>
		/// Get's a List of all active Codesets from Database. 
		/// </summary>
		/// <returns>Get's a List of all active Codesets</returns>
		public List<Codeset> GetAllCodesets()
		{
			// Only rows whose active flag equals 1 are returned; rows with a NULL flag are
			// excluded. Errors are logged and whatever was read so far is returned. The
			// constructor, the cache refresh and CreateCodesetsInDatabase all use this.
			var listCodesets = new List<Codeset>();
			try
			{
				using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
				{
					command.CommandText = "SELECT * FROM Codesets WHERE codesetActive=@codesetActive;";
					// Matches the integer 1 that the insert and update commands store for true.
					command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = 1;
					using (var SqlReader = command.ExecuteReader())
					{
						while (SqlReader.Read())
						{
							listCodesets.Add(TransformReaderToCodeset(SqlReader));
						}
						SqlReader.Close();
					}
				}
			}
			catch (SqliteException eSql)
			{
				_dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + eSql.Message);
			}
			return listCodesets;
		}

		/// <summary>
		/// all codeset from ruw (flag=codesetRuw == true)
		/// </summary>
		/// <returns>codesets from the RUW</returns>
		public List<Codeset> GetAllCodesetsFromRUW()
		{
			// Returns RUW-flagged rows whether active or not, read straight from the database
			// rather than the cache.
			var listCodesets = new List<Codeset>();
			try
			{
				using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
				{
					command.CommandText = "SELECT * FROM Codesets WHERE codesetRuw=@codesetRuw;";

					command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = 1;
					using (var SqlReader = command.ExecuteReader())
					{
						while (SqlReader.Read())
						{
							listCodesets.Add(TransformReaderToCodeset(SqlReader));
						}
						SqlReader.Close();
					}
				}
			}
			catch (SqliteException eSql)
			{
				_dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + eSql.Message);
			}
			return listCodesets;
		}

		/// <summary>
		/// Get's a List of Codesets with a given group key. 
		/// </summary>
		/// <param name="group">String: Codeset group</param>
		/// <returns>Get's a List of Codesets with a given group key</returns>
		public List<Codeset> GetCodesetsWithGroup(string group)
		{
			// Returns an empty list when no cached row matches; the group comparison is exact and
			// case-sensitive.
			return _listCodesets.FindAll(delegate (Codeset codeset) { return codeset.Group == group; });
		}

		/// <summary>
		/// Get's a Codeset with given group and special value. 
		/// </summary>
		/// <param name="group">String: Codeset group</param>
		/// <param name="valueSpecial">String: Codeset special value</param>
		/// <returns>Get's a Codeset with a given group and special value</returns>
		public Codeset GetCodesetWithGroupAndSpecialValue(string group, string valueSpecial)
		{
			// Returns the first match in cache order, or null. Inactive rows are never found
			// because the cache holds none.
			return _listCodesets.Find(delegate (Codeset codeset) { return (codeset.Group == group && codeset.SpecialValue == valueSpecial); });
		}

        public Codeset GetCodesetWithGroupAndValue(string group, string value) {
            // Same search as the special-value lookup, but on the value column.
            return _listCodesets.Find(delegate (Codeset codeset) { return (codeset.Group == group && codeset.Value == value); });
        }

		/// <summary>
		/// Get's a Codeset with given key. 
		/// </summary>
		/// <param name="id">int: Codeset key</param>
		/// <returns>Get's a Codeset with a given key</returns>
		public Codeset GetCodesetWithId(int id)
		{
			// Returns null for an id whose row exists but was inactive at the last load.
			return _listCodesets.Find(delegate (Codeset codeset) { return codeset.Id == id; });
		}

		/// <summary>
		/// Get's a Codeset with given name. 
		/// </summary>
		/// <param name="name">String: Codeset name</param>
		/// <returns>Get's a Codeset with a given name</returns>
		public Codeset GetCodesetWithName(string name)
		{
			// Matches on name alone across all groups, so with duplicate names across groups the
			// first one in query order wins.
			return _listCodesets.Find(delegate (Codeset codeset) { return codeset.Name == name; });
		}

        /// <summary>
        /// Updates a List of Codesets. The key of a codeset is codesetgroup + codesetname.
        /// </summary>
        /// <param name="listOfCodesets">List of Codesets: all codesetgroups with codesetname from database</param>
        /// <returns>True if update was successfull, else return false</returns>
        public bool UpdateCodesetInDatabase(List<Codeset> listOfCodesets)
		{
			// Unlike CreateCodesetsInDatabase, this matches only RUW-flagged rows and deactivates
			// nothing. listOfCodesets must not be null, since reading Count on null throws. An
			// empty list returns true without opening a transaction.
			int codesetId = -1;
			bool success = true;
			if (listOfCodesets.Count > 0)
			{
				using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
				{
					try
					{
						foreach (var codeset in listOfCodesets)
						{
							// The lookup always searches with RUW flag 1, whatever the input's
							// flag. A non-RUW row with the same group and name is therefore not
							// found, and the insert path adds a second row for that pair.
							using (var command = _dbHelper.ConnectionCipher.CreateCommand())
							{
								//check if codeset exist. Read the autoincrement id for updating codeset.
								command.CommandText = "SELECT id FROM Codesets WHERE codesetGroup=@codesetGroup AND codesetName=@codesetName AND codesetRuw = @codesetRuw;";
								command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
								command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
								command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = 1;
								var id = command.ExecuteScalar();
								if (null != id)
								{
									int.TryParse(id.ToString(), out codesetId);
								}
								else
								{
									codesetId = -1;
								}
							}

							// Insert path: no RUW row with this group and name exists.
							if (codesetId <= 0)
							{
								//new codeset
								codesetId = -1;
								using (var command = _dbHelper.ConnectionCipher.CreateCommand())
								{
									command.CommandText = "INSERT INTO Codesets(codesetGroup, codesetName, codesetDescription, " +
									   " codesetShortDescription, codesetValue, codesetValueSpecial, codesetRuw, codesetActive) VALUES " +
									   " (@codesetGroup, @codesetName, @codesetDescription, @codesetShortDescription, @codesetValue, @codesetValueSpecial, @codesetRuw, @codesetActive);";
									command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
									command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
									command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
									command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
									command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
									command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
									command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = codeset.IsCodesetOfRuw ? 1 : 0;
									command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;
									var rows = command.ExecuteNonQuery();
									if (rows < 0)
									{
										success = false;
										break;
									}
								}
							}
							else
							{
								//update codeset
								using (var command = _dbHelper.ConnectionCipher.CreateCommand())
								{
									// Updates by id only and writes the input's RUW flag. Example:
									// a matched RUW row updated with an input flag of false
									// becomes a non-RUW row and will no longer be found by this
									// lookup.
									command.CommandText = "UPDATE Codesets SET codesetGroup=@codesetGroup, codesetName=@codesetName, codesetDescription=@codesetDescription, " +
									 " codesetShortDescription=@codesetShortDescription, codesetValue=@codesetValue,codesetValueSpecial=@codesetValueSpecial, " +
									 " codesetActive=@codesetActive, codesetRuw=@codesetRuw WHERE id=@codesetId;";
									command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codesetId;
									command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
									command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
									command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
									command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
									command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
									command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
									command.Parameters.Add("@codesetRuw", System.Data.DbType.Int32).Value = (codeset.IsCodesetOfRuw) ? 1 : 0;
									command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;
									var rows = command.ExecuteNonQuery();
									if (rows < 0)
									{
										success = false;
										break;
									}
									codesetId = -1;
								}
							}
						}
						// One commit covers every insert and update, so a negative count from any
						// command discards the whole batch.
						if (success)
						{
							transaction.Commit();
						}
						else
						{
							transaction.Rollback();
						}
					}

					catch (SqliteException eSql)
					{
						// A SqliteException from any statement rolls back the batch and returns
						// false.
						_dbHelper.Logger.ErrorFormat("RepositoryCodesetsSqlite::UpdateCodesetInDatabase():" + eSql.Message);
						if (null != transaction)
						{
							transaction.Rollback();
						}
						return false;
					}
				}
			}
			// True after a commit or for an empty list; false after the rollback above.
			return success;
        }


        #endregion
    }
}
