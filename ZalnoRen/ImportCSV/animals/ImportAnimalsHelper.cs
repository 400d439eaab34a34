/*
 * Imports animal records from a semicolon-separated text file into the animal repository, creating
 * new animals or updating existing ones depending on the file name's suffix. Import finds the file
 * and stores the technician, ReadAndValidateCurrentAnimalFile loads country codes and farms and
 * then reads each line, and ValidateAnimalElements runs the field validators, which write parsed
 * values into per-line instance fields that the read loop turns into an Animal. ResetAllValues
 * must clear those per-line fields before each line, or values from the previous line would carry
 * into the next. Rejected lines become ImportErrorProtocol entries carrying a one-based field
 * number.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using System.Globalization;
using ZalnoRen.Database.RepositoriesSQLite;
using System.IO;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Helper;

namespace ZalnoRen.ImportCSV.animals
{
    /// <summary>
    /// Holds per-import state, so one instance processes one file at a time; error entries read the
    /// personal number of the technician that Import stores, so Import has to set it before reading
    /// starts.
    /// </summary>
    public class ImportAnimalsHelper : ImportHelper
    {
        /// <summary>
        /// Minimum number of fields a line must split into; fields beyond index 13 are ignored.
        /// </summary>
        private const int ANIMALS_NUMBER_OF_ELEMENTS = 14;

        #region List-Indexes
        /// <summary>
        /// Zero-based positions of each field in a split line; ValidateAnimalElements reports
        /// failures with these same indexes in _currentFieldNumber, and the error protocol adds
        /// one.
        /// </summary>
        private const int ANIMAL_FARMNUMBER              = 0;
        private const int ANIMAL_EARNUMBER               = 1;
        private const int ANIMAL_NAME                    = 2;
        private const int ANIMAL_BARNNUMBER              = 3;
        private const int ANIMAL_BIRTHDATE               = 4;
        private const int ANIMAL_BIC_FATHER              = 5;
        private const int ANIMAL_NUMBER_OF_FATHER        = 6;
        private const int ANIMAL_NAME_OF_FATHER          = 7;
        private const int ANIMAL_FIVE_POS_EARNUMBER      = 8;
        private const int ANIMAL_TWELVE_POS_EARNUMBER    = 9;
        private const int ANIMAL_LAST_INSEMINATION_DATE  = 10;
        private const int ANIMAL_RECOMMENDED_COPULATION_1= 11;
        private const int ANIMAL_RECOMMENDED_COPULATION_2= 12;
        private const int ANIMAL_RECOMMENDED_COPULATION_3= 13;
        #endregion
        /// <summary>
        /// Per-line parsed values, written by the validators only once a field passes and cleared
        /// by ResetAllValues; an empty field leaves its value as an empty string.
        /// </summary>
        private string _earNumberOfAnimal = "", _barnNumberOfAnimal = "", _bicNumberOfFather = "", _numberOfFather = "", _fivePosEarnumber = "",
                       _twelvePosEarnumber = "", _tenPosEarnumber = "";

        /// <summary>
        /// Country code matched from the first three characters of the ear number by
        /// IsCountryCodeValid; null means no match.
        /// </summary>
        private Codeset _currentCountryCodeOfAnimal;
        /// <summary>
        /// Reference data loaded at the start of each file read and searched for every line.
        /// </summary>
        private List<Farm> _currentExisitingFarms;
        private List<Codeset> _currentExisitingCountryCodes;
        /// <summary>
        /// Animals accepted so far in the current file; IsEarNumberValid also searches it to reject
        /// a second line with the same ear number and farm number.
        /// </summary>
        private List<Animal> _listOfValidatedAnimals;
        /// <summary>
        /// Both dates stay null when their field is empty, since the validators only assign them on
        /// non-empty input.
        /// </summary>
        private DateTime? _lastInseminationDate = null, _dateOfBirth = null;
        private Farm _currentFarmOfAnimal;
        /// <summary>
        /// Set by Import; its personal number is written into every error protocol entry.
        /// </summary>
        private User _currentRegularTechnician;
        /// <summary>
        /// True while processing an _n file, false for an _e file.
        /// </summary>
        private bool _newAnimals = false;
        private ILog _log = LogManager.GetLogger("ImportAnimalsHelper");

        public IRepositoryCodesets _codesetsRepo;
        public IRepositoryFarms _farmsRepo;
        public IRepositoryAnimals _animalRepo;

        /// <summary>
        /// Zero-based index of the failing field, or -1 when the failure is not tied to one field,
        /// such as too few fields.
        /// </summary>
        private int _currentFieldNumber = -1;
        /// <summary>
        /// Error of the line being processed; it is reset per line, so after the read loop it
        /// reflects only the last line read.
        /// </summary>
        private ErrorType _errorType = ZalnoRen.Domain.Enums.ErrorType.None;

        /// <summary>
        /// Repositories are stored as given, without checks.
        /// </summary>
        public ImportAnimalsHelper(IRepositoryCodesets codesetsRepo, IRepositoryFarms farmsRepo, IRepositoryAnimals animalRepo)
        {
            InitializeRepositories(codesetsRepo, farmsRepo, animalRepo);
        }
        /// <summary>
        /// Returns false only when reference data is missing, the file is absent or an exception
        /// occurs; invalid lines do not make it return false, they only add entries to
        /// listOfErrors. Valid animals are left in _listOfValidatedAnimals for Import to save.
        /// </summary>
        public bool ReadAndValidateCurrentAnimalFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors)
        {
            bool success = true;
            _log.InfoFormat("Die Tier-Datei [" + nameOfFile + "] wird importiert...");
            // A fresh list per call so animals from an earlier file are not saved again.
            _listOfValidatedAnimals = new List<Animal>();
            List<string> listOfCopulationBulls = new List<string>();
            // Because && short-circuits, farms are only loaded when at least one country code was
            // found.
            if (GetExisitingCountryCodes() > 0 && GetExisitingFarms() > 0)
            {
                Animal animal = null;
                try
                {
                    if (File.Exists(filePath))
                    {
                        // Opened read-only with shared read access and decoded with the base
                        // class's _encoding.
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (TextReader textReader = new StreamReader(fileStream, _encoding))
                        {

                            string currentLine;
                            // One-based line counter used only in the log message for rejected
                            // lines; blank lines still advance it.
                            int lineIndex = 1;
                            while ((currentLine = textReader.ReadLine()) != null)
                            {
                                // Clears the values parsed from the previous line before any
                                // validator writes new ones.
                                ResetAllValues();
                                _errorType = ZalnoRen.Domain.Enums.ErrorType.None;
                                string[] elemente;
                                // Splits on ';' with no quoting, so a semicolon inside a value
                                // shifts every following field.
                                elemente = currentLine.Split(';');
                                // Empty and whitespace-only lines are skipped without an error
                                // entry.
                                if (currentLine.Length > 0 && currentLine.Trim() != "")
                                {
                                    // Validation trims the array elements in place, so the name
                                    // fields read below are already trimmed.
                                    if (ValidateAnimalElements(elemente, ref _errorType))
                                    {
                                        // A new list per line so bulls from the previous animal
                                        // are not carried over.
                                        listOfCopulationBulls = null;
                                        listOfCopulationBulls = new List<string>();
                                        // Looks up the farm among the loaded farms; on no match it
                                        // sets _errorType to FarmForAnimalIsInvalid, which the
                                        // else branch then reports.
                                        GetFarmForAnimal(elemente[ANIMAL_FARMNUMBER]);
                                        // The ear number field is set only when IsEarNumberValid
                                        // accepted a 15-character value, so this also rejects
                                        // lines whose ear number never reached that check.
                                        if (_currentFarmOfAnimal != null && _earNumberOfAnimal.Length == 15 && _currentCountryCodeOfAnimal != null)
                                        {
                                            if (_currentCountryCodeOfAnimal != null)
                                            {
                                                // These fields were already checked in
                                                // ValidateAnimalElements; an empty field also
                                                // returns true here, so it is added as an empty
                                                // entry.
                                                if (IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_1], ref _errorType) == true)
                                                {
                                                    listOfCopulationBulls.Add(elemente[ANIMAL_RECOMMENDED_COPULATION_1]);
                                                }

                                                if (IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_2], ref _errorType) == true)
                                                {
                                                    listOfCopulationBulls.Add(elemente[ANIMAL_RECOMMENDED_COPULATION_2]);
                                                }

                                                if (IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_3], ref _errorType) == true)
                                                {
                                                    listOfCopulationBulls.Add(elemente[ANIMAL_RECOMMENDED_COPULATION_3]);
                                                }

                                                // Name and father's name come straight from the
                                                // trimmed fields; the other values are those stored
                                                // by the validators, with empty strings or null
                                                // dates for empty fields.
                                                animal = new Animal(_currentFarmOfAnimal, _earNumberOfAnimal, _currentCountryCodeOfAnimal, _barnNumberOfAnimal, elemente[ANIMAL_NAME], _bicNumberOfFather, _numberOfFather, elemente[ANIMAL_NAME_OF_FATHER], _dateOfBirth, _lastInseminationDate);

                                                if (listOfCopulationBulls.Count > 0)
                                                {
                                                    animal.RecommendedCopulation = listOfCopulationBulls;
                                                }
                                                _listOfValidatedAnimals.Add(animal);
                                            }
                                            else
                                            {
                                                _errorType = ZalnoRen.Domain.Enums.ErrorType.CountryCodeForAnimalIsMissing;
                                                listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, currentLine, _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                                                _log.ErrorFormat("Invalid Line:" + currentLine + ",Error:" + _errorType + " on Field:" + (_currentFieldNumber + 1));
                                            }
                                        }
                                        else
                                        {
                                            // Reported against field index 0, the farm number,
                                            // whichever of the three conditions failed; _errorType
                                            // holds FarmForAnimalIsInvalid when the farm lookup
                                            // found nothing.
                                            _currentFieldNumber = 0;
                                            listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, currentLine, _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                                            _log.ErrorFormat("Invalid Line:" + currentLine + ",Error:" + _errorType + " on Field:" + (_currentFieldNumber + 1));
                                        }
                                    }
                                    else
                                    {
                                        // The conditional turns the zero-based field index into
                                        // the one-based number the protocol expects and keeps -1
                                        // as -1; for example index 3, the barn number, is reported
                                        // as field 4.
                                        listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, currentLine, _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                                        // The log gives the one-based line number and the whole
                                        // line, while the protocol entry gives the field number.
                                        _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageWhileImportAnimals) + " | Datei:" + nameOfFile + " | ZeilenNr:" + lineIndex + " | Inhalt:" + currentLine + " |");
                                    }
                                }
                                lineIndex++;
                            }
                            textReader.Close();
                        }
                    }
                    else
                    {
                        // A missing file counts as a failure here, unlike Import's case of no
                        // matching file, which returns true.
                        _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageAnimalsFileIsMissing));
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a repository call during validation, ends
                    // reading; animals collected before it stay in the list but the method returns
                    // false.
                    _log.ErrorFormat("ImportAnimalsHelper::ReadAndValidateCurrentAnimalFile::Exception:" + ex.Message);
                    success = false;
                }
            }
            else
            {
                // The null checks keep a failed lookup from adding an entry; only empty results
                // are reported, country codes against field 0 and farms against field 1.
                if (_currentExisitingCountryCodes != null && _currentExisitingCountryCodes.Count == 0)
                {
                    _errorType = ZalnoRen.Domain.Enums.ErrorType.CountryCodeForAnimalIsMissing;
                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, "Länderkennungen fehlen", 0, _currentRegularTechnician.PersonalNumber));
                }
                if (_currentExisitingFarms != null && _currentExisitingFarms.Count == 0)
                {
                    _currentFieldNumber = 0;
                    _errorType = ZalnoRen.Domain.Enums.ErrorType.FarmForAnimalIsMissing;
                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, "Betriebe fehlen", 1, _currentRegularTechnician.PersonalNumber));
                }
                _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageImportOfAnimalsFailed));
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Must run before each line is validated; _currentFarmOfAnimal and
        /// _currentCountryCodeOfAnimal are not cleared here but are reassigned by their lookups on
        /// each line that reaches them.
        /// </summary>
        public void ResetAllValues()
        {
            _earNumberOfAnimal = "";
            _barnNumberOfAnimal = "";
            _bicNumberOfFather = "";
            _numberOfFather = "";
            _fivePosEarnumber = "";
            _twelvePosEarnumber = "";
            _tenPosEarnumber = "";
            _lastInseminationDate = null;
            _dateOfBirth = null;
            _currentFieldNumber = -1;
            _errorType = ErrorType.None;
        }

        /// <summary>
        /// Loads the codesets of group "KZ_LKZ" that serve as country codes and caches them for
        /// IsCountryCodeValid; returns how many were found.
        /// </summary>
        public int GetExisitingCountryCodes()
        {
            List<Codeset> listOfCodestsTemp = null;
            // The repository call runs inside the callback; when the repository is not set, only
            // the error is logged and the list stays null.
            GetRepositoryCodesets(
                (repo) =>
                {
                    listOfCodestsTemp = repo.GetCodesetsWithGroup("KZ_LKZ");
                },
                (errorMessage) =>
                {
                    _log.Error(errorMessage);
                }
            );
            _currentExisitingCountryCodes = listOfCodestsTemp;
            return listOfCodestsTemp.Count;
        }

        /// <summary>
        /// Splits a 15-character ear number into derived forms, using the index constants as plain
        /// numbers: for digits d0 to d14 the ten-position form is d5 to d14 from Substring(5, 10),
        /// the five-position form d10 to d14 from Substring(10, 5), and the twelve-position form d3
        /// to d14 from Substring(3, 12). Any other length leaves all fields unchanged.
        /// </summary>
        public void GetAllTypesOfEarnumber(string earNumberOfAnimal)
        {
            if (earNumberOfAnimal.Length == 15)
            {
                _earNumberOfAnimal = earNumberOfAnimal;
                _tenPosEarnumber = earNumberOfAnimal.Substring(5, ANIMAL_LAST_INSEMINATION_DATE);
                _fivePosEarnumber = earNumberOfAnimal.Substring(ANIMAL_LAST_INSEMINATION_DATE, 5);
                _twelvePosEarnumber = earNumberOfAnimal.Substring(3, ANIMAL_RECOMMENDED_COPULATION_2);
            }
        }

        /// <summary>
        /// An empty field is accepted and leaves the date null; a non-empty one must parse as a
        /// date, otherwise the result is InvalidValue.
        /// </summary>
        public bool IsLastInseminationDateValid(string lastInsemination, ref ErrorType errorType)
        {
            if (lastInsemination.Length > 0)
            {
                DateTime? lastInseminationDateTemp = null;
                if (!IsDateValid(lastInsemination, ref lastInseminationDateTemp))
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
                _lastInseminationDate = lastInseminationDateTemp;
            }
            return true;
        }

        /// <summary>
        /// Same rule as the insemination date: empty is accepted, otherwise the text must parse as
        /// a German-format date.
        /// </summary>
        public bool IsBirthdayOfAnimalValid(string birthday, ref ErrorType errorType)
        {
            if (birthday.Length > 0)
            {
                DateTime? birthdayOfAnimalTemp = null;
                if (!IsDateValid(birthday, ref birthdayOfAnimalTemp))
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
                _dateOfBirth = birthdayOfAnimalTemp;
            }
            return true;
        }

        /// <summary>
        /// Parses with de-DE rules, so numeric dates are read day first, as in day.month.year; on
        /// failure the output is set to DateTime's default value, which callers ignore because they
        /// only use it when this returns true.
        /// </summary>
        public bool IsDateValid(string date, ref DateTime? dateValidFrom)
        {
            CultureInfo germanCulture = new CultureInfo("de-DE");
            DateTime validFrom;
            bool success = DateTime.TryParse(date, germanCulture, DateTimeStyles.None, out validFrom);
            dateValidFrom = validFrom;
            return success;
        }


        /// <summary>
        /// Empty input is accepted; otherwise the text must parse as a 32-bit integer that is not
        /// negative, so "123" is stored while "-5" or "12a" give InvalidValue. The text as given,
        /// not the parsed number, is stored, so leading zeros are kept.
        /// </summary>
        public bool IsNumberOfFatherValid(string fatherNumber, ref ErrorType errorType)
        {
            if (fatherNumber.Length > 0)
            {
                int numberOfFatherTemp = -1;
                if (int.TryParse(fatherNumber, out numberOfFatherTemp))
                {
                    if (numberOfFatherTemp < 0)
                    {
                        errorType = ErrorType.InvalidValue;
                        return false;
                    }
                    _numberOfFather = fatherNumber;
                }
                else
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as the father's number, applied to the BIC field; ValidateAnimalElements
        /// checks the length limit before calling it.
        /// </summary>
        public bool IsBicNumberOfAnimalValid(string bicNumberOfFather, ref ErrorType errorType)
        {
            if (bicNumberOfFather.Length > 0)
            {
                int bicNumberTemp = -1;
                if (int.TryParse(bicNumberOfFather, out bicNumberTemp))
                {
                    if (bicNumberTemp < 0)
                    {
                        errorType = ErrorType.InvalidValue;
                        return false;
                    }
                    _bicNumberOfFather = bicNumberOfFather;
                }
                else
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The numeric check runs only for one to four characters and an empty value passes,
        /// leaving the barn number empty; non-numeric text gives InvalidBarnNumber, a negative
        /// number InvalidValue.
        /// </summary>
        public bool IsBarnNumberValid(string barnNumber, ref ErrorType errorType)
        {
            if (barnNumber.Length > 0 && barnNumber.Length < 5)
            {
                int barnNumberTemp = -1;
                if (int.TryParse(barnNumber, out barnNumberTemp))
                {
                    if (barnNumberTemp < 0)
                    {
                        errorType = ErrorType.InvalidValue;
                        return false;
                    }
                    _barnNumberOfAnimal = barnNumber;
                }
                else
                {
                    errorType = ErrorType.InvalidBarnNumber;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves the country code from the first three characters before anything else, so a
        /// wrong country prefix is reported as CodesetMissing even when the rest is also invalid.
        /// Only a 15-character value is then checked as a non-negative 64-bit number and against
        /// animals already accepted in this file.
        /// </summary>
        public bool IsEarNumberValid(string earNumber, string farmNumber, ref ErrorType errorType)
        {
            if (earNumber.Length > 0)
            {
                string countryCodeString = earNumber.Substring(0, 3);
                IsCountryCodeValid(countryCodeString);
                if (_currentCountryCodeOfAnimal == null)
                {
                    errorType = ErrorType.CodesetMissing;
                    return false;
                }
                if (earNumber.Length == 15)
                {
                    long number = -1;
                    // Fifteen digits always fit in a long, so any all-digit value parses; a
                    // leading minus sign parses as negative and is rejected by the next check.
                    if (Int64.TryParse(earNumber, out number))
                    {
                        if (number < 0)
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

                    //Überprüfung, ob das Tier innerhalb der aktuellen Tierdatei oder innerhalb der Datenbank vorhanden ist. Es kann zu Fehler bei der Datenbankabfrage durch Bindung kommen.
                    Animal existingAnimal = null;
                    if (_listOfValidatedAnimals != null)
                    {
                        // Matches both ear number and farm number, so the same ear number on two
                        // different farms is accepted.
                        existingAnimal = _listOfValidatedAnimals.Where(animal => animal.EarNumber == earNumber).Where(animal => animal.Farm.Number == farmNumber).FirstOrDefault();
                    }
                    _animalRepo.GetAnimalWithEarnumberAndFarmnumber(earNumber, farmNumber);
                    if (existingAnimal != null)
                    {
                        errorType = ErrorType.EarNumberExisiting;
                        return false;
                    }
                    // Stored only after all checks pass, which the read loop relies on when it
                    // requires a 15-character ear number.
                    _earNumberOfAnimal = earNumber;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the first loaded farm whose Number equals the field text exactly, so farm numbers
        /// must match including leading zeros.
        /// </summary>
        public void GetFarmForAnimal(string numberOfFarm)
        {
            Farm currentFarmOfAnimalTemp = null;
            if (_currentExisitingFarms != null)
            {
                currentFarmOfAnimalTemp = _currentExisitingFarms.Where(f => f.Number == numberOfFarm).FirstOrDefault();
            }
            _currentFarmOfAnimal = currentFarmOfAnimalTemp;
            if (_currentFarmOfAnimal == null)
            {
                _errorType = ErrorType.FarmForAnimalIsInvalid;
            }
        }

        /// <summary>
        /// Returns no result; it stores the first codeset whose SpecialValue equals the
        /// three-character prefix, or null, in _currentCountryCodeOfAnimal for IsEarNumberValid to
        /// check.
        /// </summary>
        public void IsCountryCodeValid(string countryCodeString)
        {
            Codeset codesetOfAnimal = null;
            if (_currentExisitingCountryCodes != null)
            {
                codesetOfAnimal = _currentExisitingCountryCodes.Where(c => c.SpecialValue == countryCodeString).FirstOrDefault();
            }
            _currentCountryCodeOfAnimal = codesetOfAnimal;
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, setting errorType and
        /// the zero-based _currentFieldNumber, so an early error hides errors in later fields.
        /// Passing checks store their parsed values in the per-line fields as a side effect.
        /// </summary>
        public bool ValidateAnimalElements(string[] elemente, ref ErrorType errorType)
        {
            for (int i = 0; i < elemente.Count(); i++)
            {
                // Trims in place, changing the caller's array as well.
                elemente[i] = elemente[i].Trim();
            }
            // Counted after splitting, so a line with 13 semicolons gives exactly 14 fields and
            // passes.
            if (elemente.Count() < ANIMALS_NUMBER_OF_ELEMENTS)
            {
                _currentFieldNumber = -1;
                errorType = ErrorType.MissingValue;
                return false;
            }

            //Farm valid
            if (elemente[ANIMAL_FARMNUMBER].Length < FAMRNUMBER_LENGTH && elemente[ANIMAL_FARMNUMBER].Length > 0)
            {
                // A non-empty farm number shorter than FAMRNUMBER_LENGTH is invalid, an empty one
                // is reported as missing, and one of exactly that length must parse as a positive
                // integer.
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
            //EarNumber valid
            if (elemente[ANIMAL_EARNUMBER].Length > EARNUMBER_LENGTH || (elemente[ANIMAL_EARNUMBER].Length > 0 && elemente[ANIMAL_EARNUMBER].Length < EARNUMBER_LENGTH))
            {
                // The ear number must be exactly EARNUMBER_LENGTH characters: shorter non-empty or
                // longer values are invalid and an empty one is missing, each reported on field
                // index 1.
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
                // Passes the farm field so duplicates are detected per farm.
                if (!IsEarNumberValid(elemente[ANIMAL_EARNUMBER], elemente[ANIMAL_FARMNUMBER], ref errorType))
                {
                    _currentFieldNumber = 1;
                    return false;
                }
            }
            //BarnNumber valid
            if (elemente[ANIMAL_BARNNUMBER].Length > BARNNUMBER_LENGTH)
            {
                // The length limit is checked first, so an over-long value gives InvalidBarnNumber
                // before any parsing.
                _currentFieldNumber = 3;
                errorType = ErrorType.InvalidBarnNumber;
                return false;
            }
            if (!IsBarnNumberValid(elemente[ANIMAL_BARNNUMBER], ref errorType))
            {
                _currentFieldNumber = 3;
                return false;
            }
            //BirthdayOfAnimal valid
            if (!IsBirthdayOfAnimalValid(elemente[ANIMAL_BIRTHDATE], ref errorType))
            {
                _currentFieldNumber = 4;
                return false;
            }
            //LastInsemination valid
            if (!IsLastInseminationDateValid(elemente[ANIMAL_LAST_INSEMINATION_DATE], ref errorType))
            {
                // Date failures use their own field indexes, 4 for the birth date and 10 for the
                // last insemination, although the insemination field is checked before the BIC and
                // father fields.
                _currentFieldNumber = 10;
                return false;
            }
            //BicNumberOfFather valid
            if (elemente[ANIMAL_BIC_FATHER].Length > BIC_FATHER_LENGTH)
            {
                // Over-long BIC values are rejected with InvalidValue before parsing.
                _currentFieldNumber = 5;
                errorType = ErrorType.InvalidValue;
                return false;
            }
            if (!IsBicNumberOfAnimalValid(elemente[ANIMAL_BIC_FATHER], ref errorType))
            {
                _currentFieldNumber = 5;
                return false;
            }
            //NumberOfFather valid
            if (!IsNumberOfFatherValid(elemente[ANIMAL_NUMBER_OF_FATHER], ref errorType))
            {
                _currentFieldNumber = 6;
                return false;
            }
            //Recomm. copulation1 valid    
            if ((elemente[ANIMAL_RECOMMENDED_COPULATION_1].Length != BULLNUMBER_LENGTH && elemente[ANIMAL_RECOMMENDED_COPULATION_1].Length != 0))
            {
                // Each bull field must be empty or exactly BULLNUMBER_LENGTH characters and, when
                // filled, a non-negative integer; the three fields report on indexes 11, 12 and
                // 13.
                _currentFieldNumber = 11;
                errorType = ErrorType.InvalidValue;
                return false;
            }
            if (!IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_1], ref errorType))
            {
                _currentFieldNumber = 11;
                return false;
            }
            //Recomm. copulation2 valid
            if ((elemente[ANIMAL_RECOMMENDED_COPULATION_2].Length != BULLNUMBER_LENGTH && elemente[ANIMAL_RECOMMENDED_COPULATION_2].Length != 0))
            {
                _currentFieldNumber = 12;
                errorType = ErrorType.InvalidValue;
                return false;
            }
            if (!IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_2], ref errorType))
            {
                _currentFieldNumber = 12;
                return false;
            }
            //Recomm. copulation3 valid
            if ((elemente[ANIMAL_RECOMMENDED_COPULATION_3].Length != BULLNUMBER_LENGTH && elemente[ANIMAL_RECOMMENDED_COPULATION_3].Length != 0))
            {
                _currentFieldNumber = 13;
                errorType = ErrorType.InvalidValue;
                return false;
            }
            if (!IsCopulationBullValid(elemente[ANIMAL_RECOMMENDED_COPULATION_3], ref errorType))
            {
                _currentFieldNumber = 13;
                return false;
            }
            // The farm itself is looked up afterwards by the caller through GetFarmForAnimal.
            return true;
        }

        /// <summary>
        /// Accepts only text that parses as a 32-bit integer greater than zero, so "0", "-1" and
        /// non-numeric text all give FarmForAnimalIsInvalid.
        /// </summary>
        public bool IsFarmNumberValid(string farmNumberStr, ref ErrorType errorType)
        {
            int farmNumber = -1;
            if (int.TryParse(farmNumberStr, out farmNumber))
            {
                if (farmNumber > 0)
                {
                    return true;
                }
            }
            errorType = ErrorType.FarmForAnimalIsInvalid;
            return false;
        }

        /// <summary>
        /// Loads all farms and caches them for GetFarmForAnimal; returns how many were found.
        /// </summary>
        public int GetExisitingFarms()
        {
            List<Farm> existingFarmsTemp = null;
            GetRepositoryFarms(
                (repo) =>
                {
                    existingFarmsTemp = repo.GetAllFarms();
                },
                (errorMessage) =>
                {
                    _log.Error(errorMessage);
                }
            );
            _currentExisitingFarms = existingFarmsTemp;
            return existingFarmsTemp.Count;
        }

        /// <summary>
        /// Empty input passes; otherwise the text must parse as a non-negative 32-bit integer.
        /// Unlike the other validators it stores nothing.
        /// </summary>
        public bool IsCopulationBullValid(string bullNumber, ref ErrorType errorType)
        {
            if (bullNumber.Length > 0)
            {
                int bullNumberTemp = -1;
                if (Int32.TryParse(bullNumber, out bullNumberTemp))
                {
                    if (bullNumberTemp < 0)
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

        /// <summary>
        /// Processes at most one file: the first in importFilesPath whose path contains
        /// "&lt;personal number&gt;_&lt;employee number&gt;_n.ti2", whose animals are created, or
        /// the same name ending in "_e.ti2", whose animals are updated. With no matching file it
        /// logs and returns true.
        /// </summary>
        public override bool Import(string importFilesPath, ZalnoRen.MVP.MvpInterfaces.IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            // Stored first because every error entry written while reading uses this technician's
            // personal number.
            _currentRegularTechnician = currentTechnician;
            SettingsHelper settingsHelper = new SettingsHelper();
            bool isSuccess = false;
            _viewHelper = viewHelper;
            string currentTechnicianNumber = currentTechnician.PersonalNumber.ToString();
            string currentNumberOfEmployee = settingsHelper.GetCurrentNumberOfEmployee();
            string animalFileNameOne = currentTechnicianNumber.Trim() + "_" + currentNumberOfEmployee.Trim() + "_n.ti2";
            string animalFileNameTwo = currentTechnicianNumber.Trim() + "_" + currentNumberOfEmployee.Trim() + "_e.ti2";
            // Directory.GetFiles returns full paths, so matching uses Contains, and the order of
            // the result decides which file is taken when both exist.
            string[] currentFilesWithWildcard = Directory.GetFiles(importFilesPath).Where(name => name.Contains(animalFileNameOne) || name.Contains(animalFileNameTwo)).ToArray();

            if(currentFilesWithWildcard == null || currentFilesWithWildcard.Length == 0)
            {
                _log.InfoFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageCodesetFileMissing));
                return true;
            }
            string currentFile = currentFilesWithWildcard[0];
            if (currentFile != null && currentFile.Length > 0)
            {
                // EndsWith requires the name to end the path, so a file whose name only contains
                // the pattern falls through to the final else and yields false.
                if (currentFile.Contains(animalFileNameOne) && File.Exists(currentFile) && currentFile.EndsWith(animalFileNameOne))
                {
                    _newAnimals = true;
                    if (ReadAndValidateCurrentAnimalFile(currentFile, animalFileNameOne, ref listOfErrors))
                    {
                        // Treated as failure only when no animal passed and the last line read
                        // ended with an error; an empty list with no error still goes to the
                        // repository.
                        if (_listOfValidatedAnimals.Count == 0 && _errorType != ZalnoRen.Domain.Enums.ErrorType.None)
                        {
                            isSuccess = false;
                        }
                        else
                        {
                            // The repository's result decides success.
                            isSuccess = _animalRepo.CreateNewAnimalsInDatabase(_listOfValidatedAnimals);
                        }
                        if (isSuccess == false)
                        {
                            _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageCantSaveAnimalsIntoDB));
                        }
                    }
                    else
                    {
                        _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageNotAllAnimalsWereImported));
                        isSuccess = false;
                    }
                    return isSuccess;
                }
                else if (currentFile.Contains(animalFileNameTwo) && File.Exists(currentFile) && currentFile.EndsWith(animalFileNameTwo))
                {
                    _newAnimals = false;
                    if (ReadAndValidateCurrentAnimalFile(currentFile, animalFileNameTwo, ref listOfErrors))
                    {
                        if (_listOfValidatedAnimals.Count == 0 && _errorType != ZalnoRen.Domain.Enums.ErrorType.None)
                        {
                            isSuccess = false;
                        }
                        else
                        {
                            isSuccess = _animalRepo.UpdateAnimalsInDatabase(_listOfValidatedAnimals);
                        }
                        if (isSuccess == false)
                        {
                            _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageCantSaveAnimalsIntoDB));
                        }
                    }
                    else
                    {
                        _log.ErrorFormat(global::Android.App.Application.Context.GetString(Resource.String.ErrorMessageNotAllAnimalsWereImported));
                        isSuccess = false;
                    }
                    return isSuccess;
                }
                else
                {
                    isSuccess = false;
                }
            }

            return isSuccess;
        }
        private void InitializeRepositories(IRepositoryCodesets codesetsRepo, IRepositoryFarms farmsRepo, IRepositoryAnimals animalRepo)
        {
            _codesetsRepo = codesetsRepo;
            _farmsRepo = farmsRepo;
            _animalRepo = animalRepo;
        }
        /// <summary>
        /// Runs contAct with the repository when it is set, otherwise errAct with a message;
        /// callers must cope with contAct never running.
        /// </summary>
        private void GetRepositoryCodesets(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("RepositoryCodesets object in ImportAnimalsHelper is not initialized!");
                return;
            }
            contAct(_codesetsRepo);
        }
        /// <summary>
        /// Same pattern as GetRepositoryCodesets, handing the farms repository to contAct.
        /// </summary>
        private void GetRepositoryFarms(Action<IRepositoryFarms> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("RepositoryFarms object in ImportAnimalsHelper is not initialized!");
                return;
            }
            contAct(_farmsRepo);
        }
    }
}
