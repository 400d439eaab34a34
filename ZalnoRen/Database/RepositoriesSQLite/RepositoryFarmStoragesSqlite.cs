/*
 * Stores and reads per-farm container and shelf assignments in the FarmStorages table, using the
 * shared encrypted SQLite connection held by SQLiteDbHelper. Readers turn each row into a
 * FarmStorage or into a row of a display DataTable. Writers update one row by id, replace the
 * whole table from a list, or seed rows that carry only a farm number and name. A container or
 * shelf value of zero or less is written as NULL and read back as 0 or an empty string, so zero
 * means "not assigned" throughout. Most public methods catch and log their own exceptions and
 * signal failure through a false, null, zero or empty result.
 */
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
using System;
using System.Collections.Generic;
using System.Data;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryFarmStoragesSqlite : IRepositoryFarmStorages
    {
        /// <summary>
        /// Taken from the static SQLiteDbHelper.DBHelper, so every instance of this repository
        /// works on the same connection and logger.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Used only by the role-based seeding overload to find which farms need a storage row.
        /// </summary>
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();

        public RepositoryFarmStoragesSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Maps the current row of a SELECT * on FarmStorages by column position, so the table must
        /// keep the order id, farmNumber, farmName, container, shelf. NULL columns get fallbacks
        /// instead of throwing: id becomes -1, the strings become empty, and container and shelf
        /// become 0.
        /// </summary>
        private FarmStorage TransformReaderToFarmStorage(SqliteDataReader reader)
        {
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string farmNumber = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            string farmname = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            // The 0 fallback mirrors the writers, which store values of zero or less as NULL. For
            // example, a storage saved with Container 0 is stored as NULL and read back here as 0.
            int container = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
            int shelf = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
            return new FarmStorage(id, farmNumber, farmname, container, shelf);
        }

        #region Public Members    

        /// <summary>
        /// Rewrites only container and shelf for the row whose id matches; farm number and name are
        /// left unchanged. Returns true when at least one row changed. It returns false when no row
        /// has that id or when the command threw, because changedEntries then keeps its initial -1.
        /// </summary>
        public bool UpdateFarmStorage(FarmStorage storage)
        {
            int changedEntries = -1;

            try
            {
                using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "UPDATE FarmStorages SET container=@container, shelf=@shelf WHERE id=@id;";

                    // Values of zero or less are stored as NULL, so passing Container 0 clears the
                    // container assignment instead of saving the number 0.
                    cmd.Parameters.Add("@container", DbType.Int32).Value = storage.Container > 0 ? storage.Container : (object)DBNull.Value;
                    cmd.Parameters.Add("@shelf", DbType.Int32).Value = storage.Shelf > 0 ? storage.Shelf : (object)DBNull.Value;
                    cmd.Parameters.Add("@id", DbType.Int32).Value = storage.Id;

                    changedEntries = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::UpdateFarmStorage(): " + ex);
            }

            if (changedEntries > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the whole table inside one transaction. It deletes every row, checks that the
        /// table is now empty, and only then inserts the list. It commits unless an insert reports
        /// no affected row. An empty list therefore commits an empty table and returns true.
        /// </summary>
        public bool SaveListOfStorageFarm(List<FarmStorage> listOfStorage)
        {
            int hasData = -1;
            bool hasNoData = false;

            bool success = true;

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM FarmStorages;";
                        // ExecuteScalar on a DELETE has no result row; Convert.ToInt32 turns the
                        // resulting null into 0, so this value does not reflect how many rows were
                        // removed.
                        int deletedRows = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "SELECT COUNT(id) FROM FarmStorages;";
                        // Counts the rows remaining after the delete. Only a count of exactly 0
                        // allows the inserts below; any other count skips them, yet success stays
                        // true and the transaction is still committed.
                        hasData = Convert.ToInt32(cmd.ExecuteScalar());
                        cmd.Dispose();
                    }
                    if (hasData == 0)
                    {
                        hasNoData = true;
                    }
                    else
                    {
                        hasNoData = false;
                    }
                    if (hasNoData)
                    {

                        using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO FarmStorages (farmNumber,farmName, container, shelf) VALUES (@farmNumber, @farmName,@container, @shelf);";

                            // The parameters are created once and only their values change per
                            // item, so one command object serves the whole loop.
                            cmd.Parameters.Add("@farmNumber", DbType.String);
                            cmd.Parameters.Add("@farmName", DbType.String);
                            cmd.Parameters.Add("@container", DbType.Int32);
                            cmd.Parameters.Add("@shelf", DbType.Int32);

                            // Insert multiple items
                            foreach (FarmStorage storage in listOfStorage)
                            {
                                cmd.Parameters["@farmNumber"].Value = storage.FarmNumber;
                                cmd.Parameters["@farmName"].Value = storage.FarmName;
                                cmd.Parameters["@container"].Value = storage.Container > 0 ? storage.Container : (object)DBNull.Value;
                                cmd.Parameters["@shelf"].Value = storage.Shelf > 0 ? storage.Shelf : (object)DBNull.Value;

                                // Stops at the first insert that affects no row. For example, with
                                // three items where the second returns 0, the third is never tried
                                // and the rollback below discards the delete and the first insert.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    success = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (success)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::SaveListOfStorageFarm(): " + ex);
                // An exception makes the method return false at once and skips the commit.
                return false;
            }

            return success;
        }

        /// <summary>
        /// Because GetFarmStoragesCount returns 0 when its query fails, a database error also makes
        /// this report false.
        /// </summary>
        public bool IsAnyStorageFarmInDatabase()
        {
            if (GetFarmStoragesCount() <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Seeds one storage row, with farm number and name only, for each farm that
        /// GetFarmsWithPrepaidBullStocks returns for the given role. All the inserts share one
        /// transaction, which is rolled back if any insert affects no row.
        /// </summary>
        public bool CreateStorageFarmsForExisitingBullStocks(UserRole role)
        {
            bool success = true;

            List<Farm> distinctFarms = null;

            // This call sits outside the try block, so an exception from the farm repository
            // reaches the caller instead of being logged here.
            distinctFarms = _farmRep.GetFarmsWithPrepaidBullStocks(role);

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO FarmStorages (farmNumber, farmName) VALUES (@farmNumber, @farmName);";

                        cmd.Parameters.Add("@farmNumber", DbType.String);
                        cmd.Parameters.Add("@farmName", DbType.String);

                        // If the farm list is null, the foreach throws; the catch below logs it
                        // and the method returns false.
                        foreach (Farm farm in distinctFarms)
                        {
                            cmd.Parameters["@farmNumber"].Value = farm.Number;
                            cmd.Parameters["@farmName"].Value = farm.Name;

                            // Same all-or-nothing rule as in SaveListOfStorageFarm: the first
                            // insert that affects no row ends the loop, and nothing from this call
                            // is kept.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                success = false;
                                break;
                            }
                        }
                    }

                    if (success)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::CreateStorageFarmsForExisitingBullStocks(): " + ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns every stored row as a FarmStorage. On an exception it returns whatever rows were
        /// read before the failure, possibly none, and never null.
        /// </summary>
        public List<FarmStorage> GetAllStorages()
        {
            List<FarmStorage> storages = new List<FarmStorage>();

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // SELECT * feeds TransformReaderToFarmStorage, which relies on the table's
                        // column order.
                        cmd.CommandText = "SELECT * FROM FarmStorages;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var storage = TransformReaderToFarmStorage(reader);
                                if (storage != null)
                                {
                                    storages.Add(storage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::GetAllStorages(): " + ex);
            }

            return storages;
        }

        /// <summary>
        /// Returns null when no row matches or when the query fails. If several rows share the farm
        /// number, each one overwrites the previous and the last row read is returned.
        /// </summary>
        public FarmStorage GetStorageByFarmNumber(string number)
        {
            FarmStorage storage = null;

            try
            {
                using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM FarmStorages WHERE farmNumber=@farmNumber;";
                    cmd.Parameters.Add("@farmNumber", DbType.String).Value = number;

                    using (var results = cmd.ExecuteReader())
                    {
                        while (results.Read())
                        {
                            storage = TransformReaderToFarmStorage(results);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::GetStorageByFarmNumber(): " + ex);
            }
            return storage;
        }

        /// <summary>
        /// Counts all rows. A failure is logged with only the exception message and leaves the
        /// result at 0, which callers cannot tell apart from an empty table.
        /// </summary>
        public int GetFarmStoragesCount()
        {
            int count = 0;

            try
            {
                using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM FarmStorages";
                    count = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmStoragesSqlite::GetFarmStoragesCount(): " + ex.Message);
            }

            return count;
        }

        /// <summary>
        /// Removes every row with the given farm number, not just one. Returns true when at least
        /// one row went away; it returns false when nothing matched or the command threw.
        /// </summary>
        public bool DeleteStorageWithFarmNumber(string farmNumber)
        {
            int changedEntries = -1;

            try
            {
                using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "Delete FROM FarmStorages WHERE farmNumber=@farmNumber;";

                    cmd.Parameters.Add("@farmNumber", DbType.String).Value = farmNumber;


                    changedEntries = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::DeleteStorageWithFarmNumber(): " + ex);
            }

            if (changedEntries > 0)
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Builds a table of strings for display or export rather than FarmStorage objects. The id
        /// column is left out, numbers are turned into text, and five extra columns r1 to r5 are
        /// added and always left blank.
        /// </summary>
        public DataTable GetAllFarmStoragesDT()
        {
            System.Data.DataTable storages = new DataTable();

            storages = new DataTable("BullStocksComplete");
            // farmNumber disallows DBNull; the loop keeps that rule by writing an empty string
            // when the database value is NULL.
            storages.Columns.Add("farmNumber", typeof(System.String)).AllowDBNull = false;
            storages.Columns.Add("farmName", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("container", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("shelf", typeof(System.String)).AllowDBNull = true;  
            storages.Columns.Add("r1", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("r2", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("r3", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("r4", typeof(System.String)).AllowDBNull = true;
            storages.Columns.Add("r5", typeof(System.String)).AllowDBNull = true; 


            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "SELECT * FROM FarmStorages;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                DataRow row = storages.NewRow();

                                //0 is id;
                                row["farmNumber"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                row["farmName"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                                // A NULL container or shelf becomes an empty string rather than
                                // "0". A stored 12 becomes the text "12".
                                row["container"] = reader.IsDBNull(3) ? string.Empty : reader.GetInt32(3).ToString();
                                row["shelf"] = reader.IsDBNull(4) ? string.Empty : reader.GetInt32(4).ToString();
                                row["r1"] = "";
                                row["r2"] = "";
                                row["r3"] = "";
                                row["r4"] = "";
                                row["r5"] = "";
                                storages.Rows.Add(row);
                            }
                            reader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::GetAllFarmStoragesDT(): " + ex);
            }

            // After an exception the table still holds its columns and any rows added before the
            // failure.
            return storages;
        }

        /// <summary>
        /// Inserts a single storage row for one farm without a transaction, leaving container and
        /// shelf out of the insert. Failures are logged only; the caller gets no result.
        /// </summary>
        public void CreateStorageFarmsForExisitingBullStocks(Farm farm)
        {
            try
            {
                using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO FarmStorages (farmNumber, farmName) VALUES (@farmNumber, @farmName);";

                    cmd.Parameters.Add("@farmNumber", DbType.String);
                    cmd.Parameters.Add("@farmName", DbType.String);

                    cmd.Parameters["@farmNumber"].Value = farm.Number;
                    cmd.Parameters["@farmName"].Value = farm.Name;

                    cmd.ExecuteNonQuery();

                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::CreateStorageFarmsForExisitingBullStocks(): " + ex);
            }
        }

        /// <summary>
        /// Inserts one row per farm in one transaction, like the role-based overload, but returns
        /// nothing to the caller.
        /// </summary>
        public void CreateStorageFarmsForExisitingBullStocks(List<Farm> farms)
        {
            bool success = true;

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO FarmStorages (farmNumber, farmName) VALUES (@farmNumber, @farmName);";

                        cmd.Parameters.Add("@farmNumber", DbType.String);
                        cmd.Parameters.Add("@farmName", DbType.String);

                        foreach (Farm farm in farms)
                        {
                            cmd.Parameters["@farmNumber"].Value = farm.Number;
                            cmd.Parameters["@farmName"].Value = farm.Name;

                            // Only a negative row count marks failure here, and the loop continues
                            // through every farm. The transaction is rolled back at the end only
                            // if some insert returned a negative count.
                            if (cmd.ExecuteNonQuery() < 0)
                            {
                                success = false;
                            }
                        }
                    }

                    if (success)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a null farm list, are logged and swallowed, so the caller
                // cannot see them.
                _dbHelper.Logger.ErrorFormat("RepositoryFarmStorageSqlite::CreateStorageFarmsForExisitingBullStocks(): " + ex);
            }

            
        }
        #endregion

    }
}
