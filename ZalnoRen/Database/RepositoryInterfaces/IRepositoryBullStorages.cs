using System.Collections.Generic;
using System.Data;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Contract for bull storage rows. CreateBullStoragesForExisitingBullStocks has overloads for
    /// all stocks, for one Bull and for a list of Bulls, plus a veterinary variant. All of them
    /// return void, so none reports success.
    /// </summary>
    public interface IRepositoryBullStorages
    {
        /// <summary>
	    /// Save the import Data into the Database
	    /// </summary>
	    bool SaveImportedBullStorages(List<BullStorage> listOfBullStorages);

        /// <summary>
        /// Updates the current Bull Storage in the database
        /// </summary>
        /// <param name="selectedStorage"></param>
        /// <returns></returns>
        bool UpdateBullStorage(BullStorage selectedStorage);
        bool DeleteStorageWithBullNumber(string bullNumber);
        List<BullStorage> GetAllStorages();


        /// <summary>
        ///     Checks if any bull storage exists in the database
        /// </summary>
        /// <returns></returns>
        bool IsAnyBullStorageInDatabase();


        /// <summary>
        /// Creates the needed BullStorages for the given Bullstocks
        /// </summary>
        void CreateBullStoragesForExisitingBullStocks();

        /// <summary>
        /// Creates the needed bull storages for the given bull
        /// </summary>
        /// <param name="bull"></param>
        void CreateBullStoragesForExisitingBullStocks(Bull bull);


        void CreateBullStoragesForExisitingBullStocks(List<Bull> bulls);

        void CreateBullStoragesForExisitingBullStocksVeterinary();

        /// <summary>
        /// DataTable counterpart of GetAllStorages.
        /// </summary>
        DataTable GetAllStoragesDT();
    }
}
