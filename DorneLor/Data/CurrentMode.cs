namespace DorneLor.Data
{
    /// <summary>
    /// Modus der Tierdetails, nach dem die Eingabefelder freigegeben werden (Werte wie vom AnimalDetailsPresenter gesendet).
    /// </summary>
    public enum CurrentMode
    {
        /// <summary>
        /// The values are explicit so reordering members cannot change them; 2 is unused.
        /// </summary>
        CreateNew = 0,
        CreateBirth = 1,
        EditDetails = 3,
        CreatePurchase = 4
    }
}
