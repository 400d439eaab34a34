namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Groups of view elements that the data entry view enables or disables (IDataEntryInseminationView.EnableViewElements).
    /// </summary>
    public enum EnableMode
    {
        /// <summary>
        /// PROCESS_RUNNING is 0, so an unset EnableMode selects it.
        /// </summary>
        PROCESS_RUNNING = 0,
        PROCESS_NOT_RUNNING = 1,
        UPDATE_MODE = 2,
        READ_MODE = 3,
        USE_CT = 4
    }
}
