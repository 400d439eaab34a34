/*
 * Stores and reads codeset rows in the Codesets table through the shared SQLCipher connection, and
 * keeps a cached list of the active rows for lookups. The constructor fills that cache with
 * GetAllCodesets, and the lookup methods search only the cache, so rows written later stay
 * invisible to them until RefreshCodesetCache runs; none of the write methods refresh it. Writes
 * run inside one transaction per call. CreateStandardCodesets inserts blindly,
 * CreateCodesetsInDatabase and UpdateCodesetInDatabase insert or update by group and name, and
 * CreateCodesetsInDatabase also deactivates flagged rows missing from its input. Every read maps
 * rows through TransformReaderToCodeset, which depends on the table's column order.
 */
namespace ZalnoRen.Database.RepositoriesSQLite
{
    using System.Collections.Generic;
    using System.Linq;
    using ZalnoRen.Domain;
    using ZalnoRen.Helper;
    using log4net;

    /// <summary>
	/// Repository codesets pool.
	/// </summary>
	public class RepositoryCodesetsPoolSqlite : IRepositoryCodesets
    {
        /// <summary>
        /// The _db helper.
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        /// <summary>
        /// The _list codesets.
        /// </summary>
        private List<Codeset> _listCodesets = new List<Codeset>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryCodesetsPoolSqlite"/> class.
        /// </summary>
        public RepositoryCodesetsPoolSqlite()
        {
            // The helper must be assigned before GetAllCodesets runs, because every query goes
            // through its ConnectionCipher and every error through its Logger.
            this._dbHelper = SQLiteDbHelper.DBHelper;
            // The cache holds only rows with codesetActive=1. If the query throws a
            // SqliteException, the error is logged and the cache starts empty or with whatever
            // rows were read before the failure.
            this._listCodesets = this.GetAllCodesets();
        }

        /// <summary>
        /// Transforms the reader to codeset.
        /// </summary>
        /// <returns>The reader to codeset.</returns>
        /// <param name="reader">Reader.</param>
        private Codeset TransformReaderToCodeset(Mono.Data.Sqlcipher.SqliteDataReader reader)
        {
            // Columns are read by position, so this relies on SELECT * returning id, group, name,
            // description, short description, value, special value, the codesetRuw flag and the
            // active flag in that order.
            Codeset codeset = null;
            // A NULL id becomes -1, NULL strings become empty strings and NULL flags become false.
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string group = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            string name = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            string description = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
            string shortDescription = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            string codValue = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            string codValueSpecial = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            bool codesetPellevik = !reader.IsDBNull(7) && reader.GetBoolean(7);
            bool codActive = !reader.IsDBNull(8) && reader.GetBoolean(8);

            // Any id of zero or below, including the -1 from a NULL id, yields null, and the
            // reading methods add that null to their lists as is.
            if (id > 0)
            {
                // The constructor's argument order differs from the column order: for example,
                // column 5 (value) is passed fourth and column 3 (description) seventh, and the
                // codesetRuw flag goes last.
                codeset = new Codeset(id, group, name, codValue, codValueSpecial, shortDescription, description, codActive, codesetPellevik);
            }

            return codeset;
        }

        /// <summary>
        /// Inserts every codeset as a new row in one transaction without checking for an existing
        /// group and name pair. An empty list commits an empty transaction and returns true, and a
        /// null list throws when the loop starts. There is no catch, so a SqliteException leaves
        /// the method while the using block disposes the transaction.
        /// </summary>
        internal bool CreateStandardCodesets(List<Codeset> _listOfCodesets)
        {
			bool result = true;
			using (var transaction = this._dbHelper.ConnectionCipher.BeginTransaction())
			{			
				foreach (Codeset codeset in _listOfCodesets)
				{
					using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
					{
						// The codesetRuw column is filled from the @codesetPellevik parameter,
						// which carries the codeset's IsCodesetOfPellevik flag.
						command.CommandText =
							"INSERT INTO Codesets(" +
							"codesetGroup, " +
							"codesetName, " +
							"codesetDescription, " +
							" codesetShortDescription, " +
							"codesetValue, " +
							"codesetValueSpecial, " +
							"codesetRuw, " +
							"codesetActive" +
							") " +
							"VALUES (" +
							"@codesetGroup, " +
							"@codesetName, " +
							"@codesetDescription, " +
							"@codesetShortDescription, " +
							"@codesetValue, " +
							"@codesetValueSpecial, " +
							"@codesetPellevik, " +
							"@codesetActive" +
							");";

						command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
						command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
						command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
						command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
						command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
						command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
						// Both flags are stored as 1 or 0 integers and read back with GetBoolean
						// in TransformReaderToCodeset.
						command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = codeset.IsCodesetOfPellevik ? 1 : 0;
						command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;

						// ExecuteNonQuery reports the affected row count, and only a negative
						// count counts as failure. The break leaves the foreach, so the rollback
						// below discards every insert made so far.
						if (command.ExecuteNonQuery() < 0)
						{
							result = false;
							break;
						}
					}
				}
				if (result)
				{
					transaction.Commit();
				}
				else
				{
					transaction.Rollback();

					return false;
				}
			}
			return true;
        }

        /// <summary>
        /// Creates the codesets in database.
        /// </summary>
        /// <returns><c>true</c>, if codesets in database was created, <c>false</c> otherwise.</returns>
        /// <param name="listOfCodesets">List of codesets.</param>
        public bool CreateCodesetsInDatabase(List<Codeset> listOfCodesets)
        {
            // Logs the start of the call at info level through the helper's logger.
            this._dbHelper.Logger.InfoFormat("Start CreateCodesetsInDatabase()", new object[] { });
            bool result = true;
            // codesetId is shared by all loop passes, so each branch resets it to -1 before the
            // next codeset is looked up.
            int codesetId = -1;
            List<Codeset> codesetsToInactive = new List<Codeset>();
            // Reads the current database state instead of the cache, so the list is fresh even
            // when the cache is stale. GetAllCodesets returns only active rows, and the filter
            // keeps those whose flag is set.
            List<Codeset> listCodesetsFromCompany = this.GetAllCodesets().Where(c => c.IsCodesetOfPellevik == true).ToList();

            // A null or empty input writes nothing, deactivates nothing and returns true.
            if (listOfCodesets != null && listOfCodesets.Count > 0)
            {
                // Marks for deactivation every stored active flagged row whose group and name pair
                // is missing from the input. Example: stored rows (A,x) and (A,y), input (A,x) and
                // (B,z): only (A,y) is deactivated, and (B,z) is inserted below.
                foreach (var cElement in listCodesetsFromCompany)
                {
                    var cCodeset = listOfCodesets.Where(cod => cod.Group == cElement.Group && cod.Name == cElement.Name).FirstOrDefault();

                    if (cCodeset == null)
                    {
                        codesetsToInactive.Add(cElement);
                    }
                }

                using (var transaction = this._dbHelper.ConnectionCipher.BeginTransaction())
                {
                    try
                    {
                        foreach (Codeset codeset in listOfCodesets)
                        {
                            using (var command1 = this._dbHelper.ConnectionCipher.CreateCommand())
                            {
                                // Matches on group and name only, whatever the row's flag or
                                // active status. ExecuteScalar returns the id of the first
                                // matching row, so a duplicate pair updates only that first row.
                                command1.CommandText =
                                    "SELECT id FROM Codesets WHERE codesetGroup=@codesetGroup AND codesetName=@codesetName;";

                                command1.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                command1.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;

                                object result1 = command1.ExecuteScalar();
                                // When no row matches, ExecuteScalar yields null and the id falls
                                // back to -1. When parsing fails, TryParse sets 0, which the next
                                // check also treats as not found.
                                if (result1 != null)
                                {
                                    int.TryParse(result1.ToString(), out codesetId);
                                }
                                else
                                {
                                    codesetId = -1;
                                }

                                command1.Dispose();
                            }

                            // No existing row, so the codeset is inserted with its own flag and
                            // active values.
                            if (codesetId <= 0)
                            {
                                codesetId = -1;
                                using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.CommandText =
                                        "INSERT INTO Codesets(" +
                                        "codesetGroup, " +
                                        "codesetName, " +
                                        "codesetDescription, " +
                                        " codesetShortDescription, " +
                                        "codesetValue, " +
                                        "codesetValueSpecial, " +
                                        "codesetRuw, " +
                                        "codesetActive" +
                                        ") " +
                                        "VALUES (" +
                                        "@codesetGroup, " +
                                        "@codesetName, " +
                                        "@codesetDescription, " +
                                        "@codesetShortDescription, " +
                                        "@codesetValue, " +
                                        "@codesetValueSpecial, " +
                                        "@codesetPellevik, " +
                                        "@codesetActive" +
                                        ");";

                                    command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                    command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
                                    command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
                                    command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
                                    command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
                                    command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
                                    command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = codeset.IsCodesetOfPellevik ? 1 : 0;
                                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;

                                    // A negative row count sets result to false and the break
                                    // leaves the foreach over the input. The deactivation step is
                                    // then skipped and the transaction is rolled back.
                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                        break;
                                    }
                                    command.Dispose();
                                }
                            }
                            else
                            {
                                // Updates the existing row with the input's fields, always writing
                                // 1 to codesetRuw. The WHERE clause also requires codesetRuw=1, so
                                // a matched row whose flag is 0 is left unchanged. That update
                                // affects 0 rows, which still counts as success.
                                using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.CommandText =
                                        "UPDATE Codesets SET " +
                                        "codesetGroup=@codesetGroup, " +
                                        "codesetName=@codesetName, " +
                                        "codesetDescription=@codesetDescription, " +
                                        " codesetShortDescription=@codesetShortDescription," +
                                        " codesetValue=@codesetValue," +
                                        "codesetValueSpecial=@codesetValueSpecial, " +
                                        " codesetActive=@codesetActive, " +
                                        "codesetRuw=@codesetPellevik WHERE id=@codesetId AND codesetRuw=@codesetPellevik;";

                                    command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codesetId;
                                    command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                    command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
                                    command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
                                    command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
                                    command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
                                    command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
                                    command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = 1;
                                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;

                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                        break;
                                    }
                                    command.Dispose();
                                    // Reset so the next codeset's lookup result cannot be mixed up
                                    // with this id.
                                    codesetId = -1;
                                }
                            }
                        }

                        // Deactivation runs only after every insert or update succeeded. It uses
                        // the ids from the snapshot taken before the transaction began.
                        if (result == true)
                        {
                            foreach (var codeset in codesetsToInactive)
                            {
                                using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.Parameters.Clear();
                                    command.CommandText =
                                        "UPDATE Codesets SET " +
                                        "codesetActive=@codesetActive WHERE id=@codesetId;";

                                    // Only codesetActive is changed, so the deactivated row keeps
                                    // its data and still appears in GetAllCodesetsWithAnyStatus
                                    // and GetAllCodesetsFromPELLEVIK.
                                    command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codeset.Id;
                                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = 0;

                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                        break;
                                    }
                                    command.Dispose();
                                }
                            }
                        }

                        // Commit or rollback covers the inserts, updates and deactivations
                        // together, so they are stored all at once or not at all.
                        if (result == true)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    catch (Mono.Data.Sqlcipher.SqliteException e)
                    {
                        // On a SqliteException the whole transaction is rolled back, the error is
                        // logged with a localized message prefix, and the method returns false.
                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }
                        this._dbHelper.Logger.ErrorFormat(
                            Android.App.Application.Context.GetString(Resource.String.ExceptionCantUpdateCodesets) + "::RepositoryCodesetsSqlite::CreateCodesetInDatabase():" +
                            e.Message, new object[] { });

                        return false;
                    }
                }
            }

            // Returns true for an empty input or a committed transaction, and false after a
            // rollback. The cache is not refreshed here, so callers need RefreshCodesetCache to
            // see the new rows through the lookup methods.
            return result;
        }

        /// <summary>
        /// Refreshs the codeset cache.
        /// </summary>
        public void RefreshCodesetCache()
        {
            // Replaces the whole cached list with the active rows now in the database. If the
            // query fails, the cache becomes empty or partial, because GetAllCodesets logs the
            // error instead of throwing.
            this._listCodesets = this.GetAllCodesets();
        }

        /// <summary>
        /// Gets all codesets with any status.
        /// </summary>
        /// <returns>The all codesets with any status.</returns>
        public List<Codeset> GetAllCodesetsWithAnyStatus()
        {
            // Returns every row, active or not, and is not used for the cache. The list is created
            // outside the try, so a SqliteException mid-read returns the rows read before it,
            // after logging.
            List<Codeset> codesetList = new List<Codeset>();
            try
            {
                using (var command = new Mono.Data.Sqlcipher.SqliteCommand(this._dbHelper.ConnectionCipher))
                {
                    command.CommandText =
                        "SELECT * FROM Codesets;";
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            codesetList.Add(this.TransformReaderToCodeset(result));
                        }
                        result.Close();
                    }
                }
            }
            catch (Mono.Data.Sqlcipher.SqliteException e)
            {
                // The error is logged and swallowed, so callers cannot tell a failed read from an
                // empty or short table.
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + e.Message, new object[] { });
            }

            return codesetList;
        }

        /// <summary>
        /// Gets all codesets.
        /// </summary>
        /// <returns>The all codesets.</returns>
        public List<Codeset> GetAllCodesets()
        {
            // Returns only rows with codesetActive=1. This is the query behind both the
            // constructor's cache and RefreshCodesetCache.
            List<Codeset> codesetList = new List<Codeset>();
            try
            {
                using (var command = new Mono.Data.Sqlcipher.SqliteCommand(this._dbHelper.ConnectionCipher))
                {
                    command.CommandText =
                        "SELECT * FROM Codesets WHERE codesetActive=@codesetActive;";

                    // The active flag is bound as the integer 1, the same form the write methods
                    // store.
                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = 1;
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            codesetList.Add(this.TransformReaderToCodeset(result));
                        }
                        result.Close();
                    }
                }
            }
            catch (Mono.Data.Sqlcipher.SqliteException e)
            {
                // Same handling as the other reads: log the error and return whatever was
                // collected so far.
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + e.Message, new object[] { });
            }

            return codesetList;
        }

        /// <summary>
        /// Gets all codesets from PELLEVIK.
        /// </summary>
        /// <returns>The all codesets from PELLEVIK.</returns>
        public List<Codeset> GetAllCodesetsFromPELLEVIK()
        {
            // Returns rows whose codesetRuw flag is 1, whatever their active status, so
            // deactivated flagged rows are included.
            List<Codeset> codesetList = new List<Codeset>();
            try
            {
                using (var command = new Mono.Data.Sqlcipher.SqliteCommand(this._dbHelper.ConnectionCipher))
                {
                    command.CommandText =
                        "SELECT * FROM Codesets WHERE codesetRuw=@codesetPellevik;";

                    // The codesetRuw flag is bound as the integer 1, the same value the write
                    // methods store for flagged codesets.
                    command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = 1;
                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            codesetList.Add(this.TransformReaderToCodeset(result));
                        }
                        result.Close();
                    }
                }
            }
            catch (Mono.Data.Sqlcipher.SqliteException e)
            {
                // Same handling as the other reads: log the error and return whatever was
                // collected so far.
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryCodesetsSqlite::GetAllCodesets: " + e.Message, new object[] { });
            }

            return codesetList;
        }

        /// <summary>
        /// Gets the codesets with group.
        /// </summary>
        /// <returns>The codesets with group.</returns>
        /// <param name="group">Group.</param>
        public List<Codeset> GetCodesetsWithGroup(string group)
        {
            // Searches the cache with an ordinal string comparison, so only active rows as of the
            // last refresh are seen. FindAll returns an empty list, not null, when nothing
            // matches.
            return this._listCodesets.FindAll(codeset => codeset.Group == group);
        }

        /// <summary>
        /// Gets the codeset with group and special value.
        /// </summary>
        /// <returns>The codeset with group and special value.</returns>
        /// <param name="group">Group.</param>
        /// <param name="valueSpecial">Value.</param>
        public Codeset GetCodesetWithGroupAndSpecialValue(string group, string valueSpecial)
        {
            // Find returns the first cached match in query order, or null when none matches.
            return this._listCodesets.Find(codeset => codeset.Group == group && codeset.SpecialValue == valueSpecial);
        }

        /// <summary>
        /// Gets the codeset with group and value.
        /// </summary>
        /// <returns>The codeset with group and value.</returns>
        /// <param name="group">Group.</param>
        /// <param name="value">Value.</param>
        public Codeset GetCodesetWithGroupAndValue(string group, string value)
        {
            // Same search on the value column instead of the special value column, with null
            // returned when none matches.
            return this._listCodesets.Find(codeset => codeset.Group == group && codeset.Value == value);
        }

        /// <summary>
        /// Gets the codeset with identifier.
        /// </summary>
        /// <returns>The codeset with identifier.</returns>
        /// <param name="id">Identifier.</param>
        public Codeset GetCodesetWithId(int id)
        {
            // Searches the cache only, so the id of an inactive or newly inserted row returns null
            // until a refresh picks it up.
            return this._listCodesets.Find(codeset => codeset.Id == id);
        }

        /// <summary>
        /// Gets the codeset with name.
        /// </summary>
        /// <returns>The codeset with name.</returns>
        /// <param name="name">Name.</param>
        public Codeset GetCodesetWithName(string name)
        {
            // Matches on name alone across all groups, so when two groups share a name, the first
            // cached row wins.
            return this._listCodesets.Find(codeset => codeset.Name == name);
        }

        /// <summary>
        /// Updates the codeset in database.
        /// </summary>
        /// <returns><c>true</c>, if codeset in database was updated, <c>false</c> otherwise.</returns>
        /// <param name="listOfCodesets">List of codesets.</param>
        public bool UpdateCodesetInDatabase(List<Codeset> listOfCodesets)
        {
            // Works like CreateCodesetsInDatabase, with three differences: the lookup also
            // requires codesetRuw=1, the update takes the flag from the input, and no rows are
            // deactivated. A null list throws at the Count check because no null test comes first.
            int codesetId = -1;
            bool result = true;

            // An empty list starts no transaction and returns true.
            if (listOfCodesets.Count > 0)
            {
                using (var transaction = this._dbHelper.ConnectionCipher.BeginTransaction())
                {
                    try
                    {
                        foreach (Codeset codeset in listOfCodesets)
                        {
                            using (var command1 = this._dbHelper.ConnectionCipher.CreateCommand())
                            {
                                command1.CommandText =
                                    "SELECT id FROM Codesets WHERE codesetGroup=@codesetGroup AND codesetName=@codesetName AND codesetRuw = @codesetPellevik;";

                                command1.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                command1.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
                                command1.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = 1;

                                object result1 = command1.ExecuteScalar();
                                if (result1 != null)
                                {
                                    // A value that cannot be parsed leaves 0, which the next check
                                    // treats as no existing row.
                                    int.TryParse(result1.ToString(), out codesetId);
                                }
                                else
                                {
                                    codesetId = -1;
                                }

                                command1.Dispose();
                            }

                            // No flagged row matched, so the codeset is inserted with its own flag
                            // and active values.
                            if (codesetId <= 0)
                            {
                                codesetId = -1;

                                using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.CommandText =
                                        "INSERT INTO Codesets(" +
                                        "codesetGroup, " +
                                        "codesetName, " +
                                        "codesetDescription, " +
                                        " codesetShortDescription, " +
                                        "codesetValue, " +
                                        "codesetValueSpecial, " +
                                        "codesetRuw, " +
                                        "codesetActive" +
                                        ") " +
                                        "VALUES (" +
                                        "@codesetGroup, " +
                                        "@codesetName, " +
                                        "@codesetDescription, " +
                                        "@codesetShortDescription, " +
                                        "@codesetValue, " +
                                        "@codesetValueSpecial, " +
                                        "@codesetPellevik, " +
                                        "@codesetActive" +
                                        ");";

                                    command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                    command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
                                    command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
                                    command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
                                    command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
                                    command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
                                    command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = codeset.IsCodesetOfPellevik ? 1 : 0;
                                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;

                                    // A negative row count sets result to false and leaves the
                                    // loop, so the rollback below discards every write made in
                                    // this call.
                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                        break;
                                    }
                                    command.Dispose();
                                }
                            }
                            else
                            {
                                // Unlike the update in CreateCodesetsInDatabase, this one has no
                                // flag condition in the WHERE clause, and the flag is written from
                                // the input.
                                using (var command = this._dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.CommandText =
                                        "UPDATE Codesets SET " +
                                        "codesetGroup=@codesetGroup, " +
                                        "codesetName=@codesetName, " +
                                        "codesetDescription=@codesetDescription, " +
                                        "codesetShortDescription=@codesetShortDescription, " +
                                        "codesetValue=@codesetValue, " +
                                        "codesetValueSpecial=@codesetValueSpecial, " +
                                        "codesetActive=@codesetActive, " +
                                        "codesetRuw=@codesetPellevik " +
                                        "WHERE id=@codesetId;";

                                    command.Parameters.Add("@codesetId", System.Data.DbType.Int32).Value = codesetId;
                                    command.Parameters.Add("@codesetGroup", System.Data.DbType.String).Value = codeset.Group;
                                    command.Parameters.Add("@codesetName", System.Data.DbType.String).Value = codeset.Name;
                                    command.Parameters.Add("@codesetDescription", System.Data.DbType.String).Value = codeset.Description;
                                    command.Parameters.Add("@codesetShortDescription", System.Data.DbType.String).Value = codeset.ShortDescription;
                                    command.Parameters.Add("@codesetValue", System.Data.DbType.String).Value = codeset.Value;
                                    command.Parameters.Add("@codesetValueSpecial", System.Data.DbType.String).Value = codeset.SpecialValue;
                                    // Taking the flag from the input means an update can set
                                    // codesetRuw to 0. Such a row is then invisible to later
                                    // lookups in this method.
                                    command.Parameters.Add("@codesetPellevik", System.Data.DbType.Int32).Value = codeset.IsCodesetOfPellevik ? 1 : 0;
                                    command.Parameters.Add("@codesetActive", System.Data.DbType.Int32).Value = codeset.IsActive ? 1 : 0;

                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                        break;
                                    }
                                    command.Dispose();
                                    // Reset so the next codeset's lookup result cannot be mixed up
                                    // with this id.
                                    codesetId = -1;
                                }
                            }
                        }

                        // Commit only if every insert and update reported a non-negative count;
                        // otherwise the rollback keeps the table as it was.
                        if (result == true)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    catch (Mono.Data.Sqlcipher.SqliteException e)
                    {
                        // The exception message is logged without the localized prefix the other
                        // methods use, then the transaction is rolled back and false is returned.
                        this._dbHelper.Logger.ErrorFormat("RepositoryCodesetsSqlite::UpdateCodesetInDatabase():" + e.Message, new object[] { });
                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }

                        return false;
                    }
                }
            }

            // Returns true for an empty input or a committed transaction, and false after a
            // rollback. As with the other writes, the cache stays stale until RefreshCodesetCache
            // runs.
            return result;
        }
    }
}
