/*
 * Imports farm storage entries for the current technician from a semicolon-separated .lk2 file and
 * saves them through the SQLite farm storage repository. Import locates the file, and
 * ReadAndValidateFileStorageForFarm turns each line into a FarmStorage. ValidateFarmNumber and
 * IsNumber check the fields and leave the failure reason in _errorType, which the reader records
 * right after a failed check. A line with too few fields stops the whole read, whereas a bad field
 * value drops only its own line.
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

namespace ZalnoRen.ImportCSV.storageForFarms
{
    internal class ImportFarmsStoragesHelper : ImportHelper
    {
        /// <summary>
        /// Written by the validators, read right after a failed check and reset at the start of
        /// every line.
        /// </summary>
        private ErrorType _errorType = ErrorType.None;
        private RepositoryFarmStoragesSqlite _farmStorageRepo = new RepositoryFarmStoragesSqlite();

        public ImportFarmsStoragesHelper()
        { }

        /// <summary>
        /// Prüft ob der gegebene Wert eine Zahl ist.
        /// </summary>
        /// <param name="valueToProve">Wert der geprüft werden muss.</param>
        /// <param name="validValue">der gültige Wert</param>
        private bool IsNumber(string valueToProve, ref int validValue)
        {
            // A blank input counts as valid and yields 0, and otherwise only ASCII digits pass:
            // "4" gives 4, while "4a" gives InvalidValue and 0. An overlong digit string passes
            // the pattern, but int.TryParse leaves 0.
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
        /// Reads filePath line by line and appends one FarmStorage per accepted line, while file is
        /// only the name shown in logs and error entries. It returns false on a line with fewer
        /// than four fields or on any exception while opening or reading, and true otherwise, even
        /// if every line was rejected.
        /// </summary>
        private bool ReadAndValidateFileStorageForFarm(string filePath, string file, ref List<ImportErrorProtocol> listOfErrors, ref List<FarmStorage> listOfFarmStoragesToImport, User currentTechnician)
        {
            try
            {
                Log.InfoFormat("Die Lagorte Betriebe-Datei [" + file + "] wird importiert...");
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (TextReader tr = new StreamReader(fs, _encoding))
                    {
                        string line = string.Empty;
                        int lineNr = 0;

                        while ((line = tr.ReadLine()) != null)
                        {
                            string farmNr = "";
                            int container = 0;
                            int shelfe = 0;
                            FarmStorage farmStorage = new FarmStorage();
                            _errorType = ErrorType.None;
                            // Incremented before blank lines are skipped, so the logged number is
                            // the physical line in the file.
                            lineNr++;

                            // Layout: farm number;farm name;container;shelf, with extra fields
                            // ignored. Example: "87654321;Farm A;2;" yields Container 2 and Shelf
                            // 0.
                            string[] st = line.Split(';');
                            if (line.Length > 0 && line.Trim() != "")
                            {
                                // Returning here discards the whole file, because Import saves
                                // nothing after a false result, even rows already read.
                                if (st.Count() < 4)
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, ErrorType.InvalidValue, line, -1, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld: nicht alle Felder vorhanden | Inhalt:" + line + " |");
                                    return false;
                                }
                                if (ValidateFarmNumber(st[0].Trim(), ref farmNr))
                                    farmStorage.FarmNumber = farmNr;
                                else
                                {
                                    // The error type is FarmNumberIsMissing for a blank value and
                                    // FarmNumberIsInvalid for anything other than eight digits.
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 1, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 1 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                farmStorage.FarmName = st[1].Trim();
                                // Column 3 is checked before column 4, and the first failure ends
                                // the line, so at most one error entry is recorded per line.
                                if (!IsNumber(st[2].Trim(), ref container))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 3, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 3 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    farmStorage.Container = container;

                                if (!IsNumber(st[3].Trim(), ref shelfe))
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(file, _errorType, line, 4, currentTechnician.PersonalNumber));
                                    Log.ErrorFormat("|Error:" + _errorType + " | Datei:" + file + " | ZeilenNr:" + lineNr + "| Feld:" + 4 + " | Inhalt:" + line + " |");
                                    continue;
                                }
                                else
                                    farmStorage.Shelf = shelfe;

                                listOfFarmStoragesToImport.Add(farmStorage);
                            }
                        }
                        tr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Ein Fehler ist beim Import der Lagerorte nach Betriebe aufgetreten ex:" + ex.Message);
                return false;
            }
            return true;
        }

        private bool ValidateFarmNumber(string farmNumber, ref string farm)
        {
            // Requires exactly eight digits, such as "00012345"; a blank or malformed value leaves
            // farm empty and returns false.
            string pattern = @"^\d{8}$";
            if (!string.IsNullOrWhiteSpace(farmNumber) && Regex.IsMatch(farmNumber, pattern))
            {
                farm = farmNumber;
                _errorType = ErrorType.None;
                return true;
            }
            else if(string.IsNullOrWhiteSpace(farmNumber))
            {
                farm = "";
                _errorType = ErrorType.FarmNumberIsMissing;
                return false;
            }
            else
            {
                farm = "";
                _errorType = ErrorType.FarmNumberIsInvalid;
                return false;
            }
        }

        /// <summary>
        /// Returns true when no matching file exists, and false when reading aborts or no valid row
        /// remains; otherwise it returns the save result of SaveListOfStorageFarm.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            SettingsHelper settingshelper = new SettingsHelper();
            bool ret = false;
            this._viewHelper = viewHelper;
            string personalnumber = currentTechnician.PersonalNumber.ToString();
            string nrofemployee = settingshelper.GetCurrentNumberOfEmployee();
            // Example: personal number 1234 and employee number 07 give "1234_07_n.lk2".
            string fileName = personalnumber.Trim() + "_" + nrofemployee.Trim() + "_n.lk2";

            // The match is by substring of the full path, and only the first returned path is
            // read.
            var files = Directory.GetFiles(importFilesPath)
            .Where(name => name.Contains(fileName))
            .ToArray();
            if (files == null || files.Length == 0)
            {
                Log.InfoFormat(Android.App.Application.Context.GetString(Resource.String.MessageStorageForFarmsFileMissing));
                return true;
            }
            List<FarmStorage> listFarmStorageToSave = new List<FarmStorage>();
            string file = files[0];
            if (file != null && file.Length > 0)
            {
                bool validateOk = ReadAndValidateFileStorageForFarm(file, fileName, ref listOfErrors, ref listFarmStorageToSave, currentTechnician);
                // Saving requires both a completed read and at least one accepted row.
                if (validateOk && listFarmStorageToSave.Count > 0)
                {
                    ret = _farmStorageRepo.SaveListOfStorageFarm(listFarmStorageToSave);
                    if (!ret)
                        Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageImportOfFarmStoragesFailed));
                }
                else
                {
                    Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageNoValidFarmStoragesToSave));
                    ret = false;
                }
            }
            return ret;
        }
    }
}
