/*
 * Imports the technician list. Import looks in the import directory for one of four user files and
 * reads it through ReadAndValidateCurrentUsersFile. Depending on which file was found, it then
 * creates or updates users through the users repository. ValidateUsersElements and its helper
 * checks report back through instance state: _currentFieldNumber holds the failing column and
 * _typeOfTechnician the codeset found for the type column, and ResetAllValues clears both before
 * each line. Rejected lines go to the caller's error list and the log, while valid lines become
 * User objects. After each save attempt, CheckRegularTechnician warns if no regular technician is
 * configured.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZalnoRen.MVP.MvpInterfaces;
using Android.App;

namespace ZalnoRen.ImportCSV.technician
{
    public class ImportTechnicianHelper : ImportHelper
    {
        //user import file :
        private const int USER_ELEMENTS_AMOUNT = 4;
        /// <summary>
        /// These are zero-based column positions in a user line: personal number;name;type;owner
        /// farm number. Columns after the fourth are ignored.
        /// </summary>
        private const int USER_PERSONALNUMBER = 0;
        private const int USER_NAME = 1;
        private const int USER_TYPE = 2;
        private const int USER_FARMNUMBER_OWNER = 3;

        private User _currentRegularTechnician;

        /// <summary>
        /// IsTechnicianTypeValid sets this as a side effect, and it is read right after validation
        /// to build the User. ResetAllValues clears it per line so that a previous line's type is
        /// not reused.
        /// </summary>
        private Codeset _typeOfTechnician;

        /// <summary>
        /// Holds the zero-based index of the failing column, or -1 when the row as a whole is
        /// wrong.
        /// </summary>
        private int _currentFieldNumber = -1;

        public IRepositoryUsers _usersRepo;
        public IRepositoryCodesets _codesetsRepo;

        /// <summary>
        /// Holds the personal numbers seen so far for the life of the instance. A number is
        /// rejected as a duplicate if it appeared earlier in the same file or in an earlier call.
        /// </summary>
        private List<String> _listOfTechcianNumbers = new List<String>();

        public ImportTechnicianHelper(IRepositoryUsers usersRepo, IRepositoryCodesets codesetsRepo)
        {
            InitRepositories(usersRepo, codesetsRepo);
        }

        void InitRepositories(IRepositoryUsers usersRepo, IRepositoryCodesets codesetsRepo)
        {
            _usersRepo = usersRepo;
            _codesetsRepo = codesetsRepo;
        }

        /// <summary>
        /// Passes the codeset repository to contAct, or a message to errAct if no repository was
        /// injected; callers cannot assume contAct ran.
        /// </summary>
        void GetRepositoryCodesets(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            if (_codesetsRepo == null)
            {
                errAct("RepositoryCodesets object is not initialized!");
                return;
            }
            contAct(_codesetsRepo);
        }


        /// <summary>
        /// Returns true when no file was found, or when the chosen file was read and saved. Returns
        /// false when reading threw, when the repository reported failure, or when the first match
        /// fits none of the branches.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            this._currentRegularTechnician = currentTechnician;

            SettingsHelper helper = new SettingsHelper();
            bool returnValue = false;

            this._viewHelper = viewHelper;

            var technicianPersonalnumber = currentTechnician.PersonalNumber.ToString();
            // The file names combine the current technician's personal number with the employee
            // number stored in settings, not with the numberOfEmployee parameter.
            var regularTechnicianPersonalnumber = helper.GetCurrentNumberOfEmployee();

            string usersImportFile1 = "Tech2.neu";
            string usersImportFile2 = "Tech2.ein";

            // Example: 1234 and 5678 give "1234_5678_n.te2" and "1234_5678_e.te2". The .neu and _n
            // files create new users, and the .ein and _e files update existing ones.
            string usersImportFile3 = technicianPersonalnumber.Trim() + "_" + regularTechnicianPersonalnumber.Trim() + "_n.te2";
            string usersImportFile4 = technicianPersonalnumber.Trim() + "_" + regularTechnicianPersonalnumber.Trim() + "_e.te2";

            //get the available information import files in the import directory
            string[] availabeTechnicianImportFiles = Directory.GetFiles(importFilesPath).
				Where(name => name.Contains(usersImportFile1) || name.Contains(usersImportFile2) || name.Contains(usersImportFile3) || name.Contains(usersImportFile4)).ToArray();

            // Finding no user file is not an error: it is logged, and Import returns true without
            // touching the repository or checking the regular technician.
            if (availabeTechnicianImportFiles == null || availabeTechnicianImportFiles.Length == 0) {
                Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageUsersFileMissing));
                return true;
            }

            List<User> listOfUsers = new List<User>();
            string techFileToImport = "";
            // Only the first matching file is imported. Directory.GetFiles gives no order
            // guarantee, so when several files match, which one is used is not set by this code.
            string fileName = availabeTechnicianImportFiles[0];
            if (fileName != null && fileName.Length > 0)
            {
                //1st user file
                if (fileName.Contains(usersImportFile1) && fileName.EndsWith(usersImportFile1))
                {
                    techFileToImport = usersImportFile1;

                    // This returns false only on an exception. Lines that failed validation are
                    // skipped, and the remaining users are still saved.
                    if (ReadAndValidateCurrentUsersFile(fileName, usersImportFile1, ref listOfErrors, ref listOfUsers))
                    {
                        returnValue = _usersRepo.CreateNewUsersFromImportFile(listOfUsers);
                        if (returnValue == false) {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveUsersIntoDB));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllUsersWereImported));
                        returnValue = false;
                    }
                    // Runs whether or not the save succeeded.
                    CheckRegularTechnician(ref listOfErrors, techFileToImport);

                    return returnValue;
                }//2nd
                else if (fileName.Contains(usersImportFile2) && fileName.EndsWith(usersImportFile2))
                {
                    techFileToImport = usersImportFile2;
                    if (ReadAndValidateCurrentUsersFile(fileName, usersImportFile2, ref listOfErrors, ref listOfUsers))
                    {
                        returnValue = _usersRepo.UpdateUsersFromImportFile(listOfUsers);
                        if (returnValue == false) {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveUsersIntoDB));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllUsersWereImported));
                        returnValue = false;
                    }
                    CheckRegularTechnician(ref listOfErrors, techFileToImport);

                    return returnValue;
                }
                else if (fileName.Contains(usersImportFile3) && fileName.EndsWith(usersImportFile3))
                {
                    techFileToImport = usersImportFile3;
                    if (ReadAndValidateCurrentUsersFile(fileName, usersImportFile3, ref listOfErrors, ref listOfUsers))
                    {
                        returnValue = _usersRepo.CreateNewUsersFromImportFile(listOfUsers);
                        if (returnValue == false) {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveUsersIntoDB));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllUsersWereImported));
                        returnValue = false;
                    }
                    CheckRegularTechnician(ref listOfErrors, techFileToImport);
                    return returnValue;
                }
                else if (fileName.Contains(usersImportFile4) && fileName.EndsWith(usersImportFile4))
                {
                    techFileToImport = usersImportFile4;
                    if (ReadAndValidateCurrentUsersFile(fileName, usersImportFile4, ref listOfErrors, ref listOfUsers))
                    {
                        returnValue = _usersRepo.UpdateUsersFromImportFile(listOfUsers);
                        if (returnValue == false) {
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveUsersIntoDB));
                        }
                    }
                    else
                    {
                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllUsersWereImported));
                        returnValue = false;
                    }
                    CheckRegularTechnician(ref listOfErrors, techFileToImport);
                    return returnValue;
                }
                else 
                {
                    // Nothing is read or saved and the regular-technician check is skipped.
                    returnValue = false;
                }
            }


            return returnValue;
        }

        /// <summary>
        /// Looks up the regular technician afresh, so it sees whatever the save just stored. If
        /// none exists, an error entry with field 0 is added and a blocking message is shown on the
        /// UI.
        /// </summary>
        void CheckRegularTechnician(ref List<ImportErrorProtocol> listOfErrors, string file) {

            bool containsRegularTechnician = ProveIfRegularTechnicianExsisiting();
            if (containsRegularTechnician == false) {
                listOfErrors.Add(new ImportErrorProtocol(file,ErrorType.RegularTechnicianIsMissing, "Stammtechniker wurde nicht importiert!Das Programm besitzt keine Stammtechnikernummer!", 0, this._currentRegularTechnician.PersonalNumber));
                this._viewHelper.ShowDialogMessageMainUI(R.GetString(Resource.String.HeaderError), "Das Programm besitzt keine Stammtechnikernummer! Sie können keine Erfassungen vornehmen.  Bitte melden Sie sich unbedingt in der Zentrale.");
            }
        }

        private bool ProveIfRegularTechnicianExsisiting() {
            SettingsHelper helper = new SettingsHelper();
            // A null result from GetRegularTechnician means no regular technician is configured.
            if (helper.GetRegularTechnician() == null) {
                return false;
            }

            return true;
        }

        public void ResetAllValues() {
            _typeOfTechnician = null;
            _currentFieldNumber = -1;

        }

        public bool ReadAndValidateCurrentUsersFile(String filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors, ref List<User> listOfUsers)
        {
            Log.InfoFormat("Die Techniker-Datei [" + nameOfFile + "] wird importiert...");
            Log.InfoFormat(Application.Context.GetString(Resource.String.MessageImportRunning));

            // The ref list is replaced, not appended to, so any users already in the caller's list
            // are dropped.
            listOfUsers = new List<User>();
            User aktuellUser = null;

            bool returnValue = true;

            try
            {
                // A missing path skips reading and returns true with an empty list.
                if (File.Exists(filePath))
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (TextReader _tr = new StreamReader(fileStream, _encoding))
                    {
                        String line;
                        // Starts at 1 and counts blank lines too, so logged line numbers match the
                        // file.
                        int numberOfLines = 1;
                        
                        ErrorType errorType = ErrorType.None;

                        while ((line = _tr.ReadLine()) != null)
                        {
                            ResetAllValues();
                            errorType = ErrorType.None;
                            String[] curLine = line.Split(SEPARATOR);

                            // Blank or whitespace-only lines are skipped without an error entry.
                            if (line.Length <= 0 || line.Trim() == "")
                            {
                                numberOfLines++;
                                continue;
                            }
                            else if (ValidateUsersElements(curLine, ref errorType))
                            {
                                // _typeOfTechnician was filled by IsTechnicianTypeValid during
                                // validation. curLine already holds trimmed values because
                                // ValidateUsersElements trims the array in place.
                                if (_typeOfTechnician != null)
                                {
                                    aktuellUser = new User(curLine[USER_NAME], curLine[USER_PERSONALNUMBER], curLine[USER_FARMNUMBER_OWNER], _typeOfTechnician);
                                    if (aktuellUser != null) { listOfUsers.Add(aktuellUser); }
                                }
                                else
                                {
                                    errorType = ErrorType.CodesetMissing;
                                }

                            }
                            else
                            {
                                //add to protocol
                                listOfErrors.Add(new ImportErrorProtocol(nameOfFile, errorType, line, _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, this._currentRegularTechnician.PersonalNumber));

                                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinUsersImport)
                                                + "|Error:" + errorType
                                                + " | Datei:" + nameOfFile
                                                + " | ZeilenNr:" + numberOfLines
                                                + " | Inhalt:" + line + " |");
                            }

                          

                            numberOfLines++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("ImportTechnicianHelper::ReadAndValidateCurrentUsersFile::Exception:"+e.Message);
                // Any exception, such as an unreadable file, aborts the whole file, and the caller
                // then skips saving.
                returnValue = false;
                return returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// Checks run in column order. The first failure sets errorType and _currentFieldNumber and
        /// returns false, and the array is trimmed in place for the caller.
        /// </summary>
        public bool ValidateUsersElements(String[] elemente, ref ErrorType errorType)
        {
            
            for (int i = 0; i < elemente.Count(); i++)
            {
                elemente[i] = elemente[i].Trim();
            }
            // Fewer than four columns is a row-level error with field -1.
            if (elemente.Count() < USER_ELEMENTS_AMOUNT)
            {
                _currentFieldNumber = -1;
                errorType = ErrorType.MissingValue;

                return false;
            }

            if (elemente[USER_PERSONALNUMBER].Length == 0)
            {
                errorType = ErrorType.TechnicianNumberIsMissing;
                _currentFieldNumber = USER_PERSONALNUMBER;
                return false;
            }
            // Any failure here is reported as InvalidTechnicianNumber, overwriting whatever
            // IsTechnicianValid set.
            if (!IsTechnicianValid(elemente[USER_PERSONALNUMBER], ref errorType))
            {
                _currentFieldNumber = USER_PERSONALNUMBER;
                errorType = ErrorType.InvalidTechnicianNumber;
                return false;
            }
            if (_listOfTechcianNumbers.Contains(elemente[USER_PERSONALNUMBER])) {
                _currentFieldNumber = USER_PERSONALNUMBER;
                errorType = ErrorType.TechnicianExisiting;
                return false;
                
            }
            // The number is registered before the remaining columns are checked. So even when this
            // line fails later, a following line with the same number counts as
            // TechnicianExisiting.
            _listOfTechcianNumbers.Add(elemente[USER_PERSONALNUMBER]);

            if (elemente[USER_NAME].Length == 0)
            {
                _currentFieldNumber = USER_NAME;
                errorType = ErrorType.MissingValue;
                return false;
            }
          
            if (elemente[USER_TYPE].Length == 0)
            {
                _currentFieldNumber = USER_TYPE;
                errorType = ErrorType.MissingValue;
                return false;
            }
            // A non-numeric type and a missing codeset both end up as CodesetMissing here.
            if (!IsTechnicianTypeValid(elemente[USER_TYPE], ref errorType))
            {
                errorType = ErrorType.CodesetMissing;
                _currentFieldNumber = USER_TYPE;
                return false;
            }

           

            // The owner farm number is optional: an empty value passes, otherwise
            // IsFarmNumberValid sets the error type.
            if (elemente[USER_FARMNUMBER_OWNER].Length > 0 && !IsFarmNumberValid(elemente[USER_FARMNUMBER_OWNER], ref errorType))
            {
                _currentFieldNumber = USER_FARMNUMBER_OWNER;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The id of the bretrieb where the user works
        /// </summary>
        private bool IsFarmNumberValid(String farmNumberStr, ref ErrorType errortype)
        {
            int farmNumber = -1;

            // Only strictly positive integers are accepted: "17" passes, while "0", "-3" and "abc"
            // fail.
            if (Int32.TryParse(farmNumberStr, out farmNumber))
            {
                if (farmNumber > 0)
                {
                    return true;
                }
            }
            errortype = ErrorType.FarmThatBelongsToTechnicianInvalid;
            return false;
        }
        private bool IsTechnicianTypeValid(String technicianType, ref ErrorType errortype)
        {

            int idTechnicianType = -1;
            // The parsed number only gates the lookup. The codeset is searched with the original
            // string, so "07" and "7" are looked up as different values.
            if (Int32.TryParse(technicianType, out idTechnicianType))
            {
                if (idTechnicianType > 0)
                {
                    // The result comes back through _typeOfTechnician. If the repository is
                    // missing, the error callback only logs and the field stays null, so the check
                    // below fails.
                    GetRepositoryCodesets(new Action<IRepositoryCodesets>((repo) =>
                    {
                        Codeset cs_technicianType = repo.GetCodesetWithGroupAndValue("KZ_TECHNIKERART", technicianType);
                    
                        _typeOfTechnician = cs_technicianType;
                    }), new Action<string>((string errorMessage) =>
                    {
                        Log.Error(errorMessage);
                    }));
                    if (_typeOfTechnician == null)
                    {
                        errortype = ErrorType.CodesetMissing;
                        return false;
                    }
                    return true;

                }
            }
            errortype = ErrorType.InvalidValue;
            return false;
        }
        private bool IsTechnicianValid(String technicianPersonalNumber, ref ErrorType errortype)
        {

            // Requires exactly TECHNICIAN_PERSONALNUMBER_LENGTH (4) characters that parse to a
            // positive integer: "0042" passes, while "0000", "12a4" and "123" fail.
            if (technicianPersonalNumber.Length > 0 && technicianPersonalNumber.Length == TECHNICIAN_PERSONALNUMBER_LENGTH)
            {
                int personalNumber = -1;
                if (Int32.TryParse(technicianPersonalNumber, out personalNumber))
                {
                    if (personalNumber <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                errortype = ErrorType.InvalidTechnicianNumber;
                return false;
            }
            return true;
        }

    }
}
