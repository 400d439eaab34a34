using Peltator.IO.Storages;

namespace AccessStorage.StorageClasses
{
    /// <summary>
    /// Auskunft über die externe SD-Karte des Geräts (über Peltator.IO.Storages).
    /// </summary>
    public static class ExternalSdCardInfo
    {
        /// <summary>
        /// Gibt an, ob eine externe, entfernbare SD-Karte vorhanden ist.
        /// </summary>
        public static bool ExternalSdCardExists
        {
            // Only the success flag of the lookup is used; the directory it returns is discarded.
            get { return Helper.GetExternalSdCardPath(out _); }
        }

        /// <summary>
        /// Das Verzeichnis der App auf der externen SD-Karte, oder ein leerer Text ohne SD-Karte.
        /// </summary>
        public static string Path
        {
            // Without a card this is an empty string, never null, so callers test for emptiness.
            get { return Helper.GetExternalSdCardPath(out var directory) ? directory.FullName : string.Empty; }
        }
    }
}
