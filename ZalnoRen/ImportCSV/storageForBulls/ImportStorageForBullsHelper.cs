/*
 * Imports bull storage entries for the current technician from a semicolon-separated file in the
 * import folder into the SQLite bull storage repository. Import builds the expected file name,
 * takes the first matching file and hands it to ReadAndValidateFileStorageForFarm, which parses
 * each line into a BullStorage and records rejected lines in the shared error list. IsNumber and
 * ValidateBullNumber report why a field failed through _errorType, which the reader reads right
 * after each failed call. The list is saved only when the read does not abort and yields at least
 * one entry.
 */
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalnoRen.ImportCSV.storageForBulls
{
    internal class ImportStorageForBullsHelper : ImportHelper
    {
        /// <summary>
        /// One repository instance, created with the helper, receives the parsed list on every
        /// Import call on this object.
        /// </summary>
        private RepositoryBullStoragesSqlite _bullStoragesRepo = new RepositoryBullStoragesSqlite();
        /// <summary>
        /// Holds the last validation outcome; the validators write it, the reader copies it into
        /// the error entry of a rejected line, and it is reset to None at the start of every line.
        /// </summary>
        private ErrorType _errorType = ErrorType.None;

        public ImportStorageForBullsHelper()
        { }

        /// <summary>
        /// Returns true when no matching file exists, so an absent file is not treated as a
        /// failure. Returns false when the read aborts or yields no valid rows, and otherwise
        /// returns the repository's save result. Rejected rows stay in listOfErrors even when the
        /// result is true.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            Log.InfoFormat("Die Bullenlagerorte-Datei [" + importFilesPath + "] wird importiert...");
            SettingsHelper settingshelper = new SettingsHelper();
            bool ret = false;
            this._viewHelper = viewHelper;
            string personalnumber = currentTechnician.PersonalNumber.ToString();
            string nrofemployee = settingshelper.GetCurrentNumberOfEmployee();
            // Example: personal number 1234 and employee number 07 from the settings give
            // "1234_07_n.lb2".
            string fileName = personalnumber.Trim() + "_" + nrofemployee.Trim() + "_n.lb2";

            // Matching is by substring of the full path, so a file with extra text before the
            // personal number also matches; only files[0] is read below.
            var files =  Directory.GetFiles(importFilesPath)
            .Where(name => name.Contains(fileName))
            .ToArray();
            if (files == null || files.Length == 0)
            {
                Log.InfoFormat(Android.App.Application.Context.GetString(Resource.String.MessageStorageForFarmsFileMissing));
                return true;
            }
            List<BullStorage> listFarmStorageToSave = new List<BullStorage>();
            string file = files[0];
            if (file != null && file.Length > 0)
            {
                bool validateOk = ReadAndValidateFileStorageForFarm(file, fileName, ref listOfErrors, ref listFarmStorageToSave, currentTechnician);
                // Both an aborted read and a file with zero accepted rows end in the error branch,
                // so nothing is saved and the result is false.
                if (validateOk && listFarmStorageToSave.Count > 0)
                {
                    ret = _bullStoragesRepo.SaveImportedBullStorages(listFarmStorageToSave);
                    if (!ret)
                        Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageImportOfBullStoragesFailed));
                }
                else
                {
                    Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageNoValidBullStoragesToSave));
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Opens filePath, while file is the expected name used only in logs and error entries. A
        /// line with fewer than six fields aborts with false, whereas a bad bull number or count
        /// only records an error and skips that line. Any exception is logged and turns into false.
        /// Rows appended before an abort stay in the list, but Import does not save them.
        /// </summary>
        private bool ReadAndValidateFileStorageForFarm(string filePath, string file, ref List<ImportErrorProtocol> listOfErrors, ref List<BullStorage> listOfFarmStoragesToImport, User currentTechnician)
        {
            try
            {
                Log.InfoFormat("Die LagerorteBulle-Datei [" + file + "] wird importiert...");
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (TextReader tr = new StreamReader(fs, _encoding))
                    {
                        string line = string.Empty;
                        int lineNr = 0;

                        while ((line = tr.ReadLine()) != null)
                        {
                            string bullNr = "";
                            int Free = 0;
                            int shelfFree = 0;
                            int prepaid = 0;
                            int shelfpReapaid = 0;

                            BullStorage bullStorage = new BullStorage();
                            _errorType = ErrorType.None;
                            // Counted before the blank-line check, so reported numbers match
                            // physical lines even when blank lines are skipped.
                            lineNr++;

                            // Layout: bull number;name;container free;shelf free;container
                            // prepaid;shelf prepaid, with fields past the sixth ignored. Example:
                            // "12345678;Name;3;;0;2" yields ShelfFree 0, because an empty count is
                            // read as zero.
                            string[] st = line.Split(';');
                            if (line.Length > 0 && line.Trim() != "")
                            {
                                // A single short line rejects the whole file, unlike the field
                                // checks below, which only skip their own line.
                                if (st.Count() < 6)
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, ErrorType.InvalidValue, line, -1, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld: nicht alle Felder vorhanden | Inhalt:" + line + " |");
                                    return false;
                                }
                                if (ValidateBullNumber(st[0].Trim(), ref bullNr))
                                    bullStorage.BullNumber = bullNr;
                                else
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 1, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 1 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                // Field numbers in error entries are 1-based; field 2, the name,
                                // is taken as is and never rejects a line.
                                bullStorage.BullName = st[1].Trim();
                                // Counts are checked in column order, and the first failure skips
                                // the line, so each line records at most one error entry.
                                if (!IsNumber(st[2].Trim(), ref Free))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 3, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 3 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    bullStorage.ContainerFree = Free;

                                if (!IsNumber(st[3].Trim(), ref shelfFree))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 4, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 4 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    bullStorage.ShelfFree = shelfFree;

                                if (!IsNumber(st[4].Trim(), ref prepaid))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 5, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 5 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    bullStorage.ContainerPrepaid = prepaid;

                                if (!IsNumber(st[5].Trim(), ref shelfpReapaid))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 6, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 6 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    bullStorage.ShelfPrepaid = shelfpReapaid;

                                listOfFarmStoragesToImport.Add(bullStorage);
                            }
                        }
                        tr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Beim Import der Lagerorten nach Bullen ist ein Fehler aufgetreten ex:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A blank value counts as valid and yields 0, and otherwise only ASCII digits pass: "12"
        /// gives 12, while "-3" or "1.5" give InvalidValue and 0. A digit string too large for int
        /// still matches the pattern; int.TryParse then leaves 0, and the method still returns
        /// true.
        /// </summary>
        private bool IsNumber(string valueToProve, ref int validValue)
        {
            string pattern = @"^[0-9]+$";
            if (!string.IsNullOrWhiteSpace(valueToProve) && Regex.IsMatch(valueToProve, pattern))
            {
                int.TryParse(valueToProve, out validValue);
                _errorType = ErrorType.None;
                return true;
            }
            else if(string.IsNullOrWhiteSpace(valueToProve))
            {
                validValue = 0;
                _errorType = ErrorType.None;
                return true;
            }
            else
            {
                validValue = 0;
                _errorType = ErrorType.InvalidValue;
                return false;
            }
        }

        /// <summary>
        /// Requires exactly eight digits, so "12345678" passes. "1234567" gives InvalidBullNumber
        /// and a blank value gives MissingBullNumber, and bull is set to an empty string in both
        /// failing cases.
        /// </summary>
        private bool ValidateBullNumber(string bullNumber, ref string bull)
        {
            string pattern = @"^\d{8}$";
            if (!string.IsNullOrWhiteSpace(bullNumber) && Regex.IsMatch(bullNumber, pattern))
            {
                bull = bullNumber;
                _errorType = ErrorType.None;
                return true;
            }
            else if(string.IsNullOrWhiteSpace(bullNumber))
            {
                bull = "";
                _errorType = ErrorType.MissingBullNumber;
                return false;
            }
            else
            {
                bull = "";
                _errorType = ErrorType.InvalidBullNumber;
                return false;
            }
        }
    }
}
