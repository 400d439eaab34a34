/*
 * Builds a PDF from a set of print modules. Create takes the first header module, the first footer
 * module and every content module out of the passed collection and keeps them as templates. It
 * then draws from clones of them. Pages are added one at a time, and DrawPage hands a shrinking
 * bounds rectangle to the header, the footer and the content modules in turn. Content modules that
 * report they are finished are dropped, the rest carry on to the next page, and once none remain
 * the document is written to the file.
 */
using Peltator.Pdf.Generator.Domain;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.OptionalContent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peltator.Pdf.Generator
{
    public sealed class Document
    {
        /// <summary>
        /// Template modules found in the input; they are cloned for each Create call, and only the
        /// clones are drawn.
        /// </summary>
        private IHeaderModule _header = null;
        private IFooterModule _footer = null;
        private PageProperties _pageProperties;
        private List<IContentModule> _contents = null;
        
        /// <summary>
        /// Working copies drawn for the current document; finished content modules are removed from
        /// this list as pages are filled.
        /// </summary>
        private IHeaderModule _headerCurrentJob = null;
        private IFooterModule _footerCurrentJob = null;
        private List<IContentModule> _contentsCurrentJob = null;

        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }

        public bool Create(PrintModules printModules, FileInfo file, Domain.FontFace fontFace = Domain.FontFace.Helvetica, double fontSize = 10d)
        {
            try
            {
                // The numeric value of Domain.FontFace is converted straight into
                // PdfStandardFontFace, so both enums must keep matching values. The page is A4
                // portrait, using the margins set on this instance.
                _pageProperties = new PageProperties(PageOrientation.Portrait, PageSize.A4, MarginLeft, MarginTop, MarginRight, MarginBottom)
                {
                    StandardFontFace = (Xfinium.Pdf.Graphics.PdfStandardFontFace)Enum.ToObject(typeof(Xfinium.Pdf.Graphics.PdfStandardFontFace), (int)fontFace),
                    StandardFontSize = fontSize
                };

                // The Find methods remove what they take, so the caller's collection loses its
                // first header, its first footer and every content module.
                if (printModules != null)
                {
                    FindHeader(printModules);
                    FindFooter(printModules);
                    FindContents(printModules);
                }

                //Current job
                _headerCurrentJob = _header == null ? null : (IHeaderModule)_header.Clone();
                _footerCurrentJob = _footer == null ? null : (IFooterModule)_footer.Clone();
                // With no content modules an empty list is used, so DrawPage reports the document
                // finished after the first page.
                _contentsCurrentJob = Clone(_contents ?? new List<IContentModule>());

                PdfFixedDocument document = new PdfFixedDocument();
                PdfDocumentInformation info = new PdfDocumentInformation
                {
                    Author = "J. Doe",
                    Title = "Test PDF",
                    Keywords = "test, pdf",
                    ModifyDate = DateTime.Now
                }; //document properties

                document.OptionalContentProperties = new PdfOptionalContentProperties();
                // UseOC asks the viewer to open with the optional content (layers) panel shown.
                document.DisplayMode = PdfDisplayMode.UseOC;
                document.DocumentInformation = info;

                // The loop ends only when DrawPage reports that no content remains.
                ushort pageIndex = 0; //zero based page index;
                while (true)
                {
                    PdfPage page = document.Pages.Add();
                    _pageProperties.SetPageSizeSettings(ref page);
                    if (DrawPage(pageIndex, page))
                        break;
                    pageIndex++;
                }

                Save(document, file);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool DrawPage(ushort pageNumber, PdfPage page)
        {
            // Modules receive a one-based page number, so pageIndex 0 arrives as 1.
            pageNumber++;

            //page header
            double left = MarginLeft;
            double top = MarginTop;
            double width = page.Width - MarginLeft - MarginRight;
            double height = page.Height - MarginTop - MarginBottom;

            // The content area starts inside the margins. Header and footer take it by ref and may
            // shrink it, and each content module then continues from where the previous one left
            // it.
            PdfVisualRectangle bounds = new PdfVisualRectangle(left, top, width, height);

            if (_headerCurrentJob != null)
                _headerCurrentJob.Draw(pageNumber, page, _pageProperties, ref bounds);

            if (_footerCurrentJob != null)
                _footerCurrentJob.Draw(pageNumber, page, _pageProperties, ref bounds);
            
            //Content
            if (_contentsCurrentJob.Count > 0)
            {
                // Only the first module drawn on a page is marked IsFirstContentOnPage.
                List<int> removeHandled = new List<int>();
                bool isFirstContent = true;

                for (int i = 0; i < _contentsCurrentJob.Count; i++)
                {
                    _contentsCurrentJob[i].IsFirstContentOnPage = isFirstContent;
                    isFirstContent = false;//only on the first

                    // A module returning false has used up the page and still has more to draw, so
                    // the modules after it wait for the next page.
                    if (!_contentsCurrentJob[i].Draw(pageNumber, page, _pageProperties, ref bounds)) break;
                    else removeHandled.Add(i);
                }

                // Handled indices always form the prefix 0..k-1. Removing positions k-1 down to 0
                // therefore drops exactly the finished modules and leaves the unfinished one at
                // the front for the next page.
                for (int i = removeHandled.Count - 1; i >= 0; i--)
                    _contentsCurrentJob.RemoveAt(i);

                return _contentsCurrentJob.Count == 0;
            }

            return true;
        }

        private void Save(PdfFixedDocument document, FileInfo file)
        {
            // FileMode.Create replaces any existing file.
            Stream stream = file.Open(FileMode.Create);//Open the stream
            document.Save(stream);//And save
            stream.Flush();
            stream.Close();
        }

        private void FindContents(PrintModules printModules)
        {
            _contents = new List<IContentModule>();
            int index;
            // Repeated search-and-remove keeps the content modules in their original order.
            while ((index = GetIndexOfModuleType(printModules, typeof(IContentModule))) != -1)
            {
                _contents.Add(printModules[index] as IContentModule);
                printModules.RemoveAt(index);
            }
        }

        private void FindFooter(PrintModules printModules)
        {
            int index = GetIndexOfModuleType(printModules, typeof(IFooterModule));
            if (index != -1)
            {
                _footer = printModules[index] as IFooterModule;
                printModules.RemoveAt(index);
            }
        }

        private void FindHeader(PrintModules printModules)
        {
            int index = GetIndexOfModuleType(printModules, typeof(IHeaderModule));
            if (index != -1)
            {
                _header = printModules[index] as IHeaderModule;
                printModules.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns the index of the first module whose type has an interface of moduleType's name
        /// that is moduleType itself, or -1 when none does.
        /// </summary>
        private int GetIndexOfModuleType(PrintModules printModules, Type moduleType)
        {
            return printModules.Select((v, i) => new { Value = v, Index = i })
                .Where(r => r.Value.GetType().GetInterface(moduleType.Name) == moduleType).Select(r => r.Index).DefaultIfEmpty(-1).First();
        }

        /// <summary>
        /// Each module's Clone is called, so drawing state such as remaining text lives on the
        /// copies. Modules cloned with MemberwiseClone still share reference-typed members with the
        /// template.
        /// </summary>
        private List<IContentModule> Clone(List<IContentModule> contents)
        {
            List<IContentModule> result = new List<IContentModule>();
            foreach(IContentModule item in contents)
            {
                result.Add((IContentModule)item.Clone());
            }
            return result;
        }
    }
}
