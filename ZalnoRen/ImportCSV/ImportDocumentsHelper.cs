/*
 * Moves each PDF in the import directory into a per-petition subfolder of the documents directory,
 * then writes an error protocol for any file that could not be moved. StartImportOfDocuments
 * drives the run and calls MoveFileToDocuments once per file. On failure MoveFileToDocuments adds
 * an entry to the shared listOfErrors instead of throwing, and that list is then handed to
 * WriteErrorToProtocolFile. The petition folder comes from the file name, where underscores stand
 * for slashes in the petition number. The protocol file sits in the export directory and is
 * written only when at least one error was collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android;
using Android.OS;
using Android.App;
using log4net;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV
{
    public class ImportDocumentsHelper
    {

        private IViewHelper viewHelper;
        readonly ILog logger = LogManager.GetLogger("ImportDocumentsHelper");

        /// <summary>
        /// MoveFileToDocuments appends to this list and StartImportOfDocuments passes it to the
        /// protocol writer.
        /// </summary>
        List<ImportErrorProtocol> listOfErrors = new List<ImportErrorProtocol>();
        string errorProtocolFilePath = "";

        public ImportDocumentsHelper(IViewHelper viewHelper)
        {
            this.viewHelper = viewHelper;
            // The name is fixed, so each protocol write replaces the file from the previous write.
            this.errorProtocolFilePath = Path.Combine(this.viewHelper.DirectoryExport, "ErrorProtocol.txt");
        }

        public void StartImportOfDocuments()
        {
            //pdf files in import directory
            string[] pdfFiles = Directory.GetFiles(viewHelper.DirectoryImport, "*.pdf");

            var numberOfPdfFiles = pdfFiles.Count();

            for (int i = 0; i < numberOfPdfFiles; i++)
            {
                //get the file path of the file
                string pdfFilePath = pdfFiles[i];
                // The returned path is ignored here; failures are already recorded in listOfErrors
                // by the callee.
                MoveFileToDocuments(pdfFilePath);
            }

            WriteErrorToProtocolFile(this.listOfErrors);
        }


        //other PDF-Files
        public string MoveFileToDocuments(string fileSrc)
        {
            try
            {
                // Only '/' is treated as the separator, as in Android paths, so the last segment
                // is the bare file name.
                var fileParts = fileSrc.Split('/');

                //the last entry must be the name of the petition, with _ instead of /
                var fileFiltered = fileParts.Last();

                // Everything up to and including the last underscore is the petition part. For
                // "123_45_report.pdf", LastIndexOf gives 6, so idStr is "123_45_", petitionNumber
                // is "123/45/" and the remaining file name is "report.pdf". With no underscore the
                // index is -1, idStr is empty, and the file lands directly in DirectoryDocuments
                // under its own name.
                var idStr = fileFiltered.Substring(0, fileFiltered.LastIndexOf('_') + 1);
                //get the petition from the name
                var petitionNumber = idStr.Replace('_', '/');
                //the rest is the filename of the pdf
                var drinkFile = fileFiltered.Substring(petitionNumber.Length);

                // Because petitionNumber contains slashes, Path.Combine yields nested folders, for
                // example Documents/123/45/.
                var documentPath = Path.Combine(viewHelper.DirectoryDocuments, petitionNumber);

                //create a subfolder for the petition, so that all the documents of one petition are collected
                var fileDocumentPath = Path.Combine(documentPath, drinkFile);

                if (!Directory.Exists(documentPath))
                {
                    // CreateDirectory also creates every missing parent level of the nested
                    // petition path.
                    Directory.CreateDirectory(documentPath);
                }

                //if the file exists delete it
                if (File.Exists(fileDocumentPath))
                {
                    // File.Move throws if the target exists, so an older document with the same
                    // name is deleted first and thereby replaced.
                    File.Delete(fileDocumentPath);
                }

                //move file to his destination directory
                File.Move(fileSrc, fileDocumentPath);


                // The caller gets the new location; the failure path returns an empty string
                // instead.
                return fileDocumentPath;
            }
            catch (Exception e)
            {
                User currentTechnician = new SettingsHelper().GetRegularTechnician();
                logger.ErrorFormat("ImportDocumentsHelper::MoveFileToDocuments::Exception:" + e.Message);
                // The error is logged and recorded with field number 0 and the regular
                // technician's personal number rather than rethrown, so one bad file does not stop
                // the loop over the remaining files.
                this.listOfErrors.Add(new ImportErrorProtocol(fileSrc, ErrorType.DocumentNotImported, e.Message, 0, currentTechnician.PersonalNumber));
                return string.Empty;
            }
        }

        void WriteErrorToProtocolFile(List<ImportErrorProtocol> listOfErrors) {
            if (listOfErrors.Count > 0) {
                logger.InfoFormat(Application.Context.GetString(Resource.String.StartWritingErrorProtocol));

                // FileMode.Create truncates an existing protocol, and FileShare.None keeps other
                // handles off the file while it is written.
                StreamWriter writer = new StreamWriter(new FileStream(this.errorProtocolFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None));

                foreach (ImportErrorProtocol importError in listOfErrors) {
                    // Each error becomes one line holding the technician number, file name,
                    // numeric error type, field number and recorded line text, separated by " : ".
                    writer.WriteLine(importError.RegularTechnicianNumber + " : " + importError.Filename + " : " + (int)importError.FailureType + " : " + importError.FieldNumber + " : " + importError.CurrentLine);
                }

                writer.Close();
            } else {
                logger.InfoFormat("Es sind keine Fehler beim Import der PDF-Dokumente aufgetreten!");
            }
        }
    }
}
