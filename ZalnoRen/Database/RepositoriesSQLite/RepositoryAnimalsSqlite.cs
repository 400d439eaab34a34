/*
 * Stores and loads Animal records in an encrypted SQLite database through the shared connection of
 * SQLiteDbHelper. Each animal's recommended bull numbers are kept in a separate Copulation table
 * keyed by animal id. Readers run SELECT * on Animals and turn each row into an Animal with
 * TransformReaderToAnimal, which resolves the farm and the country code through the farm and
 * codeset repositories; they then attach that id's Copulation rows. Writers bind every column as a
 * parameter, and the two bulk imports do all their work in one transaction, rewriting Copulation
 * rows once each animal's id is known. Public methods catch exceptions, log them through the
 * helper's logger and report failure through their return value instead of throwing.
 */
using Mono.Data.Sqlcipher;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Implements IRepositoryAnimals over SQLite. Instances keep no per-call state beyond the two
    /// helper repositories, so every call goes straight to the shared connection.
    /// </summary>
    public class RepositoryAnimalsSqlite : IRepositoryAnimals
    {
        /// <summary>
        /// Taken from the static SQLiteDbHelper.DBHelper. It supplies the ConnectionCipher
        /// connection and the Logger that every method uses.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Used only by TransformReaderToAnimal to turn the stored countryCodeId into a Codeset. If
        /// that lookup fails, the row is dropped from the results.
        /// </summary>
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        /// <summary>
        /// Resolves farms by id when rows are mapped, and by farm number in the methods that take a
        /// farmNumber argument.
        /// </summary>
        private RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();

        public RepositoryAnimalsSqlite()
        {
            // Every instance reads the same static helper, so all instances work on the same
            // connection.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        #region Common

        /// <summary>
        /// Looks up the row id for an ear number within one farm, using the connection passed in,
        /// so it can run inside a caller's transaction. When a row exists, it returns true with
        /// that id. When no row matches, ExecuteScalar gives null, animalId is set to -1 and false
        /// is returned.
        /// </summary>
        private bool GetAnimalId(SqliteConnection connection, string earNumber, int farmId, out int animalId)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT id FROM Animals WHERE earNumber = @EarNumber AND farmId = @FarmId;";
                command.Parameters.Add("@EarNumber", System.Data.DbType.String).Value = earNumber;
                command.Parameters.Add("@FarmId", System.Data.DbType.Int32).Value = farmId;

                var obj = command.ExecuteScalar();
                // Calling ToString before TryParse handles both a boxed integer and a DBNull; the
                // DBNull gives an empty string, which fails to parse and leads to -1.
                if ((obj != null) && int.TryParse(obj.ToString(), out animalId))
                {
                    return true;
                }
                else
                {
                    animalId = -1;

                    return false;
                }
            }
        }

        /// <summary>
        /// Collects every bullNr stored for the animal id, in the order the reader returns them. An
        /// animal with no Copulation rows gets an empty list, never null. Callers invoke it while
        /// their own reader on Animals is still open on the same connection.
        /// </summary>
        private List<string> GetRecommendedCopulation(SqliteConnection connection, int animalId)
        {
            var result = new List<string>();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT bullNr FROM Copulation WHERE animalId = @AnimalId;";
                command.Parameters.Add("@AnimalId", System.Data.DbType.Int32).Value = animalId;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetString(0));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces or adds the Copulation rows of one animal. With newAnimals false, the animal's
        /// existing rows are deleted first, so the stored list ends up equal to the filtered input.
        /// With true, the delete is skipped because the caller has just inserted the animal. Any
        /// exception is logged and swallowed, so a caller's transaction carries on as if this step
        /// had succeeded.
        /// </summary>
        private void InsertBullsInCopulation(SqliteConnection connection, int animalId, List<string> bullNumbers, bool newAnimals)
        {
            try
            {
                if (!newAnimals)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM Copulation WHERE animalId = @AnimalId;";
                        command.Parameters.Add("@AnimalId", System.Data.DbType.Int32).Value = animalId;

                        // DELETE produces no result row, so ExecuteScalar yields null and
                        // Convert.ToInt32 turns that into 0. The value is discarded; only the
                        // delete's side effect matters.
                        Convert.ToInt32(command.ExecuteScalar());
                    }
                }

                // A null or empty list stops here. For an existing animal (newAnimals false), this
                // leaves it with no Copulation rows after the delete above.
                if (bullNumbers == null || bullNumbers.Count == 0) return;

                // Drops null entries, trims each number and keeps one copy of each distinct value.
                // For example, [" 12345678", "12345678", null, "1234"] yields the two keys
                // "12345678" and "1234".
                var groupByValues =

                    from v in bullNumbers
                    where v != null
                    select v.Trim() into v
                    group v by v into v
                    select v.Key;

                // One command is prepared and reused for every insert. @AnimalId is fixed, and
                // only @BullNr is reassigned on each pass of the loop.
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Copulation (animalId, bullNr) VALUES(@AnimalId, @BullNr);";
                    command.Parameters.Add("@AnimalId", System.Data.DbType.Int32).Value = animalId;
                    command.Parameters.Add("@BullNr", System.Data.DbType.String);

                    // Only values of exactly eight digits are stored. In the example above,
                    // "12345678" is inserted once and "1234" is skipped silently, as are longer or
                    // non-numeric values.
                    var regex = @"^\d{8}$";

                    foreach (var bullNr in groupByValues)
                    {
                        if (bullNr != null && Regex.IsMatch(bullNr, regex))
                        {
                            command.Parameters["@BullNr"].Value = bullNr;

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::InsertBullsInCopulation(): {e.Message}");
            }
        }

        /// <summary>
        /// Maps the current row of a SELECT * FROM Animals reader by column position, so it depends
        /// on the table's column order: id, farmId, earNumber, countryCodeId, name, barnNumber, the
        /// three positional ear numbers, dateOfBirth, lastInseminationDate and the three father
        /// columns. Each call also runs one farm lookup and one codeset lookup, so reading n rows
        /// costs 2n extra queries.
        /// </summary>
        private Animal TransformReaderToAnimal(SqliteDataReader reader)
        {
            Animal animal = null;

            // A NULL id maps to -1, which the check below rejects; a NULL farmId or countryCodeId
            // maps to -1 and is passed on to the lookups.
            int animalId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            int farmId = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
            Farm farm = _farmsRep.GetFarmWithId(farmId);
            string earNumber = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            int countryCodeId = reader.IsDBNull(3) ? -1 : reader.GetInt32(3);
            Codeset countryCodeCodeset = _codesetRep.GetCodesetWithId(countryCodeId);
            string name = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            string barnNumber = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            string fivePositionsEarNumber = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            string tenPositionsEarNumber = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
            string twelvePositionsEarNumber = reader.IsDBNull(8) ? string.Empty : reader.GetString(8);
            // NULL dates become DateTime.MinValue rather than a nullable value, so callers see
            // MinValue for "no date".
            DateTime dateOfBirth = reader.IsDBNull(9) ? DateTime.MinValue : reader.GetDateTime(9);
            DateTime lastInseminationDate = reader.IsDBNull(10) ? DateTime.MinValue : reader.GetDateTime(10);
            string bicNumberOfFather = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);
            string numberOfFather = reader.IsDBNull(12) ? string.Empty : reader.GetString(12);
            string nameOfFather = reader.IsDBNull(13) ? string.Empty : reader.GetString(13);

            // Returns null for a row without a positive id, or whose farm or country code cannot
            // be resolved. Every caller in this class skips a null result, so such rows never
            // reach the application.
            if (animalId > 0 && countryCodeCodeset != null && farm != null)
            {
                animal = new Animal(animalId, farm, earNumber, countryCodeCodeset, barnNumber, name,
                    bicNumberOfFather, numberOfFather, nameOfFather, dateOfBirth, lastInseminationDate);
            }
            return animal;
        }

        #endregion

        #region Interface-implementation

        /// <summary>
        /// Deletes the Animals row with this id; Copulation rows for that id are not touched here.
        /// Returns 0 in every case, so a deleted row, a missing id and a logged exception look the
        /// same to the caller.
        /// </summary>
        public int DeleteAnimalWithId(int animalId)
        {
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM Animals WHERE id = @animalId;";
                    command.Parameters.Add("@animalId", System.Data.DbType.Int32).Value = animalId;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::DeleteAnimalWithId(): {exception.Message}");
            }
            return 0;
        }

        /// <summary>
        /// Counts all rows in Animals across every farm. On an exception the count stays 0, the
        /// same value an empty table gives.
        /// </summary>
        public int GetAnimalsCount()
        {
            int animalsCount = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM Animals";
                    // COUNT(*) always produces one row, so ExecuteScalar returns a number rather
                    // than null.
                    animalsCount = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception exception)
            {
                // The message is prefixed with a localized string from the app resources, unlike
                // the other log lines in this class.
                _dbHelper.Logger.ErrorFormat($"{R.GetString(Resource.String.ExceptionIn)}RepositoryAnimalsSqlite::GetAnimalsCount(): {exception.Message}");
            }

            return animalsCount;
        }

        /// <summary>
        /// Finds one animal by ear number within the farm that has the given farm number. The farm
        /// is resolved first through the farm repository; if it is unknown, no query runs and null
        /// is returned.
        /// </summary>
        public Animal GetAnimalWithEarNumber(string earNumber, string farmNumber)
        {
            Animal animal = null;
            var dbFarm = _farmsRep.GetFarmWithFarmNumber(farmNumber);

            if (dbFarm != null)
            {
                try
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM Animals WHERE earNumber=@earNumber AND farmId=@farmId;";
                        command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = earNumber;
                        command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = dbFarm.Id;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            // If several rows match, each is mapped in turn and the last one wins.
                            // A last row that fails mapping leaves the result null.
                            while (reader.Read())
                            {
                                animal = TransformReaderToAnimal(reader);
                                if (animal != null)
                                {
                                    // The bull list is loaded on the same connection while this
                                    // reader is still open.
                                    animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);
                                }
                            }
                            reader.Close();
                        }
                    }
                }
                catch (Exception exception)
                {
                    _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalWithEarNumber(): {exception.Message}");
                }
            }

            return animal;
        }

        /// <summary>
        /// Replaces the whole animal set inside one transaction. It empties Animals and Copulation,
        /// checks that Animals is really empty, then inserts every given animal, writes its new Id
        /// back onto the object and stores its bull numbers. It commits only if every insert
        /// returned a positive row id; otherwise it rolls back so the previous data stays. Returns
        /// false after a rollback or any exception.
        /// </summary>
        public bool CreateNewAnimalsInDatabase(List<Animal> listOfAnimalsToImport)
        {
            int dbRows = -1;

            bool isDataBaseEmpty = false;
            bool success = true;

            try
            {

                // The commands below are created from the same connection rather than from the
                // transaction object. A SQLite transaction covers the whole connection, so they
                // run inside it.
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Both tables are emptied before the import, so after the commit no animal
                        // that is missing from the list remains.
                        command.CommandText = "DELETE FROM Animals;";

                        Convert.ToInt32(command.ExecuteScalar());
                    }

                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM Copulation;";

                        command.ExecuteScalar();
                    }

                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Re-counting after the delete guards the insert loop. If any row
                        // survived, nothing is inserted, yet success stays true, so the deletes
                        // are still committed.
                        command.CommandText = "SELECT COUNT(id) FROM Animals;";
                        dbRows = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                    }

                    if (dbRows == 0)
                    {
                        isDataBaseEmpty = true;
                    }
                    else
                    {
                        isDataBaseEmpty = false;
                    }

                    if (isDataBaseEmpty)
                    {
                        // A null list throws here and goes to the catch block, which returns false
                        // without committing.
                        foreach (var animal in listOfAnimalsToImport)
                        {
                            using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                            {
                                command.Parameters.Clear();
                                // The trailing SELECT last_insert_rowid() makes ExecuteScalar
                                // return the new row's id rather than a row count.
                                command.CommandText = "INSERT INTO Animals (farmId, earNumber, countryCodeId, nameOfAnimal,  barnNumber, fivePositionsEarNumber, tenPositionsEarNumber,twelvePositionsEarNumber, dateOfBirth, lastInseminationDate,bicOfFather,numberOfFather,nameOfFather) VALUES (@farmId, @earNumber, @countryCodeId, @nameOfAnimal,  @barnNumber, @fivePositionsEarNumber, @tenPositionsEarNumber,@twelvePositionsEarNumber, @dateOfBirth, @lastInseminationDate,@bicOfFather,@numberOfFather,@nameOfFather);  SELECT last_insert_rowid();";
                                // animal.Farm and animal.CountryCode must be non-null. A null
                                // throws, skips the commit and makes the method return false.
                                command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;
                                command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                                command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode.Id;
                                command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                                command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                                command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                                command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                                command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                                command.Parameters.Add("@dateOfBirth", System.Data.DbType.DateTime).Value = animal.DateOfBirth;
                                command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                                command.Parameters.Add("@bicOfFather", System.Data.DbType.String).Value = animal.BicNumberOfFather;
                                command.Parameters.Add("@numberOfFather", System.Data.DbType.String).Value = animal.NumberOfFather;
                                command.Parameters.Add("@nameOfFather", System.Data.DbType.String).Value = animal.NameOfFather;

                                var obj = command.ExecuteScalar();
                                var animalId = Convert.ToInt64(obj);
                                // A row id of 0 or less stops the loop with success false. The
                                // branch after the loop then rolls back every row inserted so far,
                                // not just this one.
                                if (animalId > 0)
                                {
                                    // Everything is fine, so continue
                                    animal.Id = (int)animalId;

                                    // Passes true because Copulation was emptied at the start, so
                                    // no per-animal delete is needed. An error inside is only
                                    // logged and does not stop the import.
                                    InsertBullsInCopulation(_dbHelper.ConnectionCipher, animal.Id, animal.RecommendedCopulation, true);
                                }
                                else
                                {
                                    // Something went wrong, so the transaction must be rolled back.
                                    success = false;
                                    break;
                                }
                            }
                        }
                    }

                    // success is false only when an insert produced no positive id. It is also
                    // true when the loop was skipped because the table was not empty.
                    if (success)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                // Reached after either Commit or Rollback. Exceptions bypass it and fall through
                // to the final return false.
                return success;
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::CreateNewAnimalsInDatabase(): {exception.Message}");
            }
            return false;
        }

        /// <summary>
        /// Empties the Animals table in a transaction and commits only when a re-count finds zero
        /// rows; Copulation rows are left in place. Returns true after a commit, and false after a
        /// rollback or a logged exception.
        /// </summary>
        public bool DeleteAllAnimals()
        {
            bool success = false;
            int dbRows = -1;
            try
            {
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM Animals;";

                        Convert.ToInt32(command.ExecuteScalar());
                    }

                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "SELECT COUNT(id) FROM Animals;";
                        dbRows = Convert.ToInt32(command.ExecuteScalar());
                    }

                    if (dbRows == 0)
                    {
                        transaction.Commit();
                        success = true;
                    }
                    else
                    {
                        transaction.Rollback();
                        success = false;
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::DeleteAllAnimals(): {exception.Message}");
            }
            return success;
        }

        /// <summary>
        /// Loads every animal of every farm together with its bull list. Rows that fail mapping are
        /// left out, and an exception returns whatever was collected up to that point.
        /// </summary>
        public List<Animal> GetAllAnimals()
        {
            var stopwatch = new Stopwatch();

            stopwatch.Start();

            var listOfAnimals = new List<Animal>();

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Animals;";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Animal animal = TransformReaderToAnimal(reader);
                            if (animal != null)
                            {
                                // Together with the two lookups in TransformReaderToAnimal, this
                                // adds three extra queries for each row read.
                                animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);

                                listOfAnimals.Add(animal);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAllAnimals(): {exception.Message}");
            }

            stopwatch.Stop();

            // The elapsed time is written to the console, not to the helper's logger.
            Console.WriteLine($"GetAllAnimals() -> {stopwatch.ElapsedMilliseconds}ms");

            return listOfAnimals;
        }

        /// <summary>
        /// Works like GetAllAnimals but keeps only rows whose farmId equals farm.Id. A null farm
        /// throws inside the try block, is logged, and yields an empty list.
        /// </summary>
        public List<Animal> GetAnimalsForCurrentFarm(Farm farm)
        {
            var stopwatch = new Stopwatch();

            stopwatch.Start();

            var listOfAnimals = new List<Animal>();

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Animals WHERE farmId=@farmId;";
                    command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = farm.Id;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Animal animal = TransformReaderToAnimal(reader);
                            if (animal != null)
                            {
                                animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);

                                listOfAnimals.Add(animal);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalsForCurrentFarm(): {exception.Message}");
            }

            stopwatch.Stop();

            Console.WriteLine($"GetAnimalsForCurrentFarm() -> {stopwatch.ElapsedMilliseconds}ms");

            return listOfAnimals;
        }

        /// <summary>
        /// Returns the animal with this id plus its bull list. Returns null when no row exists,
        /// when mapping fails, or after a logged exception.
        /// </summary>
        public Animal GetAnimalWithId(int animalId)
        {
            Animal animal = null;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Animals WHERE id=@animalId;";
                    command.Parameters.Add("@animalId", System.Data.DbType.Int32).Value = animalId;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            animal = TransformReaderToAnimal(reader);
                            if (animal != null)
                            {
                                animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalWithId(): {exception.Message}");
            }

            return animal;
        }

        /// <summary>
        /// Inserts one animal with all thirteen data columns and lets SQLite assign the id;
        /// animal.Id is not updated and no Copulation rows are written. Returns true once
        /// ExecuteNonQuery has run, because dbRows then holds a count of 0 or more. Returns false
        /// only when an exception left it at -1, which includes a null Farm or CountryCode.
        /// </summary>
        public bool SaveNewAnimal(Animal animal)
        {
            int dbRows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Animals (farmId, earNumber, countryCodeId, nameOfAnimal,  barnNumber, fivePositionsEarNumber, tenPositionsEarNumber,twelvePositionsEarNumber, dateOfBirth, lastInseminationDate,bicOfFather,numberOfFather,nameOfFather) VALUES (@farmId, @earNumber, @countryCodeId, @nameOfAnimal,  @barnNumber, @fivePositionsEarNumber, @tenPositionsEarNumber,@twelvePositionsEarNumber, @dateOfBirth, @lastInseminationDate,@bicOfFather,@numberOfFather,@nameOfFather);";
                    command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                    command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode.Id;
                    command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                    command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                    command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                    command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                    command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                    command.Parameters.Add("@dateOfBirth", System.Data.DbType.DateTime).Value = animal.DateOfBirth;
                    command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                    command.Parameters.Add("@bicOfFather", System.Data.DbType.String).Value = animal.BicNumberOfFather;
                    command.Parameters.Add("@numberOfFather", System.Data.DbType.String).Value = animal.NumberOfFather;
                    command.Parameters.Add("@nameOfFather", System.Data.DbType.String).Value = animal.NameOfFather;
                    dbRows = command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::SaveNewAnimal(): {exception.Message}");
            }

            if (dbRows >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites every data column of the row whose id equals animal.Id, including its farmId;
        /// Copulation rows are unchanged. Returns the number of rows changed: 1 for a match, 0 when
        /// no row has that id, and -1 after a logged exception.
        /// </summary>
        public int UpdateAnimal(Animal animal)
        {
            int dbRows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "UPDATE Animals SET farmId = @farmId, earNumber = @earNumber, countryCodeId = @countryCodeId, nameOfAnimal = @nameOfAnimal,  barnNumber = @barnNumber, fivePositionsEarNumber = @fivePositionsEarNumber, tenPositionsEarNumber = @tenPositionsEarNumber,twelvePositionsEarNumber = @twelvePositionsEarNumber, dateOfBirth = @dateOfBirth, lastInseminationDate = @lastInseminationDate,bicOfFather = @bicOfFather,numberOfFather = @numberOfFather,nameOfFather = @nameOfFather WHERE id=@animalId;";
                    command.Parameters.Add("@animalId", System.Data.DbType.Int32).Value = animal.Id;
                    command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                    command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode.Id;
                    command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                    command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                    command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                    command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                    command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                    command.Parameters.Add("@dateOfBirth", System.Data.DbType.DateTime).Value = animal.DateOfBirth;
                    command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                    command.Parameters.Add("@bicOfFather", System.Data.DbType.String).Value = animal.BicNumberOfFather;
                    command.Parameters.Add("@numberOfFather", System.Data.DbType.String).Value = animal.NumberOfFather;
                    command.Parameters.Add("@nameOfFather", System.Data.DbType.String).Value = animal.NameOfFather;
                    dbRows = command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::UpdateAnimal(): {exception.Message}");
            }

            return dbRows;
        }

        /// <summary>
        /// Sets only lastInseminationDate for the animal with this ear number in the farm with this
        /// farm number. Returns true when at least one row changed; an unknown farm, an unmatched
        /// ear number and an exception all give false.
        /// </summary>
        public bool UpdateAnimalInsemination(string earNumber, string farmNumber, DateTime dateOfInsemination)
        {
            //find the farm
            var dbFarm = _farmsRep.GetFarmWithFarmNumber(farmNumber);
            // Stays -1 when the farm is unknown, so the check at the end returns false without
            // running a query.
            int dbRows = -1;
            if (dbFarm != null)
            {
                try
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "UPDATE Animals SET lastInseminationDate = @lastInseminationDate WHERE earNumber = @earNumber AND farmId = @farmId;";
                        command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = earNumber;
                        command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = dbFarm.Id;
                        command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = dateOfInsemination;
                        dbRows = command.ExecuteNonQuery();
                    }
                }
                catch (Exception exception)
                {
                    _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::UpdateAnimalInsemination(): {exception.Message}");
                }
            }
            if (dbRows > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges imported animals into the existing data in one transaction. For each animal it
        /// updates the row matching ear number and farm, or inserts a new one; it then reads back
        /// the row id and replaces that animal's Copulation rows. Unlike CreateNewAnimalsInDatabase
        /// nothing is deleted, so animals missing from the list stay. It commits if no statement
        /// reported a negative count and otherwise rolls back; it returns false on rollback or
        /// exception.
        /// </summary>
        public bool UpdateAnimalsInDatabase(List<Animal> listOfAnimalsToImport)
        {
            bool success = true;
            try
            {
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    // One command object is reused for every statement, so its parameters are
                    // cleared before each new text is set.
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {

                        foreach (var animal in listOfAnimalsToImport)
                        {
                            int animalId = -1;
                            // Existence is checked by farm number through a subquery, while the
                            // writes below match by animal.Farm.Id. Both refer to the same farm
                            // only if the Farm object's Id and Number belong to the same Farms
                            // row. This call also maps the row and loads its bull list on the same
                            // connection.
                            var existingAnimal = GetAnimalWithEarnumberAndFarmnumber(animal.EarNumber, animal.Farm.Number);
                            if (existingAnimal != null)
                            {
                                // Animal exists, so let's update
                                command.Parameters.Clear();
                                // The update leaves farmId and earNumber unchanged, since those
                                // two columns select the row.
                                command.CommandText = "UPDATE Animals SET countryCodeId = @countryCodeId, nameOfAnimal = @nameOfAnimal,  barnNumber = @barnNumber, fivePositionsEarNumber = @fivePositionsEarNumber, tenPositionsEarNumber = @tenPositionsEarNumber,twelvePositionsEarNumber = @twelvePositionsEarNumber, dateOfBirth = @dateOfBirth, lastInseminationDate = @lastInseminationDate,bicOfFather = @bicOfFather,numberOfFather = @numberOfFather,nameOfFather = @nameOfFather WHERE earNumber=@earNumber AND farmId=@farmId;";
                                command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;
                                command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                                command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode.Id;
                                command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                                command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                                command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                                command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                                command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                                command.Parameters.Add("@dateOfBirth", System.Data.DbType.DateTime).Value = animal.DateOfBirth;
                                command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                                command.Parameters.Add("@bicOfFather", System.Data.DbType.String).Value = animal.BicNumberOfFather;
                                command.Parameters.Add("@numberOfFather", System.Data.DbType.String).Value = animal.NumberOfFather;
                                command.Parameters.Add("@nameOfFather", System.Data.DbType.String).Value = animal.NameOfFather;
                                // ExecuteNonQuery returns the affected row count, so this check
                                // fires only on a negative value. An update that matches no rows
                                // returns 0 and counts as success.
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    success = false;
                                    break;
                                }
                            }
                            else
                            {
                                // We don't have this animal yet, so insert a new one
                                command.Parameters.Clear();
                                command.CommandText = "INSERT INTO Animals (farmId, earNumber, countryCodeId, nameOfAnimal,  barnNumber, fivePositionsEarNumber, tenPositionsEarNumber,twelvePositionsEarNumber, dateOfBirth, lastInseminationDate,bicOfFather,numberOfFather,nameOfFather) VALUES (@farmId, @earNumber, @countryCodeId, @nameOfAnimal,  @barnNumber, @fivePositionsEarNumber, @tenPositionsEarNumber,@twelvePositionsEarNumber, @dateOfBirth, @lastInseminationDate,@bicOfFather,@numberOfFather,@nameOfFather);";
                                command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;
                                command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                                command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode.Id;
                                command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                                command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                                command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                                command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                                command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                                command.Parameters.Add("@dateOfBirth", System.Data.DbType.DateTime).Value = animal.DateOfBirth;
                                command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                                command.Parameters.Add("@bicOfFather", System.Data.DbType.String).Value = animal.BicNumberOfFather;
                                command.Parameters.Add("@numberOfFather", System.Data.DbType.String).Value = animal.NumberOfFather;
                                command.Parameters.Add("@nameOfFather", System.Data.DbType.String).Value = animal.NameOfFather;

                                if (command.ExecuteNonQuery() < 0)
                                {
                                    success = false;
                                    break;
                                }
                            }

                            // The id is read back in both branches because neither the update nor
                            // the insert returns it. When a row is found, the id is written onto
                            // the animal and its bull list is replaced, passing false so the old
                            // rows are deleted first.
                            if (GetAnimalId(_dbHelper.ConnectionCipher, animal.EarNumber, animal.Farm.Id, out animalId))
                            {
                                animal.Id = animalId;

                                InsertBullsInCopulation(_dbHelper.ConnectionCipher, animal.Id, animal.RecommendedCopulation, false);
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
                return success;
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::UpdateAnimalsInDatabase(): {exception.Message}");
            }
            return false;
        }

        /// <summary>
        /// Finds one animal by ear number in the farm whose numberOfFarm equals farmNumber,
        /// resolving the farm in SQL rather than through the farm repository. Returns null when
        /// nothing matches; with several matching rows, the last mapped one is returned.
        /// </summary>
        public Animal GetAnimalWithEarnumberAndFarmnumber(string earNumber, string farmNumber)
        {
            Animal animal = null;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // If several farms share the number, SQLite's scalar subquery uses only the
                    // first row it produces, so only that farm's animals are searched.
                    command.CommandText = "SELECT * FROM Animals WHERE earNumber=@earNumber AND farmId==(SELECT id from Farms WHERE numberOfFarm==@numberOfFarm);";
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = earNumber;
                    command.Parameters.Add("@numberOfFarm", System.Data.DbType.String).Value = farmNumber;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            animal = TransformReaderToAnimal(reader);
                            if (animal != null)
                            {
                                animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalWithEarnumberAndFarmnumber(): {exception.Message}");
            }

            return animal;
        }


        /// <summary>
        /// Returns every animal with this ear number across all farms, each with its bull list. An
        /// empty list means either no match or a logged exception.
        /// </summary>
        public List<Animal> GetAnimalWithEarnumber(string earNumber)
        {
            var stopwatch = new Stopwatch();

            stopwatch.Start();

            var listOfAnimals = new List<Animal>();

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Animals WHERE earNumber=@earNumber;";
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = earNumber;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Animal animal = TransformReaderToAnimal(reader);
                            if (animal != null)
                            {
                                animal.RecommendedCopulation = GetRecommendedCopulation(_dbHelper.ConnectionCipher, animal.Id);

                                listOfAnimals.Add(animal);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalWithEarnumber(): {exception.Message}");
            }

            stopwatch.Stop();

            Console.WriteLine($"GetAnimalsForCurrentFarm() -> {stopwatch.ElapsedMilliseconds}ms");

            return listOfAnimals;
        }

        /// <summary>
        /// Inserts a minimal animal record for the given farm. It writes only the ear number, name,
        /// barn number, the three positional ear numbers, last insemination date and country code;
        /// birth date and father columns are not written. The farm id comes from the farm argument,
        /// not from animal.Farm. Nothing is inserted when an animal with this ear number already
        /// exists in that farm.
        /// </summary>
        public bool SaveNewAnimalsFormInsemination(Animal animal, Farm farm)
        {
            int dbRows = -1;
            try
            {
                var updateCommandString = "INSERT INTO Animals (farmId, earNumber, nameOfAnimal,  barnNumber, fivePositionsEarNumber, tenPositionsEarNumber,twelvePositionsEarNumber, lastInseminationDate,countryCodeId) VALUES (@farmId, @earNumber, @nameOfAnimal,  @barnNumber, @fivePositionsEarNumber, @tenPositionsEarNumber,@twelvePositionsEarNumber, @lastInseminationDate,@countryCodeId);";
                var dbAnimal = GetAnimalWithEarnumberAndFarmnumber(animal.EarNumber, farm.Number);
                if (dbAnimal == null)
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.Parameters.Clear();
                        command.CommandText = updateCommandString;
                        command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = farm.Id;
                        // A missing country code is stored as 0. Such a row comes back through the
                        // readers only if a codeset with id 0 exists, because
                        // TransformReaderToAnimal drops rows whose codeset is not found.
                        command.Parameters.Add("@countryCodeId", System.Data.DbType.Int32).Value = animal.CountryCode != null ? animal.CountryCode.Id : 0;
                        command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                        command.Parameters.Add("@nameOfAnimal", System.Data.DbType.String).Value = animal.Name;
                        command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = animal.BarnNumber;
                        command.Parameters.Add("@fivePositionsEarNumber", System.Data.DbType.String).Value = animal.FivePositionsEarNumber;
                        command.Parameters.Add("@tenPositionsEarNumber", System.Data.DbType.String).Value = animal.TenPositionsEarNumber;
                        command.Parameters.Add("@twelvePositionsEarNumber", System.Data.DbType.String).Value = animal.TwelvePositionsEarNumber;
                        command.Parameters.Add("@lastInseminationDate", System.Data.DbType.DateTime).Value = animal.LastInseminationDate;
                        dbRows = command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::SaveNewAnimal(): {exception.Message}");
            }

            // dbRows stays -1 both when the animal already existed and after an exception, so both
            // cases return false; a completed insert returns true.
            if (dbRows >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the animal matched by ear number and animal.Farm.Id. Returns true only when
        /// exactly one row was removed; zero or several matches, or an exception, give false. That
        /// animal's Copulation rows are not deleted here.
        /// </summary>
        public bool DeleteAnimal(Animal animal)
        {
            bool result = false;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM Animals WHERE earNumber=@earNumber AND farmId=@farmId;";
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = animal.EarNumber;
                    command.Parameters.Add("@farmId", System.Data.DbType.Int32).Value = animal.Farm.Id;

                    result = (command.ExecuteNonQuery() == 1);
                }
            }
            catch (Exception exception)
            {
                _dbHelper.Logger.ErrorFormat($"RepositoryAnimalSqlite::GetAnimalWithEarnumber(): {exception.Message}");
            }

            return result;
        }

        #endregion
    }
}
