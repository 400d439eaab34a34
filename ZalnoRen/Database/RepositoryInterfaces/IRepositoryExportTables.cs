/*
 * Contract for the export side of the store. It lists unsent destruction movements and
 * inseminations, exports unsent ones, deletes single rows by id, cleans the export tables and
 * counts inseminations and services. It also builds DataTables for the export files and gives the
 * smallest and latest dataset numbers of sent entries for a resend.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;
using System.Data;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryExportTables
    {
        List<MovementDestructionOfFreeBullStocks> GetAllNotSendDestructionMovementOfFreeBullStocks();
        bool ExportMovementsNotSend();
        /// <summary>
        /// The optional flag defaults to false, so callers that leave it out get the call with
        /// searchForNotSend off.
        /// </summary>
        List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(bool searchForNotSend = false);
        bool ExportInseminationsNotSend();
        List<Insemination> GetAllNotSendInseminations();
        bool DeleteInseminationFromBackup(int inseminationId);
        bool DeleteMovement(int movementId);
        void CleanExportTables();
        int GetAmountOfInseminations();
        int GetAmountOfServices();
        /// <summary>
        /// The flag is passed by ref, so the implementation can change the caller's variable to
        /// report whether the file is ready for export; GetDTMovements uses the same pattern.
        /// </summary>
        DataTable GetDTInseminationsAndServices(ref bool fileIsReadyForExport);
        DataTable GetDTMovements(ref bool fileIsReadyForExport);
        string GetSmallestDatasetNumberOfSendInseminationsAndServicesForResend();
        string GetLatestDatasetNumberOfSendInseminationsAndServicesForResend();
    }
}
