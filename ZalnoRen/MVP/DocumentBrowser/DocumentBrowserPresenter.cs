/*
 * Lets the user browse folders and PDF files under the documents directory supplied by the view
 * helper. The view's MyViewCreated event triggers InitializeView, which attaches the presenter and
 * lists the current folder. Selecting a folder pushes the current path onto a history list and
 * descends into it, and selecting a file opens it as a PDF. Navigating back pops the history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.DocumentBrowser
{
	public class DocumentBrowserPresenter : IDocumentBrowserPresenter, IPresenter
    {
        private IDocumentBrowserView documentBrowserView;
        private IViewHelper viewHelper;

        private string path = "";
        List<FileDocument> listFileDocuments;
        List<string> listPaths = new List<string>();

        public DocumentBrowserPresenter(IDocumentBrowserView view, IViewHelper viewManager)
        {
            this.documentBrowserView = view;
            this.viewHelper = viewManager;
            documentBrowserView.MyViewCreated += InitializeView;
            path = viewHelper.DirectoryDocuments;
        }

        void SetDefaultValues()
        {
			// try to show usable path
			string cleanPath = path.Replace(viewHelper.DirectoryDocuments, "");
			if (cleanPath.Length == 0)
				cleanPath = "/";
            documentBrowserView.SetPath(cleanPath);
            GetFileDocuments();
            documentBrowserView.ShowFileDocumentList(listFileDocuments);
        }

        /// <summary>
        /// Folders are listed before PDF files, each named by the text after its last /; both loops
        /// start their ids at 0, so a folder and a file can share an id.
        /// </summary>
        void GetFileDocuments()
        {
            listFileDocuments = new List<FileDocument>();

            var foldersInDir = Directory.EnumerateDirectories(path);
            for (int i = 0; i < foldersInDir.Count(); i++)
            {
                FileDocument doc = new FileDocument(i, 0, foldersInDir.ElementAt(i).Split('/').Last(), foldersInDir.ElementAt(i), true);

                listFileDocuments.Add(doc);
            }


            var filesInDir = Directory.EnumerateFiles(path, "*.pdf");
            for (int i = 0; i < filesInDir.Count(); i++)
            {
                FileDocument doc = new FileDocument(i, 0, filesInDir.ElementAt(i).Split('/').Last(), filesInDir.ElementAt(i), false);

                listFileDocuments.Add(doc);
            }
        }
        #region IPresenter
        public object GUI
        {
            get { return documentBrowserView; }
        }
        public void InitializeView()
        {
            documentBrowserView.onAttach(this);
            SetDefaultValues();
        }
        #endregion

        public void OnFileSelection(int position)
        {
            // position indexes the list built by GetFileDocuments, so it must match the order in
            // which the view shows the entries.
            FileDocument selectedFile = listFileDocuments[position];
            Console.WriteLine(selectedFile.Path);
            if (selectedFile.IsDirectory)
            {
                listPaths.Add(path);
                path = selectedFile.Path;
                SetDefaultValues();
                return;
            }
            viewHelper.ShowPDF(selectedFile.Path);
        }

        public void OnNavigateBack()
        {
            // At the root the history is empty and going back does nothing.
            if (listPaths.Count > 0)
            {
                
                path = listPaths.Last();
                listPaths.Remove(path);
                SetDefaultValues();
            }
            
            
        }
    }
}
