/*
 * Callbacks of a document browser: a file chosen by list position, and navigating back.
 */
namespace ZalnoRen.MVP.DocumentBrowser
{
    public interface IDocumentBrowserPresenter
    {
        void OnFileSelection(int position);

        void OnNavigateBack();
    }
}
