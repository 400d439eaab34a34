/*
 * Print module with a settable flag marking the first content on its page.
 */
namespace Peltator.Pdf.Generator.Domain
{
    using System;

    public interface IContentModule : IPrintModule, ICloneable
    {
        #region Properties

        bool IsFirstContentOnPage { get; set; }

        #endregion // Properties
    }
}
