/*
 * Imports FTP connection settings from a semicolon-separated text file in an import folder and
 * saves them through a settings repository. Import picks a file whose path contains either the
 * technician-and-device-specific name or the generic name. ReadAndValidateFTPSettingsFile then
 * reads that file line by line and passes each non-blank line to ValidateFTPSettingElements. The
 * validator trims and checks the fields in order and leaves the accepted values in instance
 * fields, which the reader turns into four Setting objects. The collected settings replace the
 * stored ones only when every line is valid; otherwise each failure goes into the error list and
 * the log, with the password field masked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.ftpSettings
{
    /// <summary>
    /// The validator hands its results to the reader through instance fields, not return values, so
    /// those fields describe the last line that was validated.
    /// </summary>
    public class ImportFTPSettingsHelper : ImportHelper
    {
        private IRepositorySettings _settingsRepo;

        /// <summary>
        /// Set by Import; its PersonalNumber goes into each error protocol entry, so it has to be
        /// set before ReadAndValidateFTPSettingsFile records an error.
        /// </summary>
        private User _currentRegularTechnician;

        /// <summary>
        /// Import sets this to false when no matching file is found and still returns true, so
        /// callers need this flag to tell a missing file from a successful import.
        /// </summary>
        private bool _fileWasFound;

        public bool FileWasFound {get{return _fileWasFound;} }

        private SettingsHelper _settingsHelper = new SettingsHelper();
        
        private ErrorType _errorType = ErrorType.None;

        /// <summary>
        /// Zero-based index of the field that failed validation, or -1 when the line had too few
        /// fields.
        /// </summary>
        private int _currentFieldNumber = -1;
        private log4net.ILog log = log4net.LogManager.GetLogger("ImportFTPSettingsHelper");

        /// <summary>
        /// Hold the values of the most recently accepted line; the server name is set inside
        /// IsFTPServernameValid, the other three in ValidateFTPSettingElements.
        /// </summary>
        private string _ftpServerName = "";
        private string _ftpUsername = "";
        private string _ftpPassword = "";
        private string _ftpUserDirectory = "";
        /// <summary>
        /// Expected field count and zero-based field positions in each line, e.g.
        /// "host;user;pw;dir".
        /// </summary>
        int FTP_SETTINGS_COUNT = 4;
        int FTP_SETTINGS_SERVERNAME = 0;
        int FTP_SETTINGS_USERNAME = 1;
        int FTP_SETTINGS_PASSWORD = 2;
        int FTP_SETTINGS_USER_DIRECTORY = 3;

        public ImportFTPSettingsHelper(IRepositorySettings settingsRepo)
        {
            this._settingsRepo = settingsRepo;
        }

        /// <summary>
        /// Reads the ft2.ein and collects the valid results as settings.
        /// </summary>
        public bool ReadAndValidateFTPSettingsFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors, ref List<Setting> listOfMasterSettings)
        {
            _fileWasFound = true;

			 
			 var logMessage = "Die FTP-Einstellungen-Datei [" + nameOfFile + "] wird importiert...";

			 log.InfoFormat(logMessage);

			 log.InfoFormat(Application.Context.GetString(Resource.String.MessageImportRunning));

            // The ref list is replaced with a new one, so whatever the caller passed in is dropped
            // and only settings from this file are returned.
            listOfMasterSettings = new List<Setting>();

            bool success = true;
            try
            {
                // If the file does not exist, nothing is read and the method returns true with an
                // empty settings list.
                if (System.IO.File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (TextReader reader = new StreamReader(fs, _encoding))
                        {
                            string input;

                            // One-based line counter used only in log messages; blank lines also
                            // advance it, so it matches the physical line in the file.
                            int currentRowNumber = 1;

                            while ((input = reader.ReadLine()) != null)
                            {
                                _errorType = ErrorType.None;
                                string[] elemente = input.Split(';');

                                // Blank or whitespace-only lines are skipped without validation.
                                if (input.Length <= 0 || input == "" || input.Trim() == "")
                                {
                                    currentRowNumber += 1;
                                    continue;
                                }
                                
                                
                                if (!ValidateFTPSettingElements(elemente, ref _errorType))
                                {
                                    // The protocol gets a one-based field number, e.g. a missing
                                    // password at index 2 is reported as field 3; the -1 for too
                                    // few fields is passed unchanged.
                                    listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, input, _currentFieldNumber == -1 ? _currentFieldNumber = -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
									 
									 // The logged line content goes through MaskPassword so the
									 // third field is not written to the log.
									 var errorMessage = 
										Application.Context.GetString(Resource.String.ErrorMessageWithinMasterSettingsImport)
										+ "|Error:" + _errorType
										+ " | Datei:" + nameOfFile 
										+ " | ZeilenNr:" + currentRowNumber 
										+ " | Inhalt:" + MaskPassword(input) + " |";
									 					
									 log.ErrorFormat(errorMessage);

                                    // An invalid line makes the whole read fail, but reading
                                    // continues, so every invalid line ends up in the error list.
                                    success = false;
                                }
                                else
                                {
                                    {
                                        // Each valid line adds four settings in the FTP group;
                                        // with several valid lines the list holds several such
                                        // sets in file order.
                                        Setting ftpServerSetting = new Setting(SettingsGroup.FTP.ToString(), FTPSettings.FTP_SERVER.ToString(), _ftpServerName);
                                        Setting ftpUserSetting = new Setting(SettingsGroup.FTP.ToString(), FTPSettings.FTP_NUTZER.ToString(), _ftpUsername);
                                        Setting ftpPWSetting = new Setting(SettingsGroup.FTP.ToString(), FTPSettings.FTP_PASSWORT.ToString(), _ftpPassword);
                                        Setting ftpUrlSetting = new Setting(SettingsGroup.FTP.ToString(), FTPSettings.FTP_PFAD.ToString(), _ftpUserDirectory);

                                        if (ftpServerSetting != null && ftpUserSetting != null && ftpPWSetting != null && ftpUrlSetting != null)
                                        {
                                            listOfMasterSettings.Add(ftpServerSetting);
                                            listOfMasterSettings.Add(ftpUserSetting);
                                            listOfMasterSettings.Add(ftpPWSetting);
                                            listOfMasterSettings.Add(ftpUrlSetting);
                                        }
                                    }
                                }

                                currentRowNumber += 1;
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
				  // Any exception while opening or reading ends with false; errors already added
				  // to the list remain there.
				  logMessage = "ImportFTPSettingsHelper::ReadAndValidateFTPSettingsFile::Exception:" + ex.Message;
				  log.ErrorFormat(logMessage);
                success = false;
                return success;
            }

            return success;
        }

        /// <summary>
        /// Replaces the password field of a settings line so that it can be logged.
        /// </summary>
        private string MaskPassword(string line)
        {
            // Example: "host;user;secret;dir" becomes "host;user;***;dir"; a line with fewer than
            // three fields is only split and rejoined.
            string[] parts = line.Split(';');
            if (parts.Length > FTP_SETTINGS_PASSWORD)
                parts[FTP_SETTINGS_PASSWORD] = "***";
            return string.Join(";", parts);
        }

        /// <summary>
        /// Stops at the first failing check, setting _currentFieldNumber and the error type. The
        /// trimming writes back into the caller's array. The ref parameter is separate from the
        /// field of the same name, but the reader passes that field, so the result lands there.
        /// </summary>
        public bool ValidateFTPSettingElements(string[] elemente, ref ErrorType _errorType)
        {
            //clean apace
            for (int i = 0; i < elemente.Count(); i++)
                elemente[i] = elemente[i].Trim();
                      
            // Lines with more than four fields pass this check; the extra fields are ignored.
            if (elemente.Count() < FTP_SETTINGS_COUNT)
            {
                _currentFieldNumber = -1;
                _errorType = ErrorType.MissingValue;
                return false;
            }

            if (elemente[FTP_SETTINGS_SERVERNAME].Trim().Length == 0)
            {
                _currentFieldNumber = FTP_SETTINGS_SERVERNAME;
                _errorType = ErrorType.MissingValue;
                return false;
            }

            // IsFTPServernameValid already sets InvalidValue on failure; this branch also records
            // which field failed.
            if (!(IsFTPServernameValid(elemente[FTP_SETTINGS_SERVERNAME], ref _errorType)))
            {
                _currentFieldNumber = FTP_SETTINGS_SERVERNAME;
                _errorType = ErrorType.InvalidValue;
                return false;
            }

            if (elemente[FTP_SETTINGS_USERNAME].Trim().Length == 0)
            {
                _currentFieldNumber = FTP_SETTINGS_USERNAME;
                _errorType = ErrorType.MissingValue;
                return false;
            }
            _ftpUsername = elemente[FTP_SETTINGS_USERNAME];

            if (elemente[FTP_SETTINGS_PASSWORD].Trim().Length == 0)
            {
                _currentFieldNumber = FTP_SETTINGS_PASSWORD;
                _errorType = ErrorType.MissingValue;
                return false;
            }
            _ftpPassword = elemente[FTP_SETTINGS_PASSWORD];

            // An empty directory is accepted and stored as an empty string; only an info message
            // is logged.
            if (elemente[FTP_SETTINGS_USER_DIRECTORY].Trim().Length == 0)
            {
				  var logMessage = "FTP HAUPTVERZEICHNIS IST LEER";
				  log.InfoFormat(logMessage);
                _ftpUserDirectory = elemente[FTP_SETTINGS_USER_DIRECTORY];
            }
            else
            {
                _ftpUserDirectory = elemente[FTP_SETTINGS_USER_DIRECTORY];
            }

            return true;
        }



        /// <summary>
        /// Validates the FTP server name
        /// </summary>
        /// <param name="possibleHostName">The string to test</param>
        /// <returns>true if valid.</returns>
        public bool IsFTPServernameValid(string possibleHostName, ref ErrorType _errorType)
        {
            // Only the length is checked: a 50-character name passes, a 51-character one fails.
            // The name is stored only when valid, so after a failure the previous value stays in
            // _ftpServerName.
            bool valid = true;

            if (possibleHostName.Length > 50)
            {
                _errorType = ErrorType.InvalidValue;
                valid = false;
            }
            else _ftpServerName = possibleHostName;

            return valid;
        }

        /// <summary>
        /// Helper method to get repository object 
        /// </summary>
        /// <param name="contAct">Continue action with obtained object</param>
        private void GetRepositorySettings(Action<IRepositorySettings> contAct, Action<string> errAct)
        {
            // Exactly one of the two callbacks runs: the error callback with a message when no
            // repository was given, otherwise the continuation with the repository.
            if (_settingsRepo == null)
            {
                errAct("RepositorySettings object is not initialized!");
                return;
            }

            contAct(_settingsRepo);
        }

        /// <summary>
        /// Returns true when no settings file is found or when the file was valid and saved;
        /// returns false on validation, read or save failures.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            this._currentRegularTechnician = currentTechnician;

            bool success = false;

            this._viewHelper = viewHelper;

            // Example: personal number 1234 and device employee number 07 give the specific name
            // "1234_07_n.ft2".
            string technicianNumber = currentTechnician.PersonalNumber.ToString();
            string numberOfEmployeeDevice = _settingsHelper.GetCurrentNumberOfEmployee();

            string fileName2 = technicianNumber.Trim() + "_" + numberOfEmployeeDevice.Trim() + "_n.ft2";
            string fileName = "ft2.ein";

            // Matching uses Contains on the full path, so a directory part or a longer file name
            // containing either name also matches.
            string[] files = (from file in Directory.GetFiles(importFilesPath)
                              where file.Contains(fileName2) || file.Contains(fileName)
                              select file).ToArray();

            // If no settings file exists, exit.
            if(files == null || files.Length == 0)
            {
               _fileWasFound = false;

               log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageFTPSettingsFileMissing));
               
                return true;
            }
            
            
            List<Setting> listOfFTPSettings = new List<Setting>();

            // If both files are present, only the first path returned by Directory.GetFiles is
            // read.
            string fileToReadWithPath = files[0];

            string fname = "";

            if (fileToReadWithPath != null && fileToReadWithPath.Length > 0)
            {
               
                // fname is only used for log messages and error entries; if the path contains a
                // name without ending in it, fname stays empty but the file is still read.
                if ((fileToReadWithPath.Contains(fileName2)) && fileToReadWithPath.EndsWith(fileName2))
                {
                    fname = fileName2;
                }
                else if ((fileToReadWithPath.Contains(fileName)) && fileToReadWithPath.EndsWith(fileName))
                {
                    fname = fileName;
                }
                else
                {
					 
                    success = false;
                }
                
                // Settings are saved only when the whole file passed validation; an invalid file
                // leaves the stored settings untouched.
                if (ReadAndValidateFTPSettingsFile(fileToReadWithPath, fname, ref listOfErrors, ref listOfFTPSettings))
                {
                    // If no errors occur save values to DB

                    GetRepositorySettings(repo =>
					 {
						 // success comes from the repository here; if no repository was given, it
						 // keeps its earlier value of false.
						 success = repo.OverrideSettings(listOfFTPSettings);
					 },
						 errorMessage =>
					{
						log.Error(errorMessage);
					});

					 // The save failure is logged in addition to the false return value.
					 if (!success)
						 {
							
							 log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantSaveFTPSettingsIntoDB));
						}
                }
                else
                {
                    success = false;
                }

                return success;

            }

            return success;
            
        }

    }

}
