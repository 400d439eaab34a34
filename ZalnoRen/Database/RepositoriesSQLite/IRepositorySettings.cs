using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Contract for the settings table. A setting can be fetched by int id, by description, or by
    /// group plus name, so the same row may be reached through several keys. There are four write
    /// paths: single insert, single update, list update through OverrideSettings, and list
    /// insert-or-replace through InsertOrReplaceAdvancedSettings. The bull selection list has its
    /// own sorting get/save pair next to the generic lookup by ViewDefinitions. ResetKeyForDatabase
    /// and ResetRegTechFile return void, so callers get no success flag from them.
    /// </summary>
    public interface IRepositorySettings
    {
        /// <summary>
        ///     Returns all Settings for a given group of settings
        /// </summary>
        /// <param name="groupOfSetting"></param>
        /// <returns></returns>
        List<Setting> GetSettingsWithGroup(string groupOfSetting);

        /// <summary>
        ///     Returns a specific setting for a given ID
        /// </summary>
        /// <param name="settingID"></param>
        /// <returns></returns>
        Setting GetSettingWithId(int settingID);

        /// <summary>
        ///     Returns a specific setting for a given description value
        /// </summary>
        /// <param name="descriptionOfSetting"></param>
        /// <returns></returns>
        Setting GetSettingWithDescription(string descriptionOfSetting);

        /// <summary>
        ///     Deletes a Setting from the database
        /// </summary>
        /// <param name="settingID"></param>
        /// <returns></returns>
        bool DeleteCurrentSetting(int settingID);

        /// <summary>
        ///     Saves a new Setting into the Database
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        bool SaveNewSetting(Setting setting);

        /// <summary>
        ///     Updates a Setting into the database
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        bool UpdateCurrentSetting(Setting setting);

        /// <summary>
        ///     Gets the Listsortingtype for a given Listdefinition from the database
        /// </summary>
        /// <param name="viewDefinition"></param>
        /// <returns></returns>
        TableSortingMode GetListSortingtypeForViewdefinition(ViewDefinitions viewDefinition);


        /// <summary>
        ///     This method requires a List of Settings and updates the given settings in the database
        /// </summary>
        /// <param name="listOfSettings"></param>
        /// <returns></returns>
        bool OverrideSettings(List<Setting> listOfSettings);

        /// <summary>
        /// Update or insert into the settings table
        /// </summary>
        /// <param name="listOfAdvancedSettings"></param>
        /// <returns></returns>
        bool InsertOrReplaceAdvancedSettings(List<Setting> listOfAdvancedSettings);


        /// <summary>
        ///     Returns a setting with the given setGroup and setName
        /// </summary>
        /// <param name="setGroup"></param>
        /// <param name="setName"></param>
        /// <returns></returns>
        Setting GetSetting(string setGroup, string setName);

        /// <summary>
        ///     Resets the Database Key
        /// </summary>
        void ResetKeyForDatabase();


        /// <summary>
        ///     Gets the Sorting Mode fort the Bull Selection List
        /// </summary>
        /// <returns></returns>
        TableSortingMode GetSortingModeForBullSelection();

        /// <summary>
        ///     Saves a new sorting mode for the bullst selection list
        /// </summary>
        /// <param name="sortingMode"></param>
        /// <returns></returns>
        bool SaveSortingModeForBullSelection(TableSortingMode sortingMode);

        /// <summary>
        ///     Resets the Setting for the regular Technician File
        /// </summary>
        void ResetRegTechFile(Setting setting);
    }
}
