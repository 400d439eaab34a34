/*
 * Re-exports string resource ids from the generated Resource.String class under a shorter class
 * name, covering user role names and navigation and view titles. Because these are const, each id
 * is copied into the consuming code at compile time and can be used in switch case labels or
 * attribute arguments.
 */
namespace DorneLor.Resources
{
    /// <summary>
    /// Texte der Navigationsleiste und der Benutzerrollen (Kennungen der Zeichenketten in Resource.String).
    /// </summary>
    public static class UI_String
    {
        /// <summary>
        /// Each constant holds the same value as its Resource.String counterpart, so it can be
        /// passed anywhere Android expects a string resource id, such as GetString.
        /// </summary>
        public const int Role_Admin = Resource.String.Role_Admin;
        public const int Role_Guest = Resource.String.Role_Guest;
        public const int Role_Technician = Resource.String.Role_Technician;
        public const int TitelBullManager = Resource.String.TitelBullManager;
        public const int TitelBullStorage = Resource.String.TitelBullStorage;
        public const int TitelFarmStorage = Resource.String.TitelFarmStorage;
        public const int TitelMenuItemInseminations = Resource.String.TitelMenuItemInseminations;
        public const int TitelNavigationAdministration = Resource.String.TitelNavigationAdministration;
        public const int TitelNavigationBookings = Resource.String.TitelNavigationBookings;
        public const int TitelNavigationMaster = Resource.String.TitelNavigationMaster;
        public const int TitelNavigationWarehouseManagement = Resource.String.TitelNavigationWarehouseManagement;
        public const int TitelProcessManager = Resource.String.TitelProcessManager;
        public const int TitelServiceFees = Resource.String.TitelServiceFees;
        public const int TitleSettingsBackupRestore = Resource.String.TitleSettingsBackupRestore;
        public const int TitleWarehouse = Resource.String.TitleWarehouse;
        public const int ViewTitleAnimals = Resource.String.ViewTitleAnimals;
        public const int ViewTitleCreateNewProcess = Resource.String.ViewTitleCreateNewProcess;
        public const int ViewTitleDeliverProcess = Resource.String.ViewTitleDeliverProcess;
        public const int ViewTitleFarms = Resource.String.ViewTitleFarms;
        public const int ViewTitleProcessesCheckList = Resource.String.ViewTitleProcessesCheckList;
        public const int ViewTitleProcessesOverview = Resource.String.ViewTitleProcessesOverview;
        public const int ViewTitleSettings = Resource.String.ViewTitleSettings;
        /// <summary>
        /// Unlike the others this name is lowercase, matching its resource name exactly.
        /// </summary>
        public const int billings = Resource.String.billings;
    }
}
