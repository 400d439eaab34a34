namespace Peltator.Pdf.Generator.Domain
{
    /// <summary>
    /// Kopfzeile: wird auf jeder Seite zuerst gezeichnet, höchstens einmal je Dokument
    /// </summary>
    public interface IHeaderModule : IPrintModule
    {
    }
}
