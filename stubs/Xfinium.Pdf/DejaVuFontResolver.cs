// Stand-in for Xfinium.Pdf (commercial, not served by any registry): Xfinium brings the standard fonts
// along; here PdfSharpCore reads them from Debian's fonts-dejavu-core.
namespace Xfinium.Pdf.Graphics
{
    using System.IO;
    using PdfSharpCore.Fonts;

    /// <summary>
    /// Ordnet Helvetica, Times und Courier den Schriften DejaVu Sans, Serif und Sans Mono zu
    /// </summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        public string DefaultFontName
        {
            get { return "Helvetica"; }
        }

        internal static void Register()
        {
            if (!(GlobalFontSettings.FontResolver is DejaVuFontResolver))
            {
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string face = familyName.StartsWith("Times") ? "DejaVuSerif" : familyName.StartsWith("Courier") ? "DejaVuSansMono" : "DejaVuSans";
            return new FontResolverInfo(isBold ? face + "-Bold" : face);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}
