/*
 * Font face codes; several names share the code 0.
 */
namespace Peltator.Pdf.Generator.Domain
{
    public enum FontFace
    {
        Helvetiva = 0,
        Helvetica = 0,
        Arial = 0,
        Verdana = 0,
        Courier = 8,
        TimesRoman = 4
    }
}
