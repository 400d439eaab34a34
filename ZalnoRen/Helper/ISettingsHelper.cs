/*
 * Contract for session settings: list sorting per view, the current region, user, role and
 * employee number, the regular technician, and the sequence numbers for movements, base services,
 * processes and the last insemination.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Helper
{
    public interface ISettingsHelper
    {
        TableSortingMode GetListSortingTypeForViewDefinition(ViewDefinitions viewDefinition);
        bool SaveListSortingType(TableSortingMode sortingType);
        string GetCurrentRegion();
        User GetCurrentUser();
        UserRole GetRoleForCurrentUserSession();
        User GetRegularTechnician();
        string GetCurrentNumberOfEmployee();
        int GetCurrentSequenceNumber();
        /// <summary>
        /// The movement sequence number is an int, while the base service dataset number and the
        /// process sequence number are passed as strings.
        /// </summary>
        bool UpdateSequenceNumberOfMovements(int newSequenceNumber);
        bool UpdateSequenceNumberOfBaseServices(string newDatasetNumber);
        /// <summary>
        /// Both values come back through ref parameters, so callers must assign the two variables
        /// before the call.
        /// </summary>
        void GetSequenceNumberOfLastProcess(ref string NumberOfLastProcess, ref int sequenceNumberOfLastProcess);
        void UpdateSequencenumberOfProcess(string newSequenceNumber);
        string GetDatasetOfLastInsemination();
    }
}
