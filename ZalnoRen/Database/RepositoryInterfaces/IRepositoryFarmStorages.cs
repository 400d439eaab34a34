/*
 * Contract for farm storage places: save a list, check whether any exist, read all, delete one by
 * farm number, and create storage entries for bull stocks that already exist.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryFarmStorages
    {
        bool SaveListOfStorageFarm(List<FarmStorage> listOfStorage);
        bool IsAnyStorageFarmInDatabase();
        /// <summary>
        /// Three overloads start from a user role, a single farm or a list of farms; only the role
        /// overload returns a bool.
        /// </summary>
        bool CreateStorageFarmsForExisitingBullStocks(UserRole role);
        void CreateStorageFarmsForExisitingBullStocks(Farm farm);
        void CreateStorageFarmsForExisitingBullStocks(List<Farm> farms);

        List<FarmStorage> GetAllStorages();
        bool DeleteStorageWithFarmNumber(string farmNumber);
    }
}
