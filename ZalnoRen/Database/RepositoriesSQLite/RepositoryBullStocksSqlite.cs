/*
 * Reads and writes the BullStocks table, where each row ties a bull to a farm, a charge number and
 * an amount, and a farmId of 0 marks a stock bound to no farm. Results leave in three shapes:
 * DataTables with display columns for presenters, BullStocks objects built by
 * TransformReaderToBullStock from SELECT * rows, and integer sums or row counts. Many methods
 * branch on UserRole: for PROGRAMMART_TIERARZT the amount>0 filter is dropped, and in several
 * count methods row counts replace summed amounts. All commands run on the one connection of the
 * shared SQLiteDbHelper, and caught failures are logged and turned into false, null, an empty or
 * partial result, or 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Each public method opens its own command on the shared connection and disposes it before
    /// returning, so no reader or command survives between calls and they may be called in any
    /// order. The farm and bull repositories serve only to turn stored ids back into objects.
    /// </summary>
    public class RepositoryBullStocksSqlite : IRepositoryBullStocks
    {
        /// <summary>
        /// Set once in the constructor from the static SQLiteDbHelper.DBHelper; its
        /// ConnectionCipher is the connection every command in this class runs on, and its Logger
        /// receives the message of every catch block.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        private RepositoryCodesetsSqlite _codesetsRep = new RepositoryCodesetsSqlite();
        /// <summary>
        /// Used by TransformReaderToBullStock and GetAllBullStocksFromDatabase to load the Farm for
        /// a stored farmId, costing at most one extra lookup per row read.
        /// </summary>
        private RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        /// <summary>
        /// Used to load the Bull for a stored bullId, but only when the caller of
        /// TransformReaderToBullStock passed no bull, or while building rows in
        /// GetAllBullStocksFromDatabase.
        /// </summary>
        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();
        public RepositoryBullStocksSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }
        /// <summary>
        /// Method for retrieving information from the BullStocks database table to a data table to be used by a presenter to be displayed 
        /// as a collection of bull stocks belonging to a certain farm
        /// </summary>
        /// <param name="orderByTerm">Term used for sorting the result list (ORDER BY ...)</param>
        /// <param name="whereTerm">Term used for display only certain results (WHERE ...)</param>
        /// <param name="dataTable">Data table to be filled by the method with information</param>
        /// <param name="farm">Farm the bull stocks belong to</param>
        /// <returns>True if the retrieval sequence was properly executed,false if throwbacks happened</returns>
        public bool GetStocksForFarmDT(string orderByTerm, string whereTerm, out System.Data.DataTable dataTable, Farm farm)
        {
            // On any exception the out table is set to null and false is returned, so callers must
            // check the result before touching dataTable; a null farm ends up here too, through
            // the NullReferenceException raised by farm.Id.
            try
            {
                // All six columns accept DBNull. Text columns receive String.Empty for NULL
                // database values, while BullNummer, Preis and Anzahl keep DBNull, so an empty
                // name and a missing number are stored differently.
                dataTable = new DataTable("Bestände für Betrieb");
                dataTable.Columns.Add("BullName",typeof(string)).AllowDBNull=true;
                dataTable.Columns.Add("BullNummer", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("PB", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Preis",typeof(decimal)).AllowDBNull=true;
                dataTable.Columns.Add("Rasse",typeof(string)).AllowDBNull=true;
                dataTable.Columns.Add("Anzahl",typeof(int)).AllowDBNull=true;
                // whereTerm and orderByTerm are pasted into the SQL text verbatim. whereTerm sits
                // right after the farm condition and directly before GROUP BY with no separator,
                // so it must open with a connective such as AND and end in whitespace; orderByTerm
                // follows HAVING and must carry its own ORDER BY keyword. A null or empty term
                // adds nothing.
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The inner join to Codesets drops any bull whose evaluated value matches no
                    // codeset row. The WHERE on stock.farmId makes the left join to BullStocks act
                    // like an inner one, and HAVING sumStock NOT NULL removes bulls without stock
                    // rows. One row per bull remains, with its amounts on this farm summed: rows
                    // of 5 and 3 give Anzahl 8.
                    selectCommand.CommandText = "SELECT Bulls.nameOfBull, Bulls.numberOfBull, Codesets.codesetShortDescription AS PB, Bulls.price, Bulls.breed, SUM(stock.amount) AS sumStock FROM Bulls INNER JOIN Codesets ON Bulls.evaluated = Codesets.id LEFT JOIN BullStocks AS stock ON Bulls.id = stock.bullid AND stock.farmId <> 0 LEFT JOIN Farms AS farm ON stock.farmId = farm.id WHERE stock.farmId=@farmId " + (!string.IsNullOrEmpty(whereTerm) ? whereTerm : string.Empty) + "GROUP BY Bulls.id HAVING (sumStock NOT NUll) " + (!string.IsNullOrEmpty(orderByTerm) ? orderByTerm : string.Empty) + ";";
                    // Only the farm id is bound as a parameter; the two caller terms above are
                    // part of the command text itself.
                    selectCommand.Parameters.Add(new SqliteParameter("@farmId", farm.Id));
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        // Reader columns follow the SELECT order: 0 bull name, 1 bull number, 2
                        // PB, 3 price, 4 breed, 5 summed amount.
                        while (reader.Read())
                        {
                            // Each reader row becomes one DataRow, added to the table only after
                            // all six fields are set.
                            DataRow tableRow = dataTable.NewRow();
                            tableRow["BullName"] = reader.IsDBNull(0) ? String.Empty : reader.GetString(0);
                            // The (object) cast gives both branches of the conditional a common
                            // type; DBNull and string have none otherwise, and the expression
                            // would not compile.
                            tableRow["BullNummer"] = reader.IsDBNull(1) ? DBNull.Value :(object) reader.GetString(1);
                            // PB holds the short description of the codeset row that the bull's
                            // evaluated column points to.
                            tableRow["PB"] = reader.IsDBNull(2) ? String.Empty : reader.GetString(2);
                            tableRow["Preis"] = reader.IsDBNull(3) ? DBNull.Value :(object) reader.GetDecimal(3);
                            tableRow["Rasse"] = reader.IsDBNull(4) ? String.Empty : reader.GetString(4);
                            tableRow["Anzahl"] = reader.IsDBNull(5) ? DBNull.Value :(object) reader.GetInt32(5);
                            dataTable.Rows.Add(tableRow);
                        }
                    }
                }
                return true;//return true if processing of information has been performed properly
            }
            catch (Exception ex)
            {
                dataTable = null;
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+ "RepositoryMovementsSqlite::GetStocksForFarmDT(): "+ ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Method for retrieving information from the BullStocks database table to a data table to be used by a presenter to be displayed 
        /// as a collection of bull stocks grouped by farm
        /// </summary>
        /// <param name="dataTable">Data table to be filled by the method with information</param>
        /// <returns>True if the retrieval sequence was properly executed,false if throwbacks happened</returns>
        public bool GetStocksForFarmsDT(out System.Data.DataTable dataTable)
        {
            // Same failure contract as GetStocksForFarmDT: the out table is null and false is
            // returned on any exception.
            try
            {
                dataTable = new DataTable("Bestände nach Betrieben");
                dataTable.Columns.Add("FarmName",typeof(string)).AllowDBNull=true;
                dataTable.Columns.Add("BullName", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("BullNummer", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("PB", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Preis", typeof(decimal)).AllowDBNull = true;
                dataTable.Columns.Add("Rasse", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Anzahl", typeof(int)).AllowDBNull = true;
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // There is no WHERE, so the left joins would keep bulls without stock, but
                    // HAVING sumStock NOT NULL removes them again; the join condition stock.farmId
                    // <> 0 keeps free stocks out of the sums. Grouping by farm name, farm id and
                    // bull name gives one row per bull name per farm, so two bulls sharing a name
                    // on the same farm are merged into one row with their amounts added.
                    selectCommand.CommandText = "SELECT farm.numberOfFarm, farm.nameOfFarm, Bulls.nameOfBull, Bulls.numberOfBull, Codesets.codesetShortDescription AS PB, Bulls.price, Bulls.breed, SUM(stock.amount) AS sumStock FROM Bulls INNER JOIN Codesets ON Bulls.evaluated = Codesets.id LEFT JOIN BullStocks AS stock ON Bulls.id = stock.bullid AND stock.farmId <> 0 LEFT JOIN Farms AS farm ON stock.farmId = farm.id GROUP BY farm.nameOfFarm, stock.farmId, Bulls.nameOfBull HAVING (sumStock NOT NUll);";
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow tableRow = dataTable.NewRow();
                            // Farm number and name are appended after a fixed prefix, each NULL
                            // becoming empty: number 12 and name Hof give "Betrieb: 12 Hof", while
                            // a NULL name gives "Betrieb: 12 " with a trailing space.
                            tableRow["FarmName"] = "Betrieb: "+(reader.IsDBNull(0) ? String.Empty : reader.GetString(0))+" "+(reader.IsDBNull(1) ? String.Empty : reader.GetString(1));
                            tableRow["BullName"] = reader.IsDBNull(2) ? String.Empty : reader.GetString(2);
                            tableRow["BullNummer"] = reader.IsDBNull(3) ? DBNull.Value :(object) reader.GetDecimal(3);
                            tableRow["PB"] = reader.IsDBNull(4) ? String.Empty : reader.GetString(4);
                            tableRow["Preis"] = reader.IsDBNull(5) ? DBNull.Value : (object)reader.GetDecimal(5);
                            tableRow["Rasse"] = reader.IsDBNull(6) ? String.Empty : reader.GetString(6);
                            tableRow["Anzahl"] = reader.IsDBNull(7) ? DBNull.Value : (object)reader.GetInt32(7);
                            dataTable.Rows.Add(tableRow);
                        }
                    }
                }
                return true;//return true if processing of information has been performed properly
            }
            catch (Exception ex)
            {
                dataTable = null;
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryMovementsSqlite::GetStocksForFarmsDT(): " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Transforms a database reader into a Bull Stock
        /// </summary>
        /// <param name="reader">Database reader which reader from a database</param>
        /// <returns>A new Bull Stock</returns>
        private BullStocks TransformReaderToBullStock(SqliteDataReader reader,Bull bull)
        {
            // Reads columns by position, so it expects column 0 to be the row id, followed by
            // bullId, farmId, chargeNumber and amount; each caller passes a row from SELECT * FROM
            // BullStocks.
            BullStocks stock = null;
            // A NULL id becomes -1, which the validity check below rejects.
            int bullStockId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            //if bull isnt null, use it and do not select bull from database
            int bullId = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
            // A bull passed in by the caller is reused as is, saving a query per row; only when it
            // is null is the bull loaded by the stored bullId, and a bullId of 0 or below skips
            // that lookup and leaves the bull null.
            if(bull==null&&bullId>0)
            {
                bull = _bullsRep.GetBullWithId(bullId);
            }
            int farmId = reader.IsDBNull(2) ? -1 : reader.GetInt32(2);
            // The farm lookup runs for every row, including free stocks with farmId 0 and NULL
            // farmIds mapped to -1; whatever it returns is passed on to the stock unchecked.
            Farm farm= _farmsRep.GetFarmWithId(farmId);
            string chargeNumber = reader.IsDBNull(3) ? String.Empty : reader.GetString(3);
            // A NULL amount becomes -1, not 0.
            int amount = reader.IsDBNull(4) ? -1 : reader.GetInt32(4);
            //valid object case
            if (bullId > 0 && bullStockId > 0)
            {
                // Only a row with a positive id and a positive bullId produces an object;
                // otherwise null is returned, and a caller that adds the result to a list without
                // a check stores a null entry for that row.
                stock = new BullStocks(bullStockId, bull, farm, chargeNumber, amount);
            }
            return stock;
        }
        /// <summary>
        /// Method for creating new bull stocks in database
        /// </summary>
        /// <param name="listOfBullStocks">List of bull stocks which should be created</param>
        /// <returns>True if bull stocks could be inserted in database, false otherwise</returns>
        public bool CreateNewBullStocksInDatabase(List<BullStocks> listOfBullStocks)
        {
            // Declared outside the try so the catch can roll back; it remains null if
            // BeginTransaction itself throws, which the null check in the catch allows for.
            SqliteTransaction transaction = null;
            try
            {
                //create transaction object
                transaction = _dbHelper.ConnectionCipher.BeginTransaction();
                //delete old information
                using (SqliteCommand deleteCommand = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // The whole table is emptied before inserting, so after the commit BullStocks
                    // holds exactly the listed stocks that have a Bull; all previous rows, ids
                    // included, are gone.
                    deleteCommand.CommandText = "DELETE FROM BullStocks;";
                    deleteCommand.ExecuteNonQuery();
                }
                //create new information
                if (listOfBullStocks != null && listOfBullStocks.Count > 0)
                {
                    // A null or empty list skips the inserts but not the delete above, so
                    // committing in that case leaves the table empty.
                    using (SqliteCommand insertCommand = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The id column is not named, so the database assigns new ids; the
                        // parameters are declared once and only their values change per item,
                        // letting one command serve every insert.
                        insertCommand.CommandText = "INSERT INTO BullStocks (bullId, farmId, chargeNumber, amount) VALUES (@BullId, @FarmId, @ChargeNumber, @Amount);";
                        // Create parameters
                        insertCommand.Parameters.Add("@BullId", DbType.Int32);
                        insertCommand.Parameters.Add("@FarmId", DbType.Int32);
                        insertCommand.Parameters.Add("@ChargeNumber", DbType.String);
                        insertCommand.Parameters.Add("@Amount", DbType.Int32);
                        //loop and interpret information
                        foreach (BullStocks currentBullStock in listOfBullStocks)
                        {
                            // Items without a Bull are skipped without failing the batch.
                            if (currentBullStock.Bull != null)
                            {
                                //Assign parameters values
                                insertCommand.Parameters["@BullId"].Value = currentBullStock.Bull.Id;
                                // A stock with no Farm is stored with farmId 0, the value the
                                // free-stock queries of this class select on.
                                insertCommand.Parameters["@FarmId"].Value = currentBullStock.Farm == null ? 0 : currentBullStock.Farm.Id;
                                insertCommand.Parameters["@ChargeNumber"].Value = currentBullStock.ChargeNumber;
                                insertCommand.Parameters["@Amount"].Value = currentBullStock.Amount;
                                insertCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
                //commit all queries
                transaction.Commit();
                // The commit runs only after every insert succeeded; an exception before it,
                // including one from a null entry in the list, lands in the catch.
                return true;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    // Rolling back undoes the delete together with any inserts already run, so the
                    // previous rows stay in place.
                    transaction.Rollback();
                }
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::UpdateBullStock(): " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Method for deleting a BullStock_Exchange from database
        /// </summary>
        /// <param name="bullStockId">Id of BullStock_Exchange object to be deleted</param>
        /// <returns>true if object could be deleted, false otherwise</returns>
        public bool DeleteBullStockWithId(int bullStockId)
        {
            // -1 marks failure and survives only when the SqliteException catch runs.
            int lines = -1;
            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "Delete FROM BullStocks WHERE id=@stockId;";
                    command.Parameters.Add("stockId", DbType.Int32).Value = bullStockId;
                    //execute
                    lines = command.ExecuteNonQuery();
                }
            }
            catch (SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::DeleteBullStockWithId(): " + specificException.Message);
            }
            // ExecuteNonQuery returns the number of rows removed, so an id matching no row gives 0
            // and still returns true; only a caught SqliteException yields false, and other
            // exception types leave the method.
            if (lines >= 0)
            {
                return true;//return true if processing fo information has been performed properly
            }
            return false;
        }
        /// <summary>
        /// Method for retrieving prepaid bull stocks for a given bull and farm.
        /// </summary>
        /// <param name="bull">The bull object to retrieve the bull stock.</param>
        /// <param name="farm">The farm object to retrive the bull stock.</param>
        /// <param name="userRole">Role of the current user</param>
        /// <returns>List of bull stocks</returns>
        public List<BullStocks> GetPrepaidAnyBullStocksForCurrentBullAndFarm(Bull bull,Farm farm, UserRole userRole)
        {
            // The list is created before the try, so after a SqliteException the caller receives
            // the rows read up to that point, possibly none.
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //get prepaid bull stocks only as veterinary
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Roles other than PROGRAMMART_TIERARZT see only rows with a positive
                        // amount; PROGRAMMART_TIERARZT sees every row of this bull and farm, zero
                        // and negative amounts included.
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId AND amount > 0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId;";
                    }
                    
                    // bull and farm must not be null: the NullReferenceException from .Id is not a
                    // SqliteException and propagates out of the method.
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("@farmId", DbType.Int32).Value = farm.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The given bull is handed on so the helper skips the bull lookup; a
                            // row failing the helper's id check is added as a null entry.
                            stockList.Add(TransformReaderToBullStock(reader,bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): "+ex.Message);
            }
            // An empty list means either that nothing matched or that the query failed before the
            // first row was read.
            return stockList;
        }
        /// <summary>
        /// Method for retrieving a specific BullStock_Exchange object from database
        /// </summary>
        /// <param name="stockID">Id of the BullStock_Exchange object to be searched for</param>
        /// <returns>BullStock_Exchange or null object</returns>
        public BullStocks GetBullStockWithID(int stockID, Bull bull)
        {
            // Stays null when no row matches both stockID and bull.Id, or when the matched row
            // fails the helper's id check.
            BullStocks stock = null;
            try
            {
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND id=@stockId;";
                    selectCommand.Parameters.Add("stockId", DbType.Int32).Value = stockID;
                    // Filtering on bullId as well means a stock id that belongs to another bull
                    // returns null instead of a stock paired with the wrong bull object.
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        // If several rows matched, the last one read would be returned.
                        while (reader.Read())
                        {
                            stock = TransformReaderToBullStock(reader,bull);
                        }
                        reader.Close();
                    }
                }
            }
            catch(SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetBullStockWithID(): "+specificException.Message);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving all free bull stocks for a current bull as object list
        /// </summary>
        /// <param name="bull">Current bull to retrieve free bull stocks</param>
        /// <returns>list of bull stocks</returns>
        public List<BullStocks> GetFreeBullStocksForCurrentBull(Bull bull)
        {
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId=0 corresponds to a free bullstock fr the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    // 0 is bound to select the free stocks; no amount filter applies, so rows with
                    // zero or negative amounts come back for every caller.
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = 0;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader,bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch(SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetFreeBullStocksForCurrentBull(): "+specificException.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Method for retrieving all free bull stocks for a current bull and charge number as object list
        /// </summary>
        /// <param name="bull">Current bull to retrieve free bull stocks</param>
        /// <returns>list of bull stocks</returns>
        public List<BullStocks> GetFreeBullStocksForCurrentBull(Bull bull, string charge)
        {
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId=0 corresponds to a free bullstock fr the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId AND chargeNumber=@chargeNumber;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = 0;
                    // Narrows the free stocks of the bull to those whose chargeNumber equals
                    // charge; otherwise the same as the overload above.
                    selectCommand.Parameters.Add("chargeNumber", DbType.String).Value = charge;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader, bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetFreeBullStocksForCurrentBull(): " + specificException.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Method for retrieving all prepaid bull stocks for a current bull
        /// </summary>
        /// <param name="bull">Current bull to retrieve prepaid bull stocks</param>
        /// <returns>list of bull stocks</returns>
        public List<BullStocks> GetPrepaidAnyBullStocksForCurrentBull(Bull bull)
        {
            // Unlike the overload taking a UserRole, this returns every farm-bound row of the bull
            // regardless of amount or user role.
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId !=0 corresponds to a prepaid bullstock fr the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId<>0;";
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader,bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch(SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): "+ex.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Method for retrieving prepaid bull stocks for a current bull as object list
        /// </summary>
        /// <param name="bull">current bull to retrieve prepaid bull stocks</param>
        /// <returns>list of bull stocks</returns>
        public List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull, UserRole userRole)
        {
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //get prepaid bull stocks only as veterinarian
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Example for a bull with farm-bound rows of amounts 2, 0 and -1: other
                        // roles get one stock, the row with 2, while PROGRAMMART_TIERARZT gets all
                        // three.
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND amount > 0 AND farmId<>0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId<>0;";
                    }
                    
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader, bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): " + ex.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Returns every farm-bound row of the bull, zero and negative amounts included; the query
        /// is the same for every userRole, unlike GetPrepaidBullStocksForCurrentBull with a role.
        /// </summary>
        public List<BullStocks> GetPrepaidBullStocksForCurrentBullWithNegative(Bull bull, UserRole userRole)
        {
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId<>0;";
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader, bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): " + ex.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Method for retrieving all prepaid bull stocks for a current bull as object list
        /// </summary>
        /// <param name="bull">current bull to retrieve prepaid bull stocks</param>
        /// <returns>list of bull stocks</returns>
        public List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull,Farm farm)
        {
            // Matches the exact farm id with no amount or role filter; a farm whose Id is 0 would
            // return the free stocks, since the query itself does not exclude farmId 0.
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId!=0 corresponds to a prepaid bullstock fr the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader, bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): " + ex.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Same as the bull-and-farm overload above, narrowed to one charge number; several rows
        /// sharing bull, farm and charge are all returned.
        /// </summary>
        public List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull, Farm farm,string charge)
        {
            List<BullStocks> stockList = new List<BullStocks>();
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId!=0 corresponds to a prepaid bullstock fr the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=@farmId AND chargeNumber=@chargeNumber;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm.Id;
                    selectCommand.Parameters.Add("chargeNumber", DbType.String).Value = charge;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stockList.Add(TransformReaderToBullStock(reader, bull));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): " + ex.Message);
            }
            return stockList;
        }
        /// <summary>
        /// Method for inserting new bull stock in database
        /// </summary>
        /// <param name="stock">bull stock object which should be inserted to database</param>
        /// <returns></returns>
        public bool SaveBullStock(BullStocks stock)
        {
            // Stays -1 when the insert throws, which is the only path to false.
            int lines = -1;
            try
            {
                using (SqliteCommand insertCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    insertCommand.CommandText = "INSERT INTO BullStocks (bullId,farmId,chargeNumber,amount) VALUES (@bullId,@farmId,@chargeNumber,@amount);";
                    // A stock without a Bull throws here; the general catch logs it and the method
                    // returns false.
                    insertCommand.Parameters.Add("@bullId", DbType.Int32).Value = stock.Bull.Id;
                    // A missing Farm is stored as farmId 0, the free-stock value.
                    if (stock.Farm != null)
                    {
                        insertCommand.Parameters.Add("@farmId", DbType.Int32).Value = stock.Farm.Id;
                    }
                    else
                    {
                        insertCommand.Parameters.Add("@farmId", DbType.Int32).Value = 0;
                    }
                    insertCommand.Parameters.Add("@chargeNumber", DbType.String).Value = stock.ChargeNumber;
                    insertCommand.Parameters.Add("@amount", DbType.Int32).Value = stock.Amount;
                    //execute
                    lines = insertCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::SaveBullStock(): "+ex.Message);
            }
            // The id the database assigns to the new row is not read back, so the stock object
            // keeps whatever Id it had before.
            if (lines >= 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Method for updating current bull stock
        /// </summary>
        /// <param name="currentBullStock">Bull stock which should be updated</param>
        /// <returns>true of object could be updated</returns>
        public bool UpdateBullStock(BullStocks currentBullStock)
        {
            int lines = -1;
            try
            {
                // Only amount is written; the row's bull, farm and charge number keep their stored
                // values whatever the object holds.
                using (SqliteCommand updateCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    updateCommand.CommandText = "UPDATE BullStocks SET amount=@amount WHERE id=@stockId;";
                    updateCommand.Parameters.Add("@stockId", DbType.Int32).Value = currentBullStock.Id;
                    updateCommand.Parameters.Add("@amount", DbType.Int32).Value = currentBullStock.Amount;
                    //execute
                    lines = updateCommand.ExecuteNonQuery();
                }              
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::UpdateBullStock(): " + ex.Message);
            }
            // An Id matching no row updates nothing and still returns true, since ExecuteNonQuery
            // then gives 0.
            if (lines >= 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Method for retrieving all bulls with bull stocks as data table
        /// </summary>
        /// <returns>data table of bulls</returns>
        public DataTable GetDataTableWithBullsWithBullStocks()
        {
            // The table is built before the try, so on a SqliteException the caller gets it with
            // the rows read so far instead of null.
            DataTable bullTable = new DataTable("BullStocks");
            bullTable.Columns.Add("BullName",typeof(string)).AllowDBNull=true;
            bullTable.Columns.Add("BullNumber", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("PB", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("SumFree",typeof(string)).AllowDBNull=true;
            bullTable.Columns.Add("SumPrepaid",typeof(decimal)).AllowDBNull=true;
            try
            {
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // For each bull with a matching codeset, two correlated subqueries sum its
                    // free (farmId 0) and farm-bound (farmId > 0) amounts. SUM over no rows is
                    // NULL, and NULL <> 0 is not true, so the outer filter keeps a bull only when
                    // at least one sum exists and is non-zero. Example: free amounts 3 and -3 give
                    // sumFree 0, and with no farm-bound rows the bull is dropped. Rows with a
                    // negative farmId fall into neither sum.
                    selectCommand.CommandText = " SELECT * FROM (SELECT Bulls.nameOfBull, Bulls.numberOfBull, Codesets.codesetShortDescription, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFree, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0) AS sumPrepaid FROM Bulls INNER JOIN Codesets ON Bulls.evaluated = Codesets.id GROUP BY Bulls.id) as a WHERE a.[sumFree]<>0 or a.[sumPrepaid]<>0;";
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow newRow = bullTable.NewRow();
                            newRow["BullName"] = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                            newRow["BullNumber"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                            newRow["PB"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            newRow["SumFree"] = reader.IsDBNull(3) ? DBNull.Value : (object)reader.GetInt32(3);
                            newRow["SumPrepaid"] = reader.IsDBNull(4) ? DBNull.Value : (object)reader.GetInt32(4);
                            bullTable.Rows.Add(newRow);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetPrepaidBullStocksForCurrentBull(): "+ex.Message);
            }
            return bullTable;
        }
        /// <summary>
        /// Method for retrieving all bulls with bull stocks as data table
        /// </summary>
        /// <returns>data table of bulls</returns>
        public DataTable GetDataTableWithBullsWithBullStocksVeterinary()
        {

            // Same layout as GetDataTableWithBullsWithBullStocks, but the two sum columns hold row
            // counts instead of summed amounts.
            DataTable bullTable = new DataTable("BullStocks");
            bullTable.Columns.Add("BullName", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("BullNumber", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("PB", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("SumFree", typeof(string)).AllowDBNull = true;
            bullTable.Columns.Add("SumPrepaid", typeof(decimal)).AllowDBNull = true;
            try
            {
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // COUNT never yields NULL, so each bull gets two counts of 0 or more and is
                    // kept when either is positive. Example: free rows with amounts 4 and -4 give
                    // sumFree 2 here, so the bull is listed, while the summing version gets 0 and
                    // drops it when no farm-bound amount exists.
                    selectCommand.CommandText = " SELECT * FROM (SELECT Bulls.nameOfBull, Bulls.numberOfBull, Codesets.codesetShortDescription, (SELECT COUNT(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFree, (SELECT COUNT(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0) AS sumPrepaid FROM Bulls INNER JOIN Codesets ON Bulls.evaluated = Codesets.id GROUP BY Bulls.id) as a WHERE a.[sumFree]>0 or a.[sumPrepaid]>0;";
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow newRow = bullTable.NewRow();
                            newRow["BullName"] = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                            newRow["BullNumber"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                            newRow["PB"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            newRow["SumFree"] = reader.IsDBNull(3) ? DBNull.Value : (object)reader.GetInt32(3);
                            newRow["SumPrepaid"] = reader.IsDBNull(4) ? DBNull.Value : (object)reader.GetInt32(4);
                            bullTable.Rows.Add(newRow);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetDataTableWithBullsWithBullStocksVeterinary(): "+ex.Message);
            }
            return bullTable;
        }
        /// <summary>
        /// Method for retrieving the amount of free bull stocks
        /// </summary>
        /// <param name="bull">Current bull object for stocks count</param>
        /// <returns>amount of bull stocks or 0</returns>
        public int AmountOfFreeBullStocks(Bull bull, UserRole userRole)
        {
            // 0 is returned for no stock, for a SUM over no rows and for any exception alike, so
            // the result cannot tell a failure from an empty stock.
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    //get amount of free bull stocks only as veterinarian
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Example for a bull whose free rows hold 4, 0 and -1: other roles get the
                        // sum of positive amounts, 4, while PROGRAMMART_TIERARZT gets the row
                        // count, 3.
                        selectCommand.CommandText = "SELECT SUM(amount) as sumAmount FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId==@farmId;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId;";
                    }
                    selectCommand.Parameters.Add("bullId",DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId",DbType.Int32).Value = 0;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        // The aggregate yields exactly one row; the NULL that SUM gives over no
                        // rows becomes 0.
                        while (reader.Read()) {
                            stock = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfFreeBullStocks():" + ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving the amount of any bull stocks
        /// </summary>
        /// <param name="farm">Current farm object for stocks count</param>
        /// <returns>amount of bull stocks or 0</returns>
        public int AmountOfAnyBullStocks(Farm farm, Bull bull)
        {
            // Counts the rows of this bull on this farm, not their amounts, with no role or amount
            // filter; a null farm or bull throws into the general catch and 0 is returned.
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm.Id;
                    //execute
                    object selectResult = selectCommand.ExecuteScalar();
                    if (selectResult != null)
                    {
                        // Convert.ToInt32 accepts whichever integer type ExecuteScalar boxes the
                        // count in, where a direct cast would need that exact type.
                        stock = Convert.ToInt32(selectResult);
                    }
                }
            }
            catch(Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfAnyBullStocks():"+ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving the amount of any bull stocks
        /// </summary>
        /// <param name="bull">Current bull object for stocks count</param>
        /// <returns>amount of bull stocks or 0</returns>
        public int AmountOfAnyBullStocks(Bull bull)
        {
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts every row of the bull, free and farm-bound, whatever the amounts:
                    // rows on farms 0, 7 and 7 give 3.
                    selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    object selectResult = selectCommand.ExecuteScalar();
                    if (selectResult != null)
                    {
                        stock = Convert.ToInt32(selectResult);
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfAnyBullStocks():" + ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving the amount of prepaid bull stocks
        /// </summary>
        /// <param name="farm">Current farm object for stocks count</param>
        /// <returns>amount of bull stocks or 0</returns>
        public int AmountOfBullStocks(Farm farm, Bull bull, UserRole userRole)
        {
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    //get amount of prepaid bull stocks with positive amount only for user not veterinarian
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Mirrors AmountOfFreeBullStocks for one farm: other roles get the sum of
                        // positive amounts, PROGRAMMART_TIERARZT the number of rows; a null farm
                        // throws into the catch and yields 0.
                        selectCommand.CommandText = "SELECT SUM(amount) as sumAmount FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId==@farmId;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId;";
                    }

                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stock = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfBullStocks():" + ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving the amount of bull stocks with given charge
        /// </summary>
        /// <param name="farm">Current farm object for stocks count</param>
        /// <returns>amount of bull stocks or 0</returns>
        public int AmountOfBullStocks(Farm farm,Bull bull,string chargeNumber)
        {
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts rows of the charge, not amounts, with no role or amount filter.
                    selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId AND chargeNumber=@chargeNumber;";
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    // A null farm counts the free rows, since it maps to farmId 0.
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm!=null?farm.Id:0;
                    selectCommand.Parameters.Add("chargeNumber", DbType.String).Value = chargeNumber;
                    //execute
                    object selectResult = selectCommand.ExecuteScalar();
                    if (selectResult != null)
                    {
                        stock = Convert.ToInt32(selectResult);
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfBullStocks():" + ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving the amount of all prepaid bull stocks
        /// </summary>
        /// <param name="bull">current bull object</param>
        /// <returns>amount of prepaid bull stocks or 0</returns>
        public int AmountOfAnyPrepaidBullStocks(Bull bull, UserRole userRole)
        {
            int stock = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    //veterinarian has no positive amounts only integrity
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Covers every farm-bound row of the bull: amounts 2 and 5 on two farms
                        // give 7 for other roles, while PROGRAMMART_TIERARZT gets 2, the row
                        // count.
                        selectCommand.CommandText = "SELECT SUM(amount) as sumAmount FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId<>0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId<>0;";
                    }
                    
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stock = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfAnyPrepaidBullStocks():" + ex);
            }
            return stock;
        }
        /// <summary>
        /// Method for retrieving all bull stocks from database
        /// </summary>
        /// <returns>Data table of bull stocks or empty table</returns>
        public DataTable GetAllBullStocksFromDatabase()
        {
            //User role is veterinarian: use bull stock with only integrity attributes for veterinarian
            SettingsHelper sHelper = new SettingsHelper();
            // The role comes from the current session instead of a parameter, so the same call
            // fills the amount column differently for different users.
            UserRole role = sHelper.GetRoleForCurrentUserSession();
            DataTable dataTable = new DataTable();
            dataTable = new DataTable("BullStocksComplete");
            // Every column except amount rejects DBNull, which is why missing farm and bull
            // numbers below are written as empty strings.
            dataTable.Columns.Add("numberOfBull", typeof(string)).AllowDBNull = false;
            dataTable.Columns.Add("numberOfFarm", typeof(string)).AllowDBNull = false;
            dataTable.Columns.Add("shelf", typeof(string)).AllowDBNull = false;
            dataTable.Columns.Add("amount", typeof(int)).AllowDBNull = true;
            dataTable.Columns.Add("chargeNumber", typeof(string)).AllowDBNull = false;
            try
            {
                using (SqliteCommand selectCommand=new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The columns are named explicitly, so the indexes below are amount 0,
                    // chargeNumber 1, farmId 2, bullId 3, not the SELECT * order
                    // TransformReaderToBullStock reads.
                    selectCommand.CommandText = "SELECT amount,chargeNumber,farmId,bullId FROM BullStocks;";
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        Farm farm = null;
                        Bull bull = null;
                        while (reader.Read())
                        {
                            // Reset for each row so a farm or bull loaded for an earlier row is
                            // not written into a row whose id is 0 or below.
                            farm = null;
                            bull = null;
                            DataRow tableRow = dataTable.NewRow();
                            if (role == UserRole.PROGRAMMART_TIERARZT)
                            {
                                // PROGRAMMART_TIERARZT gets no amounts, only DBNull in each row,
                                // while other roles get the stored amount with NULL read as 0.
                                tableRow["amount"] = DBNull.Value;
                            }
                            else
                            {
                                tableRow["amount"] = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                            }
                            tableRow["chargeNumber"] = reader.IsDBNull(1) ? String.Empty : reader.GetString(1);
                            int farmId = reader.GetInt32(2);
                            // farmId 0, the free stocks, skips the lookup and leaves numberOfFarm
                            // empty.
                            if (farmId > 0)
                            {
                                farm = _farmsRep.GetFarmWithId(farmId);
                            }
                            tableRow["numberOfFarm"] = farm != null ? farm.Number : "";
                            int bullId = reader.GetInt32(3);
                            // A bullId of 0 or below skips the lookup and leaves numberOfBull
                            // empty.
                            if (bullId > 0)
                            {
                                bull = _bullsRep.GetBullWithId(bullId);
                            }
                            tableRow["numberOfBull"] = bull != null ? bull.Number : "";
                            // shelf is filled with an empty string because nothing read from
                            // BullStocks feeds it.
                            tableRow["shelf"] = "";
                            dataTable.Rows.Add(tableRow);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetAllBullStocksFromDatabase(): "+specificException.Message);
            }
            return dataTable;
        }
        /// <summary>
        /// Get a free bull stocks for the correct charge number.
        /// </summary>
        /// <param name="bull">The bull object to retrieve the free bull stocks.</param>
        /// <param name="chargeNumber">The correct charge number for the free bull stocks.</param>
        /// <returns></returns>
        public BullStocks GetFreeBullStocks(Bull bull, string chargeNumber)
        {
            // Stays null when no free row of the bull carries this charge number; with several
            // matching rows the last one read is returned.
            BullStocks bullStocks = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId==0 AND chargeNumber=@chargeNumber;";
                    // bull is used only for its Id here; the returned stock carries a bull loaded
                    // again by TransformReaderToBullStock from the row's bullId.
                    selectCommand.Parameters.Add("bullId",DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("chargeNumber",DbType.String).Value = chargeNumber;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            //call bullstocks with id bullid null because only integrity parameters are need for frontend viewspresenter
                            bullStocks = TransformReaderToBullStock(reader,null);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetFreeBullStocksForTechnicianWithBullAndCharge():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// All available free bullstocks from the database.
        /// </summary>
        /// <returns></returns>
        public List<BullStocks> GetAllFreeBullStocks(UserRole userRole)
        {
            // Only objects that pass the helper's id check are added, so unlike the per-bull list
            // methods this list holds no null entries.
            List<BullStocks> bullStocks = new List<BullStocks>();
            BullStocks singleStock = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Other roles see only free rows with a positive amount;
                        // PROGRAMMART_TIERARZT sees all free rows. Since no bull is passed in,
                        // each row costs a bull lookup and a farm lookup.
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE amount>0 AND farmId==0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE farmId==0;";
                    }
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Passing null makes each stock carry the bull of its own bullId,
                            // which is needed because the rows belong to many bulls.
                            singleStock = TransformReaderToBullStock(reader,null);
                            if (singleStock != null)
                            {
                                bullStocks.Add(singleStock);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetAllFreeBullStocksForTechnician():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get previous bought bull stocks which are bought not by the correct farm.
        /// </summary>
        /// <param name="bull">The associated bull.</param>
        /// <param name="chargeNumber">The correct charge number to search for.</param>
        /// <returns></returns>
        public BullStocks GetPrepaidBullStocks(Bull bull, string chargeNumber)
        {
            BullStocks bullStocks = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Searches all farms except farmId 0, with no amount or role filter; if the
                    // charge exists on several farms, the last row read is returned.
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND chargeNumber=@chargeNumber AND farmId<>0;";
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("@chargeNumber", DbType.String).Value = chargeNumber;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bullStocks = TransformReaderToBullStock(reader,null);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetPrepaidBullStocksForTechnician():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get the prepaid bull stock for the bull, farm and charge number
        /// </summary>
        /// <returns></returns>
        public BullStocks GetPrepaidBullStocks(Bull bull, Farm farm, string chargeNumber)
        {
            BullStocks bullStocks = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // LIMIT 1 returns a single row, and without ORDER BY SQLite leaves open which
                    // one when several match. A null farm throws into the general catch and null
                    // is returned; a farm with Id 0 would match a free stock.
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId = @bullId AND  farmId = @farmId AND chargeNumber=@chargeNumber LIMIT 1;";
                    selectCommand.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("@farmId", DbType.Int32).Value = farm.Id;
                    selectCommand.Parameters.Add("@chargeNumber", DbType.String).Value = chargeNumber;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Passing null makes the helper load the bull again from the row even
                            // though bull was supplied.
                            bullStocks = TransformReaderToBullStock(reader, null);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetPrepaidBullStocksForTechnicianWithtBullAndChargeNumberAndFarm():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get all prepaid bull stocks (farm>0)
        /// </summary>
        /// <returns></returns>
        public List<BullStocks> GetPrepaidBullStocks(UserRole userRole)
        {
            List<BullStocks> bullStocks = new List<BullStocks>();
            BullStocks singleStock = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Same role rule as GetAllFreeBullStocks, applied to rows whose farmId is not
                    // 0; rows failing the helper's id check are left out.
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE amount>0 AND farmId<>0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT * FROM BullStocks WHERE farmId<>0;";
                    }
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            singleStock = TransformReaderToBullStock(reader, null);
                            if (singleStock != null)
                            {
                                bullStocks.Add(singleStock);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetPrepaidBullStocksForTechnician():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get the first available bullstock for the bull.
        /// </summary>
        /// <param name="bull">The associated bull.</param>
        /// <returns></returns>
        public BullStocks GetAnyBullStocks(Bull bull)
        {
            BullStocks bullStocks = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Returns one row of the bull, free or farm-bound, whatever its amount, or
                    // null when the bull has none; without ORDER BY, which row is not defined.
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId LIMIT 1;";
                    selectCommand.Parameters.Add("bullId",DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bullStocks = TransformReaderToBullStock(reader,null);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetAnyBullStocksForTechnicianForBull():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get a list of all available bull stocks.
        /// </summary>
        /// <returns></returns>
        public List<BullStocks> GetAnyBullStocks(UserRole userRole)
        {
            List<BullStocks> bullStocks = new List<BullStocks>();
            BullStocks singleStock = null;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Returns every row of the table, the same for every role; rows failing the
                    // helper's id check are dropped.
                    selectCommand.CommandText = "SELECT * FROM BullStocks;";
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            singleStock = TransformReaderToBullStock(reader, null);
                            if (singleStock != null)
                            {
                                bullStocks.Add(singleStock);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::GetAnyBullStocks():" + ex);
            }
            return bullStocks;
        }
        /// <summary>
        /// Get the first available and free bull stocks for the associated bull.
        /// </summary>
        /// <param name="bull">The associated bull.</param>
        /// <returns></returns>
        public BullStocks GetAnyFreeBullStocks(Bull bull)
        {
            BullStocks bullStocks = null;
            try
            {
                using (SqliteCommand selectCommand = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    //FarmId=0 corresponds to a free bullstock for the current bull
                    selectCommand.CommandText = "SELECT * FROM BullStocks WHERE bullId=@bullId AND farmId=0;";
                    // All free rows of the bull are read and, with no LIMIT, the last one wins;
                    // amounts are not filtered, so the result may have amount 0 or less.
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bullStocks=TransformReaderToBullStock(reader,bull);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException specificException)
            {
                //catch specific sqlite exceptions
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryBullStocksSqlite::GetFreeBullStocksForCurrentBull(): "+specificException.Message);
            }
            return bullStocks;
        }
        /// <summary>
        /// Method for retrieving the amount of bull stock charges
        /// </summary>
        /// <param name="farm">Current farm object for charges count</param>
        /// <returns>amount of charges or 0</returns>
        public int AmountOfBullStocksCharges(Farm farm, Bull bull, UserRole userRole)
        {
            // Counts rows, not amounts, and returns 0 on any exception as well as when nothing
            // matches.
            int charges = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Example for rows with amounts 3, 0 and 2 on the farm: other roles get 2,
                        // PROGRAMMART_TIERARZT gets 3. A null farm throws into the catch and gives
                        // 0.
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId==@farmId;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId;";
                    }
                    
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = farm.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            charges = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfBullStocksCharges():" + ex);
            }
            return charges;
        }
        /// <summary>
        /// Method for retrieving the amount of free bull stock charges
        /// </summary>
        /// <param name="bull">Current bull object for stocks count</param>
        /// <returns>amount of stocks or 0</returns>
        public int AmountOfFreeBullStocksCharges(Bull bull, UserRole userRole)
        {
            int charges = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Same count as AmountOfBullStocksCharges with farmId fixed to 0, so only
                        // free rows are counted.
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId==@farmId;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId==@farmId;";
                    }
                    
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    selectCommand.Parameters.Add("farmId", DbType.Int32).Value = 0;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            charges = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfFreeBullStocksCharges():" + ex);
            }
            return charges;
        }
        /// <summary>
        /// Method for retrieving the amount of prepaid bull stock charges
        /// </summary>
        /// <param name="bull">Current bull object for charges count</param>
        /// <returns>amount of charges or 0</returns>
        public int AmountOfAnyPrepaidBullStocksCharges(Bull bull, UserRole userRole)
        {
            int charges = 0;
            try
            {
                using (SqliteCommand selectCommand=_dbHelper.ConnectionCipher.CreateCommand())
                {
                    if (userRole != UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Counts rows on all farms except farmId 0: with rows on farms 4 and 9 of
                        // amounts 1 and -1, other roles get 1 and PROGRAMMART_TIERARZT gets 2.
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND amount>0 AND farmId<>0;";
                    }
                    else
                    {
                        selectCommand.CommandText = "SELECT COUNT(id) FROM BullStocks WHERE bullId=@bullId AND farmId<>0;";
                    }
                    
                    selectCommand.Parameters.Add("bullId", DbType.Int32).Value = bull.Id;
                    //execute
                    using (SqliteDataReader reader=selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            charges = (reader.IsDBNull(0) ? 0 : reader.GetInt32(0));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullStocksSqlite::AmountOfAnyPrepaidBullStocksCharges():" + ex);
            }
            return charges;
        }
    }
}
