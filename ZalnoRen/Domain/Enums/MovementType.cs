namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Movement kinds 0 to 7, in pairs: even values are the FREI variant and odd values the VORBEZ
    /// variant of the same action.
    /// </summary>
    public enum MovementType
    {
        KZ_ZUABGANG_LIEFER_FREI = 0,
        KZ_ZUABGANG_LIEFER_VORBEZ = 1,
        KZ_ZUABGANG_VERNICHT_FREI = 2,
        KZ_ZUABGANG_VERNICHT_VORBEZ = 3,
        KZ_ZUABGANG_VERKAUF_FREI = 4,
        KZ_ZUABGANG_VERKAUF_VORBEZ = 5,
        KZ_ZUABGANG_INVENT_FREI = 6,
        KZ_ZUABGANG_INVENT_VORBEZ = 7,
        /// <summary>
        /// StockReduced and StockHigher alias values 2 and 3, so they compare equal to the two
        /// VERNICHT members, and ToString may print either name.
        /// </summary>
        StockReduced = KZ_ZUABGANG_VERNICHT_FREI,
        StockHigher = KZ_ZUABGANG_VERNICHT_VORBEZ
    }
}
