namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Focusable input controls numbered 0 to 10; each FocusOn member is an alias with the same
    /// value as one upper-case member.
    /// </summary>
    public enum UIControlsFocusable
    {
        ANIMALNUMBER1 = 0,
        ANIMALNUMBER2 = 1,
        EMBRYOTRANSFER = 2,
        ANIMALTYPE = 3,
        BULLNUMBER = 4,
        CHARGENUMBER = 5,
        PORTION = 6,
        PAIDBY = 7,
        REPRESENTATIONTYPE = 8,
        REPRESENTATIVENUMBER = 9,
        CONTAINERNUMBER = 10,
        /// <summary>
        /// Because the aliases share values, a switch cannot have case labels for both a FocusOn
        /// member and its upper-case twin, and ToString may return either name.
        /// </summary>
        FocusOnAnimalNumber1 = ANIMALNUMBER1,
        FocusOnAnimalNumber2 = ANIMALNUMBER2,
        FocusOnEmbryoTransfer = EMBRYOTRANSFER,
        FocusOnAnimalType = ANIMALTYPE,
        FocusOnBullNumber = BULLNUMBER,
        FocusOnCharge = CHARGENUMBER,
        FocusOnPortion = PORTION,
        FocusOnPaidBy = PAIDBY,
        FocusOnRepresentationType = REPRESENTATIONTYPE,
        FocusOnRepresentativeNumber = REPRESENTATIVENUMBER,
        FocusOnContainer = CONTAINERNUMBER,
    }
}
