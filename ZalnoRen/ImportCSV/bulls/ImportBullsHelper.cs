/*
 * Imports bull master data from semicolon-separated text files found in an import folder into the
 * bulls repository. Import picks the first file whose path matches one of four expected names and
 * passes it to ReadAndValidateCurrentBullFile. That method reads it line by line, calling
 * ValidateFarmElements on each row. The validators store the parsed bull number, price and
 * test-bull codeset in instance fields, which the reader then uses to build a Bull, so
 * ResetAllValues must run before every row. Depending on the file name, the collected bulls are
 * inserted as new rows or used to update existing ones.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.bulls
{
    /// <summary>
    /// Holds per-row parse results in fields, so one instance carries state between the validator
    /// calls and the row reader; the set of bull numbers seen is never cleared and keeps growing
    /// across every row read by this instance.
    /// </summary>
    public class ImportBullsHelper : ImportHelper
    {
        /// <summary>
        /// Column layout of one row after splitting on ';': 0 name, 1 father's name, 2 mother's
        /// father's name, 3 bull number, 4 price, 5 test-bull flag, 6 breed; a row needs at least 7
        /// fields.
        /// </summary>
        private int BULLS_AMOUNT_OF_ELEMENTS = 7;
        private int BULL_NAME = 0;
        private int BULL_NAME_OF_FATHER = 1;
        private int BULL_NAME_FATHER_OF_MOTHER = 2;
        private int BULL_NUMBER_OF_BULL = 3;
        private int BULL_PRICE = 4;
        private int BULL_IS_TEST_BULL = 5;
        private int BULL_BREED = 6;
        /// <summary>
        /// Every bull number accepted so far, used by IsBullNumberValid to reject a second row with
        /// the same number.
        /// </summary>
        private List<string> _listOfBullNumbers = new List<string>();
        /// <summary>
        /// Set by IsTestBullValidCodeset for the current row and cleared by ResetAllValues; the row
        /// reader passes it to the new Bull through the IsTestBull property.
        /// </summary>
        private Codeset _isTestBull = null;
        private decimal _priceOfBull = 0;
        private string _numberOfBull;
        public Codeset IsTestBull
        {
            get { return _isTestBull; }
            set { _isTestBull = value; }
        }

        private User _currentRegularTechnician;

        IRepositoryBulls _bullsRepo;
        IRepositoryCodesets _codesetsRepo;

        public ImportBullsHelper(IRepositoryBulls bullsRepo, IRepositoryCodesets codesetsRepo) : base()
        {
            _bullsRepo = bullsRepo;
            _codesetsRepo = codesetsRepo;
        }

        /// <summary>
        /// Calls contAct with the codesets repository, or reports a message through errAct without
        /// calling contAct when it is null, so callers only get a value written inside their
        /// callback.
        /// </summary>
        private void GetRepositoryCodesets(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("RepositoryCodesets object  in ImportBullsHelper is not initialized!");
                return;
            }
            contAct(_codesetsRepo);
        }

        /// <summary>
        /// Same guard as GetRepositoryCodesets, applied to the bulls repository.
        /// </summary>
        private void GetRepositoryBulls(Action<IRepositoryBulls> contAct, Action<string> errAct)
        {
            if (_bullsRepo == null)
            {
                errAct("RepositoryBulls object in ImportBullsHelper is not initialized!");
                return;
            }
            contAct(_bullsRepo);
        }

        /// <summary>
        /// Returns true when no bull file is present, so a missing file counts as nothing to import
        /// rather than as a failure; otherwise returns the result of reading the file and saving it
        /// to the repository.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee,
            ref List<ImportErrorProtocol> listOfErrors)
        {
            _currentRegularTechnician = currentTechnician;
            var importSuccessful = false;
            _viewHelper = viewHelper;

            // Expected names combine the trimmed personal number and employee number; for example
            // "123" and "45" give "123_45_n.bu2" for new bulls and "123_45_e.bu2" for existing
            // ones.
            string fileNameNew = currentTechnician.PersonalNumber.Trim() + "_" + numberOfEmployee.Trim() + "_n.bu2";
            string fileNameExisting = currentTechnician.PersonalNumber.Trim() + "_" + numberOfEmployee.Trim() + "_e.bu2";
            string fileNameNewDemoExtern = "Bull2.neu";
            string fileNameExistingDemoExtern = "Bull2.ein";

            // Filters by substring on the full path, so a name that only contains an expected name
            // also matches; the branches below add an EndsWith check to require an exact suffix.
            var allFilesForBulls = Directory.GetFiles(importFilesPath)
                .Where(name => name.Contains(fileNameNew) || name.Contains(fileNameExisting) || name.Contains(fileNameNewDemoExtern) || name.Contains(fileNameExistingDemoExtern)).ToArray();
            if (allFilesForBulls == null || allFilesForBulls.Length == 0) 
            {
                Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageBullsFileMissing), new object[0]);
                return true;
            }
            List<Bull> listOfCurrentBullsToImport = null;

            // Only the first matching path is processed; any other matching files are left unread
            // in this call.
            var filePathBullImport = allFilesForBulls[0];
            if (filePathBullImport != null && filePathBullImport.Length > 0)
            {
                //1. neue Bullen    //_n.bu2
                if (filePathBullImport.Contains(fileNameNew) && File.Exists(filePathBullImport) && filePathBullImport.EndsWith(fileNameNew))
                {
                    var bullsReadingAndValidatingSuccessful = ReadAndValidateCurrentBullFile(filePathBullImport, fileNameNew,
                        ref listOfErrors,
                        ref listOfCurrentBullsToImport);
                    // The reader returns false only when the file is gone or an exception was
                    // thrown; rows that fail validation are recorded in listOfErrors while the
                    // valid rows are still saved.
                    if (bullsReadingAndValidatingSuccessful)
                    {
                        // Files for new bulls are inserted, while files for existing bulls in the
                        // next branch go through UpdateBullsInDatabase instead.
                        importSuccessful = _bullsRepo.CreateNewBullsInDatabase(listOfCurrentBullsToImport);
                        if (!importSuccessful)
                        {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBullsIntoDB), new object[0]);
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBullsWereImported), new object[0]);
                        importSuccessful = false;
                    }
                    return importSuccessful;
                }

                //2. bestehende Bullen    _e.bu2
                else if (filePathBullImport.Contains(fileNameExisting) && File.Exists(filePathBullImport) && filePathBullImport.EndsWith(fileNameExisting))
                {
                    var bullsReadingAndValidatingSuccessful = ReadAndValidateCurrentBullFile(filePathBullImport, fileNameExisting,
                        ref listOfErrors,
                        ref listOfCurrentBullsToImport);
                    if (bullsReadingAndValidatingSuccessful)
                    {
                        importSuccessful = _bullsRepo.UpdateBullsInDatabase(listOfCurrentBullsToImport);
                        if (!importSuccessful)
                        {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBullsIntoDB), new object[0]);
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBullsWereImported), new object[0]);
                        importSuccessful = false;
                    }
                    return importSuccessful;
                }


                //DemoExtern Import
                //3. neue Bullen
                else if (filePathBullImport.Contains(fileNameNewDemoExtern) && File.Exists(filePathBullImport) && filePathBullImport.EndsWith(fileNameNewDemoExtern))
                {
                    // The demo file for new bulls takes the same insert path as the regular
                    // new-bulls file, and fileNameNew is the name written to error records and log
                    // lines.
                    var bullsReadingAndValidatingSuccessful = ReadAndValidateCurrentBullFile(filePathBullImport, fileNameNew,
                        ref listOfErrors,
                        ref listOfCurrentBullsToImport);
                    if (bullsReadingAndValidatingSuccessful)
                    {
                        importSuccessful = _bullsRepo.CreateNewBullsInDatabase(listOfCurrentBullsToImport);
                        if (!importSuccessful)
                        {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBullsIntoDB), new object[0]);
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBullsWereImported), new object[0]);
                        importSuccessful = false;
                    }
                    return importSuccessful;
                }

                //DemoExtern Import
                //4. bestehende Bullen
                else if (filePathBullImport.Contains(fileNameExistingDemoExtern) && File.Exists(filePathBullImport) && filePathBullImport.EndsWith(fileNameExistingDemoExtern))
                {
                    // The demo file for existing bulls takes the update path, and its own file
                    // name is used in error records.
                    var bullsReadingAndValidatingSuccessful = ReadAndValidateCurrentBullFile(filePathBullImport, fileNameExistingDemoExtern,
                        ref listOfErrors,
                        ref listOfCurrentBullsToImport);
                    if (bullsReadingAndValidatingSuccessful)
                    {
                        importSuccessful = _bullsRepo.UpdateBullsInDatabase(listOfCurrentBullsToImport);
                        if (!importSuccessful)
                        {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveBullsIntoDB), new object[0]);
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllBullsWereImported), new object[0]);
                        importSuccessful = false;
                    }
                    return importSuccessful;
                }
                else
                {
                    importSuccessful = false;
                }
            }
            return importSuccessful;
        }

        /// <summary>
        /// Replaces listOfBullsToImport with a new list, then adds one Bull per valid non-blank
        /// row. A row that fails validation goes to listOfErrors and the reading continues. Returns
        /// false only if the file is missing or reading throws.
        /// </summary>
        public bool ReadAndValidateCurrentBullFile(string filePath, string nameOfFile,
          ref List<ImportErrorProtocol> listOfErrors,
          ref List<Bull> listOfBullsToImport)
        {
            Log.InfoFormat("Die Bullen-Datei [" + nameOfFile + "] wird importiert...", new object[0]);

            listOfBullsToImport = new List<Bull>();

            Bull curBull = null;
            bool returnResult = true;
            // Zero-based column index of the last failing field, or -1 when the failure does not
            // concern a single column.
            var currentField = -1;

            try
            {

                // Textdatei einlesen.
                if (File.Exists(filePath))
                {
                    using (FileStream fileDate = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (TextReader textReader = (TextReader)new StreamReader(fileDate, _encoding))
                        {
                            string userData;
                            // Counts every physical line, blank ones included, so logged row
                            // numbers match the line numbers in the file.
                            int rowCount = 1;
                            ErrorType errTyp = ErrorType.None;

                            while ((userData = textReader.ReadLine()) != null)
                            {
                                currentField = -1;
                                // Clears the previous row's number, price and codeset so values
                                // from an earlier row cannot reach the current Bull.
                                ResetAllValues();
                                errTyp = ErrorType.None;
                                var elemente = userData.Split(';');


                                // Blank and whitespace-only lines are skipped silently, produce no
                                // error record and still advance rowCount.
                                if (userData.Length > 0 && userData.Trim() != "")
                                {
                                    if (ValidateFarmElements(elemente, ref errTyp, ref currentField))
                                    {
                                        // Re-checks the values that ValidateFarmElements stored as
                                        // side effects for this row before a Bull is built from
                                        // them.
                                        if (_isTestBull != null && _numberOfBull.Length == 8 )
                                        {
                                            // The constructor arguments are in a different order
                                            // from the file columns: name, number, test-bull
                                            // codeset, breed, father, mother's father, price.
                                            curBull = new Bull(elemente[BULL_NAME], _numberOfBull, IsTestBull, elemente[BULL_BREED],
                                                elemente[BULL_NAME_OF_FATHER], elemente[BULL_NAME_FATHER_OF_MOTHER],
                                                _priceOfBull);
                                        }
                                        else
                                        {
                                            // The expression turns the zero-based column into a
                                            // one-based position for the protocol and leaves -1
                                            // unchanged; for example, an invalid price at index 4
                                            // is recorded as field 5.
                                            listOfErrors.Add(new ImportErrorProtocol(nameOfFile, errTyp, userData,
                                                currentField != -1 ? ++currentField : currentField = -1,
                                                _currentRegularTechnician.PersonalNumber));
                                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinBullsImport) + "|Error:" + errTyp + " | Datei:" + nameOfFile + " | ZeilenNr:" + rowCount + " | Inhalt:" + userData + " |", new object[0]);
                                        }
                                        if (curBull != null)
                                        {
                                            listOfBullsToImport.Add(curBull);
                                        }
                                    }
                                    else
                                    {
                                        listOfErrors.Add(new ImportErrorProtocol(nameOfFile, errTyp, userData,
                                            currentField != -1 ? ++currentField : currentField = -1,
                                            _currentRegularTechnician.PersonalNumber));
                                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinBullsImport) + "|Error:" + errTyp + " | Datei:" + nameOfFile + " | ZeilenNr:" + rowCount + " | Inhalt:" + userData + " |", new object[0]);
                                    }
                                }
                                rowCount++;
                            }
                            // Both using blocks dispose the reader and stream even without this
                            // call, including when an exception leaves the loop.
                            textReader.Close();
                        }
                    }
                }
                else
                {
                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageBullsFileMissing), new object[0]);
                    returnResult = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading or validating ends the whole file with false; bulls
                // added to the list before the exception are not saved, because Import only saves
                // when the result is true.
                Log.ErrorFormat("ImportBullsHelper::ReadAndValidateCurrentBullFile::Exception:" + ex.Message, new object[0]);
                returnResult = false;
            }
            return returnResult;
        }


        /// <summary>
        /// Trims every field in place, so the caller's array holds trimmed values when it builds
        /// the Bull. Checks run in a fixed order: field count, bull number, price present, price
        /// format, test-bull codeset, then breed, and the first failure sets currentField and
        /// errorType. The three name fields are not checked.
        /// </summary>
        public bool ValidateFarmElements(string[] elemente, ref ErrorType errorType, ref int currentField)
        {
            // Alle Leerzeichen am Anfang und Ende jedes Strings werden entfernt
            for (int i = 0; i < elemente.Count(); i++)
            {
                elemente[i] = elemente[i].Trim();
            }
            // Prüfen, ob genügend Informationen vorhanden sind
            if (elemente.Count() < BULLS_AMOUNT_OF_ELEMENTS)
            {
                currentField = -1;
                errorType = ErrorType.MissingValue;
                return false;
            }

            //numberOfBull  - Number of Bull
            if (!IsBullNumberValid(elemente[BULL_NUMBER_OF_BULL], ref errorType))
            {
                currentField = BULL_NUMBER_OF_BULL;
                return false;
            }

            // Prüfen, ob einen Preis angegeben ist
            if (elemente[BULL_PRICE].Length == 0)
            {
                currentField = BULL_PRICE;
                errorType = ErrorType.MissingValue;
                return false;
            }

            // priceOfBull    - Price
            if (!IsPriceValid(elemente[BULL_PRICE], ref errorType))
            {
                currentField = BULL_PRICE;
                return false;
            }

            // isTestBull    - Kz_Pruefbullen
            if (!IsTestBullValidCodeset(elemente[BULL_IS_TEST_BULL], ref errorType))
            {
                currentField = BULL_IS_TEST_BULL;
                return false;
            }
            // Breed
            if (elemente[BULL_BREED].Length == 0)
            {
                currentField = BULL_BREED;
                errorType = ErrorType.MissingValue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty flag falls back to the codeset whose name is the "no" test-bull value. A
        /// non-empty flag is looked up by group "KZ_PRUEFBULLE" and its value. A missing repository
        /// or an unknown value leaves the codeset null and returns CodesetMissing.
        /// </summary>
        public bool IsTestBullValidCodeset(string isTestBullStr, ref ErrorType errorType)
        {
            Codeset isTestBullsCodeset = null;
            if (isTestBullStr.Length == 0)
            {
                GetRepositoryCodesets(repo =>
                {
                    isTestBullsCodeset = repo.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString());
                }, err =>
                {
                    Log.Error(err);
                });
            }
            else
            {
                GetRepositoryCodesets(repo =>
                {
                    isTestBullsCodeset = repo.GetCodesetWithGroupAndValue("KZ_PRUEFBULLE", isTestBullStr);
                }, err =>
                {
                    Log.Error(err);
                });
            }
            if (isTestBullsCodeset == null)
            {
                errorType = ErrorType.CodesetMissing;
                return false;
            }
            else
            {
                _isTestBull = isTestBullsCodeset;
                return true;
            }
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Float: "12.50" gives 12.50 and "1e3"
        /// gives 1000. "12,50" fails because thousands separators are not allowed, and the method
        /// then reports InvalidValue.
        /// </summary>
        public bool IsPriceValid(string priceOfBull, ref ErrorType errorType)
        {
            decimal localeValue;
            localeValue = 0;

            if (decimal.TryParse(priceOfBull, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out localeValue))
            {
                _priceOfBull = localeValue;
                return true;
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }
        }
        /// <summary>
        /// Requires exactly eight characters that parse to a positive int, so "12345678" passes
        /// while "00000000" (value 0) and "1234567" (seven characters) fail as InvalidValue. A
        /// number already seen in this instance is reported as BullNumberExisiting.
        /// </summary>
        public bool IsBullNumberValid(string numberOfBull, ref ErrorType errorType)
        {
            if (numberOfBull.Length == 8)
            {
                int intNumberOfBull = -1;
                if (int.TryParse(numberOfBull, out intNumberOfBull) && intNumberOfBull > 0)
                {
                    if (_listOfBullNumbers.Contains(numberOfBull))
                    {
                        errorType = ErrorType.BullNumberExisiting;
                        return false;
                    }
                    else
                    {
                        _listOfBullNumbers.Add(numberOfBull);
                        _numberOfBull = numberOfBull;
                        return true;
                    }
                }
                else
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }
        }
        /// <summary>
        /// Called at the start of every row so the validators start from empty values;
        /// _listOfBullNumbers is deliberately not cleared here, so duplicate detection spans the
        /// whole file.
        /// </summary>
        public void ResetAllValues()
        {
            _numberOfBull = "";
            _priceOfBull = 0;
            _isTestBull = null;
        }
    }
}
