/*
 * Stores and reads rows of a Settings table over the encrypted SQLite connection of a shared
 * helper; each row holds an id, a group, a description and a string value. Every read funnels
 * through TransformReaderToSetting, which turns the current reader row into a Setting or null.
 * Writes find rows by id or by the pair of group and description, and some callers use GetSetting
 * as an existence check before choosing insert or update. Database calls sit in try blocks that
 * log through the helper's logger and return null, an empty list or false instead of rethrowing.
 * Table sorting state is kept as settings whose group is a view definition name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Provider;
using ZalnoRen;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Repository for the Settings table; it holds no state of its own beyond the helper, so
    /// instances are interchangeable.
    /// </summary>
    public class RepositorySettingsSqlite : IRepositorySettings
    {
        /// <summary>
        /// Source of the cipher connection and the logger; every command in this class runs on that
        /// one connection.
        /// </summary>
        private SQLiteDbHelper _dbHelper = null;

        public RepositorySettingsSqlite()
        {
            // Takes the static helper instance, so all repositories share the same connection and
            // any transaction begun on it.
            this._dbHelper = SQLiteDbHelper.DBHelper;
        }
        
        /// <summary>
        /// Reads columns by position, so it relies on SELECT * returning id, group, description and
        /// value in that order. A NULL id becomes -1, and any id of 0 or less yields null instead
        /// of a Setting; NULL text columns become empty strings. Example: a row (7, NULL, "Lang",
        /// "de") gives Setting(7, "", "Lang", "de").
        /// </summary>
        private Setting TransformReaderToSetting(SqliteDataReader reader)
        {
            Setting setting = null;

            var id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            var group = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            var description = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            var value = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);

            if (id > 0)
            {
                setting = new Setting(id, group, description, value);
            }

            return setting;
        }

        /// <summary>
        /// Deletes by id. The result only says whether the command ran: a delete that matches no
        /// row still returns true, and false comes only from an exception leaving rows at -1.
        /// </summary>
        public bool DeleteCurrentSetting(int id)
        {
            int rows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "Delete FROM Settings WHERE id=@id;";
                    command.Parameters.Add("@id", System.Data.DbType.String).Value = id;
                    rows = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // The exception is swallowed after logging, so callers see it only through the
                // false return.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantDeleteSetting) + id);
            }

            // ExecuteNonQuery never leaves rows at -1 once it returns, so this branch means the
            // command completed, not that a row was removed.
            if (rows >= 0)
            {
                return true;
            }

            return false;
        }

       
        /// <summary>
        /// Reads the first setting in the group named after the view; in this layout the
        /// description holds the column number and the value holds the ascending flag. Example:
        /// description "3", value "True" gives TableSortingMode(view, 3, true). Returns null when
        /// the group is empty or its first entry is null.
        /// </summary>
        public TableSortingMode GetListSortingtypeForViewdefinition(ViewDefinitions viewDefinition)
        {
            TableSortingMode tableSortingMode = null;

            var settings = new List<Setting>();
            settings = GetSettingsWithGroup(viewDefinition.ToString());

            Setting columnNumberSetting = null;

            if (settings.Count > 0)
                columnNumberSetting = settings.First();

            if (columnNumberSetting != null)
            {
                int columnNumber = -1;
                // TryParse writes 0 when parsing fails, so a non-numeric description yields column
                // 0; only a parsed negative number reaches the null return below.
                Int32.TryParse(columnNumberSetting.Description.ToString(), out columnNumber);
                 
                bool isAcs = false;
                // Boolean.TryParse accepts "True" or "true" regardless of case; any other text
                // leaves isAcs false.
                Boolean.TryParse(columnNumberSetting.Value.ToString(), out isAcs);

                if (columnNumber >= 0)
                {
                    tableSortingMode = new TableSortingMode(viewDefinition, columnNumber, isAcs);
                }

                else
                {
                    return null;
                }
            }

            return tableSortingMode;
        }

        /// <summary>
        /// Returns every row of the given group in reader order, or an empty list when none match
        /// or a SqliteException occurs. Only SqliteException is caught here; any other exception
        /// propagates to the caller.
        /// </summary>
        public List<Setting> GetSettingsWithGroup(string groupOfSetting)
        {
            List<Setting> listOfSetting = new List<Setting>();

            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM Settings WHERE settingGroup=@settingGroup;";
                    command.Parameters.Add("settingGroup", System.Data.DbType.String).Value = groupOfSetting;

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row with an id of 0 or less is still added, as a null entry, since
                            // TransformReaderToSetting returns null for it.
                            listOfSetting.Add(TransformReaderToSetting(reader));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + ":RepositorySettingsSqlite::GetSettingsWithGroup(): " + e.Message);
            }

            return listOfSetting;
        }

        /// <summary>
        /// Looks a setting up by description alone, across all groups. The loop overwrites on each
        /// row, so when several rows match, the last one read is returned; null when none match.
        /// </summary>
        public Setting GetSettingWithDescription(string descriptionOfSetting)
        {
            Setting setting = null;

            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM Settings WHERE settingDescription=@settingDescription;";
                    command.Parameters.Add("settingDescription", System.Data.DbType.String).Value = descriptionOfSetting;

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            setting = TransformReaderToSetting(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositorySettingsSqlite::GetSettingWithDescription(): " + e.Message);
            }

            return setting;
        }

        /// <summary>
        /// Looks a setting up by id; as in the other lookups, the last matching row read wins and
        /// null means no match or a SqliteException.
        /// </summary>
        public Setting GetSettingWithId(int settingID)
        {
            Setting setting = null;

            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM Settings WHERE id=@id;";
                    command.Parameters.Add("id", System.Data.DbType.Int32).Value = settingID;

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            setting = TransformReaderToSetting(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositorySettingsSqlite::GetSettingWithId(): " + e.Message);
            }

            return setting;
        }



        /// <summary>
        /// Upserts a batch inside one transaction: each setting is first updated by group and
        /// description, and inserted only when that update touched no row. Example: a pair already
        /// stored is updated in place, a new pair gets a fresh row with a database-assigned id. Any
        /// exception rolls back the whole batch and returns false; an empty list commits an empty
        /// transaction and returns true.
        /// </summary>
        public bool InsertOrReplaceAdvancedSettings(List<Setting> listOfAdvancedSettings)
        {
            int insertResult = 0;
            SqliteTransaction sqlTransaction = null;

            try
            {
                sqlTransaction = _dbHelper.ConnectionCipher.BeginTransaction();

                foreach (var setting in listOfAdvancedSettings)
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = @"UPDATE Settings SET settingValue = @Value WHERE settingGroup = @Group AND settingDescription = @Description;";
                        command.Parameters.Add("@Group", System.Data.DbType.String).Value = setting.Group;
                        command.Parameters.Add("@Description", System.Data.DbType.String).Value = setting.Description;
                        command.Parameters.Add("@Value", System.Data.DbType.String).Value = setting.Value;
                        insertResult = command.ExecuteNonQuery();
                    }

                    // insertResult holds the UPDATE's affected-row count here; zero means no row
                    // with this group and description exists yet.
                    if (insertResult == 0)
                    {
                        using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            command.CommandText = @"INSERT INTO Settings (settingGroup, settingDescription, settingValue) VALUES(@Group, @Description, @Value);";
                            command.Parameters.Add("@Group", System.Data.DbType.String).Value = setting.Group;
                            command.Parameters.Add("@Description", System.Data.DbType.String).Value = setting.Description;
                            command.Parameters.Add("@Value", System.Data.DbType.String).Value = setting.Value;
                            insertResult = command.ExecuteNonQuery();
                        }
                    }
                }
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // The rollback has its own try so that a failing rollback still lets the error be
                // logged and false be returned.
                try
                {
                    if (sqlTransaction != null)
                    {
                        sqlTransaction.Rollback();
                    }
                }
                catch { }
                _dbHelper.Logger.Error("RepositorySettingsSqlite::InsertOrReplaceAdvancedSettings: " + exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        /// Overrides all correspondic entry of the database with the incoming setting-list.
        /// the entrys in the list are identified by theire group and description. 
        /// </summary>
        /// <returns>true, if the settings are overrideen right.</returns>
        public bool OverrideSettings(List<Setting> listOfMasterSettings)
        {
            // Unlike InsertOrReplaceAdvancedSettings, pairs missing from the table are not added:
            // an UPDATE matching zero rows counts as success.
            bool overrideSuccess = true;

            try
            {
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    foreach (var setting in listOfMasterSettings)
                    {
                        using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            command.Parameters.Clear();
                            command.CommandText = "UPDATE Settings SET settingValue=@settingValue WHERE settingGroup=@settingGroup AND settingDescription=@settingDescription;";
                            command.Parameters.Add("@settingGroup", System.Data.DbType.String).Value = setting.Group;
                            command.Parameters.Add("@settingDescription", System.Data.DbType.String).Value = setting.Description;
                            command.Parameters.Add("@settingValue", System.Data.DbType.String).Value = setting.Value;
                            command.Parameters.Add("@id", System.Data.DbType.Int32).Value = setting.Id;
                            // A negative affected-row count stops the loop, and the transaction is
                            // then rolled back so no earlier update in the batch stays applied.
                            if (command.ExecuteNonQuery() < 0)
                            {
                                overrideSuccess = false;
                                break;
                            }
                        }
                    }

                    if (overrideSuccess)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                return overrideSuccess;
            }
            catch (Exception)
            {
                // On an exception inside the using block the transaction is disposed without
                // Commit before this log runs.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantUpdateSetting) + "in RepositorySettingsSqlite::OverrideMasterSettings()");
                return false;
            }
        }

        /// <summary>
        /// Inserts a new row; the database assigns the id, and setting.Id is used only in the log
        /// message. There is no duplicate check here, so callers such as
        /// SaveSortingModeForBullSelection check with GetSetting first.
        /// </summary>
        public bool SaveNewSetting(Setting setting)
        {
            int rows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Settings (settingGroup,settingDescription, settingValue) VALUES (@settingGroup, @settingDescription, @settingValue);";
                    command.Parameters.Clear();
                    command.Parameters.Add("@settingGroup", System.Data.DbType.String).Value = setting.Group;
                    command.Parameters.Add("@settingDescription", System.Data.DbType.String).Value = setting.Description;
                    command.Parameters.Add("@settingValue", System.Data.DbType.String).Value = setting.Value;
                    rows = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantSaveSetting) + setting.Id);
            }

            if (rows >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the bull selection sorting mode from three settings in the
        /// BullSelectionForInsemination group, each keyed by description and carrying its data in
        /// the value. Example: NumberOfColumn "2", AcsColumn "False", FilterText "abc" gives
        /// TableSortingMode(view, 2, false, "abc"). A missing NumberOfColumn setting keeps -1 and
        /// returns null; a non-numeric one parses to column 0.
        /// </summary>
        public TableSortingMode GetSortingModeForBullSelection()
        {
            TableSortingMode sortingMode = null;

            ViewDefinitions viewDef = ViewDefinitions.BullSelectionForInsemination;
            var filterText = GetSetting(viewDef.ToString(), "FilterText");

            var columnSetting = GetSetting(viewDef.ToString(), "NumberOfColumn");
            var acsSetting = GetSetting(viewDef.ToString(), "AcsColumn");

            int numberOfColumn = -1;
            if (columnSetting != null)
                Int32.TryParse(columnSetting.Value, out numberOfColumn);

            bool acsColumn = false;
            if (acsSetting != null)
                Boolean.TryParse(acsSetting.Value, out acsColumn);

            string filter = string.Empty;
            if (filterText != null)
                filter = filterText.Value;

            if (numberOfColumn >= 0)
            {
                // The filter falls back to the empty string when no FilterText setting exists.
                return new TableSortingMode(viewDef, numberOfColumn, acsColumn, filter);
            }

            return sortingMode;
        }
        /// <summary>
        /// Writes the same three settings that GetSortingModeForBullSelection reads, inserting each
        /// one that GetSetting does not find and updating the rest. The writes are not in a
        /// transaction, so stopping at the first failure leaves earlier ones stored.
        /// </summary>
        public bool SaveSortingModeForBullSelection(TableSortingMode sortingMode)
        {
            bool saveSuccessfull = true;
            ViewDefinitions viewDefinition = ViewDefinitions.BullSelectionForInsemination;

            var settings = new List<Setting>();
            settings.Add(new Setting(viewDefinition.ToString(), "FilterText", sortingMode.FilterText));
            settings.Add(new Setting(viewDefinition.ToString(), "NumberOfColumn", sortingMode.NumberOfColumn.ToString()));
            settings.Add(new Setting(viewDefinition.ToString(), "AcsColumn", sortingMode.AcsColumn.ToString()));

            foreach (var setting in settings)
            {
                if (GetSetting(setting.Group, setting.Description) == null)
                {
                    if (SaveNewSetting(setting) == false)
                    {
                        saveSuccessfull = false;
                        break;
                    }
                }
                else
                {
                    if (UpdateCurrentSetting(setting) == false)
                    {
                        saveSuccessfull = false;
                        break;
                    }
                }
            }

            return saveSuccessfull;
        }

        /// <summary>
        /// Updates only the value, matching the row by group and description; the setting's Id is
        /// ignored. Returns true even when no row matched, so it cannot by itself tell whether
        /// anything was stored.
        /// </summary>
        public bool UpdateCurrentSetting(Setting setting)
        {
            int rows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "UPDATE Settings SET settingValue=@settingValue WHERE settingDescription=@settingDescription AND settingGroup=@settingGroup;";
                    command.Parameters.Add("@settingGroup", System.Data.DbType.String).Value = setting.Group;
                    command.Parameters.Add("@settingDescription", System.Data.DbType.String).Value = setting.Description;
                    command.Parameters.Add("@settingValue", System.Data.DbType.String).Value = setting.Value;
                    rows = command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantUpdateSetting) + setting.Id + e.Message);
            }

            if (rows >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overwrites description and value of every row in the group, which is the layout
        /// GetListSortingtypeForViewdefinition reads back (description as column, value as
        /// ascending flag). If the group has no row, nothing is written and true is still returned.
        /// </summary>
        public bool UpdateSortSetting(Setting setting)
        {
            int rows = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = @"UPDATE Settings SET settingValue=@settingValue, settingDescription=@settingDescription WHERE settingGroup=@settingGroup;";
                    command.Parameters.Add("@settingGroup", System.Data.DbType.String).Value = setting.Group;
                    command.Parameters.Add("@settingDescription", System.Data.DbType.String).Value = setting.Description;
                    command.Parameters.Add("@settingValue", System.Data.DbType.String).Value = setting.Value;
                    rows = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionCantUpdateSetting) + setting.Id);
            }

            if (rows >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a setting by group and description; when several rows match, the last one read is
        /// returned. Returns null on no match, on a row with an id of 0 or less, or on a
        /// SqliteException, which is what SaveSortingModeForBullSelection treats as not yet stored.
        /// </summary>
        public Setting GetSetting(string setGroup, string setName)
        {

            Setting setting = null;

            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM Settings WHERE settingDescription=@settingDescription AND settingGroup=@settingGroup;";
                    command.Parameters.Add("@settingGroup", System.Data.DbType.String).Value = setGroup;
                    command.Parameters.Add("@settingDescription", System.Data.DbType.String).Value = setName;


                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            setting = TransformReaderToSetting(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositorySettingsSqlite::GetSetting(): " + e.Message);
            }

            return setting;
        }

        /// <summary>
        /// Passes straight through to the helper, which owns the connection and its key.
        /// </summary>
        public void ResetKeyForDatabase()
        {
            _dbHelper.ResetKeyForDatabase();
        }

        /// <summary>
        /// Hands the setting to the helper's SaveRegularTechnicianForDb without touching the
        /// Settings table here.
        /// </summary>
        public void ResetRegTechFile(Setting setting)
        {
            _dbHelper.SaveRegularTechnicianForDb(setting);
        }
    }
}
