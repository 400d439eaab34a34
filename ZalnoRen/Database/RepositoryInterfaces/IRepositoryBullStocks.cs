using System.Collections.Generic;
using System.Data;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Contract for bull stock rows. Many methods are overloads of the same query narrowed by
    /// UserRole, Farm or charge number, so choosing an overload chooses the filter. Single-result
    /// getters return one BullStocks reference, and list getters return a List. Mixing them up
    /// changes whether the caller sees one stock or all matches.
    /// </summary>
    public interface IRepositoryBullStocks
    {
        /// <summary>
        ///     Get prepaid bullstocks for the current bull where quantity != 0
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull, UserRole userRole);

        /// <summary>
        ///     Gets all Bullstocks for the given Bull and Farm
        /// </summary>
        /// <param name="bull"></param>
        /// <param name="farm"></param>
        /// <returns></returns>
        List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull, Farm farm);


        /// <summary>
        ///     Gets all Bullstocks for the given Bull and Farm
        /// </summary>
        /// <param name="bull"></param>
        /// <param name="farm"></param>
        /// <param name="charge"></param>
        /// <returns></returns>
        List<BullStocks> GetPrepaidBullStocksForCurrentBull(Bull bull, Farm farm, string charge);

        /// <summary>
        ///     Returns a List of all free Bullstocks for the given bull
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        List<BullStocks> GetFreeBullStocksForCurrentBull(Bull bull);

        /// <summary>
        /// Same query as the overload above, narrowed to one charge number.
        /// </summary>
        List<BullStocks> GetFreeBullStocksForCurrentBull(Bull bull, string charge);

        /// <summary>
        ///     Return the Current Stock with the given id
        /// </summary>
        /// <param name="stockID"></param>
        /// <returns></returns>
        BullStocks GetBullStockWithID(int stockID, Bull bull);

        /// <summary>
        ///     Deletes the current Bull Stock from the database
        /// </summary>
        /// <param name="bullStockId"></param>
        /// <returns></returns>
        bool DeleteBullStockWithId(int bullStockId);

        /// <summary>
        ///     Updates a Bullstock Entry in the database
        /// </summary>
        /// <param name="currentBullStock"></param>
        /// <returns></returns>
        bool UpdateBullStock(BullStocks currentBullStock);


        /// <summary>
        ///     Save the import Data into the Database
        /// </summary>
        bool CreateNewBullStocksInDatabase(List<BullStocks> listOfBullStocks);

        /// <summary>
        ///     Returns the amount of all bull Stocks for the given Query Data. If the Stockstatus is 0 then, every Stock will be
        ///     assumed
        /// </summary>
        /// <returns></returns>
        int AmountOfAnyBullStocks(Farm farm, Bull bull);

        /// <summary>
        ///     Returns the amount of any Bullstocks for the given Bull
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        int AmountOfAnyBullStocks(Bull bull);

        /// <summary>
        ///     Returns the amount of Bullstocks for the given Query Data
        /// </summary>
        /// <param name="farm"></param>
        /// <param name="bull"></param>
        /// <param name="userRole"></param>
        /// <returns></returns>
        int AmountOfBullStocks(Farm farm, Bull bull, UserRole userRole);


        /// <summary>
        ///     Return the Amount of Bull stocks for th given parameters
        /// </summary>
        /// <param name="farm"></param>
        /// <param name="bull"></param>
        /// <param name="chargeNumber"></param>
        /// <returns></returns>
        int AmountOfBullStocks(Farm farm, Bull bull, string chargeNumber);

        /// <summary>
        ///     Returns the amount of free and prepaid Bullstocks for the given Bull
        /// </summary>
        /// <param name="bull"></param>
        /// <param name="userRole"></param>
        /// <returns></returns>
        int AmountOfAnyPrepaidBullStocks(Bull bull, UserRole userRole);


        /// <summary> 
        ///     Returns the amount of Free Bullstocks for the given Bull
        /// </summary>
        /// <returns></returns>
        int AmountOfFreeBullStocks(Bull bull, UserRole userRole);

        /// <summary>
        /// Returns one BullStocks for a bull and charge, not a list. Unlike the list getters, it
        /// takes no UserRole.
        /// </summary>
        BullStocks GetFreeBullStocks(Bull bull, string chargeNumber);

        /// <summary>
        /// Single free stock for the bull with no charge filter.
        /// </summary>
        BullStocks GetAnyFreeBullStocks(Bull bull);

        /// <summary>
        ///     Returns all Free bullstocks for the given user role
        /// </summary>
        /// <param name="userRole"></param>
        /// <returns></returns>
        List<BullStocks> GetAllFreeBullStocks(UserRole userRole);


        /// <summary>
        /// Prepaid lookup by bull and charge without a farm. The overload below adds a Farm.
        /// </summary>
        BullStocks GetPrepaidBullStocks(Bull bull, string chargeNumber);

        /// <summary>
        ///     Returns the prepaid bullstocks for the given bull and farm
        /// </summary>
        BullStocks GetPrepaidBullStocks(Bull bull, Farm farm, string chargeNumber);

        /// <summary>
        ///     Get all prepaid bullstocks for the given userRole
        /// </summary>
        /// <param name="userRole"></param>
        /// <returns></returns>
        List<BullStocks> GetPrepaidBullStocks(UserRole userRole);


        /// <summary>
        ///     Returns any bullstocks for the given bull
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        BullStocks GetAnyBullStocks(Bull bull);


        /// <summary>
        ///     Returns all Bullstocks for the given user role
        /// </summary>
        /// <param name="_userRole"></param>
        /// <returns></returns>
        List<BullStocks> GetAnyBullStocks(UserRole _userRole);

        /// <summary>
        ///     Returns all Bullstocks as a data table
        /// </summary>
        /// <returns></returns>
        DataTable GetAllBullStocksFromDatabase();


        /// <summary>
        /// Returns a DataTable rather than domain objects, so callers read its columns by name.
        /// </summary>
        DataTable GetDataTableWithBullsWithBullStocksVeterinary();


        /// <summary>
        /// This method and the two below mirror AmountOfBullStocks, AmountOfFreeBullStocks and
        /// AmountOfAnyPrepaidBullStocks parameter for parameter. Keep each pair in step when a
        /// signature changes.
        /// </summary>
        int AmountOfBullStocksCharges(Farm farm, Bull bull, UserRole userRole);


        int AmountOfFreeBullStocksCharges(Bull bull, UserRole userRole);

        int AmountOfAnyPrepaidBullStocksCharges(Bull bull, UserRole userRole);
    }
}
