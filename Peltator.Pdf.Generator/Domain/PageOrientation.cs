/*
 * Page orientation choices, consumed by PageProperties when configuring pages.
 */
namespace Peltator.Pdf.Generator.Domain
{
    public enum PageOrientation
    {
        Portrait = 0,
        Landscape = 1
    }
}
