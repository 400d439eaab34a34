/*
 * Reads and writes rows of the Farms table in an SQLCipher-backed SQLite database, using the
 * connection and logger from the shared SQLiteDbHelper. Each query that returns Farm objects
 * passes its rows through TransformReaderToFarm, which maps columns by position and turns stored
 * codeset ids and the technician number into objects through the codesets and users repositories.
 * Bulk writes take one of two paths: a wipe-and-reinsert, or an upsert keyed on the farm number.
 * Each runs inside one transaction on the shared connection. Errors are caught and logged, so
 * reads fall back to an empty list, null or zero, and writes return false. The farm-selection
 * queries fill the columns they skip with null or 0 placeholders, which lets the same mapper
 * handle both full and reduced rows.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using Mono.Data.Sqlcipher;
using System.Data;
using ZalnoRen.Domain.Enums;
using System.Diagnostics;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Repository for farm records. Every command runs against _dbHelper.ConnectionCipher, so all
    /// methods share that one connection and its transaction state.
    /// </summary>
    public class RepositoryFarmsSqlite : IRepositoryFarms
    {
        /// <summary>
        /// Supplies the connection for every command and the logger that records caught errors;
        /// assigned once in the constructor.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Used only by TransformReaderToFarm: each mapped row makes five codeset lookups, for
        /// payment method, membership, test bulls, status and paid-by.
        /// </summary>
        private RepositoryCodesetsSqlite _codesetsRep = new RepositoryCodesetsSqlite();
        /// <summary>
        /// Used only by TransformReaderToFarm, which makes one lookup per mapped row to resolve the
        /// regular technician from the stored personal number.
        /// </summary>
        private RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();

        public RepositoryFarmsSqlite()
        {
            // Every command in this class goes through this helper's ConnectionCipher, so the
            // repository holds no connection of its own.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Builds a Farm from the current reader row by ordinal position. The SELECT must therefore
        /// yield these 16 columns in this order: id, number, name, district, street, country code,
        /// zip, city, payment method id, technician number, membership id, test-bull id, status id,
        /// paid-by id, fixed-line phone, mobile phone. The SELECT * callers depend on the table's
        /// own column order matching this.
        /// </summary>
        private Farm TransformReaderToFarm(SqliteDataReader reader)
        {
            Farm farm = null;

            // A NULL column becomes -1 for integer ids and an empty string for text, so the mapper
            // never has to handle DBNull.
            var id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            var numberOfFarm = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            var nameOfFarm = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            var district = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
            var street = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            var countryCode = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            var zip = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            var city = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
            var paymentTypeId = reader.IsDBNull(8) ? -1 : reader.GetInt32(8);
            // This lookup runs for every row, including the -1 that stands for NULL and the 0
            // placeholders sent by the farm-selection queries; the result for those ids depends on
            // GetCodesetWithId.
            var paymentType = _codesetsRep.GetCodesetWithId(paymentTypeId);
            var regularTechnicianNumber = reader.IsDBNull(9) ? string.Empty : reader.GetString(9);
            // Also runs when the number is empty, as it is for the selection queries, which send
            // NULL in this column.
            var regularTechnician = _usersRep.GetUserWithPersonalNumber(regularTechnicianNumber);
            var isMemberOfMlpId = reader.IsDBNull(10) ? -1 : reader.GetInt32(10);
            var isMemberOfMlp = _codesetsRep.GetCodesetWithId(isMemberOfMlpId);
            var useTestBullId = reader.IsDBNull(11) ? -1 : reader.GetInt32(11);
            var useTestBullCodeset = _codesetsRep.GetCodesetWithId(useTestBullId);
            var statusId = reader.IsDBNull(12) ? -1 : reader.GetInt32(12);
            var status = _codesetsRep.GetCodesetWithId(statusId);
            var paidById = reader.IsDBNull(13) ? -1 : reader.GetInt32(13);
            var paidBy = _codesetsRep.GetCodesetWithId(paidById);
            var fixedLinePhoneNumber = reader.IsDBNull(14) ? string.Empty : reader.GetString(14);
            var mobilePhoneNumber = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);

            // Only a positive id yields a Farm. A row with a NULL id (read as -1) or a zero id
            // returns null, and the codeset and user lookups above have still been made for it.
            if (id > 0)
            {
                // The arguments follow the constructor's parameter order, not the column order:
                // street comes before district, status before payment type, and mobile before
                // fixed-line phone. Keep this pairing when editing.
                farm = new Farm(id, numberOfFarm, nameOfFarm, street, countryCode, zip, district, city, status, paymentType, regularTechnician, isMemberOfMlp, useTestBullCodeset, paidBy, mobilePhoneNumber, fixedLinePhoneNumber);
            }

            return farm;
        }


        /// <summary>
        /// Get all farms with prepaid bull stocks
        /// </summary>
        internal List<Farm> GetFarmsWithPrepaidBullStocksWithNegative()
        {
            // Collects the farms whose id appears as a farmId in BullStocks, leaving out
            // BullStocks rows with farmId 0; it runs the same query as
            // GetFarmsWithPrepaidBullStocks.
            List<Farm> Farms = new List<Farm>();
            Farm Farm = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The IN subquery ignores duplicate farmIds, so a farm with several stock rows
                    // still appears only once in the result.
                    cmd.CommandText = "SELECT * FROM Farms WHERE id in (SELECT DISTINCT(farmId) FROM BullStocks WHERE farmId<>@farmId);";

                    // Binding 0 here drops the BullStocks rows whose farmId is 0 from the
                    // subquery.
                    cmd.Parameters.Add("farmId", DbType.Int32).Value = 0;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Farm = this.TransformReaderToFarm(reader);
                            if (Farm != null)
                            {
                                Farms.Add(Farm);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches any exception and logs the whole exception text, stack trace included.
                // Farms added before the failure stay in the returned list, so a partial list is
                // possible.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmsWithPrepaidBullStocks(): " + e, null);
            }

            return Farms;
        }


        /// <summary>
        /// Replaces the whole Farms table with the given list in one transaction. It deletes every
        /// row, checks by COUNT that the table is now empty, then inserts each farm, and commits
        /// only if no insert returned a negative count. Returns true on commit and false on
        /// rollback or exception.
        /// </summary>
        public bool CreateNewFarmsInDatabase(List<Farm> listOfFarmsToImport)
        {
            int farmCount = -1;
            bool isTableEmpty = false;
            bool isNoError = true;
            SqliteTransaction transaction = null;
            try
            {
                // SQLite transactions are per connection. Because the DELETE, COUNT and INSERT
                // commands below all use this same connection, they fall inside this transaction.
                transaction = _dbHelper.ConnectionCipher.BeginTransaction();
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Farms;";
                    cmd.ExecuteScalar();
                }

                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(id) FROM Farms;";
                    // COUNT on SQLite returns a long, hence the Convert.ToInt32. After the DELETE
                    // above, the expected value is 0.
                    farmCount = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }

                // If the count is not 0, the insert loop is skipped while isNoError stays true, so
                // the method still commits and returns true with nothing inserted.
                if (farmCount == 0)
                {
                    isTableEmpty = true;
                }
                else
                {
                    isTableEmpty = false;
                }

                if (isTableEmpty)
                {
                    // With an empty list the table is left empty and the delete is committed; a
                    // null list throws, is caught below, and the method returns false.
                    foreach (Farm farm in listOfFarmsToImport)
                    {
                        using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO Farms (numberOfFarm,nameOfFarm,district,street,countryCode,zip,city,methodOfPayment,regularTechnicianNumber,isMemberOFMlp,useTestBulls,paidBy,status,fixedLinePhonenumber,mobilePhonenumber) VALUES (@numberOfFarm,@nameOfFarm,@district,@street,@countryCode,@zip,@city,@methodOfPayment,@regularTechnicianNumber,@isMemberOFMlp,@useTestBulls,@paidBy,@status,@fixedLinePhonenumber,@mobilePhonenumber);";
                            cmd.Parameters.Add("@numberOfFarm", DbType.String).Value = farm.Number;
                            cmd.Parameters.Add("@nameOfFarm", DbType.String).Value = farm.Name;
                            cmd.Parameters.Add("@district", DbType.String).Value = farm.District;
                            cmd.Parameters.Add("@street", DbType.String).Value = farm.Street;
                            cmd.Parameters.Add("@countryCode", DbType.String).Value = farm.CountryCode;
                            cmd.Parameters.Add("@zip", DbType.String).Value = farm.Zip;
                            cmd.Parameters.Add("@city", DbType.String).Value = farm.City;
                            // PaymentMethod, RegularTechnician, IsMemberOfMlp, UseTestBulls,
                            // PaidBy and Status must all be non-null. A null one throws here and
                            // sends control to the catch block, which returns false without
                            // committing.
                            cmd.Parameters.Add("@methodOfPayment", DbType.Int32).Value = farm.PaymentMethod.Id;
                            cmd.Parameters.Add("@regularTechnicianNumber", DbType.String).Value = farm.RegularTechnician.PersonalNumber;
                            cmd.Parameters.Add("@isMemberOFMlp", DbType.Int32).Value = farm.IsMemberOfMlp.Id;
                            cmd.Parameters.Add("@useTestBulls", DbType.Int32).Value = farm.UseTestBulls.Id;
                            cmd.Parameters.Add("@paidBy", DbType.Int32).Value = farm.PaidBy.Id;
                            cmd.Parameters.Add("@status", DbType.Int32).Value = farm.Status.Id;
                            cmd.Parameters.Add("@fixedLinePhonenumber", DbType.String).Value = farm.FixedLinePhonenumber;
                            cmd.Parameters.Add("@mobilePhonenumber", DbType.String).Value = farm.MobilePhonenumber;

                            // Only a negative affected-row count counts as failure, and it stops
                            // the loop and rolls back. A zero count is accepted here, whereas
                            // SaveNewFarm treats zero as failure.
                            if (cmd.ExecuteNonQuery() < 0)
                            {
                                isNoError = false;
                                break;
                            }
                        }
                    }
                }

                if (isNoError)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }

                return isNoError;
            }
            catch (Exception ex)
            {
                // The transaction is disposed without Commit, so neither the DELETE nor any insert
                // made so far is committed.
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                // Logs only the exception message, without the localized prefix the read methods
                // use.
                _dbHelper.Logger.ErrorFormat("RepositoryFarmsSqlite::CrateNewFarmsInDatabase(): " + ex.Message, null);
                return false;
            }
        }

        public List<Farm> GetAllFarms()
        {
            // Measures the elapsed time of the full-table read and prints it to the console, not
            // to the logger.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<Farm> farms = new List<Farm>();

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // SELECT * depends on the table's column order matching the ordinals that
                    // TransformReaderToFarm reads.
                    cmd.CommandText = "SELECT * FROM Farms";

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows with a null or non-positive id come back as null and are left
                            // out of the list.
                            var farm = TransformReaderToFarm(reader);
                            if (farm != null)
                            {
                                farms.Add(farm);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetAllFarms(): " + ex.Message, null);
            }

            sw.Stop();

            Console.WriteLine("GetAllFarms() -> " + sw.ElapsedMilliseconds + "ms");
            return farms;
        }

        public List<Farm> GetAllFarmsSortedByRegionForFarmSelection(string regionNumber)
        {

            // Reads the farms whose number begins with the region prefix, returning them in
            // reduced form for the selection list.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<Farm> farms = new List<Farm>();

            // Only 1- or 2-character region strings are queried; any other length, including
            // empty, returns an empty list without touching the database. A null string throws
            // here, outside the try block.
            if (regionNumber.Length == 2 || regionNumber.Length == 1)
            {
                // A trailing '*' is dropped before matching. For example, "5*" becomes "5" and
                // matches "5%", "52" matches "52%", and "5" matches "5%".
                if (regionNumber.Length == 2 && regionNumber.EndsWith("*"))
                {
                    regionNumber = regionNumber.Substring(0, 1);
                }
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                    {
                        // Only id, number, name, city and the two phone numbers are real columns.
                        // The other columns are null or 0 placeholders that keep each column at
                        // the position the mapper expects, so the returned farms carry whatever
                        // the codeset and user repositories return for id 0 and an empty number.
                        cmd.CommandText = "SELECT id, numberOfFarm, nameOfFarm, null as district, null as street, null as countryCode, null as zip, city, 0 as methodOfPayment,  null as regularTechnician, 0 as isMemeberOfMlp, 0 as useTestBulls, 0 as status,  0 as paidBy,  fixedLinePhonenumber,  mobilePhonenumber  FROM Farms WHERE numberOfFarm LIKE @regionNumber;";
                        // LIKE with a trailing % is a prefix match on numberOfFarm. SQLite's LIKE
                        // ignores case for ASCII letters.
                        cmd.Parameters.Add("regionNumber", DbType.String).Value = regionNumber + "%";

                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var farm = TransformReaderToFarm(reader);
                                if (farm != null)
                                {
                                    farms.Add(farm);
                                }
                            }

                            reader.Close();
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetAllFarmsSortedByRegion(): " + ex.Message, null);
                }
            }
            sw.Stop();

            Console.WriteLine("GetAllFarmsSortedByRegion() -> " + sw.ElapsedMilliseconds + "ms");
            return farms;
        }

        public DataTable GetAllFarmsSortedByRegionInDataTable(string regionNumber)
        {
            // Builds a lightweight table for display. It reads rows directly instead of through
            // TransformReaderToFarm, so no codeset or user lookups are made.
            DataTable farmsTable = new DataTable();

            // A DataColumn created with only a name has type string, so each value is stored as
            // text; the id -1, for example, is kept as "-1".
            farmsTable.Columns.Add(new DataColumn("id"));
            farmsTable.Columns.Add(new DataColumn("name"));
            farmsTable.Columns.Add(new DataColumn("number"));
            farmsTable.Columns.Add(new DataColumn("city"));

            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<Farm> farms = new List<Farm>();

            // Uses the same length and trailing-'*' rules as
            // GetAllFarmsSortedByRegionForFarmSelection; any other length returns the table with
            // its columns and no rows.
            if (regionNumber.Length == 2 || regionNumber.Length == 1)
            {
                if (regionNumber.Length == 2 && regionNumber.EndsWith("*"))
                {
                    regionNumber = regionNumber.Substring(0, 1);
                }
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                    {
                        // The SELECT order is name then number, which matches the ordinals read
                        // below.
                        cmd.CommandText = "SELECT id,nameOfFarm,numberOfFarm,city FROM Farms WHERE numberOfFarm LIKE @regionNumber;";
                        cmd.Parameters.Add("regionNumber", DbType.String).Value = regionNumber + "%";

                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                DataRow dataRow = farmsTable.NewRow();
                                // Unlike the mapper, this keeps rows with a NULL id and writes -1
                                // for them rather than skipping them.
                                dataRow["id"] = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                                dataRow["name"] = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                                dataRow["number"] = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                                dataRow["city"] = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                                farmsTable.Rows.Add(dataRow);
                            }

                            reader.Close();
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetAllFarmsSortedByRegion(): " + ex.Message, null);
                }
            }
            sw.Stop();

            Console.WriteLine("GetAllFarmsSortedByRegion() -> " + sw.ElapsedMilliseconds + "ms");
            return farmsTable;
        }


        /// <param name="numberOfFarm"></param>
        public Farm GetFarmWithFarmNumber(string numberOfFarm)
        {
            // Returns the farm with exactly this number, or null if none matches. If several rows
            // match, each one overwrites the last, so the last row read is returned.
            // UpdateFarmsInDatabase uses this to decide between update and insert.
            Farm farm = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Farms WHERE numberOfFarm=@numberOfFarm;";
                    cmd.Parameters.Add("numberOfFarm", DbType.String).Value = numberOfFarm;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A matching row with a non-positive id maps to null, which makes the
                            // method return null as if nothing matched.
                            farm = this.TransformReaderToFarm(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                // On a SqliteException, whatever farm has been read so far, usually null, is
                // returned.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmWithFarmNumber(): " + ex.Message, null);
            }

            return farm;
        }

        /// <summary>
        /// Get the farm info with the passed id
        /// </summary>
        /// <param name="id"></param>
        public Farm GetFarmWithId(int id)
        {
            // Returns the farm with the given id, or null when no row matches, the id is not
            // positive, or a SqliteException is caught.
            Farm farm = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Farms WHERE id=@id;";
                    cmd.Parameters.Add("id", DbType.Int32).Value = id;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            farm = this.TransformReaderToFarm(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmWithId(): " + ex.Message, null);
            }

            return farm;
        }


        /// <summary>
        /// Query data from the database with the passed region number and farm number
        /// </summary>
        /// <param name="numberOfFarm"></param>
        /// <param name="numberOfRegion"></param>
        public Farm GetFarmWithNumberAndRegion(string numberOfFarm, string numberOfRegion)
        {
            // The full stored number is the trimmed region followed by the trimmed farm number;
            // for example, region " 5" and farm "123 " give "5123". A null argument throws here,
            // before the try block.
            string entireFarmNumber = numberOfRegion.Trim() + numberOfFarm.Trim();
            Farm farm = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Farms WHERE numberOfFarm=@numberOfFarm;";
                    cmd.Parameters.Add("numberOfFarm", DbType.String).Value = entireFarmNumber;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            farm = this.TransformReaderToFarm(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmWithNumberAndRegion(): " + ex.Message, null);
            }

            return farm;
        }


        /// <summary>
        /// Save the passed farm in the database
        /// </summary>
        /// <param name="farm"></param>
        public bool SaveNewFarm(Farm farm)
        {
            // Starts at -1, so an exception leaves a non-positive value and the method returns
            // false.
            int result = -1;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "INSERT INTO Farms (numberOfFarm,nameOfFarm,district,street,countryCode,zip,city,methodOfPayment,regularTechnicianNumber,isMemberOFMlp,useTestBulls,paidBy,status,fixedLinePhonenumber,mobilePhonenumber) VALUES (@numberOfFarm,@nameOfFarm,@district,@street,@countryCode,@zip,@city,@methodOfPayment,@regularTechnicianNumber,@isMemberOFMlp,@useTestBulls,@paidBy,@status,@fixedLinePhonenumber,@mobilePhonenumber);";
                    cmd.Parameters.Add("@numberOfFarm", DbType.String).Value = farm.Number;
                    cmd.Parameters.Add("@nameOfFarm", DbType.String).Value = farm.Name;
                    cmd.Parameters.Add("@district", DbType.String).Value = farm.District;
                    cmd.Parameters.Add("@street", DbType.String).Value = farm.Street;
                    cmd.Parameters.Add("@countryCode", DbType.String).Value = farm.CountryCode;
                    cmd.Parameters.Add("@zip", DbType.String).Value = farm.Zip;
                    cmd.Parameters.Add("@city", DbType.String).Value = farm.City;
                    // The referenced codeset and technician objects must be non-null; a null one
                    // throws and is logged as a failure.
                    cmd.Parameters.Add("@methodOfPayment", DbType.Int32).Value = farm.PaymentMethod.Id;
                    cmd.Parameters.Add("@regularTechnicianNumber", DbType.String).Value = farm.RegularTechnician.PersonalNumber;
                    cmd.Parameters.Add("@isMemberOFMlp", DbType.Int32).Value = farm.IsMemberOfMlp.Id;
                    cmd.Parameters.Add("@useTestBulls", DbType.Int32).Value = farm.UseTestBulls.Id;
                    cmd.Parameters.Add("@paidBy", DbType.Int32).Value = farm.PaidBy.Id;
                    cmd.Parameters.Add("@status", DbType.Int32).Value = farm.Status.Id;
                    cmd.Parameters.Add("@fixedLinePhonenumber", DbType.String).Value = farm.FixedLinePhonenumber;
                    cmd.Parameters.Add("@mobilePhonenumber", DbType.String).Value = farm.MobilePhonenumber;
                    result = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // The exception is not included in the log entry; only the method name is logged.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::SaveNewFarm();", null);
            }

            // A save counts as successful only when at least one row was inserted.
            if (result <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <param name="listOfFarmsToImport"></param>
        public bool UpdateFarmsInDatabase(List<Farm> listOfFarmsToImport)
        {
            // Upserts each farm by farm number in a single transaction: an existing row is updated
            // and a missing one is inserted. It commits only if no statement returns a negative
            // count, and returns false after any exception.
            bool isNoError = true;
            try
            {
                // The using block disposes the transaction, so if an exception leaves Commit
                // uncalled, the changes are not committed.
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    // One command object is reused for every farm; its parameters are cleared
                    // before each statement so names from the previous statement do not linger.
                    using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        foreach (Farm farm in listOfFarmsToImport)
                        {
                            // This lookup runs its own command on the same connection inside the
                            // open transaction, so it sees rows inserted earlier in this loop. If
                            // a farm number appears twice in the list, its second occurrence
                            // updates the row the first occurrence inserted.
                            var dbFarm = GetFarmWithFarmNumber(farm.Number);

                            if (dbFarm != null)
                            {
                                cmd.Parameters.Clear();
                                // The row is matched on the stored id from dbFarm, so the number
                                // itself can be written back unchanged.
                                cmd.CommandText = "UPDATE Farms SET numberOfFarm = @numberOfFarm,nameOfFarm = @nameOfFarm,district = @district, street = @street, countryCode = @countryCode,zip = @zip, city = @city,methodOfPayment = @methodOfPayment, regularTechnicianNumber = @regularTechnicianNumber,isMemberOFMlp=@isMemberOFMlp, useTestBulls = @useTestBulls, paidBy = @paidBy, status = @status,fixedLinePhonenumber=@fixedLinePhonenumber, mobilePhonenumber=@mobilePhonenumber WHERE id=@id;";
                                cmd.Parameters.Add("@numberOfFarm", DbType.String).Value = farm.Number;
                                cmd.Parameters.Add("@nameOfFarm", DbType.String).Value = farm.Name;
                                cmd.Parameters.Add("@district", DbType.String).Value = farm.District;
                                cmd.Parameters.Add("@street", DbType.String).Value = farm.Street;
                                cmd.Parameters.Add("@countryCode", DbType.String).Value = farm.CountryCode;
                                cmd.Parameters.Add("@zip", DbType.String).Value = farm.Zip;
                                cmd.Parameters.Add("@city", DbType.String).Value = farm.City;
                                cmd.Parameters.Add("@methodOfPayment", DbType.Int32).Value = farm.PaymentMethod.Id;
                                cmd.Parameters.Add("@regularTechnicianNumber", DbType.String).Value = farm.RegularTechnician.PersonalNumber;
                                cmd.Parameters.Add("@isMemberOFMlp", DbType.Int32).Value = farm.IsMemberOfMlp.Id;
                                cmd.Parameters.Add("@useTestBulls", DbType.Int32).Value = farm.UseTestBulls.Id;
                                cmd.Parameters.Add("@paidBy", DbType.Int32).Value = farm.PaidBy.Id;
                                cmd.Parameters.Add("@status", DbType.Int32).Value = farm.Status.Id;
                                // Named parameters bind by name, so the order in which they are
                                // added does not have to follow the SQL text.
                                cmd.Parameters.Add("@id", DbType.Int32).Value = dbFarm.Id;
                                // The update writes back the phone numbers already stored in
                                // dbFarm, while the insert branch below takes them from the
                                // incoming farm.
                                cmd.Parameters.Add("@fixedLinePhonenumber", DbType.String).Value = dbFarm.FixedLinePhonenumber;
                                cmd.Parameters.Add("@mobilePhonenumber", DbType.String).Value = dbFarm.MobilePhonenumber;
                                // As in CreateNewFarmsInDatabase, only a negative count stops the
                                // loop and leads to rollback; an update that matched zero rows is
                                // not treated as an error.
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    isNoError = false;
                                    break;
                                }
                            }
                            else
                            {
                                cmd.Parameters.Clear();
                                cmd.CommandText = "INSERT INTO Farms (numberOfFarm,nameOfFarm,district,street,countryCode,zip,city,methodOfPayment,regularTechnicianNumber,isMemberOFMlp,useTestBulls,paidBy,status,fixedLinePhonenumber,mobilePhonenumber) VALUES (@numberOfFarm,@nameOfFarm,@district,@street,@countryCode,@zip,@city,@methodOfPayment,@regularTechnicianNumber,@isMemberOFMlp,@useTestBulls,@paidBy,@status,@fixedLinePhonenumber,@mobilePhonenumber);";
                                cmd.Parameters.Add("@numberOfFarm", DbType.String).Value = farm.Number;
                                cmd.Parameters.Add("@nameOfFarm", DbType.String).Value = farm.Name;
                                cmd.Parameters.Add("@district", DbType.String).Value = farm.District;
                                cmd.Parameters.Add("@street", DbType.String).Value = farm.Street;
                                cmd.Parameters.Add("@countryCode", DbType.String).Value = farm.CountryCode;
                                cmd.Parameters.Add("@zip", DbType.String).Value = farm.Zip;
                                cmd.Parameters.Add("@city", DbType.String).Value = farm.City;
                                cmd.Parameters.Add("@methodOfPayment", DbType.Int32).Value = farm.PaymentMethod.Id;
                                cmd.Parameters.Add("@regularTechnicianNumber", DbType.String).Value = farm.RegularTechnician.PersonalNumber;
                                cmd.Parameters.Add("@isMemberOFMlp", DbType.Int32).Value = farm.IsMemberOfMlp.Id;
                                cmd.Parameters.Add("@useTestBulls", DbType.Int32).Value = farm.UseTestBulls.Id;
                                cmd.Parameters.Add("@paidBy", DbType.Int32).Value = farm.PaidBy.Id;
                                cmd.Parameters.Add("@status", DbType.Int32).Value = farm.Status.Id;
                                cmd.Parameters.Add("@fixedLinePhonenumber", DbType.String).Value = farm.FixedLinePhonenumber;
                                cmd.Parameters.Add("@mobilePhonenumber", DbType.String).Value = farm.MobilePhonenumber;
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    isNoError = false;
                                    break;
                                }
                            }
                        }

                        // The commit decision is made inside the using blocks, so the transaction
                        // is still open when Commit or Rollback runs.
                        if (isNoError)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }
                return isNoError;
            }
            catch (Exception ex)
            {
                // Reached when the transaction cannot be started, when a farm has a null
                // referenced object, or when a statement throws; the method returns false and
                // nothing is committed.
                _dbHelper.Logger.ErrorFormat("RepositoryFarmsSqlite::UpdateFarmsInDatabase(): " + ex.Message, null);
                return false;
            }
        }


        /// <summary>
        /// Count all farms in the database
        /// </summary>
        public int GetFarmsCount()
        {
            // Stays 0 on error, so a failed count cannot be told apart from an empty table.
            int farmsCount = 0;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM Farms";
                    // SQLite returns COUNT as a long; Convert.ToInt32 narrows it.
                    farmsCount = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmsCount(): " + ex.Message, null);
            }

            return farmsCount;
        }


        /// <summary>
        /// Get all farms with prepaid bull stocks
        /// </summary>
        /// <param name="role"></param>
        public List<Farm> GetFarmsWithPrepaidBullStocks(UserRole role)
        {
            // Same query and filter as GetFarmsWithPrepaidBullStocksWithNegative: farms that have
            // at least one BullStocks row with a non-zero farmId.
            List<Farm> Farms = new List<Farm>();
            Farm Farm = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // The parameter bound below to 0 drops the BullStocks rows with farmId 0 from
                    // the subquery.
                    cmd.CommandText = "SELECT * FROM Farms WHERE id in (SELECT DISTINCT(farmId) FROM BullStocks WHERE farmId<>@farmId);";

                    cmd.Parameters.Add("farmId", DbType.Int32).Value = 0;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Farm = this.TransformReaderToFarm(reader);
                            if (Farm != null)
                            {
                                Farms.Add(Farm);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches any exception type and logs it with its stack trace; farms collected
                // before the failure are still returned.
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetFarmsWithPrepaidBullStocks(): " + e, null);
            }

            return Farms;
        }


        public List<Farm> GetAllFarmsForFarmSelection()
        {
            // Loads every farm in the reduced form used for selection, with no region filter. The
            // placeholder columns keep the ordinals that TransformReaderToFarm reads.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            List<Farm> farms = new List<Farm>();

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // As in the region query, only id, number, name, city and the two phones come
                    // from the table; the other fields hold null or 0 placeholders.
                    cmd.CommandText = "SELECT id,numberOfFarm,nameOfFarm, null as district, null as street, null as countryCode, null as zip, city, 0 as methodOfPayment,  null as regularTechnician, 0 as isMemeberOfMlp, 0 as useTestBulls, 0 as status,  0 as paidBy,  fixedLinePhonenumber,  mobilePhonenumber FROM Farms;";

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var farm = TransformReaderToFarm(reader);
                            if (farm != null)
                            {
                                farms.Add(farm);
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat(Helper.R.GetString(Resource.String.ExceptionIn) + "RepositoryFarmsSqlite::GetAllFarmsSortedByRegion(): " + ex.Message, null);
            }

            sw.Stop();

            // The elapsed time is printed to the console on every call, including after a caught
            // error.
            Console.WriteLine("GetAllFarmsSortedByRegion() -> " + sw.ElapsedMilliseconds + "ms");
            return farms;
        }
    }
}
