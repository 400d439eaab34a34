/*
 * Reads a semicolon-separated farm import file for the current technician, validates each row
 * column by column, and writes the resulting farms to the database. Import picks the file by name,
 * then ReadAndValidateCurrentFarmFile walks its lines, calling ResetAllValues and then
 * ValidateFarmElements for each row. The validators resolve codesets and the regular technician
 * through the repositories and leave them in instance fields, from which the Farm is built. Rows
 * that fail are recorded in the shared error list with a 1-based field number and skipped, so one
 * bad row does not stop the file. A new-farms file creates farms and then deletes all animals,
 * while an updated-farms file updates existing farms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using ZalnoRen.Helper;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.farms
{
    /// <summary>
    /// Validation results are kept in instance fields between calls, so the order of reset,
    /// validate and then reading the fields matters for every row.
    /// </summary>
    public class ImportFarmsHelper : ImportHelper
    {
        /// <summary>
        /// Zero-based column positions within one split line. Farm columns without a validator
        /// (district, street, country code, zip, city and both phone numbers) are copied as read,
        /// after trimming.
        /// </summary>
        private int FARMS_FARMNUMBER = 0;
        private int FARMS_FARMNAME = 1;
        private int FARMS_DISTRICT = 2;
        private int FARMS_STREET = 3;
        private int FARMS_COUNTRYCODE = 4;
        private int FARMS_ZIP = 5;
        private int FARMS_CITY = 6;
        private int FARMS_METHOD_OF_PAYMENT = 7;
        private int FARMS_STATUS = 8;
        private int FARMS_REGULAR_TECHNICIAN = 9;
        private int FARMS_IS_MEMEBER_OF_MLP = 10;
        private int FARMS_USE_TEST_BULLS = 11;
        private int FARMS_PAID_BY = 12;
        private int FARMS_MOBILE_PHONENUMBER = 13;
        private int FARMS_FIXED_LINE_PHONENUMBER = 14;
        /// <summary>
        /// Minimum number of columns a line must split into; lines with more columns pass and the
        /// extra ones are ignored.
        /// </summary>
        private int FARM_ELEMENTS_AMOUNT = 15;

        /// <summary>
        /// Zero-based index of the field that failed last, or -1 when the failure is not tied to
        /// one field, such as a line with too few columns. It is turned into a 1-based number for
        /// the error protocol.
        /// </summary>
        private int _currentFieldNumber = -1;
        /// <summary>
        /// Farm numbers accepted so far. ResetAllValues never clears it, so duplicates are detected
        /// across all rows and files handled by this instance. A number is stored before the rest
        /// of its row is checked.
        /// </summary>
        private List<string> _listOfFarmsNumbers = new List<string>();

        private IRepositoryFarms _farmsRepo;
        private IRepositoryAnimals _animalsRepo;
        private IRepositoryCodesets _codesetsRepo;
        private IRepositoryUsers _usersRepo;

        /// <summary>
        /// Results of the lookups for the current row. Each validator sets its field only on
        /// success, and ResetAllValues clears them before each line so values from one row cannot
        /// carry into the next farm.
        /// </summary>
        private Codeset _methodOfPaymentCodeset;
        private Codeset _statusOfFarm;
        private Codeset _isMemberOfMLP;
        private Codeset _useTestBulls;
        private Codeset _paidBy;
        private User _regularTechnician;
        /// <summary>
        /// The technician passed to Import. Its personal number is stamped on every error record,
        /// so ReadAndValidateCurrentFarmFile expects Import to have set it first.
        /// </summary>
        private User _currentRegularTechnician;

        /// <summary>
        /// These expose the values resolved for the most recently validated row, and setting them
        /// changes what the next Farm is built from.
        /// </summary>
        public Codeset StatusOfFarm { get => _statusOfFarm; set => _statusOfFarm = value; }
        public Codeset MethodOfPaymentCodeset { get => _methodOfPaymentCodeset; set => _methodOfPaymentCodeset = value; }
        public Codeset UseTestBulls { get => _useTestBulls; set => _useTestBulls = value; }
        public Codeset IsMemberOfMLP { get => _isMemberOfMLP; set => _isMemberOfMLP = value; }
        public Codeset PaidBy { get => _paidBy; set => _paidBy = value; }
        public User RegularTechnician { get => _regularTechnician; set => _regularTechnician = value; }

        public ImportFarmsHelper(IRepositoryFarms farmsRepo,IRepositoryCodesets codesetsRepo, IRepositoryUsers usersRepo,IRepositoryAnimals animalsRepo)
        {
            InitializeRepositories(farmsRepo, codesetsRepo, usersRepo,animalsRepo);
        }

        /// <summary>
        /// Accepts only strings that parse to a non-negative int, then looks up the codeset in the
        /// KZ_MITGLIEDMLP group using the string itself as the value, so "1" is searched as "1". A
        /// parse failure gives InvalidValue; a missing codeset, or a missing repository that only
        /// logs, gives CodesetMissing.
        /// </summary>
        private bool IsMemeberOfMLPCodesetValid(string memeberOfMlpStr, ref ErrorType errorType)
        {
            Codeset isMemeberOFMLPCodeset = null;

            int value = -1;
            if (int.TryParse(memeberOfMlpStr, out value) && value >= 0)
            {
                // The lambda writes the local only when the repository exists; otherwise the error
                // action logs and the local stays null.
                GetCodesetsRepository(
                    (repo) => isMemeberOFMLPCodeset =
                        repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_MITGLIEDMLP.ToString(), memeberOfMlpStr),
                    (errorMessage) => Log.Error(errorMessage)
                );
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }

            if (isMemeberOFMLPCodeset == null)
            {
                errorType = ErrorType.CodesetMissing;
                return false;
            }
            else
                _isMemberOfMLP = isMemeberOFMLPCodeset;

            return true;
        }

        /// <summary>
        /// Same pattern as the membership check, against the KZ_TESTBULLENEINSATZ group; on success
        /// the codeset is kept in _useTestBulls for building the farm.
        /// </summary>
        private bool UseTestBullsValid(string useTestBullsStr, ref ErrorType errorType)
        {
            Codeset useTestBullsCodeset = null;

            int value = -1;
            if (int.TryParse(useTestBullsStr, out value) && value >= 0)
            {
                GetCodesetsRepository(
                    (repo) => useTestBullsCodeset =
                        repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_TESTBULLENEINSATZ.ToString(), useTestBullsStr),
                    (errorMessage) => Log.Error(errorMessage)
                );
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }


            if (useTestBullsCodeset == null)
            {
                errorType = ErrorType.CodesetMissing;
                return false;
            }
            else
                _useTestBulls = useTestBullsCodeset;

            return true;
        }

        /// <summary>
        /// Same pattern for the KZ_VORAUSBEZAHLT group, storing the result in _paidBy. For example,
        /// "-1" parses but fails the sign check and yields InvalidValue before any lookup.
        /// </summary>
        private bool PaidByFarm(string paidBy, ref ErrorType errorType)
        {
            Codeset isPaidByFarm = null;

            int value = -1;
            if (int.TryParse(paidBy, out value) && value >= 0)
            {
                GetCodesetsRepository(
                    (repo) => isPaidByFarm =
                        repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_VORAUSBEZAHLT.ToString(), paidBy),
                    (errorMessage) => Log.Error(errorMessage)
                );
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }

            if (isPaidByFarm == null)
            {
                errorType = ErrorType.CodesetMissing;
                return false;
            }
            else
                _paidBy = isPaidByFarm;

            return true;
        }

        private void InitializeRepositories(IRepositoryFarms farmsRepo,IRepositoryCodesets codesetsRepo, IRepositoryUsers usersRepo,IRepositoryAnimals animalsRepo)
        {
            _farmsRepo = farmsRepo;
            _codesetsRepo = codesetsRepo;
            _usersRepo = usersRepo;
            _animalsRepo = animalsRepo;
        }

        /// <summary>
        /// Runs the continuation with the repository, or passes a message to the error action when
        /// none was injected. The four Get*Repository methods differ only in the repository they
        /// guard.
        /// </summary>
        private void GetFarmsRepository(Action<IRepositoryFarms> contAct, Action<string> errAct)
        {
            if (_farmsRepo == null)
            {
                errAct("IRepositoryFarms object in ImportFarmsHelper is not initialized!");
                return;
            }

            contAct(_farmsRepo);
        }

        private void GetAnimalsRepository(Action<IRepositoryAnimals> contAct, Action<string> errAct)
        {
            if (_animalsRepo == null)
            {
                errAct("IRepositoryAnimals object in ImportFarmsHelper is not initialized!");
                return;
            }

            contAct(_animalsRepo);
        }

        private void GetCodesetsRepository(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("IRepositoryCodesets object in ImportFarmsHelper is not initialized!");
                return;
            }

            contAct(_codesetsRepo);
        }

        private void GetUsersRepository(Action<IRepositoryUsers> contAct, Action<string> errAct)
        {
            if (_usersRepo == null)
            {
                errAct("IRepositoryUsers object in ImportFarmsHelper is not initialized!");
                return;
            }

            contAct(_usersRepo);
        }

        /// <summary>
        /// Status is the only codeset field allowed to be empty: an empty status is looked up as
        /// value "0" in KZ_BETRIEBSSTATUS. Any other text must parse to a non-negative int and is
        /// looked up as given.
        /// </summary>
        public bool IsFarmStatusValid(string statusOfFarm,ref ErrorType errorType)
        {
            Codeset statusOfFarmCodeset = null;

            if (statusOfFarm.Length == 0)
            {
                GetCodesetsRepository(
                    (repo) => statusOfFarmCodeset = 
                        repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_BETRIEBSSTATUS.ToString(),"0"),
                    (errorMessage) => Log.Error(errorMessage)
                );
            }
            else
            {
                int value = -1;
                if (int.TryParse(statusOfFarm, out value) && value >= 0)
                {
                    GetCodesetsRepository(
                        (repo) => statusOfFarmCodeset = 
                            repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_BETRIEBSSTATUS.ToString(), statusOfFarm),
                        (errorMessage) => Log.Error(errorMessage)
                    );
                }
                else
                {
                    // For example, "A" or "-2" ends here with InvalidValue without touching the
                    // repository.
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
            }

            if (statusOfFarmCodeset == null)
            {
                errorType = ErrorType.CodesetMissing;
                return false;
            }
            else
                _statusOfFarm = statusOfFarmCodeset;

            return true;
        }

        /// <summary>
        /// Checks one row's columns in a fixed order and stops at the first failure, setting
        /// errorType and _currentFieldNumber. On success the resolved codesets and technician are
        /// left in the fields for the caller. The farm name only needs to be non-empty.
        /// </summary>
        public bool ValidateFarmElements(string[] elemente,ref ErrorType errorType)
        {
            // Trims each column in place, so the caller's array, which is later passed to the Farm
            // constructor, holds trimmed values too.
            for(int i = 0;i< elemente.Count();i++)
                elemente[i] = elemente[i].Trim();

            // The column count is checked before any index is read, since later checks index up to
            // 12 and the caller reads up to 14.
            if (elemente.Count() < FARM_ELEMENTS_AMOUNT)
            {
                _currentFieldNumber = -1;
                errorType = ErrorType.MissingValue;
                return false;
            }

            //FarmNumber
            if (elemente[FARMS_FARMNUMBER].Length == 0)
            {
                _currentFieldNumber = FARMS_FARMNUMBER;
                errorType = ErrorType.FarmNumberIsMissing;
                return false;
            }

            // FAMRNUMBER_LENGTH comes from the base class. The length test runs before the numeric
            // test, so a number of the wrong length reports FarmNumberIsInvalid without being
            // parsed.
            if (elemente[FARMS_FARMNUMBER].Length != FAMRNUMBER_LENGTH)
            {
                _currentFieldNumber = FARMS_FARMNUMBER;
                errorType = ErrorType.FarmNumberIsInvalid;
                return false;
            }
            else
            {
                if (elemente[FARMS_FARMNUMBER].Length == FAMRNUMBER_LENGTH)
                {
                    if (!IsFarmNumberValid(elemente[FARMS_FARMNUMBER], ref errorType))
                    {
                        _currentFieldNumber = FARMS_FARMNUMBER;
                        return false;
                    }
                    else
                    {
                        // A farm number seen earlier in this instance's lifetime, even in a row
                        // rejected later, is reported as FarmNumberExisiting.
                        if (_listOfFarmsNumbers.Contains(elemente[FARMS_FARMNUMBER]))
                        {
                            _currentFieldNumber = FARMS_FARMNUMBER;
                            errorType = ErrorType.FarmNumberExisiting;
                            return false;
                        }
                        else
                        {
                            // The field index stays on the farm number here even though the check
                            // passed. Later failures overwrite it, and on full success the next
                            // ResetAllValues sets it back to -1.
                            _currentFieldNumber = FARMS_FARMNUMBER;
                            _listOfFarmsNumbers.Add(elemente[FARMS_FARMNUMBER]);
                        }
                    }
                }
            }

            //NameFarm
            if (elemente[FARMS_FARMNAME].Length == 0)
            {
                _currentFieldNumber = FARMS_FARMNAME;
                errorType = ErrorType.MissingValue;
                return false;
            }

            //Methodenzahlung
            if (elemente[FARMS_METHOD_OF_PAYMENT].Length == 0)
            {
                _currentFieldNumber = FARMS_METHOD_OF_PAYMENT;
                errorType = ErrorType.MissingValue;
                return false;
            }
            else
            {
                if (elemente[FARMS_METHOD_OF_PAYMENT].Length > 0)
                {
                    // IsMethodOfPaymentValid sets errorType itself, so only the field index is
                    // filled in here.
                    if (!IsMethodOfPaymentValid(elemente[FARMS_METHOD_OF_PAYMENT], ref errorType))
                    {
                        _currentFieldNumber = FARMS_METHOD_OF_PAYMENT;
                        return false;
                    }
                }
            }

            //StatusBetrieb
            if (!IsFarmStatusValid(elemente[FARMS_STATUS], ref errorType))
            {
                // Status has no separate empty test because IsFarmStatusValid maps an empty value
                // to the default code "0".
                _currentFieldNumber = FARMS_STATUS;
                return false;
            }

            //RegTechniker
            if (elemente[FARMS_REGULAR_TECHNICIAN].Length == 0)
            {
                _currentFieldNumber = FARMS_REGULAR_TECHNICIAN;
                errorType = ErrorType.RegularTechnicianIsMissing;
                return false;
            }

            // The personal number must have exactly TECHNICIAN_PERSONALNUMBER_LENGTH characters
            // before it is parsed and looked up.
            if (elemente[FARMS_REGULAR_TECHNICIAN].Length < TECHNICIAN_PERSONALNUMBER_LENGTH || elemente[FARMS_REGULAR_TECHNICIAN].Length > TECHNICIAN_PERSONALNUMBER_LENGTH)
            {
                _currentFieldNumber = FARMS_REGULAR_TECHNICIAN;
                errorType = ErrorType.RegularTechnicianIsInvalid;
                return false;
            }
            else
            {
                if (elemente[FARMS_REGULAR_TECHNICIAN].Length == TECHNICIAN_PERSONALNUMBER_LENGTH)
                {
                    if (!IsRegularTechnicianValid(elemente[FARMS_REGULAR_TECHNICIAN],ref errorType))
                    {
                        _currentFieldNumber = FARMS_REGULAR_TECHNICIAN;
                        return false;
                    }
                }
            }

            //MLP-Mitglied
            if (elemente[FARMS_IS_MEMEBER_OF_MLP].Length == 0)
            {
                _currentFieldNumber = FARMS_IS_MEMEBER_OF_MLP;
                errorType = ErrorType.MissingValue;
                return false;
            }
            else
            {
                if (elemente[FARMS_IS_MEMEBER_OF_MLP].Length > 0)
                {
                    if (!IsMemeberOfMLPCodesetValid(elemente[FARMS_IS_MEMEBER_OF_MLP],ref errorType))
                    {
                        _currentFieldNumber = FARMS_IS_MEMEBER_OF_MLP;
                        return false;
                    }
                }
            }

            // Testbullen einsatz
            if (elemente[FARMS_USE_TEST_BULLS].Length == 0)
            {
                _currentFieldNumber = FARMS_USE_TEST_BULLS;
                errorType = ErrorType.MissingValue;
                return false;
            }
            else
            {
                if (elemente[FARMS_USE_TEST_BULLS].Length > 0)
                {
                    if (!UseTestBullsValid(elemente[FARMS_USE_TEST_BULLS],ref errorType))
                    {
                        _currentFieldNumber = FARMS_USE_TEST_BULLS;
                        return false;
                    }
                }
            }

            //Bezahlt
            if (elemente[FARMS_PAID_BY].Length == 0)
            {
                _currentFieldNumber = FARMS_PAID_BY;
                errorType = ErrorType.MissingValue;
                return false;
            }
            else
            {
                if (elemente[FARMS_PAID_BY].Length > 0)
                {
                    // PaidByFarm is the last check; reaching the final return means every
                    // validated field has been resolved into an instance field.
                    if (!PaidByFarm(elemente[FARMS_PAID_BY], ref errorType))
                    {
                        _currentFieldNumber = FARMS_PAID_BY;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the file line by line with the configured encoding, resets the row state, then
        /// validates and builds a Farm for each good row; bad rows go into listOfErrors and are
        /// skipped. It returns false only if the file does not exist or an exception is thrown, so
        /// a file with rejected rows still returns true with a shorter farm list.
        /// </summary>
        public bool ReadAndValidateCurrentFarmFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors, ref List<Farm> listOfFarmsToImport)
        {
            Log.InfoFormat("Die Betriebe-Datei [" + nameOfFile + "] wird importiert...");
            Log.InfoFormat(Android.App.Application.Context.GetString(Resource.String.MessageImportRunning));
            //Validation
            listOfFarmsToImport = new List<Farm>();
            Farm farm = null;
            bool success = true;

            try
            {
                if (File.Exists(filePath))
                {
                    // FileShare.Read lets other readers open the file while it is being imported.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (TextReader textReader = new StreamReader(fileStream, this._encoding))
                        {
                            String fileLine = null;
                            // Counts every physical line, including skipped blank ones, so the
                            // logged row number matches the line in the file.
                            var rowNumber = 1;

                            ErrorType error = ErrorType.None;
                            while ((fileLine = textReader.ReadLine()) != null)
                            {
                                // Clears the previous row's resolved values before validating, so
                                // each Farm is built only from this line.
                                ResetAllValues();
                                error = ErrorType.None;
                                // The line is split on ';' before the blank-line guard; a line of
                                // only whitespace is skipped without an error record.
                                var columns = fileLine.Split(';');

                                //guard from invalid data
                                if (fileLine.Length > 0 && fileLine.Trim() != "")
                                {
                                    //validation
                                    if (ValidateFarmElements(columns, ref error))
                                    {
                                        // The farm is built only when the resolved values are
                                        // present; the trimmed columns supply the plain text
                                        // fields.
                                        if (_paidBy != null && _isMemberOfMLP != null && _regularTechnician != null && _useTestBulls != null && _statusOfFarm != null)
                                            farm = new Farm(
                                                    columns[FARMS_FARMNUMBER],
                                                    columns[FARMS_FARMNAME],
                                                    columns[FARMS_STREET],
                                                    columns[FARMS_COUNTRYCODE],
                                                    columns[FARMS_ZIP],
                                                    columns[FARMS_DISTRICT],
                                                    columns[FARMS_CITY],
                                                    _statusOfFarm,
                                                    _methodOfPaymentCodeset,
                                                    _regularTechnician,
                                                    _isMemberOfMLP,
                                                    _useTestBulls,
                                                    _paidBy,
                                                    columns[FARMS_MOBILE_PHONENUMBER],
                                                    columns[FARMS_FIXED_LINE_PHONENUMBER]);
                                        else
                                        {
                                            // The field number is stored 1-based: for example, a
                                            // failing status at index 8 is reported as field 9,
                                            // while -1 stays -1.
                                            listOfErrors.Add(new ImportErrorProtocol(nameOfFile,error,fileLine,(_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber= -1) ,_currentRegularTechnician.PersonalNumber));
                                            Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageWithinFarmsImport) + "|Error:" + error
                                                    + " | Datei:" + nameOfFile + " | ZeilenNr:" + rowNumber + " | Inhalt:" + fileLine + " |");
                                        }

                                        if (farm != null)
                                            listOfFarmsToImport.Add(farm);
                                    }
                                    else
                                    {
                                        listOfErrors.Add(new ImportErrorProtocol(nameOfFile, error, fileLine,(_currentFieldNumber != -1 ? _currentFieldNumber +1 : _currentFieldNumber = -1),_currentRegularTechnician.PersonalNumber));
                                        Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageWithinFarmsImport) + "|Error:" + error
                                                + " | Datei:" + nameOfFile + " | ZeilenNr:" + rowNumber + " | Inhalt:" + fileLine + " |");
                                    }
                                }
                                rowNumber++;
                            }

                            textReader.Close();
                        }
                    }
                }
                else
                {
                    Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageFarmsFileMissing));
                    success = false;
                    return success;
                }
            }
            catch (Exception exception)
            {
                // Any exception, such as an IO error while reading, aborts the whole file. Farms
                // collected so far remain in listOfFarmsToImport, but false is returned.
                Log.ErrorFormat("ImportFarmsHelper::ReadAndValidateCurrentFarmFile::Exception:" + exception.Message);
                success = false;
                return success;
            }

            return success;
        }

        /// <summary>
        /// Unlike the other codeset checks, the lambda writes the lookup directly into
        /// _methodOfPaymentCodeset, and the field is tested afterwards. When the repository is
        /// absent, the result therefore depends on ResetAllValues having cleared the field.
        /// </summary>
        public bool IsMethodOfPaymentValid(string payment,ref ErrorType errorType)
        {
            //METHODENZAHLUNG
            int value = -1;
            Codeset molCodeSet = null;
            if (int.TryParse(payment, out value) && value >= 0)
            {
                GetCodesetsRepository(
                        (repo) =>
                        {
                            molCodeSet = repo.GetCodesetWithGroupAndValue(FarmProperties.KZ_ZAHLUNGSART.ToString(), payment);
                            _methodOfPaymentCodeset = molCodeSet;
                        },
                        (errorMessage) => Log.Error(errorMessage));

                if (_methodOfPaymentCodeset == null)
                {
                    errorType = ErrorType.CodesetMissing;
                    return false;
                }

                return true;
            }
            else
            {
                errorType = ErrorType.InvalidValue;
                return false;
            }
        }

        /// <summary>
        /// Only requires a positive int: "0", "-5" or text give FarmNumberIsInvalid. The caller
        /// checks the length.
        /// </summary>
        public bool IsFarmNumberValid(string farmNumberStr, ref ErrorType errorType)
        {
            //FARMNUMBER
            var value = -1;
            if (int.TryParse(farmNumberStr, out value))
            {
                if (value > 0)
                    return true;
            }

            errorType = ErrorType.FarmNumberIsInvalid;
            return false;
        }

        /// <summary>
        /// A number that parses but is zero or negative skips the lookup, leaves the user null and
        /// so also yields RegularTechnicianIsInvalid. The lookup goes through _usersRepo directly;
        /// the Get wrapper only guards that it is set.
        /// </summary>
        public bool IsRegularTechnicianValid(string regularTechnicianPersonalNumber,ref ErrorType errorType)
        {
            int value = -1;
            User regularTechnicianUser = null;

            if (int.TryParse(regularTechnicianPersonalNumber, out value))
            {
                if (value > 0)
                {
                    GetUsersRepository(
                            (farmRepo) =>
                            regularTechnicianUser = _usersRepo.GetUserWithPersonalNumber(regularTechnicianPersonalNumber),
                            (errorMessage) => Log.Error(errorMessage));
                }
            }
            else
            {
                errorType = ErrorType.RegularTechnicianIsInvalid;
                return false;
            }


            if (regularTechnicianUser == null)
            {
                errorType = ErrorType.RegularTechnicianIsInvalid;
                return false;
            }
            else
                _regularTechnician = regularTechnicianUser;

            return true;
        }

        ///<summary>this method resets all values in this class</summary>
        public void ResetAllValues()
        {
            _methodOfPaymentCodeset = null;
            _statusOfFarm = null;
            _isMemberOfMLP = null;
            _useTestBulls = null;
            _paidBy = null;
            _regularTechnician = null;
            // _listOfFarmsNumbers is not cleared here, so duplicate detection spans all rows.
            _currentFieldNumber = -1;
        }

        /// <summary>
        /// Picks the farm file for the current technician from importFilesPath and imports it.
        /// Returns true when no matching file exists, so having nothing to import is not a failure;
        /// otherwise it returns whether the database write succeeded.
        /// </summary>
        public override bool Import(string importFilesPath,IViewHelper viewHelper, User currentTechnician,string numberOfEmployee,ref List<ImportErrorProtocol> listOfErrors)
        {
            Log.InfoFormat("Die Betriebe-Datei [" + importFilesPath + "] wird importiert...");

            _currentRegularTechnician = currentTechnician;
            SettingsHelper settingsHelper = new SettingsHelper();
            bool success = false;
            _viewHelper = viewHelper;

            // The employee number used in the file name is read from SettingsHelper.
            var userNumber = currentTechnician.PersonalNumber.ToString();
            var numOfEmployee = settingsHelper.GetCurrentNumberOfEmployee();

            // File names follow "<personal number>_<employee number>_n.kn2" for new farms and
            // "_e.kn2" for updates. For example, personal number 123 and employee 4 give
            // "123_4_n.kn2" and "123_4_e.kn2".
            var farmsFileName = userNumber.Trim() + "_" + numOfEmployee.Trim() + "_n.kn2";
            var farmsFileNameUpdated = userNumber.Trim() + "_" + numOfEmployee.Trim() + "_e.kn2";

            // Contains matches anywhere in the full path, so the EndsWith checks below decide
            // which kind of file it is.
            var farmsImportFiles = Directory.GetFiles(importFilesPath).Where(name => (name.Contains(farmsFileName)) || ( name.Contains(farmsFileNameUpdated)) ).ToArray();
            
            if (farmsImportFiles == null || farmsImportFiles.Length == 0)
            {
                Log.InfoFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageFarmsFileMissing));
                return true;
            }
            
            List<Farm> listOfFarmsToImport = null;

            // Only the first match is processed, in the order Directory.GetFiles returns the
            // paths.
            var farmsFile = farmsImportFiles[0];
            if (farmsFile != null && farmsFile.Length > 0)
            {
                #region NEU
                if (farmsFile.Contains(farmsFileName) && farmsFile.EndsWith(farmsFileName))
                {
                    // The database write runs only when the file could be read; rows rejected
                    // during validation are simply absent from the list.
                    if (ReadAndValidateCurrentFarmFile(farmsFile, farmsFileName, ref listOfErrors, ref listOfFarmsToImport))
                    {
                        //import the farms into database
                        GetFarmsRepository(
                                (repo) =>
                                success = _farmsRepo.CreateNewFarmsInDatabase(listOfFarmsToImport),
                                (errorMessage) => Log.Error(errorMessage));

                        // success is still false here if the farms repository was not injected,
                        // because the lambda never ran.
                        if (!success)
                        {
                            Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageCantSaveFarmsIntoDB));
                        }
                        else
                        {
                            //Delete all the animals in Database
                            var deleteAnimalsSuccess = false;
                            // After new farms are created, all animals are deleted; the result of
                            // the deletion does not affect the returned success.
                            GetAnimalsRepository(
                                (repo) =>
                                deleteAnimalsSuccess = repo.DeleteAllAnimals(),
                                (errorMessage) => Log.Error(errorMessage));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageNotAllFarmsWereImported));
                        success = false;
                    }

                    return success;
                }
                #endregion
                else if (farmsFile.Contains(farmsFileNameUpdated) && farmsFile.EndsWith(farmsFileNameUpdated))
                {
                    // Updated files go through the same reading and validation, then update
                    // existing farms instead of creating them.
                    if (ReadAndValidateCurrentFarmFile(farmsFile, farmsFileNameUpdated, ref listOfErrors, ref listOfFarmsToImport))
                    {
                        GetFarmsRepository(
                                (repo) =>
                                success = _farmsRepo.UpdateFarmsInDatabase(listOfFarmsToImport),
                                (errorMessage) => Log.Error(errorMessage));

                        if (!success)
                        {
                            Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageCantSaveFarmsIntoDB));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Android.App.Application.Context.GetString(Resource.String.ErrorMessageNotAllFarmsWereImported));
                        success = false;
                    }

                    return success;
                }
                else
                    success = false;
            }

            // This is reached when the matched path contains one of the names without ending in
            // it, e.g. "123_4_n.kn2.bak", and the result is false.
            return success;
        }
    }
}
