/*
 * Stores and reads per-bull storage counts (container and shelf, free and prepaid) in the
 * BullStorages table of the encrypted SQLite database, through the shared SQLiteDbHelper
 * connection. Rows are created from bull stock data or from Bull objects, or the whole table is
 * replaced by an import. They are read back either as BullStorage objects or as a DataTable whose
 * columns are all strings. Counts are written as NULL when zero or negative and read back as 0, so
 * a non-positive count never survives a round trip. Bulk writes run in a transaction on that one
 * connection and roll back at the first insert that affects no rows, and most errors are logged
 * and turned into false, 0 or an empty or partial result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Implements IRepositoryBullStorages. Each instance creates its own RepositoryBullStocksSqlite
    /// to read bull stock data.
    /// </summary>
    public class RepositoryBullStoragesSqlite : IRepositoryBullStorages
    {
        /// <summary>
        /// Taken from the shared SQLiteDbHelper.DBHelper instance. Every command here runs on its
        /// ConnectionCipher connection, and a SQLite transaction applies to the whole connection,
        /// so commands created after BeginTransaction take part in that transaction.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Source of the bull-and-stock rows used by the parameterless creation methods.
        /// </summary>
        RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();

        public RepositoryBullStoragesSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Maps a row of SELECT * FROM BullStorages by column position, so it depends on the
        /// table's column order: id, bullNumber, bullName, containerFree, shelfFree,
        /// containerPrepaid, shelfPrepaid. A NULL id becomes -1, NULL text becomes an empty string
        /// and a NULL count becomes 0, which matches how the write methods store non-positive
        /// counts as NULL.
        /// </summary>
        private BullStorage TransformReaderToBullStorage(SqliteDataReader reader)
        {
            var id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            var bullNumber = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            var bullName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            var containerFree = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
            var shelfFree = reader.IsDBNull(4) ? 0 : reader.GetInt32(4);
            var containerPrepaid = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
            var shelfPrepaid = reader.IsDBNull(6) ? 0 : reader.GetInt32(6);
            return new BullStorage(id, bullNumber, bullName, containerFree, shelfFree, containerPrepaid, shelfPrepaid);
        }

        /// <summary>
        /// Replaces the whole table with the imported list in one transaction. Returns true only if
        /// every row was inserted and committed, and an empty list commits an empty table and
        /// returns true. Any exception, including one from a null list, is logged and yields false,
        /// and the transaction is then disposed without Commit.
        /// </summary>
        public bool SaveImportedBullStorages(List<BullStorage> listOfBullStorages)
        {
            int r = -1;
            bool isExisting = false;
            bool isImportComplete = true;
            try
            {
                using (var tr = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Clears all existing storages first, so the import is a full replacement
                        // rather than a merge. The DELETE is undone together with the inserts if
                        // the transaction rolls back.
                        command.CommandText = "DELETE FROM BullStorages;";
                        Convert.ToInt32(command.ExecuteScalar());
                    }
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "SELECT COUNT(id) FROM BullStorages;";

                        // Runs after the DELETE in the same transaction, so it reads the emptied
                        // table: r is 0 and the insert branch below runs.
                        r = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                    }

                    if (r == 0)
                    {
                        isExisting = false;
                    }
                    else // IF already exist
                    {
                        isExisting = true;
                    }

                    /* INSERT if importing first time */
                    if (!isExisting)
                    {
                        using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // One command is reused for all rows; only the parameter values change
                            // on each iteration.
                            command.CommandText = "INSERT INTO BullStorages (bullNumber,bullName, containerFree, shelfFree, containerPrepaid, shelfPrepaid) VALUES (@bullNumber,@bullName, @containerFree, @shelfFree, @containerPrepaid, @shelfPrepaid);";
                            command.Parameters.Add("@bullNumber", DbType.String);
                            command.Parameters.Add("@bullName", DbType.String);
                            command.Parameters.Add("@containerFree", DbType.Int32);
                            command.Parameters.Add("@shelfFree", DbType.Int32);
                            command.Parameters.Add("@containerPrepaid", DbType.Int32);
                            command.Parameters.Add("@shelfPrepaid", DbType.Int32);

                            foreach (BullStorage storage in listOfBullStorages)
                            {
                                command.Parameters["@bullNumber"].Value = storage.BullNumber;
                                command.Parameters["@bullName"].Value = storage.BullName;
                                // Zero or negative counts are stored as NULL. For example,
                                // ContainerFree = 0 writes NULL, which
                                // TransformReaderToBullStorage later reads back as 0.
                                command.Parameters["@containerFree"].Value = (storage.ContainerFree > 0 ? storage.ContainerFree : (object)DBNull.Value);
                                command.Parameters["@shelfFree"].Value = (storage.ShelfFree > 0 ? storage.ShelfFree : (object)DBNull.Value);
                                command.Parameters["@containerPrepaid"].Value = (storage.ContainerPrepaid > 0 ? storage.ContainerPrepaid : (object)DBNull.Value);
                                command.Parameters["@shelfPrepaid"].Value = (storage.ShelfPrepaid > 0 ? storage.ShelfPrepaid : (object)DBNull.Value);
                                // An insert that reports no affected row stops the loop and marks
                                // the import incomplete, which leads to the rollback below.
                                if (command.ExecuteNonQuery() <= 0)
                                {
                                    isImportComplete = false;
                                    break;
                                }
                            }
                        }
                    }

                    // Commits only when every row went in. Otherwise the rollback also restores
                    // the rows removed by the DELETE.
                    if (isImportComplete)
                    {
                        tr.Commit();
                    }
                    else
                    {
                        tr.Rollback();
                    }
                }
                return isImportComplete;
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::SaveImportedBullStorages(): " + ex);
                return false;
            }
        }

        /// <summary>
        /// Relies on GetBullStoragesCount, which returns 0 when its query fails, so a database
        /// error also reads as no storages.
        /// </summary>
        public bool IsAnyBullStorageInDatabase()
        {
            if (GetBullStoragesCount() <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Updates only the four counts of the row whose id matches and leaves bull number and name
        /// unchanged. Returns true when at least one row changed. An unknown id, such as -1 from a
        /// NULL id, or a logged exception returns false.
        /// </summary>
        public bool UpdateBullStorage(BullStorage selectedStorage)
        {
            int r = -1;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "UPDATE BullStorages SET containerFree=@containerFree, shelfFree=@shelfFree, containerPrepaid=@containerPrepaid, shelfPrepaid=@shelfPrepaid WHERE id=@id;";
                    // As in the import, non-positive counts become NULL.
                    command.Parameters.Add("@containerFree", DbType.Int32).Value = (selectedStorage.ContainerFree > 0 ? selectedStorage.ContainerFree : (object)DBNull.Value);
                    command.Parameters.Add("@shelfFree", DbType.Int32).Value = (selectedStorage.ShelfFree > 0 ? selectedStorage.ShelfFree : (object)DBNull.Value);
                    command.Parameters.Add("@containerPrepaid", DbType.Int32).Value = (selectedStorage.ContainerPrepaid > 0 ? selectedStorage.ContainerPrepaid : (object)DBNull.Value);
                    command.Parameters.Add("@shelfPrepaid", DbType.Int32).Value = (selectedStorage.ShelfPrepaid > 0 ? selectedStorage.ShelfPrepaid : (object)DBNull.Value);
                    command.Parameters.Add("@id", DbType.Int32).Value = selectedStorage.Id;
                    r = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::UpdateBullStorage(): " + ex);
            }
            if (r > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Reads every row into a BullStorage. On an exception the error is logged and the rows
        /// read so far are returned, which may be an empty list.
        /// </summary>
        public List<BullStorage> GetAllStorages()
        {
            List<BullStorage> bullsList = new List<BullStorage>();
            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM BullStorages;";
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var bullStorage = this.TransformReaderToBullStorage(reader);
                                if (bullStorage != null)
                                {
                                    bullsList.Add(bullStorage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::GetAllStorages(): " + ex);
            }
            return bullsList;
        }

        /// <summary>
        /// Counts all rows. The initial 0 is what callers get if the query throws.
        /// </summary>
        public int GetBullStoragesCount()
        {
            int count = 0;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = $"SELECT COUNT(*) FROM BullStorages";
                    count = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryBullStoragesSqlite::GetBullStoragesCount(): " + ex.Message);
            }
            return count;
        }


        /// <summary>
        /// Deletes every row with the given bull number, not just one, and returns true if any row
        /// was removed. No match, or a logged exception, returns false.
        /// </summary>
        public bool DeleteStorageWithBullNumber(string bullNumber)
        {
            int r = -1;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "Delete FROM BullStorages WHERE bullNumber=@bullNumber;";
                    command.Parameters.Add("@bullNumber", DbType.String).Value = bullNumber;
                    r = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::DeleteStorageWithBullNumber(): " + ex);
            }
            if (r > 0)
                return true;

            return false;
        }

        public void CreateNewBullStorageIfMissing()
        {
        }

        /// <summary>
        /// Inserts one storage for each row of the bull stock table, setting only number and name,
        /// so all four counts start as NULL and read back as 0. Existing rows are not deleted
        /// first. The DataTable is fetched before the try block, so an exception thrown by that
        /// call is not caught by this method's handler.
        /// </summary>
        public void CreateBullStoragesForExisitingBullStocks()
        {
            bool isImportComplete = true;

            DataTable dataTable = _bullStocksRep.GetDataTableWithBullsWithBullStocks();

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO BullStorages (bullNumber,bullName) VALUES (@bullNumber,@bullName);";
                        command.Parameters.Add("@bullNumber", DbType.String);
                        command.Parameters.Add("@bullName", DbType.String);

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // The source rows must have columns named BullNumber and BullName. A
                            // missing column throws, the catch below logs it, and the transaction
                            // is left uncommitted.
                            command.Parameters["@bullNumber"].Value = dataRow["BullNumber"];
                            command.Parameters["@bullName"].Value = dataRow["BullName"];

                            if (command.ExecuteNonQuery() <= 0)
                            {
                                isImportComplete = false;
                                break;
                            }
                        }
                    }
                    // Either commits all inserts or, after the first failed row, rolls all of them
                    // back. The method is void, so the outcome is not reported to callers.
                    if (isImportComplete)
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
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::CreateBullStoragesForExisitingBullStocks" + ex);
            }
        }

        /// <summary>
        /// Follows the same procedure as the parameterless
        /// CreateBullStoragesForExisitingBullStocks, but takes its rows from the veterinary bull
        /// stock query of the same repository.
        /// </summary>
        public void CreateBullStoragesForExisitingBullStocksVeterinary()
        {
            bool isImportComplete = true;

            DataTable dataTable = _bullStocksRep.GetDataTableWithBullsWithBullStocksVeterinary();

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO BullStorages (bullNumber,bullName) VALUES (@bullNumber,@bullName);";
                        command.Parameters.Add("@bullNumber", DbType.String);
                        command.Parameters.Add("@bullName", DbType.String);

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            command.Parameters["@bullNumber"].Value = dataRow["BullNumber"];
                            command.Parameters["@bullName"].Value = dataRow["BullName"];

                            if (command.ExecuteNonQuery() <= 0)
                            {
                                isImportComplete = false;
                                break;
                            }
                        }
                    }
                    if (isImportComplete)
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
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::CreateBullStoragesForExisitingBullStocks" + ex);
            }
        }



        /// <summary>
        /// Inserts a single storage for one bull without a transaction. The affected-row count is
        /// ignored, and exceptions, including one from a null bull, are only logged.
        /// </summary>
        public void CreateBullStoragesForExisitingBullStocks(Bull bull)
        {
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO BullStorages (bullNumber,bullName) VALUES (@bullNumber,@bullName);";
                    command.Parameters.Add("@bullNumber", DbType.String).Value = bull.Number;
                    command.Parameters.Add("@bullName", DbType.String).Value = bull.Name;

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::CreateBullStoragesForExisitingBullStocks" + ex);
            }
        }

        /// <summary>
        /// Builds a table in which every column, counts included, is a string, so a NULL count
        /// becomes an empty string rather than 0 as in TransformReaderToBullStorage. The id column
        /// at position 0 is not copied, and r1, r2 and r3 are always empty. Only SqliteException is
        /// caught; other exceptions reach the caller.
        /// </summary>
        public DataTable GetAllStoragesDT()
        {
            DataTable dt = new DataTable();
            dt = new DataTable("BullStocksComplete");
            dt.Columns.Add("bullNumber", typeof(string)).AllowDBNull = false;
            dt.Columns.Add("bullName", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("containerFree", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("shelfFree", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("containerPrepaid", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("shelfPrepaid", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("r1", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("r2", typeof(string)).AllowDBNull = true;
            dt.Columns.Add("r3", typeof(string)).AllowDBNull = true;

            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM BullStorages;";

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var table = dt.NewRow();
                            // Columns are read by position with the same order as
                            // TransformReaderToBullStorage. For example, a stored shelfFree of 5
                            // becomes the string "5", and NULL becomes an empty string.
                            table["bullNumber"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                            table["bullName"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            table["containerFree"] = reader.IsDBNull(3) ? string.Empty : reader.GetInt32(3).ToString();
                            table["shelfFree"] = reader.IsDBNull(4) ? string.Empty : reader.GetInt32(4).ToString();
                            table["containerPrepaid"] = reader.IsDBNull(5) ? string.Empty : reader.GetInt32(5).ToString();
                            table["shelfPrepaid"] = reader.IsDBNull(6) ? string.Empty : reader.GetInt32(6).ToString();

                            table["r1"] = "";
                            table["r2"] = "";
                            table["r3"] = "";

                            dt.Rows.Add(table);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryBullStoragesSqlite::GetAllStoragesDT(): " + ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// Inserts a storage for each bull in the list in one transaction, stopping and rolling
        /// back at the first insert that affects no rows. Counts start as NULL. A null list or null
        /// bull throws inside the try and is logged.
        /// </summary>
        public void CreateBullStoragesForExisitingBullStocks(List<Bull> bulls)
        {
            bool isImportComplete = true;

            try
            {
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO BullStorages (bullNumber,bullName) VALUES (@bullNumber,@bullName);";
                        command.Parameters.Add("@bullNumber", DbType.String);
                        command.Parameters.Add("@bullName", DbType.String);

                        foreach (Bull bull in bulls)
                        {
                            command.Parameters["@bullNumber"].Value = bull.Number;
                            command.Parameters["@bullName"].Value = bull.Name;

                            if (command.ExecuteNonQuery() <= 0)
                            {
                                isImportComplete = false;
                                break;
                            }
                        }
                    }
                    if (isImportComplete)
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
                _dbHelper.Logger.ErrorFormat("RepositoryBullStoragesSqlite::CreateBullStoragesForExisitingBullStocks" + ex);
            }
        }
    }
}
