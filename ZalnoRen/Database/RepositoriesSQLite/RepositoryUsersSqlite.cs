/*
 * Reads and writes rows of the Users table through the connection held by the shared
 * SQLiteDbHelper, turning each row into a User whose inseminator type is looked up as a Codeset by
 * its id. Write methods begin a transaction on that connection and commit it only when no step
 * reported failure. The session and origin technician lookups read a setting by its description
 * and pass its value, a personal number, to GetUserWithPersonalNumber. Importing either empties
 * the table and inserts every user, or updates or inserts each user keyed on personal number. Read
 * methods catch exceptions, log them and return null or the list built so far.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using log4net;
using Mono.Data.Sqlcipher;
using R = ZalnoRen.Helper.R;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryUsersSqlite : IRepositoryUsers
    {
        /// <summary>
        /// Named logger used only by the three technician lookups; every other method logs through
        /// _dbHelper.Logger.
        /// </summary>
        private ILog _logger = LogManager.GetLogger("UserRepository");


 
        /// <summary>
        /// Used by TransformReaderToUser to turn the stored inseminatorType id into a Codeset.
        /// </summary>
        private RepositoryCodesetsSqlite _codesetsRep;
        /// <summary>
        /// Shared helper whose ConnectionCipher supplies every command and transaction in this
        /// class.
        /// </summary>
        private readonly SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Source of the settings whose values hold the personal numbers of the current and origin
        /// technicians.
        /// </summary>
        private readonly RepositorySettingsSqlite _settingsRep;

        /// <summary>
        /// Takes the shared helper instance and creates its own codeset and settings repositories,
        /// so the fields are ready before any query runs.
        /// </summary>
        public RepositoryUsersSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;

            _codesetsRep = new RepositoryCodesetsSqlite();
            _settingsRep = new RepositorySettingsSqlite();
        }

        /// <summary>
        ///     Creates a new Entry in the Users Table
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public int CreateNewUser(User user)
        {
            // -1 marks failure; on success this becomes the affected-row count from
            // ExecuteNonQuery, so a single insert returns 1, not the new row's id.
            var result = -1;

            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    try
                    {
                        command.CommandText =
                            "INSERT INTO Users(name,personalNumber,inseminatorType,farmNumber)  VALUES (@name,@personalNumber,@inseminatorType,@farmNumber);";
                        command.Parameters.Add("@name", System.Data.DbType.String).Value = user.Name;
                        command.Parameters.Add("@personalNumber", System.Data.DbType.String).Value =
                            user.PersonalNumber;
                        // A null InseminatorType throws NullReferenceException here, which the
                        // SqliteException catch below does not handle; it leaves the method and
                        // the transaction is disposed without a commit.
                        command.Parameters.Add("@inseminatorType", System.Data.DbType.Int32).Value =
                            user.InseminatorType.Id;
                        command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value =
                            user.FarmNumber;

                        result = command.ExecuteNonQuery();
                    }
                    catch (SqliteException exc)
                    {
                        // Only SQLite errors are caught and turned into -1, which makes the check
                        // below roll back.
                        _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) +
                                                     ":RepositoryUsersSqlite::CreateNewUser()::" + exc.Message);
                        result = -1;
                    }
                }

                // Any count other than -1, including 0, is treated as success and committed.
                if (result != -1)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }

            return result;
        }


        /// <summary>
        ///     Return all Users from the Database
        /// </summary>
        /// <returns></returns>
        public List<User> GetAllUsers()
        {
            // Starts empty, so a failure before the first row yields an empty list and a failure
            // mid-read keeps the users already added.
            var users = new List<User>();
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // SELECT * relies on the column order that TransformReaderToUser reads by
                    // ordinal: id, name, personalNumber, inseminatorType, farmNumber.
                    command.CommandText = "SELECT * FROM Users;";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // TransformReaderToUser returns null for rows whose inseminatorType is
                            // not positive, so the list can contain null entries.
                            users.Add(TransformReaderToUser(reader));
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) +
                                             "RepositoryUsersSqlite::GetAllUsers(): " + e.Message);
            }

            return users;
        }

        /// <summary>
        /// Maps the current row by ordinal, replacing NULL with -1 for numbers and an empty string
        /// for text. A row whose inseminatorType is 0, negative or NULL (read as -1) produces null
        /// rather than a User; for example id 5 with type 0 gives null, while type 3 gives a User
        /// carrying the Codeset with id 3.
        /// </summary>
        private User TransformReaderToUser(SqliteDataReader reader)
        {
            User newUser = null;
            var userId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            var name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            var personalNumber = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            var userType = reader.IsDBNull(3) ? -1 : reader.GetInt32(3);
            var farmNumber = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);

            // The codeset lookup runs before the type check, so it also happens for rows that are
            // then discarded.
            var inseminatorType = _codesetsRep.GetCodesetWithId(userType);

            // Only a positive type id yields a User; the constructor receives whatever
            // GetCodesetWithId returned for it.
            if (userType > 0)
            {
                newUser = new User(userId, name, personalNumber, farmNumber, inseminatorType);
            }

            return newUser;
        }

        /// <summary>
        /// Creates new Users from the ImportFile
        /// </summary>
        /// <returns></returns>
        public bool CreateNewUsersFromImportFile(List<User> listOfUsersToImport)
        {
            // Stays false for a null or empty list, so the table is left untouched and false is
            // returned.
            var result = false;
            var tableCount = -1;

            try
            {
                if (listOfUsersToImport != null && listOfUsersToImport.Count > 0)
                {
                    using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                    {
                        using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            command.CommandText = "DELETE FROM Users;";

                            // The scalar from the delete is converted and discarded; the count
                            // query that follows decides whether the import goes ahead.
                            Convert.ToInt32(command.ExecuteScalar());
                        }

                        using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // Counts the remaining rows inside the same transaction to confirm the
                            // delete emptied the table.
                            command.CommandText = "SELECT COUNT(id) FROM Users;";

                            tableCount = Convert.ToInt32(command.ExecuteScalar());
                        }

                        result = tableCount == 0; // 0 means table is empty and so the import is now allowed

                        // If rows remain, neither Commit nor Rollback runs here; the transaction
                        // is disposed at the end of its using block and false is returned.
                        if (result)
                        {
                            // Go through each Object of the List
                            foreach (var user in listOfUsersToImport)
                            {
                                // Each user gets a fresh command, so no parameters carry over
                                // between rows; a failed insert does not stop the loop but forces
                                // the rollback below.
                                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                                {
                                    command.CommandText =
                                        "INSERT INTO Users(name,personalNumber,inseminatorType,farmNumber)  VALUES (@name,@personalNumber,@inseminatorType,@farmNumber);";
                                    command.Parameters.Add("@name", System.Data.DbType.String).Value = user.Name;
                                    command.Parameters.Add("@personalNumber", System.Data.DbType.String).Value =
                                        user.PersonalNumber;
                                    // A user with a null InseminatorType throws here, the catch
                                    // returns false, and the delete is never committed.
                                    command.Parameters.Add("@inseminatorType", System.Data.DbType.Int32).Value =
                                        user.InseminatorType.Id;

                                    command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value =
                                        user.FarmNumber;

                                    if (command.ExecuteNonQuery() < 0)
                                    {
                                        result = false;
                                    }
                                }
                            }

                            // Commit makes the delete and all inserts permanent together; Rollback
                            // undoes the delete as well, keeping the previous users.
                            if (result)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryUsersSqlite::CreateNewUsersFromImportFile::Exception::" +
                                             ex.Message);
                // Any exception, including one thrown before the transaction starts, is logged and
                // reported as false.
                return false;
            }
        }

        /// <summary>
        ///     Deletes all Users from the User Table
        /// </summary>
        public void DeleteAllUsers()
        {
            // -1 marks failure; otherwise it holds the number of deleted rows.
            var result = -1;

            using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    try
                    {
                        command.CommandText = "DELETE FROM Users;";
                        result = command.ExecuteNonQuery();
                    }
                    catch (SqliteException exc)
                    {
                        _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) +
                                                     "RepositoryUsersSqlite::DeleteAllUsers():: " + exc.Message);
                        result = -1;
                    }
                }

                // Deleting from an already empty table returns 0, which still counts as success
                // and is committed.
                if (result != -1)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }
        }


        /// <summary>
        /// Returns the actual Technician who has been selected on the Login Screen
        /// </summary>
        /// <returns>Technician or null in Case of an Error</returns>
        public User GetUserFromCurrentSession()
        {
            // Null unless the setting exists and its value matches a stored user, or when an
            // exception is caught.
            User technician = null;
            try
            {
                // The setting's Value is used as a personal number, not as a user id.
                var setting = _settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER_CURRENT");

                if (setting != null)
                {
                    _logger.InfoFormat("EINSTELL_TECHNIKER_CURRENT:" + setting.Value);
                    technician = GetUserWithPersonalNumber(setting.Value);

                    if (technician != null)
                    {
                        _logger.InfoFormat("Currently Logged Technician:" + technician.PersonalNumber);
                    }
                }

                // Logs "null" when no technician was resolved, so a missing setting and an unknown
                // personal number produce the same line.
                _logger.InfoFormat("Current Technician:" + (technician?.PersonalNumber ?? "null"));
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("GetUserFromCurrentSession:" + ex.ToString());
            }

            return technician;
        }

        /// <summary>
        /// Same lookup pattern as GetUserFromCurrentSession, but reading the regular technician
        /// setting; it logs only when that setting exists.
        /// </summary>
        public User GetCurrentUserFromOriginRegularSettings()
        {
            User technician = null;
            try
            {
                var setting = _settingsRep.GetSettingWithDescription("EINSTELL_STAMMTECHNIKER");

                if (setting != null)
                {
                    technician = GetUserWithPersonalNumber(setting.Value);
                    _logger.InfoFormat("Origin Regular Technician:" + (technician?.PersonalNumber ?? "null"));
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("GetCurrentUserFromOriginRegularSettings:" + ex.ToString());
            }

            return technician;
        }

        /// <summary>
        /// Same lookup pattern again, for the origin technician setting; the result is logged
        /// whether or not the setting was found.
        /// </summary>
        public User GetCurrentUserFromOriginSettings()
        {
            User technician = null;
            try
            {
                var setting = _settingsRep.GetSettingWithDescription("EINSTELL_TECHNIKER");

                if (setting != null)
                {
                    technician = GetUserWithPersonalNumber(setting.Value);
                }

                _logger.InfoFormat("Origin Technician:" + (technician?.PersonalNumber ?? "null"));
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("GetCurrentUserFromOriginSettings:" + ex.ToString());
            }

            return technician;
        }

        /// <summary>
        ///     Returns a User with the Given Id or null in incase of an error or no hit
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User GetUserWithId(int id)
        {
            // Null when no row matches, when the matching row's inseminatorType is not positive,
            // or when an exception is logged.
            User user = null;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Users WHERE id=@id;";
                    command.Parameters.Add("@id", System.Data.DbType.Int32).Value = id;
                    using (var reader = command.ExecuteReader())
                    {
                        // Each row overwrites the previous result, so if several rows matched, the
                        // last one read would be returned.
                        while (reader.Read())
                        {
                            user = TransformReaderToUser(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) +
                                             "RepositoryUsersSqlite::GetUserWithId(): " + e.Message);
            }

            return user;
        }

        /// <summary>
        ///     Returns a User with the Given PersonalNumber or null in incase of an error or no hit
        /// </summary>
        /// <param name="personalNumber"></param>
        /// <returns></returns>
        public User GetUserWithPersonalNumber(string personalNumber)
        {
            // As with the id lookup, the last matching row wins, and a row whose inseminatorType
            // is not positive yields null even though it exists.
            User user = null;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Users WHERE personalNumber=@personalNumber;";
                    command.Parameters.Add("@personalNumber", System.Data.DbType.String).Value = personalNumber;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            user = TransformReaderToUser(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) +
                                             "RepositoryUsersSqlite::GetUserWithPersonalNumber(): " + e.Message);
            }

            return user;
        }

        /// <summary>
        ///     Save added or updated Users  into the Database
        /// </summary>
        /// <param name="listOfUsersToImport"></param>
        /// <returns></returns>
        public bool UpdateUsersFromImportFile(List<User> listOfUsersToImport)
        {
            // Starts true, so an empty list commits nothing and returns true; a null list throws
            // in the foreach and ends as false through the catch.
            var result = true;
            try
            {
                // Lookups run on the same connection inside this transaction, so a personal number
                // repeated in the list is inserted at its first occurrence and updated at later
                // ones.
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    // One command is reused for every user, which is why its parameters are
                    // cleared before each statement is rebuilt.
                    using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Go through Each Item in the List
                        foreach (var user in listOfUsersToImport)
                        {
                            // Existence is judged through GetUserWithPersonalNumber, so a stored
                            // row whose inseminatorType is not positive maps to null and takes the
                            // insert branch.
                            if (GetUserWithPersonalNumber(user.PersonalNumber) != null)
                            {
                                // User is already present
                                // Do Update

                                command.Parameters.Clear();
                                command.CommandText =
                                    "UPDATE Users SET name=@name, inseminatorType=@inseminatorType,farmNumber=@farmNumber WHERE personalNumber=@personalNumber;";
                                command.Parameters.Add("@name", System.Data.DbType.String).Value = user.Name;
                                command.Parameters.Add("@personalNumber", System.Data.DbType.String).Value =
                                    user.PersonalNumber;
                                command.Parameters.Add("@inseminatorType", System.Data.DbType.Int32).Value =
                                    user.InseminatorType.Id;
                                command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value =
                                    user.FarmNumber;

                                // The first failing statement stops the loop, and the rollback
                                // below then undoes every row already written in this call.
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    result = false;
                                    break;
                                }

                                // Skips the insert branch after a successful update.
                                continue;
                            }

                            command.Parameters.Clear();
                            // User is not present Do Insert
                            command.CommandText =
                                "INSERT INTO Users(name,personalNumber,inseminatorType,farmNumber)  VALUES (@name,@personalNumber,@inseminatorType,@farmNumber);";
                            command.Parameters.Add("@name", System.Data.DbType.String).Value = user.Name;
                            command.Parameters.Add("@personalNumber", System.Data.DbType.String).Value =
                                user.PersonalNumber;
                            command.Parameters.Add("@inseminatorType", System.Data.DbType.Int32).Value =
                                user.InseminatorType.Id;
                            command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value =
                                user.FarmNumber;

                            if (command.ExecuteNonQuery() < 0)
                            {
                                result = false;
                                break;
                            }
                        }

                        if (result)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown during a lookup or by a null
                // InseminatorType, ends as false without an explicit rollback; the transaction is
                // disposed uncommitted.
                _dbHelper.Logger.ErrorFormat("RepositoryUsersSqlite::UpdateUsersFromImportFile(): " + ex.Message);
                result = false;
            }

            return result;
        }
    }
}
