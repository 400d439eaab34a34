namespace DorneLor.Domain.Entities
{
    /// <summary>
    /// Zustand der Dienstleistungserfassung, nach dem die Eingabebereiche freigegeben werden (Werte wie vom DataEntryServicePresenter gesendet).
    /// </summary>
    public enum ModeStateFragment
    {
        /// <summary>
        /// The values are explicit so reordering members cannot change them.
        /// </summary>
        Question_for_Service = 0,
        Process_Running = 1,
        Question_for_Insemination = 2,
        Reset_from_Insemination = 3
    }
}
