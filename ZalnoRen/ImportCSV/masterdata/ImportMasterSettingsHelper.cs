/*
 * Imports the device's master settings from one .ps2 file named after the current technician's
 * personal number and employee number, and overwrites the stored settings with its values. Import
 * finds the file and ReadAndValidateMasterSettingsFile reads it line by line.
 * ValidateMasterSettingElements trims and checks each line's fields, which are indexed by the
 * values of the MasterSettings enum, and every valid line rebuilds the list of settings to write.
 * The settings are written only when every non-blank line passed validation. FileWasFound and
 * NewRegularTechinician report the outcome to the caller after Import.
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

namespace ZalnoRen.ImportCSV.masterdata
{
    /// <summary>
    /// Importiert die Stammeinstellungen des Gerätes (Datei TECHNIKER_MITARBEITERNR_n.ps2).
    /// Eine Zeile: die Werte der Einstellungen in der Reihenfolge von <see cref="MasterSettings"/>.
    /// </summary>
    public class ImportMasterSettingsHelper : ImportHelper
    {
        #region Fields

        /// <summary>
        /// This is the minimum number of columns a line needs; a line with fewer columns is
        /// rejected before any field is read.
        /// </summary>
        private const int MASTER_SETTINGS_COUNT = 8;

        private IRepositorySettings _settingsRepo;
        private IRepositoryUsers _usersRepo;
        private User _currentRegularTechnician;
        private SettingsHelper _settingsHelper = new SettingsHelper();
        /// <summary>
        /// Holds the error of the line being read; it is reset for each line and filled by the
        /// validation.
        /// </summary>
        private ErrorType _errorType = ErrorType.None;
        /// <summary>
        /// Holds the field index of the last check, reported one-based in the error protocol. A
        /// value of -1 stands for the line as a whole, and the index is set back to -1 after a line
        /// passes.
        /// </summary>
        private int _currentFieldNumber = -1;
        /// <summary>
        /// Both flags are false until an Import runs. _fileWasFound becomes true as soon as the
        /// read starts, even if the read then fails.
        /// </summary>
        private bool _fileWasFound;
        private bool _newRegularTechinician;

        #endregion

        #region Constructor

        public ImportMasterSettingsHelper(IRepositorySettings settingsRepo, IRepositoryUsers usersRepo)
        {
            _settingsRepo = settingsRepo;
            _usersRepo = usersRepo;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defines if the file to import was found
        /// </summary>
        public bool FileWasFound { get { return _fileWasFound; } }

        /// <summary>
        /// Defines if the imported settings name another regular technician than the current one
        /// </summary>
        public bool NewRegularTechinician { get { return _newRegularTechinician; } }

        #endregion

        #region Import

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            _currentRegularTechnician = currentTechnician;
            _viewHelper = viewHelper;

            // For example, personal number "1234" and employee number "56" give "1234_56_n.ps2".
            // The file is matched by suffix and the first match is used.
            string fileName = currentTechnician.PersonalNumber.Trim() + "_" + _settingsHelper.GetCurrentNumberOfEmployee().Trim() + "_n.ps2";
            string[] files = Directory.GetFiles(importFilesPath).Where(name => name.EndsWith(fileName)).ToArray();

            // A missing file counts as success, and FileWasFound lets the caller tell this case
            // apart.
            if (files.Length == 0)
            {
                _fileWasFound = false;
                Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageMasterSettingsFileMissing));
                return true;
            }

            List<Setting> listOfMasterSettings = new List<Setting>();
            // Any invalid line or an exception returns false here, so the stored settings are not
            // overwritten in that case.
            if (!ReadAndValidateMasterSettingsFile(files[0], fileName, ref listOfErrors, ref listOfMasterSettings))
            {
                return false;
            }

            bool success = _settingsRepo.OverrideSettings(listOfMasterSettings);
            if (!success)
            {
                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCantImportMasterSettings));
            }

            return success;
        }

        /// <summary>
        /// Reads the master settings file and collects the valid values as settings.
        /// </summary>
        public bool ReadAndValidateMasterSettingsFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors, ref List<Setting> listOfMasterSettings)
        {
            _fileWasFound = true;
            Log.InfoFormat("Die Stammeinstellungen-Datei [" + nameOfFile + "] wird importiert...");

            // This stays true unless a line fails validation. Later valid lines are still read,
            // but the result remains false.
            bool success = true;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (TextReader reader = new StreamReader(fs, _encoding))
                {
                    string input;
                    int currentRowNumber = 0;

                    while ((input = reader.ReadLine()) != null)
                    {
                        currentRowNumber++;
                        // Blank lines are skipped without an error but still counted in the row
                        // number used in the log.
                        if (input.Trim() == "")
                        {
                            continue;
                        }

                        _errorType = ErrorType.None;
                        string[] elemente = input.Split(SEPARATOR);

                        // The validation trims the array in place, so the values saved below are
                        // trimmed as well.
                        if (!ValidateMasterSettingElements(elemente, ref _errorType))
                        {
                            listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, input, _currentFieldNumber == -1 ? -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinMasterSettingsImport)
                                + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + currentRowNumber + " | Inhalt:" + input + " |");
                            success = false;
                            continue;
                        }

                        // Each valid line replaces the list, so with several valid lines only the
                        // values of the last one are written.
                        listOfMasterSettings.Clear();
                        // The enum value serves as the column index, so each setting's value comes
                        // from the column whose position equals its enum value.
                        foreach (MasterSettings masterSetting in Enum.GetValues(typeof(MasterSettings)))
                        {
                            string value = elemente[(int)masterSetting];
                            // Leere Zähler und Container werden auf dem Gerät nicht überschrieben
                            if (value.Length > 0)
                            {
                                listOfMasterSettings.Add(new Setting(SettingsGroup.EINSTELL.ToString(), masterSetting.ToString(), value));
                            }
                        }

                        // Compares the trimmed file value with the trimmed current personal
                        // number. For example, "1234" in the file against a current "5678" sets
                        // the flag to true.
                        _newRegularTechinician = elemente[(int)MasterSettings.EINSTELL_STAMMTECHNIKER] != _currentRegularTechnician.PersonalNumber.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("ImportMasterSettingsHelper::ReadAndValidateMasterSettingsFile::Exception:" + ex.Message);
                return false;
            }

            return success;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first error, leaving
        /// _currentFieldNumber on the failing column. The array is trimmed in place first, which
        /// also changes the caller's values.
        /// </summary>
        public bool ValidateMasterSettingElements(string[] elemente, ref ErrorType errorType)
        {
            for (int i = 0; i < elemente.Length; i++)
            {
                elemente[i] = elemente[i].Trim();
            }

            _currentFieldNumber = -1;
            if (elemente.Length < MASTER_SETTINGS_COUNT)
            {
                errorType = ErrorType.ColumnCountsToSmall;
                return false;
            }

            // The technician and the regular technician must both name a user found in the user
            // repository.
            _currentFieldNumber = (int)MasterSettings.EINSTELL_TECHNIKER;
            if (!IsTechnicianValid(elemente[_currentFieldNumber], ErrorType.TechnicianNumberIsMissing, ErrorType.InvalidTechnicianNumber, ref errorType))
            {
                return false;
            }

            _currentFieldNumber = (int)MasterSettings.EINSTELL_REGION;
            if (elemente[_currentFieldNumber].Length == 0)
            {
                errorType = ErrorType.MissingValue;
                return false;
            }

            _currentFieldNumber = (int)MasterSettings.EINSTELL_STAMMTECHNIKER;
            if (!IsTechnicianValid(elemente[_currentFieldNumber], ErrorType.RegularTechnicianIsMissing, ErrorType.RegularTechnicianIsInvalid, ref errorType))
            {
                return false;
            }

            // The employee number must be present, and below it is also checked as a number.
            _currentFieldNumber = (int)MasterSettings.EINSTELL_MITARBEITERNR;
            if (elemente[_currentFieldNumber].Length == 0)
            {
                errorType = ErrorType.MissingValue;
                return false;
            }

            // The employee number and the three running counters must be whole numbers of zero or
            // more when given. For example, "0042" passes, while "-1" or "12a" fails with
            // InvalidValue; empty counters are allowed.
            foreach (MasterSettings counter in new[] { MasterSettings.EINSTELL_MITARBEITERNR, MasterSettings.EINSTELL_LFDBELEG, MasterSettings.EINSTELL_LFDDATENSATZ, MasterSettings.EINSTELL_VORGANG_NR })
            {
                _currentFieldNumber = (int)counter;
                if (elemente[_currentFieldNumber].Length > 0 && (!long.TryParse(elemente[_currentFieldNumber], out long value) || value < 0))
                {
                    errorType = ErrorType.InvalidValue;
                    return false;
                }
            }

            // An optional container must have the length of a technician personal number.
            _currentFieldNumber = (int)MasterSettings.EINSTELL_CONTAINER;
            if (elemente[_currentFieldNumber].Length > 0 && elemente[_currentFieldNumber].Length != TECHNICIAN_PERSONALNUMBER_LENGTH)
            {
                errorType = ErrorType.InvalidContainerInfo;
                return false;
            }

            // The index is reset so that a passing line reports no field.
            _currentFieldNumber = -1;
            return true;
        }

        /// <summary>
        /// A technician number has the length of a personal number and names an imported user.
        /// </summary>
        private bool IsTechnicianValid(string personalNumber, ErrorType missing, ErrorType invalid, ref ErrorType errorType)
        {
            // An empty value gives the caller's missing error, and a value of the wrong length or
            // without a matching user gives its invalid error. Because the length test comes
            // first, the repository is queried only for numbers of the correct length.
            if (personalNumber.Length == 0)
            {
                errorType = missing;
                return false;
            }

            if (personalNumber.Length != TECHNICIAN_PERSONALNUMBER_LENGTH || _usersRepo.GetUserWithPersonalNumber(personalNumber) == null)
            {
                errorType = invalid;
                return false;
            }

            return true;
        }

        #endregion
    }
}
