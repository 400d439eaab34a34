using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Contract for reading and bulk-writing codesets. Single-result lookups return a Codeset
    /// reference, so callers should check for null before using it. RefreshCodesetCache is part of
    /// the contract, so implementations may serve reads from a cache. After writing codesets, call
    /// it so that later lookups see the new rows.
    /// </summary>
    public interface IRepositoryCodesets
    {
        /// <summary>
        ///     Get all entries from the CODESETS Table for a given group
        /// </summary>
        /// <param name="groupdOfCodeset"></param>
        /// <returns></returns>
        List<Codeset> GetCodesetsWithGroup(string groupdOfCodeset);

        /// <summary>
        ///     Returns one Codeset from the database with the given name
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        Codeset GetCodesetWithName(string description);

        /// <summary>
        ///     Returns a Codeset from the Databse with a given ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Codeset GetCodesetWithId(int id);

        /// <summary>
        ///     Inserts or Updates the given codesetList into the database
        /// </summary>
        /// <param name="listOfCodesets"></param>
        /// <returns></returns>
        bool UpdateCodesetInDatabase(List<Codeset> listOfCodesets);

        /// <summary>
        ///     Deletes all Codesets from the Codeset Table and inserts the new Codesets
        /// </summary>
        /// <param name="listOfCodesets"></param>
        /// <returns></returns>
        bool CreateCodesetsInDatabase(List<Codeset> listOfCodesets);

        /// <summary>
        ///     Returns a codeset with the given group and special value
        /// </summary>
        /// <param name="group"></param>
        /// <param name="specialValue"></param>
        /// <returns></returns>
        Codeset GetCodesetWithGroupAndSpecialValue(string group, string specialValue);

        /// <summary>
        /// Returns a codeset with the given group and value
        /// </summary>
        /// <param name="group"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Codeset GetCodesetWithGroupAndValue(string group, string value);

        /// <summary>
        ///     Call this method to reset The codeset Cache.
        /// </summary>
        void RefreshCodesetCache();
    }
}
