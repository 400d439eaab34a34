/*
 * Contract for a log of data entries: inseminations and services are appended, and the whole log
 * can be read back as a DataTable or cleared.
 */
using ZalnoRen.Domain;
using System.Data;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryDataEntryLogSqlite
    {
        /// <summary>
        /// Takes a flag for whether stock was decreased alongside the insemination, and returns a
        /// bool.
        /// </summary>
        bool InsertInseminationLogEntry(Insemination insemination, bool isStockDecreased);
        bool InsertServiceLogEntry(Service service);
        DataTable GetAllDataEntries();
        void ResetAllDataEntries();
    }
}
