// Stand-in for Xfinium.Pdf (commercial, not served by any registry): optional content of a document.
namespace Xfinium.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Optionale Inhalte (Ebenen) eines Dokumentes; PdfFixedDocument schreibt sie als /OCProperties
    /// </summary>
    public class PdfOptionalContentProperties
    {
    }
}
