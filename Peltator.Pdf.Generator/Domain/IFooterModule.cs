namespace Peltator.Pdf.Generator.Domain
{
    /// <summary>
    /// Fußzeile: wird auf jeder Seite nach der Kopfzeile gezeichnet, höchstens einmal je Dokument
    /// </summary>
    public interface IFooterModule : IPrintModule
    {
    }
}
