/*
 * Booking kinds with explicit values 0 to 5, so stored integers keep their meaning even if members
 * are reordered.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum BookingType
    {
        KZ_BUCHUNG_LIEF = 0,
        KZ_BUCHUNG_VERNICHTUNG = 1,
        KZ_BUCHUNG_AUSTAUSCH = 2,
        KZ_BUCHUNG_VERKAUF = 3,
        KZ_BUCHUNG_BESAMUNG = 4,
        KZ_BUCHUNG_UMBUCHUNG = 5
    }
}
