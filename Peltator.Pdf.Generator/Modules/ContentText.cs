namespace Peltator.Pdf.Generator.Modules
{
}
