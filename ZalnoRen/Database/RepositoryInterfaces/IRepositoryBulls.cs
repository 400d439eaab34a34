using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Contract for bull rows. Most list getters take a UserRole, so their results depend on the
    /// role passed. GetAllBullsWithFreeBullStocks takes no role.
    /// GetAllBullsWithPrepaidBullStocksForFarm takes a farm id, while
    /// GetAllBullsWithFreeAndPrepaidForFarm takes a Farm object.
    /// </summary>
    public interface IRepositoryBulls
    {
        /// <summary>
        ///     Return all bulls in the database
        /// </summary>
        /// <returns></returns>
        List<Bull> GetAllBulls(UserRole role);

        /// <summary>
        ///     Returns all Bulls with BullStocks for the current UserRole
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        List<Bull> GetAllBullsWithSomeBullStocks(UserRole role);

        /// <summary>
        ///     Returns all bulls with prepaid bullstocks for the given userrole
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        List<Bull> GetAllBullsWithPrepaidBullStocksForFarm(int farmId, UserRole role);

        /// <summary>
        ///     Returns all Bulls  with Free Bullstocks in the database
        /// </summary>
        /// <returns></returns>
        List<Bull> GetAllBullsWithFreeBullStocks();

        /// <summary>
        /// Single insert. Bulk imports go through CreateNewBullsInDatabase or
        /// UpdateBullsInDatabase.
        /// </summary>
        bool SaveNewBull(Bull bull);


        /// <summary>
        ///     Returns a Bull with a given ID Or null in incase of an error
        /// </summary>
        /// <param name="bullId"></param>
        /// <returns></returns>
        Bull GetBullWithId(int bullId);

        /// <summary>
        ///     Save the import Data into the Database
        /// </summary>
        /// <param name="listOfBullsToImport"></param>
        /// <returns></returns>
        bool CreateNewBullsInDatabase(List<Bull> listOfBullsToImport);

        /// <summary>
        ///     Saves an imported bullstocks list in the Database and deletes all other entries
        /// </summary>
        /// <param name="listOfBullsToImport"></param>
        /// <returns></returns>
        bool UpdateBullsInDatabase(List<Bull> listOfBullsToImport);

        /// <summary>
        ///     Returns a bull with a given bullnumber
        /// </summary>
        /// <param name="bullNumber"></param>
        /// <returns></returns>
        Bull GetBullWithNumber(string bullNumber);


        /// <summary>
        ///     Returns all bulls for the given farm. The list is empty in an Error or not hits
        /// </summary>
        /// <param name="farm"></param>
        /// <returns></returns>
        List<Bull> GetAllBullsWithFreeAndPrepaidForFarm(Farm farm, UserRole role);


        /// <summary>
        /// Updates a bull with the given bull. The acutal updated fields are the Has Semen and the Bullbarn.
        /// </summary>
        /// <param name="_currentBullFromInsemination"></param>
        /// <returns></returns>
        bool UpdateBull(Bull _currentBullFromInsemination);
    }
}
