/*
 * Reads and writes bull records in an encrypted SQLite database through the shared connection of
 * SQLiteDbHelper.DBHelper, and derives per-bull stock totals from the BullStocks table. Every read
 * builds a SELECT whose first ten columns come from Bulls and whose later columns are correlated
 * sub-query sums over BullStocks, where farmId 0 counts as free stock and farmId above 0 as
 * prepaid stock for a farm. TransformReaderToBull turns each row into a Bull, resolving the
 * evaluated column through the codeset repository. Import methods run inside one transaction that
 * is committed only when no statement reports a negative count. Errors are logged and turned into
 * false, null, 0 or a possibly partial list, except that the list readers catch only
 * SqliteException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Each instance works on the helper's single connection, so commands from all methods,
    /// including the lookups made while an import transaction is open, run on that one connection.
    /// </summary>
    public class RepositoryBullsSqlite : IRepositoryBulls
    {

        /// <summary>
        /// Taken from the static SQLiteDbHelper.DBHelper in the constructor; every command is
        /// created from its ConnectionCipher and every error goes to its Logger.
        /// </summary>
        SQLiteDbHelper _dbHelper;
        Helper.SettingsHelper _settingsHelper;
        /// <summary>
        /// Used by TransformReaderToBull to turn the stored evaluated id into a Codeset; a row
        /// whose id finds no codeset is dropped rather than mapped.
        /// </summary>
        RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();

        RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        public RepositoryBullsSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
            _settingsHelper = new Helper.SettingsHelper();
        }


        /// <summary>
        /// private Method to transform Sqlite Reader Result to Bull object
        /// 
        /// </summary>
        /// <param name="reader">sqlite reader result</param>
        /// <returns></returns>
        private Bull TransformReaderToBull(SqliteDataReader reader)
        {
            // Reads by position, so each SELECT here must list Bulls.id, amountOfInseminations,
            // breed, evaluated, lastInseminationDate, nameOfBull, nameOfFather,
            // nameOfMotherFather, numberOfBull and price in exactly this order, followed by the
            // stock sums; reordering a query silently assigns values to the wrong fields.
            Bull bull = null;
            // A NULL id becomes -1, which the id > 0 check below rejects, so such a row yields
            // null.
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            int amountOfInseminations = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
            string breed = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            int evaluatedBull = reader.IsDBNull(3) ? 0 : reader.GetInt32(3);
            DateTime lastInseminationTime = reader.IsDBNull(4) ? DateTime.MinValue : reader.GetDateTime(4);
            string name = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            string father = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            string motherFather = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
            string number = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
            decimal price = reader.IsDBNull(9) ? 0m : reader.GetDecimal(9);
            // SQLite's SUM over no matching rows gives NULL, so a bull without stock rows in a
            // category gets 0 here; e.g. free rows of +5 and +3 give sumFreePositive 8 and, with
            // no negative free rows, sumFreeNegative 0.
            int sumFreePositive = reader.IsDBNull(10) ? 0 : reader.GetInt32(10);
            int sumPrepaidPositive = reader.IsDBNull(11) ? 0 : reader.GetInt32(11);
            int sumFreeNegative = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
            int sumPrepaidNegative = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);

            // Runs once per row, so mapping N bulls makes N codeset lookups; an evaluated value of
            // 0 that came from a NULL column is still looked up.
            Codeset codeset = _codesetRep.GetCodesetWithId(evaluatedBull);

            // Returns null instead of throwing when the id is not positive or the codeset is
            // unknown; the callers in this class skip or return that null.
            if (id > 0 && codeset != null)
            {
                bull = new Bull(id, name, number, codeset, breed, father, motherFather, amountOfInseminations,
                    lastInseminationTime, price);
                // The four sums are not constructor arguments and are set afterwards; the negative
                // sums stay negative, e.g. rows of -1 and -3 give -4.
                bull.SumFreePositive = sumFreePositive;
                bull.SumPrepaidPositive = sumPrepaidPositive;
                bull.SumFreeNegative = sumFreeNegative;
                bull.SumPrepaidNegative = sumPrepaidNegative;
            }
             
            return bull;
        }

        /// <summary>
        /// Overwrites every stored field of the row whose id equals bull.Id, including insemination
        /// count and date; the stock sums on the Bull are not written. Returns true for a null bull
        /// without touching the database.
        /// </summary>
        public bool UpdateBull(Bull bull)
        {
            bool success = true;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    if (bull != null)
                    {

                        cmd.Parameters.Clear();

                        cmd.CommandText = "UPDATE Bulls SET numberOfBull = @numberOfBull, nameOfBull = @nameOfBull, evaluated = @evaluated,  breed = @breed, nameOfFather = @nameOfFather, nameOfMotherFather = @nameOfMotherFather, amountOfInseminations=@amountOfInseminations,  lastInseminationDate = @lastInseminationDate, price=@price WHERE id=@bullId;";
                        cmd.Parameters.Add("@bullId", DbType.Int32).Value = bull.Id;
                        cmd.Parameters.Add("@numberOfBull", DbType.String).Value = bull.Number;
                        cmd.Parameters.Add("@nameOfBull", DbType.String).Value = bull.Name;
                        // Stores the Codeset's id, the same number TransformReaderToBull later
                        // passes to GetCodesetWithId; a null IsTestBull throws here and the method
                        // returns false.
                        cmd.Parameters.Add("@evaluated", DbType.Int32).Value = bull.IsTestBull.Id;
                        cmd.Parameters.Add("@breed", DbType.String).Value = bull.Breed;
                        cmd.Parameters.Add("@nameOfFather", DbType.String).Value = bull.Father;
                        cmd.Parameters.Add("@nameOfMotherFather", DbType.String).Value = bull.MotherFather;
                        // Bound as DbType.Date here and in UpdateBullsInDatabase, whereas
                        // SaveNewBull binds the same column as DbType.DateTime.
                        cmd.Parameters.Add("@lastInseminationDate", DbType.Date).Value = bull.InseminationDate;
                        cmd.Parameters.Add("@amountOfInseminations", DbType.Int32).Value = bull.InseminationAmount;
                        cmd.Parameters.Add("@price", DbType.Decimal).Value = bull.Price;

                        // ExecuteNonQuery returns the number of changed rows, so 1 means the bull
                        // was updated and 0 that no row has that id; only a negative value marks
                        // failure, so an unknown id still yields true.
                        int erg = cmd.ExecuteNonQuery();
                        if (erg < 0)
                        {
                            success = false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and every exception maps to false, so
                // callers cannot tell a database error from a bad argument.
                _dbHelper.Logger.ErrorFormat("RepositoryBullsSqlite:: UpdateBullInDatabase" + ex.Message);
                return false;
            }

            return success;

        }

        /// <summary>
        /// Replaces the whole bull catalogue: inside one transaction it empties Bulls and
        /// BullStocks, then inserts each bull of the list. Ids are not taken from the list but
        /// assigned by the database, and insemination count and date are not written.
        /// </summary>
        public bool CreateNewBullsInDatabase(List<Bull> listOfBullsToImport)
        {


            //delete all bulls. It makes no sense to update the bulls in the System, because no id's are stored in code
            int count = -1;
            bool addNewBulls = false;
            bool success = true;

            try
            {


                // The transaction groups both deletions and all inserts, so a rollback, or an
                // exception that disposes the transaction before Commit, leaves the old bulls and
                // stocks in place.
                using (SqliteTransaction trns = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    //Delete all bulls, because it makes no sense to update
                    using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {

                        // Stock rows are removed as well, since they refer to the ids of the bull
                        // rows deleted just above.
                        cmd.CommandText = "DELETE FROM Bulls;";
                        // A DELETE yields no result row, so ExecuteScalar gives null, which
                        // Convert.ToInt32 turns into 0; the value is not used.
                        int x = Convert.ToInt32(cmd.ExecuteScalar());

                    }


                    using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM BullStocks;";
                        int x = Convert.ToInt32(cmd.ExecuteScalar());
                        
                    }

                    using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Confirms that the deletion left the table empty before anything is
                        // inserted.
                        cmd.CommandText = "SELECT COUNT(id) FROM Bulls;";
                        count = Convert.ToInt32(cmd.ExecuteScalar());
                        cmd.Dispose();
                    }

                    // If rows remain, nothing is inserted, success stays true and the deletions
                    // are still committed below.
                    if(count == 0)
                    {
                        addNewBulls = true;
                    }
                    else
                    {
                        addNewBulls = false;
                    }


                    if (addNewBulls)
                    {

                        // A null list throws here and is logged and reported as false; an empty
                        // list commits an empty catalogue.
                        foreach (Bull bull in listOfBullsToImport)
                        {
                            using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                            {
                                //Create Bulls
                                cmd.CommandText = "INSERT INTO Bulls (numberOfBull, nameOfBull, evaluated, breed,  nameOfFather, nameOfMotherFather, price) VALUES (@numberOfBull, @nameOfBull, @evaluated, @breed,  @nameOfFather, @nameOfMotherFather,@price);";
                                cmd.Parameters.Add("@numberOfBull", DbType.String).Value = bull.Number;
                                cmd.Parameters.Add("@nameOfBull", DbType.String).Value = bull.Name;
                                // A bull without a codeset throws at this line, which aborts the
                                // whole import and returns false.
                                cmd.Parameters.Add("@evaluated", DbType.Int32).Value = bull.IsTestBull.Id;
                                cmd.Parameters.Add("@breed", DbType.String).Value = bull.Breed;
                                cmd.Parameters.Add("@nameOfFather", DbType.String).Value = bull.Father;
                                cmd.Parameters.Add("@nameOfMotherFather", DbType.String).Value = bull.MotherFather;
                                cmd.Parameters.Add("@price", DbType.Decimal).Value = bull.Price;

                                // A negative result stops the loop at the first failing bull; the
                                // rollback below then also undoes both deletions.
                                int erg = cmd.ExecuteNonQuery();
                                if (erg < 0)
                                {
                                    success = false;
                                    break;
                                }

                            }
                        }
                    }

                    if (success)
                    {
                        trns.Commit();
                    }
                    else
                    {
                        trns.Rollback();
                    }
                }

                return success;
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryBullsSqlite::CreateNewBullsInDatabase(): " + ex.Message);
                return false;
            }

        }



        /// <summary>
        /// Returns every bull whose row maps to a Bull, with stock sums taken across all farms.
        /// </summary>
        public List<Bull> GetAllBulls(Domain.Enums.UserRole role)
        {
            // Times the query and mapping and prints the elapsed milliseconds to the console on
            // every call, including after a caught exception.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The role selects the query text; any role other than PROGRAMMART_TIERARZT
                    // gets positive and negative sums split for free stock (farmId 0) and prepaid
                    // stock (farmId above 0).
                    if (role != Domain.Enums.UserRole.PROGRAMMART_TIERARZT)
                    {
                        // Each correlated sub-query runs per Bull row; e.g. for stock rows (farm
                        // 0, +10), (farm 0, -2), (farm 7, +5) the four sums are 10, 5, -2 and
                        // NULL, and the NULL is read as 0.
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount>0) AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount<0) AS sumPrepaidNegative FROM Bulls;";
                    }
                    else
                    {
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFreePositive, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0) AS sumPrepaidPositive FROM Bulls;";
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // Rows rejected by TransformReaderToBull are skipped, so the list can hold
                        // fewer bulls than the table.
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                // Only SqliteException is caught; bulls read before the error stay in the returned
                // list, while any other exception reaches the caller.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBulls(): " + ex);
            }

            sw.Stop();
            Console.WriteLine("GetAllBulls() -> " + sw.ElapsedMilliseconds + "ms");
            // Never null: an empty list stands for no bulls or an early database error.
            return bullList;
        }

        /// <summary>
        /// Same columns and role split as GetAllBulls, but returns only bulls that have at least
        /// one non-zero stock sum.
        /// </summary>
        public List<Bull> GetAllBullsWithSomeBullStocks(Domain.Enums.UserRole role)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    if (role != Domain.Enums.UserRole.PROGRAMMART_TIERARZT)
                    {
                        // SQLite lets the WHERE clause refer to the select aliases; a NULL sum
                        // fails its comparison, so a bull with no BullStocks rows is left out,
                        // while one whose only row is (farm 3, -1) stays in through
                        // sumPrepaidNegative. GROUP BY Bulls.id keeps one row per bull.
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount>0) AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount<0) AS sumPrepaidNegative FROM Bulls WHERE sumFreePositive > 0 OR sumPrepaidPositive > 0 OR sumFreeNegative < 0 OR sumPrepaidNegative < 0 GROUP BY Bulls.id;";
                    }
                    else
                    {
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFreePositive, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0) AS sumPrepaidPositive FROM Bulls WHERE sumFreePositive > 0 OR sumPrepaidPositive > 0;";
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                // The log text names this method so its errors can be told apart from GetAllBulls.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBullsWithSomeBullStocks(): " + ex);
            }

            sw.Stop();
            Console.WriteLine("GetAllBullsWithSomeBullStocks() -> " + sw.ElapsedMilliseconds + "ms");
            return bullList;
        }

        /// <summary>
        /// Returns bulls that have free stock (farmId 0) in either direction; it takes no role and
        /// the prepaid columns are the constant 0, so the returned Bulls show no prepaid stock even
        /// if it exists.
        /// </summary>
        public List<Bull> GetAllBullsWithFreeBullStocks()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // A bull with free rows +4 and -4 is still listed, because the filter checks
                    // the positive and negative sums separately rather than their total.
                    cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate,Bulls.nameOfBull,Bulls.nameOfFather,Bulls.nameOfMotherFather, Bulls.numberOfBull,Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, 0 AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, 0 AS sumPrepaidNegative FROM Bulls WHERE sumFreePositive > 0 OR sumFreeNegative < 0 GROUP BY Bulls.id;";
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBullsWithFreeBullStocks(): " + ex);
            }

            sw.Stop();
            Console.WriteLine("GetAllBullsWithFreeBullStocks() -> " + sw.ElapsedMilliseconds + "ms");
            return bullList;
        }

        /// <summary>
        /// Returns bulls with free stock (farmId 0) using a single free sum and a constant 0 for
        /// prepaid, with no split by sign and no role parameter.
        /// </summary>
        public List<Bull> GetAllBullsWithFreeBullStocksVeterinaryMode()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFreePositive, 0 AS sumPrepaidPositive FROM Bulls WHERE sumFreePositive > 0 GROUP BY Bulls.id;";
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                // The log and console text reuse the name GetAllBullsWithFreeBullStocks, so
                // entries from the two methods look alike.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBullsWithFreeBullStocks(): " + ex);
            }

            sw.Stop();
            Console.WriteLine("GetAllBullsWithFreeBullStocks() -> " + sw.ElapsedMilliseconds + "ms");
            return bullList;
        }

        /// <summary>
        /// Returns the bulls that have prepaid stock booked for one farm; the free columns are the
        /// constant 0, and the prepaid sums cover only rows with that farmId, not all farms.
        /// </summary>
        public List<Bull> GetAllBullsWithPrepaidBullStocksForFarm(int farmId, Domain.Enums.UserRole role)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    if (role != Domain.Enums.UserRole.PROGRAMMART_TIERARZT)
                    {
                        // With farmId 5 and rows (5, +10), (5, -3), (2, +8): sumPrepaidPositive is
                        // 10, sumPrepaidNegative is -3, and the row of farm 2 is ignored; a farmId
                        // of 0 would match free stock instead.
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, 0 AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId AND amount>0) AS sumPrepaidPositive, 0 AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId AND amount<0) AS sumPrepaidNegative FROM Bulls WHERE sumPrepaidPositive > 0 OR sumPrepaidNegative < 0 GROUP BY Bulls.id;";
                        // Bound in each branch because both command texts use @farmId.
                        cmd.Parameters.Add("@farmId", DbType.Int32).Value = farmId;
                    }
                    else
                    {
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, 0 AS sumFreePositive, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId) AS sumPrepaidPositive FROM Bulls WHERE sumPrepaidPositive > 0 GROUP BY Bulls.id;";
                        cmd.Parameters.Add("@farmId", DbType.Int32).Value = farmId;
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBullsWithPrepaidBullStocksForFarm(): " + ex.Message);
            }

            sw.Stop();
            Console.WriteLine("GetAllBullsWithPrepaidBullStocksForFarm() -> " + sw.ElapsedMilliseconds + "ms");
            return bullList;
        }

        /// <summary>
        /// Combines free stock with the prepaid stock of the given farm, so a bull is listed if it
        /// has either; a null farm throws a NullReferenceException at farm.Id, which is not a
        /// SqliteException and reaches the caller.
        /// </summary>
        public List<Bull> GetAllBullsWithFreeAndPrepaidForFarm(Farm farm, Domain.Enums.UserRole role)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Bull> bullList = new List<Bull>();
            Bull bull = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    if (role != Domain.Enums.UserRole.PROGRAMMART_TIERARZT)
                    {
                        // No GROUP BY is needed: there is no join, so each Bull row already yields
                        // exactly one result row.
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId AND amount>0) AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId AND amount<0) AS sumPrepaidNegative FROM Bulls WHERE sumFreePositive > 0 OR sumPrepaidPositive > 0 OR sumFreeNegative < 0 OR sumPrepaidNegative < 0;";
                    }
                    else
                    {
                        cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0) AS sumFreePositive, (SELECT SUM(id) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = @farmId) AS sumPrepaidPositive FROM Bulls WHERE sumFreePositive > 0 OR sumPrepaidPositive > 0;";
                    }
                    // Bound once after the branch, since both command texts reference @farmId.
                    cmd.Parameters.Add("@farmId", DbType.Int32).Value = farm.Id;
                    
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                            if (bull != null)
                            {
                                bullList.Add(bull);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetAllBullsWithFreeAndPrepaidForFarm(): " + ex);
            }

            sw.Stop();
            Console.WriteLine("GetAllBullsWithFreeAndPrepaidForFarm() -> " + sw.ElapsedMilliseconds + "ms");
            return bullList;
        }


       

        /// <summary>
        /// get a specific Bull from Database
        /// </summary>
        /// <param name="bullId">the id of the bull object</param>
        /// <returns>Bull object if bull exists else null</returns>
        public Bull GetBullWithId(int bullId)
        {
            Bull bull = null;

            try
            {

                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Uses the same column layout as GetAllBulls, with stock sums taken across all
                    // farms.
                    cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate,Bulls.nameOfBull,Bulls.nameOfFather,Bulls.nameOfMotherFather, Bulls.numberOfBull,Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount>0) AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount<0) AS sumPrepaidNegative FROM Bulls WHERE Bulls.Id = @bullId;";
                    cmd.Parameters.Add("@bullId", DbType.Int32).Value = bullId;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // The loop keeps the last mapped row; null is returned when no row matches
                        // or the row cannot be mapped, e.g. its evaluated id has no codeset.
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the list readers, this catches every exception and returns null, the same
                // value as not found.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetBullWithId(): " + ex.Message);
            }
            return bull;
        }

        /// <summary>
        /// get a specific Bull from Database
        /// </summary>
        /// <param name="numberOfBull">the number of the bull</param>
        /// <returns></returns>
        public Bull GetBullWithNumber(string numberOfBull)
        {
            Bull bull = null;

            try
            {

                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // If several rows share the number, the one read last is returned; a null
                    // number binds NULL, which equals nothing in SQL, so the result is null.
                    cmd.CommandText = "SELECT Bulls.id, Bulls.amountOfInseminations, Bulls.breed, Bulls.evaluated, Bulls.lastInseminationDate, Bulls.nameOfBull, Bulls.nameOfFather, Bulls.nameOfMotherFather, Bulls.numberOfBull, Bulls.price, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount>0) AS sumFreePositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount>0) AS sumPrepaidPositive, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId = 0 AND amount<0) AS sumFreeNegative, (SELECT SUM(amount) FROM BullStocks WHERE BullStocks.bullid == Bulls.id AND BullStocks.farmId > 0 AND amount<0) AS sumPrepaidNegative FROM Bulls WHERE Bulls.numberOfBull=@numberOfBull;";
                    cmd.Parameters.Add("@numberOfBull", DbType.String).Value = numberOfBull;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            bull = TransformReaderToBull(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetBullWithNumber(): " + ex.Message);
            }
            return bull;
        }

        /// <summary>
        /// save a new Bull into Database
        /// </summary>
        /// <param name="bull">Bull object to be saved</param>
        /// <returns></returns>
        public bool SaveNewBull(Bull bull)
        {
            // Stays -1 when an exception occurs, which the final check turns into false; a null
            // bull or a null IsTestBull ends up there too.
            int count = -1;



            try
            {

                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Unlike the import inserts, this also writes the insemination date and count;
                    // the new id is assigned by the database and not copied back into bull.
                    cmd.CommandText = "INSERT INTO Bulls (numberOfBull, nameOfBull, evaluated, breed,  nameOfFather, nameOfMotherFather, lastInseminationDate, amountOfInseminations,price) VALUES (@numberOfBull, @nameOfBull, @evaluated, @breed,  @nameOfFather, @nameOfMotherFather, @lastInseminationDate, @amountOfInseminations,@price);";
                    cmd.Parameters.Add("@numberOfBull", DbType.String).Value = bull.Number;
                    cmd.Parameters.Add("@nameOfBull", DbType.String).Value = bull.Name;
                    cmd.Parameters.Add("@evaluated", DbType.Int32).Value = bull.IsTestBull.Id;
                    cmd.Parameters.Add("@breed", DbType.String).Value = bull.Breed;
                    cmd.Parameters.Add("@nameOfFather", DbType.String).Value = bull.Father;
                    cmd.Parameters.Add("@nameOfMotherFather", DbType.String).Value = bull.MotherFather;
                    cmd.Parameters.Add("@lastInseminationDate", DbType.DateTime).Value = bull.InseminationDate;
                    cmd.Parameters.Add("@amountOfInseminations", DbType.Int32).Value = bull.InseminationAmount;
                    cmd.Parameters.Add("@price", DbType.Decimal).Value = bull.Price;

                    count = cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::SaveNewBull(): " + ex.Message);
            }

            // A successful insert reports 1, so any value from 0 up counts as success and only the
            // untouched -1 means failure.
            if (count >= 0)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Import a list of Bulls into Database
        /// 
        /// </summary>
        /// <param name="listOfBullsToImport">A list of Bulls</param>
        /// <returns></returns>
        public bool UpdateBullsInDatabase(List<Bull> listOfBullsToImport)
        {
            // Upserts by bull number inside one transaction: a bull whose number is found is
            // updated in place, keeping its id and stock rows, any other is inserted, and stored
            // bulls missing from the list are kept.
            bool success = true;

            try
            {


                // All lookups and writes share the helper's connection, so GetBullWithNumber sees
                // rows inserted earlier in this same transaction; a number listed twice is
                // inserted once and then updated.
                using (SqliteTransaction trns = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    // One command is reused for every bull, which is why its parameters are
                    // cleared before each statement.
                    using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {

                        foreach(Bull bull in listOfBullsToImport)
                        {

                            // A stored bull whose codeset cannot be resolved comes back null here,
                            // so it takes the insert branch and a second row with that number is
                            // written.
                            Bull bullFromDb = GetBullWithNumber(bull.Number);

                            if(bullFromDb != null)
                            {
                                cmd.Parameters.Clear();

                                cmd.CommandText = "UPDATE Bulls SET numberOfBull = @numberOfBull, nameOfBull = @nameOfBull, evaluated = @evaluated,  breed = @breed, nameOfFather = @nameOfFather, nameOfMotherFather = @nameOfMotherFather , amountOfInseminations=@amountOfInseminations,  lastInseminationDate = @lastInseminationDate, price=@price WHERE id=@bullId;";
                                // The id comes from the stored row, not from the imported bull,
                                // whose Id is not used.
                                cmd.Parameters.Add("@bullId", DbType.Int32).Value = bullFromDb.Id;
                                cmd.Parameters.Add("@numberOfBull", DbType.String).Value = bull.Number;
                                cmd.Parameters.Add("@nameOfBull", DbType.String).Value = bull.Name;
                                cmd.Parameters.Add("@evaluated", DbType.Int32).Value = bull.IsTestBull.Id;
                                cmd.Parameters.Add("@breed", DbType.String).Value = bull.Breed;
                                cmd.Parameters.Add("@nameOfFather", DbType.String).Value = bull.Father;
                                cmd.Parameters.Add("@nameOfMotherFather", DbType.String).Value = bull.MotherFather;
                                cmd.Parameters.Add("@lastInseminationDate", DbType.Date).Value = bull.InseminationDate;
                                cmd.Parameters.Add("@amountOfInseminations", DbType.Int32).Value = bull.InseminationAmount;
                                cmd.Parameters.Add("@price", DbType.Decimal).Value = bull.Price;



                                int erg = cmd.ExecuteNonQuery();
                                if (erg < 0)
                                {
                                    success = false;
                                    break;
                                }

                            }
                            else
                            {
                                // As in CreateNewBullsInDatabase, the insert leaves insemination
                                // count and date unset, while the update branch overwrites them
                                // with the imported values.
                                cmd.Parameters.Clear();
                                //Create Bulls
                                cmd.CommandText = "INSERT INTO Bulls (numberOfBull, nameOfBull, evaluated, breed,  nameOfFather, nameOfMotherFather, price) VALUES (@numberOfBull, @nameOfBull, @evaluated, @breed,  @nameOfFather, @nameOfMotherFather,@price);";
                                cmd.Parameters.Add("@numberOfBull", DbType.String).Value = bull.Number;
                                cmd.Parameters.Add("@nameOfBull", DbType.String).Value = bull.Name;
                                cmd.Parameters.Add("@evaluated", DbType.Int32).Value = bull.IsTestBull.Id;
                                cmd.Parameters.Add("@breed", DbType.String).Value = bull.Breed;
                                cmd.Parameters.Add("@nameOfFather", DbType.String).Value = bull.Father;
                                cmd.Parameters.Add("@nameOfMotherFather", DbType.String).Value = bull.MotherFather;
                                cmd.Parameters.Add("@price", DbType.Decimal).Value = bull.Price;

                                int erg = cmd.ExecuteNonQuery();
                                if (erg < 0)
                                {
                                    success = false;
                                    break;
                                }

                            }
                        }

                        // Commit or rollback runs while the command is still open; an exception
                        // before this point skips both, and the transaction is disposed
                        // uncommitted.
                        if (success)
                        {
                            trns.Commit();
                        }
                        else
                        {
                            trns.Rollback();
                        }
                    }

                }
                
                return success;
            }
            catch (Exception ex)
            {
                // Only the message is logged, and any exception, including a null list, maps to
                // false.
                _dbHelper.Logger.ErrorFormat("RepositoryBullsSqlite:: UpdateBullsInDatabase" + ex.Message);
                return false;
            }
            
        }

        /// <summary>
        /// get amount of Bulls from Database
        /// 
        /// </summary>
        /// <returns></returns>
        public int GetBullsCount()
        {
            // Returns 0 both for an empty table and after a logged error, so the result alone
            // cannot tell them apart.
            int bbullsCount = 0;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM Bulls";
                    // COUNT(*) counts every row, including rows TransformReaderToBull would
                    // reject, so it can exceed the number of bulls the list readers return.
                    bbullsCount = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryBullsSqlite::GetBullsCount(): " + ex.Message);
            }
            return bbullsCount;
        }


    }
}
