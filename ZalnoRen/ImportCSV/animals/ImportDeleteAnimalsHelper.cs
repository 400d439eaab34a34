/*
 * Reads a semicolon-separated file of farm-number;ear-number lines and deletes the matching
 * animals from the database. Import finds the file for the current technician and calls
 * ReadAndValidateCurrentAnimalFile. That method loads the country codes and farms once, then
 * checks each line with ValidateAnimalElements, IsFarmNumberValid and IsEarNumberValid. It
 * collects the matching database animals in _listOfValidatedAnimals and records bad lines in the
 * caller's error list. DeleteAnimals then removes every collected animal. Per-line state lives in
 * instance fields that ResetAllValues clears before each line, so these calls must run in that
 * order on one instance and not in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using static Android.App.Application;

namespace ZalnoRen.ImportCSV.animals
{

    public class ImportDeleteAnimalsHelper : ImportHelper
    {
        /// <summary>
        /// Set only through the constructor; the lookups below reach the repositories through the
        /// GetRepository wrappers, which report an error instead of calling a null repository.
        /// </summary>
        public IRepositoryCodesets _codesetsRepo;
        public IRepositoryFarms _farmsRepo;
        public IRepositoryAnimals _animalRepo;
        /// <summary>
        /// A line must split into at least this many columns: index 0 holds the farm number and
        /// index 1 the ear number; further columns are ignored.
        /// </summary>
        private const int ANIMALS_NUMBER_OF_ELEMENTS = 2;
        private const int ANIMAL_FARMNUMBER = 0;
        private const int ANIMAL_EARNUMBER = 1;

        /// <summary>
        /// Set only after an ear number passes every check in IsEarNumberValid, so it stays empty
        /// for a rejected line and blocks the database lookup.
        /// </summary>
        private string _earNumberOfAnimal = "";
        private Codeset _currentCountryCodeOfAnimal;
        /// <summary>
        /// Loaded once per file read and searched in memory for each line, so the farm lookup costs
        /// no database query per line.
        /// </summary>
        private List<Farm> _currentExisitingFarms;
        private List<Codeset> _currentExisitingCountryCodes;
        /// <summary>
        /// Rebuilt on each read; it is both the delete list used by DeleteAnimals and the duplicate
        /// set checked by IsEarNumberValid.
        /// </summary>
        private List<Animal> _listOfValidatedAnimals;
        private ErrorType _errorType = ErrorType.None;
        private Farm _currentFarmOfAnimal;
        private User _currentRegularTechnician;

        /// <summary>
        /// Zero-based column of the failing field, or -1 when the line has too few columns; error
        /// entries report it one-based, so column 1 (ear number) is logged as field 2.
        /// </summary>
        private int _currentFieldNumber;
        private ILog _logger = LogManager.GetLogger("ImportDeleteAnimalsHelper");

        public ImportDeleteAnimalsHelper(IRepositoryCodesets codesetsRepo, IRepositoryFarms farmsRepo, IRepositoryAnimals animalRepo)
        {
            InitializeRepositories(codesetsRepo, farmsRepo, animalRepo);
        }

        /// <summary>
        /// Returns false only when the reference data is empty or missing, the file is absent, or
        /// reading throws; single bad lines are only added to listOfErrors and do not make the
        /// result false.
        /// </summary>
        public bool ReadAndValidateCurrentAnimalFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors)
        {
            bool importSuccessfull = true;
            _logger.InfoFormat("Die TierLöschen-Datei [" + nameOfFile + "] wird importiert...");
            _listOfValidatedAnimals = new List<Animal>();

            // Because && short-circuits, empty country codes mean the farms are not queried on
            // this call, and the else branch then reports only what was actually loaded.
            if (GetExisitingCountryCodes() > 0 && GetExisitingFarms() > 0) 
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        using var readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        using TextReader reader = new StreamReader(readStream, _encoding);

                        string currentLine;
                        int lineCounter = 1;

                        while ((currentLine = reader.ReadLine()) != null)
                        {
                            // Clears the previous line's ear number and error so a valid line
                            // never inherits an earlier failure.
                            ResetAllValues();
                            _errorType = ErrorType.None;
                            // The line is split before the blank check, but blank lines are
                            // skipped and still advance lineCounter, so reported line numbers
                            // match the file.
                            var animalArr = currentLine.Split(';');
                            if ((currentLine.Length > 0) && (currentLine.Trim() != ""))
                            {
                                // _errorType is passed by ref, so the validators write the line's
                                // error straight into this field.
                                if (ValidateAnimalElements(animalArr, ref _errorType))
                                {
                                    GetFarmForAnimal(animalArr[ANIMAL_FARMNUMBER]);
                                    // The farm can still be unknown here although its number had a
                                    // valid format; GetFarmForAnimal then sets
                                    // FarmForAnimalIsInvalid, which the else branch reports.
                                    if (_currentFarmOfAnimal != null && _earNumberOfAnimal.Length == 15 && _currentCountryCodeOfAnimal != null)
                                    {
                                        Animal currentAnimal;
                                        var listAnimalResult = _animalRepo.GetAnimalWithEarnumber(_earNumberOfAnimal);
                                        // One ear number can exist on several farms, so only the
                                        // record whose farm number equals the line's farm is
                                        // chosen; for example an ear number found on farms 1 and 2
                                        // with the line naming farm 2 selects the second.
                                        currentAnimal = listAnimalResult.Where(a => a.Farm.Number == _currentFarmOfAnimal.Number).FirstOrDefault();
                                        if (currentAnimal != null)
                                        {
                                            _listOfValidatedAnimals.Add(currentAnimal);
                                        }
                                        else
                                        {
                                            _logger.ErrorFormat("Cant Find Current Animal in DB");
                                        }
                                    }
                                    else
                                    {
                                        // Any failure in this branch is reported against column 0,
                                        // the farm number, so it appears as field 1.
                                        _currentFieldNumber = 0;
                                        listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, currentLine,
                                         _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber)); ;
                                        _logger.ErrorFormat("Invalid Line:" + currentLine + ",Error:" + _errorType + " on Field:" + (_currentFieldNumber + 1));
                                    }
                                }
                                else
                                {
                                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, currentLine,
                                        _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                                    // Only this path logs the line counter; the error entry itself
                                    // carries the raw line and the field.
                                    _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageWhileImportAnimals) + " | Datei:" + nameOfFile + " | ZeilenNr:"
                                        + lineCounter + " | Inhalt:" + currentLine + " |");
                                }
                            }
                            lineCounter++;
                        }
                        reader.Close();
                    }
                    else
                    {
                        _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageAnimalsFileIsMissing));
                        importSuccessfull = false;
                        return importSuccessfull;
                    }
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("ImportAnimalsHelper::ReadAndValidateCurrentAnimalFile::Exception:" + ex.Message);
                    importSuccessfull = false;
                    return importSuccessfull;
                }
            }
            else
            {
                // The null checks tell a load failure, which leaves the list null, apart from an
                // empty table; only an empty table produces an error entry.
                if (_currentExisitingCountryCodes != null && _currentExisitingCountryCodes.Count == 0)
                {
                    _errorType = ErrorType.CountryCodeForAnimalIsMissing;
                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, "Länderkennungen fehlen", 0, _currentRegularTechnician.PersonalNumber));
                }
                if (_currentExisitingFarms != null && _currentExisitingFarms.Count == 0)
                {
                    _currentFieldNumber = 0;
                    _errorType = ErrorType.FarmForAnimalIsMissing;
                    // Missing farms are reported as field 1 and missing country codes as field 0,
                    // matching the two columns each lookup serves.
                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, "Betriebe fehlen", 1, _currentRegularTechnician.PersonalNumber));
                }

                _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageImportOfAnimalsFailed));
                importSuccessfull = false;
            }
          

            return importSuccessfull;
        }

        /// <summary>
        /// Called at the start of every line; country code and farm are not cleared here because
        /// each line's validation overwrites them.
        /// </summary>
        public void ResetAllValues()
        {
            _earNumberOfAnimal = "";
            _errorType = ErrorType.None;
        }

        /// <summary>
        /// Get the complete List of vaild CounryCodes
        /// </summary>
        /// <returns>Count of Codesets</returns>
        public int GetExisitingCountryCodes()
        {
            List<Codeset> listOfCodestsTemp = null;
            GetRepositoryCodesets(
                (repo) =>
                {
                    // Only codesets of this group are loaded; IsCountryCodeValid compares their
                    // SpecialValue with the first three characters of the ear number.
                    listOfCodestsTemp = repo.GetCodesetsWithGroup("KZ_LKZ");
                },
                (errorMessage) =>
                {
                    _logger.Error(errorMessage);
                }
            );

            _currentExisitingCountryCodes = listOfCodestsTemp;
            return listOfCodestsTemp.Count;
        }

        /// <summary>
        /// Accepts only a 15-character value; any other length leaves the previous ear number
        /// unchanged.
        /// </summary>
        public void GetAllTypesOfEarnumber(string earNumberOfAnimal)
        {
            if (earNumberOfAnimal.Length == 15)
            {
                _earNumberOfAnimal = earNumberOfAnimal;
            }
        }

        public bool IsEarNumberValid(string earNumber, string farmNumber, ref ErrorType errorType)
        {
            if (earNumber.Length > 0)
            {
                // The first three characters are taken as the country code; ValidateAnimalElements
                // calls this only when the ear number has EARNUMBER_LENGTH characters.
                var countryCodeString = earNumber.Substring(0, 3);
                IsCountryCodeValid(countryCodeString);
                if (_currentCountryCodeOfAnimal == null)
                {
                    errorType = ErrorType.CodesetMissing;
                    return false;
                }

                if (earNumber.Length == 15)
                {

                    long earNumberLong = -1;
                    // A 15-digit number fits in a long, whose maximum has 19 digits; a value such
                    // as "-12345678901234" parses but is negative and is rejected, and any
                    // non-digit makes the parse fail.
                    if (long.TryParse(earNumber, out earNumberLong))
                    {
                        if (earNumberLong < 0)
                        {
                            errorType = ErrorType.EarnumberOfAnimalIsInvalid;
                            return false;
                        }
                    }
                    else
                    {
                        errorType = ErrorType.EarnumberOfAnimalIsInvalid;
                        return false;
                    }

                    Animal animal = null;
                    if (_listOfValidatedAnimals != null)
                    {
                        // A line repeating an animal already collected from an earlier line with
                        // the same ear and farm number is rejected as EarNumberExisiting, so the
                        // delete list gets no second entry for it.
                        animal =  _listOfValidatedAnimals.Where(a => a.EarNumber == earNumber).Where(a => a.Farm.Number == farmNumber).FirstOrDefault();   
                    }
                    _animalRepo.GetAnimalWithEarnumberAndFarmnumber(earNumber, farmNumber);
                    if (animal != null)
                    {
                        errorType = ErrorType.EarNumberExisiting;
                        return false;
                    }
                    // Only reached after every check passes, which is what lets
                    // ReadAndValidateCurrentAnimalFile go on to the database lookup.
                    _earNumberOfAnimal = earNumber;

                }
            }

            return true;
        }

        /// <summary>
        /// Sets _currentFarmOfAnimal to the first loaded farm whose Number equals the text exactly,
        /// or to null with FarmForAnimalIsInvalid; no trimming or padding is done here.
        /// </summary>
        public void GetFarmForAnimal(string numberOfFarm)
        {
            Farm searchFarm = null;
            if (_currentExisitingFarms != null)
            {
                searchFarm = _currentExisitingFarms.Where(f => f.Number == numberOfFarm).FirstOrDefault();
            }

            _currentFarmOfAnimal = searchFarm;
            if (_currentFarmOfAnimal == null)
            {
                _errorType = ErrorType.FarmForAnimalIsInvalid;
            }
        }

        public void IsCountryCodeValid(string countryCodeString)
        {
            Codeset searchCountryCode = null;
            if (_currentExisitingCountryCodes != null)
            {
                searchCountryCode = _currentExisitingCountryCodes.Where(c => c.SpecialValue == countryCodeString).FirstOrDefault();
            }

            // Stores null when the code is unknown or the list was never loaded, which
            // IsEarNumberValid treats as CodesetMissing.
            _currentCountryCodeOfAnimal = searchCountryCode;
        }

        public bool ValidateAnimalElements(string[] elemente, ref ErrorType errorType)
        {
            // Remove Whitespape
            for (int i = 0; i < elemente.Count<string>(); i++)
            {
                // Trimming writes back into the caller's array, so the farm number used later for
                // lookup is the trimmed value.
                elemente[i] = elemente[i].Trim();
            }

            if (elemente.Count<string>() < ANIMALS_NUMBER_OF_ELEMENTS)
            {
                _currentFieldNumber = -1;
                errorType = ErrorType.MissingValue;
                return false;
            }


            // The farm column is checked in order: too short, empty, then numeric at exact length;
            // a longer farm number passes these checks here and is caught only when no farm
            // matches it.
            if (elemente[ANIMAL_FARMNUMBER].Length < FAMRNUMBER_LENGTH && elemente[ANIMAL_FARMNUMBER].Length > 0)
            {
                errorType = ErrorType.FarmForAnimalIsInvalid;
                _currentFieldNumber = 0;
                return false;
            }

            if (elemente[ANIMAL_FARMNUMBER].Length == 0)
            {
                errorType = ErrorType.FarmForAnimalIsMissing;
                _currentFieldNumber = 0;
                return false;
            }

            if (elemente[ANIMAL_FARMNUMBER].Length == FAMRNUMBER_LENGTH)
            {
                if (!IsFarmNumberValid(elemente[ANIMAL_FARMNUMBER], ref errorType))
                {
                    _currentFieldNumber = 0;
                    return false;
                }
            }   

            // An ear number of the wrong length is rejected before the country-code and numeric
            // checks, so those run only on values of exactly EARNUMBER_LENGTH characters.
            if (elemente[ANIMAL_EARNUMBER].Length > EARNUMBER_LENGTH ||
              elemente[ANIMAL_EARNUMBER].Length > 0 && elemente[ANIMAL_EARNUMBER].Length < EARNUMBER_LENGTH
              )
            {
                _currentFieldNumber = 1;
                errorType = ErrorType.EarnumberOfAnimalIsInvalid;
                return false;
            }

            if (elemente[ANIMAL_EARNUMBER].Length == 0)
            {
                _currentFieldNumber = 1;
                errorType = ErrorType.EarnumberOfAnimalIsMissing;
                return false;
            }

            if (elemente[ANIMAL_EARNUMBER].Length == EARNUMBER_LENGTH)
            {
                if (!IsEarNumberValid(elemente[ANIMAL_EARNUMBER], elemente[ANIMAL_FARMNUMBER], ref errorType))
                {
                    _currentFieldNumber = 1;
                    return false;
                }
            }

            return true;
        }

        public bool IsFarmNumberValid(string farmNumberStr, ref ErrorType errorType)
        {
            int farmNumberInt = -1;

            // Farm numbers must parse as a positive int, so "0000" and "-123" are both rejected as
            // FarmForAnimalIsInvalid.
            if (int.TryParse(farmNumberStr, out farmNumberInt))
            {
                if (farmNumberInt > 0)
                {
                    return true;
                }
            }

            errorType = ErrorType.FarmForAnimalIsInvalid;
            return false;

        }

        public int GetExisitingFarms()
        {
            // Stays null when the repository check fails, so the null-handling in
            // ReadAndValidateCurrentAnimalFile sees that case apart from an empty result.
            List<Farm> exisitingFarmsTemp = null;
            // Test if DAO is already initialized
            GetRepositoryFarms(
                (repo) =>
                {
                    exisitingFarmsTemp = repo.GetAllFarms();
                },
                (errorMessage) =>
                {
                    _logger.Error(errorMessage);
                }
            );

            _currentExisitingFarms = exisitingFarmsTemp;
            return exisitingFarmsTemp.Count;
        }

        public bool IsCopulationBullValid(string bullNumber, ref ErrorType errorType)
        {

            // An empty bull number is accepted; a non-empty one must parse as a non-negative int,
            // otherwise InvalidValue is set.
            if (bullNumber.Length > 0)
            {
                int numberOfBullInt = -1;

                if (int.TryParse(bullNumber, out numberOfBullInt))
                {
                    if (numberOfBullInt < 0)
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
            return true;
        }

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            _currentRegularTechnician = currentTechnician;
            var settingsHelper = new SettingsHelper();
            var importCurrentAnimalsSucceed = false;

            _viewHelper = viewHelper;

            var technicianNumber = currentTechnician.PersonalNumber.ToString();
            var currentNumberOfEmployee = settingsHelper.GetCurrentNumberOfEmployee();

            // The file is found by the pattern <personal number>_<employee number>_tiere.abg2, for
            // example "123_45_tiere.abg2" for technician 123 and employee 45.
            var animalCSVfileName = technicianNumber.Trim() + "_" + currentNumberOfEmployee.Trim() + "_tiere.abg2";

            // Get animal csv file
            var allFilesInImportFolder = Directory.GetFiles(importFilesPath);
            // Matching uses Contains, so several files can match; only the first one returned by
            // the directory listing is imported.
            var fileToImportFilePath = allFilesInImportFolder.Where(name => name.Contains(animalCSVfileName)).ToArray();

            if (fileToImportFilePath == null || fileToImportFilePath.Length == 0)
            {
                _logger.InfoFormat(Context.GetString(Resource.String.ErrorMessageCodesetFileMissing));

                // A missing file counts as success, because there is then nothing to delete.
                return true;
            }

            var filePath = fileToImportFilePath[0];

            if (filePath != null && filePath.Length > 0)
            {
                // EndsWith rejects names that only contain the pattern, such as a file with a
                // suffix after it.
                if (filePath.Contains(animalCSVfileName)
                       && File.Exists(filePath) && filePath.EndsWith(animalCSVfileName))
                {
                    if (ReadAndValidateCurrentAnimalFile(filePath, animalCSVfileName, ref listOfErrors))
                    {
                        // _errorType holds only the last processed line's state, so this fails
                        // only when nothing was collected and that last line failed; otherwise
                        // deletion runs even if earlier lines had errors.
                        if (_listOfValidatedAnimals.Count == 0 && _errorType != ErrorType.None)
                        {
                            importCurrentAnimalsSucceed = false;
                        }
                        else
                        {
                            // Delete all validated animals from DB
                            importCurrentAnimalsSucceed = DeleteAnimals();
                        }

                        if (!importCurrentAnimalsSucceed)
                        {
                            _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageCantSaveAnimalsIntoDB));
                        }
                    }
                    else
                    {
                        _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageNotAllAnimalsWereImported));
                        importCurrentAnimalsSucceed = false;
                    }

                    return importCurrentAnimalsSucceed;
                }
                else
                {
                    // No csv file for current technician
                    return false;
                }
            }
            return false;
        }

        private bool DeleteAnimals()
        {
            bool returnValue = true;

            // Keeps going after a failed delete, so every animal is tried; the result is false if
            // any single delete fails.
            foreach (var animal in _listOfValidatedAnimals)
            {
                if (!_animalRepo.DeleteAnimal(animal))
                {
                    returnValue = false;
                    _logger.ErrorFormat(Context.GetString(Resource.String.ErrorMessageFailedToDeleteAnimal) + animal.EarNumber);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Initialize the repository objects used in ImportDeleteAnimalsHelper
        /// </summary>
        /// <param name="codesetsRepo">RepositoryCodesets implementation to inject</param>
        /// <param name="farmsRepo">RepositoryFarms implementation to inject</param>
        /// <param name="animalRepo">RepositoryAnimals implementation to inject</param>
        private void InitializeRepositories(IRepositoryCodesets codesetsRepo,
                                        IRepositoryFarms farmsRepo,
                                        IRepositoryAnimals animalRepo)
        {
            _codesetsRepo = codesetsRepo;
            _farmsRepo = farmsRepo;
            _animalRepo = animalRepo;

        }

        /// <summary>
        /// Check if the RepositoryCodesets object is initialized to carry on calling the action.
        /// </summary>
        /// <param name="contAct">The action to continue with if everything is fine.</param>
        /// <param name="errAct">The action to execute if something is out of line.</param>
        private void GetRepositoryCodesets(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            // Reports an error through errAct instead of throwing, leaving the caller's result
            // variable untouched.
            if (_codesetsRepo == null)
            {
                errAct("RepositoryCodesets object in ImportAnimalsHelper is not initialized!");
            }
            else
            {
                contAct(_codesetsRepo);
            }
        }

        /// <summary>
        /// Check if the RepositoryFarms object is initialized to carry on calling the action.
        /// </summary>
        /// <param name="contAct">The action to continue with if everything is fine.</param>
        /// <param name="errAct">The action to execute if something is out of line.</param>
        private void GetRepositoryFarms(Action<IRepositoryFarms> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("RepositoryFarms object in ImportAnimalsHelper is not initialized!");
            }
            else
            {
                contAct(_farmsRepo);
            }
        }

    }   
}
