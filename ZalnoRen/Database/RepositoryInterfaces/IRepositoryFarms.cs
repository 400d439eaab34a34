/*
 * Contract for farm lookups by id, by number, or by number plus region, with full and
 * region-sorted lists for farm selection. It also creates and updates farms in bulk from import
 * lists, and lists farms with prepaid bull stocks for a given role.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryFarms
    {
        Farm GetFarmWithId(int farmId);
        bool SaveNewFarm(Farm farm);
        /// <summary>
        /// Both farm number and region number are passed as strings.
        /// </summary>
        Farm GetFarmWithNumberAndRegion(string numberOfFarm, string numberOfRegion);
        Farm GetFarmWithFarmNumber(string numberOfFarm);
        List<Farm> GetAllFarms();
        List<Farm> GetAllFarmsSortedByRegionForFarmSelection(string regionNumber);
        bool CreateNewFarmsInDatabase(List<Farm> listOfAnimalsToImport);
        bool UpdateFarmsInDatabase(List<Farm> listOfFarmsToImport);
        List<Farm> GetFarmsWithPrepaidBullStocks(UserRole role);
        List<Farm> GetAllFarmsForFarmSelection();
    }
}
