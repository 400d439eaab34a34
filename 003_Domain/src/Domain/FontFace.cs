namespace Peltator.Pdf.Generator.Domain
{
    public enum FontFace
    {
        Helvetiva = 0,
        Courier = 8,
        TimesRoman = 4
    }
}
