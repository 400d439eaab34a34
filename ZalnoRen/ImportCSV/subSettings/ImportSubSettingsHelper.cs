/*
 * Reads the technician's settings file from the import directory and turns each semicolon line of
 * group, description and value into a Setting. The de-duplicated set is stored through the
 * settings repository in a single call. ParseAdvancedSettingsLine validates each line and records
 * bad ones in the shared error list. As each setting is accepted,
 * ProveIfAutomaticDataTransferOption reacts to a data-transfer switch, using the view helper
 * captured at the start of Import, so Import must run first. A missing file is not an error:
 * FileWasFound becomes false and Import still reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using Android.App;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.subSettings
{
    public class ImportSubSettingsHelper : ImportHelper
    {
        private IRepositorySettings _settingsRepo;
        private IRepositoryCodesets _codesetsRepo;

        /// <summary>
        /// This field hides the base-class field of the same name; only this one is set by Import
        /// and read by ProveIfAutomaticDataTransferOption.
        /// </summary>
        private IViewHelper _viewHelper;

        public ImportSubSettingsHelper(IRepositorySettings settingsRepo, IRepositoryCodesets codesetsRepo)
        {
            _settingsRepo = settingsRepo;
            _codesetsRepo = codesetsRepo;
        }

        /// <summary>
        ///  defines if the file to import was found
        /// </summary>
        public bool FileWasFound { get; private set; }

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            _viewHelper = viewHelper;

            Log.InfoFormat("Die Sonsitg-Einstellungen-Datei [" + importFilesPath + "] wird importiert...");

            try
            {

                // Because the list is passed by ref, a null list is replaced here and the caller
                // receives the new one.
                if (listOfErrors == null)
                    listOfErrors = new List<ImportErrorProtocol>();

                // Example: personal number 1234 and employee number 5678 give "1234_5678_e.es2".
                string fileName = $"{currentTechnician.PersonalNumber}_{numberOfEmployee}_e.es2";
                FileInfo importFileInfo = new FileInfo(Path.Combine(importFilesPath, fileName));
                if (importFileInfo.Exists)
                {
                    FileWasFound = true;
                }
                else
                {
                    Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageBullStockFileMissing));
                    FileWasFound = false;
                    // A missing file counts as success, and callers tell this case apart through
                    // FileWasFound.
                    return true;
                }

                List<Setting> settings = new List<Setting>();
                using (FileStream fileStream = new FileStream(importFileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (TextReader _tr = new StreamReader(fileStream, _encoding))
                {
                    String line = String.Empty;

                    int lineNumber = 0;
                    Setting setting = new Setting();

                    while ((line = _tr.ReadLine()) != null)
                    {
                        // lineNumber is one-based and counts every physical line, including lines
                        // that fail to parse.
                        lineNumber++;
                        if (ParseAdvancedSettingsLine(line, lineNumber, fileName, currentTechnician, out setting, ref listOfErrors))
                        {

                            // Only an exact match of group, description and value is dropped. Two
                            // lines with the same group and description but different values are
                            // both kept and passed to the repository.
                            Setting existingSetting = settings.Where(s =>
                                s.Group == setting.Group &&
                                s.Description == setting.Description &&
                                s.Value == setting.Value).FirstOrDefault();

                            if (existingSetting==null)
                            {
                                // This runs once per distinct setting, before storing, so the
                                // data-transfer switch takes effect even if the later save fails.
                                ProveIfAutomaticDataTransferOption(setting);
                                settings.Add(setting);
                            }
                        }

                    }
                    _tr.Close();
                }

                // Settings reach the repository only after the whole file has been read. An
                // exception anywhere before this point stores nothing, and Import returns false.
                _settingsRepo.InsertOrReplaceAdvancedSettings(settings);
                return true;

            }
            catch (Exception e)
            {
                Log.ErrorFormat("{0} {1}", Application.Context.GetString(Resource.String.ErrorMessageImportOfBullStockFailed), e.Message);
                return false;
            }
        }

        private void ProveIfAutomaticDataTransferOption(Setting setting)
        {

            //prove if automatic data transfer should be turned off
            if (setting.Group == "DATATRANSFER" && setting.Description == "DATATRANSFER_ACTIVE" && setting.Value == "0")
            {
                _viewHelper.DatenUebertragungDeaktivieren();
            }
        }

        private bool ParseAdvancedSettingsLine(string line, int lineNumber, string fileName, User currentTechnician, out Setting setting, ref List<ImportErrorProtocol> listOfErrors)
        {
            Log.InfoFormat("Die SonstigenEinstellungen-Datei [" + fileName + "] wird importiert...");

            setting = new Setting();
            string[] elements = line.Split(';');

            // Fewer than three columns is recorded with field -1, meaning the whole row; columns
            // after the third are ignored.
            if (elements.Count() < 3)
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, ErrorType.ColumnCountsToSmall, line, -1, currentTechnician.PersonalNumber));
                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinSubSettingsImport)
                                 + " | Datei:" + fileName
                                 + " | ZeilenNr:" + lineNumber
                                 + " | Inhalt:" + line + " |");
                return false;

            }


            ErrorType errorType = ErrorType.None;
            string errMessage = Application.Context.GetString(Resource.String.ErrorMessageWithinBullStockImport);


            string group = elements[0].Trim();
            string desc = elements[1].Trim();
            string val = elements[2].Trim();

            // Group and description must be non-empty after trimming, and a failure is recorded
            // with field number 1. The value is not checked, so an empty value is accepted.
            if (group.Length == 0 || desc.Length == 0)
            {
                errorType = ErrorType.MissingValue;
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, 1, currentTechnician.PersonalNumber));
                Log.ErrorFormat(errMessage + " | Code:" + (int)errorType + " | Datei:" + fileName
                                 + " | ZeilenNr:" + lineNumber
                                 + " | Inhalt:" + line + " |");
                return false;

            }
            setting = new Setting(group, desc, val);
            return true;
        }
    }
}
