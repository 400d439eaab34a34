/*
 * Document browser contract: the presenter shows a list of FileDocument entries and sets the path
 * to display.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.DocumentBrowser
{
    public interface IDocumentBrowserView : IView<IDocumentBrowserPresenter>, IFragmentView
    {
        void ShowFileDocumentList(List<FileDocument> documents);

        void SetPath(string path);
    }
}
