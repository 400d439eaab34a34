namespace DorneLor.UI
{
    /// <summary>
    /// Hält die laufende Hauptactivity für Empfänger ohne eigenen Zugriff darauf (automatische Datenübertragung).
    /// </summary>
    public static class ActivityHolder
    {
        /// <summary>
        /// Die aktuell laufende Hauptactivity.
        /// </summary>
        public static ActivityMain currentActivity;
    }
}
