/*
 * Declares inventory persistence: check for existing inventory, save a dated dataset with
 * technician, read entries as a DataTable, delete old entries.
 */
using System;
using System.Data;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public interface IRepositoryInventory
    {
        bool CheckForExistingInventory();
        bool SaveInventory(string dataset, DateTime date, User technician, string personalNumber);
        DataTable GetAllInventoryEntries(bool notSend = false);
        void FindOldEntriesFromLastYearAndDelete();
    }
}
