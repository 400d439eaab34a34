namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Groups of view elements of the data transfer view, passed as mode to IDataTransferView.EnableViewElements.
    /// </summary>
    public static class DataTransferViewElements
    {
        /// <summary>
        /// Functions that need the FTP connection (send, receive, support).
        /// </summary>
        public const int FUNCTIONS = 1;

        /// <summary>
        /// Backup functions on the SD card.
        /// </summary>
        public const int SD_CARD = 2;
    }
}
