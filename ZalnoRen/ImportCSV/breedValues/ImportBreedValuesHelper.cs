/*
 * Imports a semicolon-separated breed value file into the database through the breed value
 * repository. Import looks in the import folder for a file named after the technician and the
 * employee number from the settings, or under a fixed older name, and hands the first match to
 * ReadAndValidateCurrentBreedValue. That method fills a DataTable of 83 string columns with the
 * lines that pass validation, using ValidateInteger for columns 38 to 55, and records rejected
 * lines in the caller's error list. Import then saves the table in one call and reports success
 * only when rows were read and the save worked.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Android.App;
using ZalnoRen.Database.RepositoryInterfaces;

namespace ZalnoRen.ImportCSV.breedValues
{
    public class ImportBreedValuesHelper : ImportHelper
    {
        private IRepositoryBreedValues _breedValuesRep;
        private SettingsHelper _settingsHelper = new SettingsHelper();

        private int[] intBreedValues = { };

        /// <summary>
        /// Konstruktor 
        /// </summary>
        /// <param name="breedValuesRep"></param>
        public ImportBreedValuesHelper(IRepositoryBreedValues breedValuesRep)
        {
            this._breedValuesRep = breedValuesRep;
        }

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            bool succesfull = false;
            bool result = true;
            this._viewHelper = viewHelper;
            // The name joins the trimmed personal number and the trimmed employee number from the
            // settings, so personal number "123" and employee number "45" give "123_45_n.zw2".
            string fileName = currentTechnician.PersonalNumber.Trim() + "_" + _settingsHelper.GetCurrentNumberOfEmployee().Trim() + "_n.zw2";
            string oldFileName = "Zucht2.neu";
            // Matching is by substring of the full path, so a file whose name merely contains one
            // of the two names is also picked up; only the first entry is read later.
            var arrFiles = System.IO.Directory.GetFiles(importFilesPath).Where(name => name.Contains(fileName) || name.Contains(oldFileName)).ToArray();
            // A missing file is logged as information and counted as success, so the overall
            // import goes on without breed values.
            if (arrFiles == null || arrFiles.Length == 0)
            {
                Log.InfoFormat(Application.Context.GetString(Resource.String.MessageChargesFileMissing));
                return true;
            }
            // Replaced inside ReadAndValidateCurrentBreedValue through the ref parameter; this
            // empty table only remains when neither branch below runs.
            DataTable operationTable = new DataTable();
            var chargePath = arrFiles[0];
            if (chargePath != null && chargePath.Length > 0)
            {
                // The path also has to end with the expected name, so a file such as
                // "123_45_n.zw2.bak" passes the filter above but is skipped here, and Import falls
                // through to return true.
                if (chargePath.Contains(fileName) && File.Exists(chargePath) && chargePath.EndsWith(fileName))
                {
                    ReadAndValidateCurrentBreedValue(chargePath, fileName, ref listOfErrors, ref operationTable, currentTechnician);
                    // Success depends only on whether any row reached the table, not on the
                    // boolean returned by the reader, so a file with some rejected lines still
                    // saves the good ones.
                    if (operationTable.Rows.Count > 0)
                    {
                        succesfull = _breedValuesRep.SaveImportedBreedValues(operationTable);
                        if (!succesfull)
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBreedValuesIntoDB));
                    }
                    else
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBreedValuesWereImported));

                    return succesfull;
                }
                else if (chargePath.Contains(oldFileName) && File.Exists(chargePath) && chargePath.EndsWith(oldFileName))
                {
                    ReadAndValidateCurrentBreedValue(chargePath, oldFileName, ref listOfErrors, ref operationTable, currentTechnician);
                    if (operationTable.Rows.Count > 0)
                    {
                        succesfull = _breedValuesRep.SaveImportedBreedValues(operationTable);
                        if (!succesfull)
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBreedValuesIntoDB));
                    }
                    else
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBreedValuesWereImported));
                    
                    return succesfull;
                }
            }
            // Reached when the first match fits neither branch; reported as success.
            return result;
        }

        /// <summary>
        /// Reads filePath line by line, splits each line at ';' and copies lines that pass the
        /// checks into dataTable as rows of 83 strings; fields after the 83rd are dropped. Returns
        /// false if any line was rejected or an exception occurred, and adds an ImportErrorProtocol
        /// for each rejection to listOfErrors.
        /// </summary>
        private bool ReadAndValidateCurrentBreedValue(string filePath, string fileName, ref List<ImportErrorProtocol> listOfErrors, ref DataTable dataTable, User currentTechnician)
        {
            Log.InfoFormat("Die Zuchtwert-Datei [" + fileName + "] wird importiert...");
            // Remembers the column being checked so the catch block can report where reading
            // stopped; it stays -1 until an integer column is reached.
            int errorColumn = -1;
            bool result = true;
            string lineContent = "";
            ErrorType errorValidate = ErrorType.None;
            //Alle gelesenen Importieren
            var alreadyCountetBreedValues = new List<string>();
            try
            {
                if (File.Exists(filePath))
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (TextReader tmpImportTextReader = new StreamReader(fileStream, _encoding))
                        {
                            int currentLineCounter = 1;
                            // Columns are named "0" to "82" and typed as string, so the repository
                            // receives the raw text, including the integer columns after
                            // validation.
                            dataTable = new DataTable();
                            for (int cnt = 0; cnt < 83; cnt++)
                            {
                                dataTable.Columns.Add(new DataColumn(cnt + "", typeof(string)));
                            }

                            while ((lineContent = tmpImportTextReader.ReadLine()) != null)
                            {
                                //Brauch ich zum Abspeichern
                                int currentIntBreedValue = -1;
                                Charge currentCargeItem = new Charge();
                                //Fehlerausgabe
                                errorValidate = ErrorType.None;
                                //Zeile teilen
                                string[] arrChargeColumns = lineContent.Split(new char[] { ';' });
                                // The key is recorded before the column count and integer checks,
                                // so when the first line for a key is rejected, a later line with
                                // the same key is still skipped.
                                if (!alreadyCountetBreedValues.Contains(arrChargeColumns[0]))
                                    alreadyCountetBreedValues.Add(arrChargeColumns[0]);
                                else
                                {
                                    Log.InfoFormat("Zuchtwerte für Bulle sind bereits vorhanden, damit wird diese Zeile nicht importiert.");
                                    continue;
                                }

                                // Short lines are logged and skipped before currentLineCounter is
                                // incremented, so the number shown in later messages counts only
                                // lines that got past this point.
                                if (arrChargeColumns.Count() < 83)
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(fileName, ErrorType.ColumnCountsToSmall, lineContent, -1, currentTechnician.PersonalNumber));
                                    this.Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinBullStockImport) +
                                        " | Datei:" + fileName + " | ZeilenNr:" + currentLineCounter + " | Inhalt:" + lineContent + " |");
                                    result = false;
                                    continue;
                                }

                                List<string> finalBreedValues = new List<string>();
                                for (int cnt = 0; cnt < 83; cnt++)
                                {
                                    #region Validierung von Int-Werten

                                    // Columns 38 to 55, eighteen fields, must hold integers of
                                    // zero or more.
                                    if (cnt >= 38 && cnt <= 55)
                                    {
                                        //Falls fehlerhafter Eintrag
                                        errorColumn = cnt;
                                        if (!ValidateInteger(arrChargeColumns[cnt], ref currentIntBreedValue, ref errorValidate))
                                        {
                                            listOfErrors.Add(new ImportErrorProtocol(fileName, errorValidate, lineContent, cnt, currentTechnician.PersonalNumber));
                                            // Breaking out leaves finalBreedValues shorter than
                                            // 83, so the check below drops the whole line and
                                            // marks the result as failed; a "-1" in column 40, for
                                            // example, stops after 40 values.
                                            break;
                                        }
                                    }
                                    #endregion
                                    finalBreedValues.Add(arrChargeColumns[cnt]);
                                }

                                if (finalBreedValues.Count == 83)
                                    dataTable.Rows.Add(finalBreedValues.ToArray());
                                else
                                    result = false;

                                currentLineCounter++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Beim Import der Bullenbestände ist ein Fehler aufgetreten ex:" + ex.Message);
                // Only a failure after an integer column was reached is written to the protocol;
                // earlier failures are only logged.
                if (lineContent.Length > 0 && errorColumn >= 0)
                {
                    listOfErrors.Add(new ImportErrorProtocol(fileName, errorValidate, lineContent, errorColumn, currentTechnician.PersonalNumber));
                }
                return false;
            }
            return result;
        }

        /// <summary>
        /// Accepts text that int.TryParse reads as a value of zero or more: "0" and "17" pass,
        /// while "-2", "" and "1.5" set errorType to InvalidValue and return false. On success the
        /// value goes to currentIntBreedValue and errorType is left untouched.
        /// </summary>
        private bool ValidateInteger(string breedValue, ref int currentIntBreedValue, ref ErrorType errorType)
        {
            int val = -1;
            if (int.TryParse(breedValue, out val) && val > -1)
            {
                currentIntBreedValue = val;
                return true;
            }
            errorType = ErrorType.InvalidValue;
            return false;
        }
    }
}
