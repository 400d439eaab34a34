/*
 * Imports code sets (group, name, value and descriptions with an active flag) from one of four
 * semicolon-separated files and writes them to the SQLite code-set repository. Import picks the
 * first file whose name matches one of the four patterns and decides from that name whether the
 * records are created or updated. ImportCodesetFile validates every line with ValidateCodesetData,
 * builds Codeset objects from the valid ones and saves them all at once. Rejected lines are
 * appended to the caller's error list, which the class keeps in a field together with the
 * technician. The failing column travels from ValidateCodesetData to ImportCodesetFile through the
 * currentFieldNumber field, so the two calls must run in that order for each line.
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
using log4net;

namespace ZalnoRen.ImportCSV.codesets
{
    public class ImportCodesetsHelper:ImportHelper
    {
        /// <summary>
        /// Named logger used by this class.
        /// </summary>
        private ILog _logger = LogManager.GetLogger("ImportCodesetsHelper");
        private IViewHelper _viewHelper;
        private const char SEPARATOR = ';';
        /// <summary>
        /// Holds the same list object the caller passed to Import, so the errors added here are
        /// visible to the caller. ImportCodesetFile needs Import to have run first, because it adds
        /// to this list.
        /// </summary>
        private List<ImportErrorProtocol> _listOfErrors;
        /// <summary>
        /// Supplies the personal number written into each error entry.
        /// </summary>
        private User _currentRegularTechnicianNumber;
        /// <summary>
        /// A line needs at least this many fields, at indices 0 to 6; any further fields are
        /// ignored.
        /// </summary>
        private const int CODESETS_NUMBERS_OF_ELEMENTS = 7;
        private const int CODESET_GROUP_POS = 0;
        private const int CODESET_NAME_POS = 1;
        private const int CODESET_VALUE_POS = 2;
        private const int CODESET_VALUE_SPECIAL_POS = 3;
        private const int CODESET_DESCRIPTION_POS = 4;
        private const int CODESET_DESCRIPTION_SHORT_POS = 5;
        private const int CODESET_ACTIVE_POS = 6;
        /// <summary>
        /// Holds the zero-based index of the field that caused the last validation failure, or -1
        /// when the field count itself was too small. It is set on every failing path and read only
        /// after a failure.
        /// </summary>
        private int currentFieldNumber = -1;

        public ImportCodesetsHelper()
        {
                
        }

        /// <summary>
        /// Only the first file found is considered. If its name contains a pattern but does not end
        /// with it, the method returns false. This differs from the missing-file case, which
        /// returns true.
        /// </summary>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            _logger.InfoFormat("Start import Codesests...");
            _currentRegularTechnicianNumber = currentTechnician;
            var settings = new SettingsHelper();
            _listOfErrors = listOfErrors;
            bool isImportDone = false;
            _viewHelper = viewHelper;

            string technicianNumber = currentTechnician.PersonalNumber.ToString();
            string empNumber = settings.GetCurrentNumberOfEmployee();

            // The two fixed names apply to every technician. The two built names below add the
            // technician and employee numbers, for example "4711_02_n.co2" and "4711_02_e.co2".
            var originalCodesetsFilePath = "Code2.ein";
            var changedCodesetsFilePath = "Code2.neu";
            var transmitCodesetsFileEmployeeData = technicianNumber.Trim() + "_" + empNumber.Trim() + "_n.co2";
            var changedCodesetsFileEmployeeData = technicianNumber.Trim() + "_" + empNumber.Trim() + "_e.co2";

            var files = Directory.GetFiles(importFilesPath).Where((string name) => name.Contains(originalCodesetsFilePath)
                                                                                    || name.Contains(changedCodesetsFilePath)
                                                                                    || name.Contains(transmitCodesetsFileEmployeeData)
                                                                                    || name.Contains(changedCodesetsFileEmployeeData)).ToArray();
            if (files == null || files.Length == 0)
            {
                _logger.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageCodesetFileMissing));

                return true;
            }

            var newCodesetsFilePath = files[0];

            if (newCodesetsFilePath != null && newCodesetsFilePath.Length > 0)
            {
                // "Code2.ein" and the "_e.co2" file are passed with newData false (update existing
                // code sets). "Code2.neu" and the "_n.co2" file are passed with newData true
                // (create code sets).
                if (newCodesetsFilePath.Contains(originalCodesetsFilePath) && newCodesetsFilePath.EndsWith(originalCodesetsFilePath))
                {
                    _logger.InfoFormat("Codeset File=" + originalCodesetsFilePath);

                    isImportDone = ImportCodesetFile(newCodesetsFilePath, false, originalCodesetsFilePath);

                    return isImportDone;
                }

                if (newCodesetsFilePath.Contains(changedCodesetsFilePath) && newCodesetsFilePath.EndsWith(changedCodesetsFilePath))
                {
                    _logger.InfoFormat("Codeset File=" + changedCodesetsFilePath);

                    isImportDone = ImportCodesetFile(newCodesetsFilePath, true, changedCodesetsFilePath);

                    return isImportDone;
                }

                if (newCodesetsFilePath.Contains(transmitCodesetsFileEmployeeData) && newCodesetsFilePath.EndsWith(transmitCodesetsFileEmployeeData))
                {
                    _logger.InfoFormat("Codeset File=" + transmitCodesetsFileEmployeeData);

                    isImportDone = ImportCodesetFile(newCodesetsFilePath, true, transmitCodesetsFileEmployeeData);

                    return isImportDone;
                }

                if (newCodesetsFilePath.EndsWith(changedCodesetsFileEmployeeData) && newCodesetsFilePath.EndsWith(changedCodesetsFileEmployeeData))
                {
                    _logger.InfoFormat("Codeset File=" + changedCodesetsFileEmployeeData);

                    isImportDone = ImportCodesetFile(newCodesetsFilePath, false, changedCodesetsFileEmployeeData);

                    return isImportDone;
                }

                isImportDone = false;
            }

            return isImportDone;
        }

        /// <summary>
        /// The result reflects only the file's presence and the database call. Rejected lines do
        /// not make it false; they only change which message is logged. The repository is called
        /// even when no line was valid, in which case it receives an empty list.
        /// </summary>
        public bool ImportCodesetFile(string filePath, bool newData, string nameOfFile)
        {
            _logger.InfoFormat("Die Codesets-Datei [" + nameOfFile + "] wird importiert...");

            var repositoryCodesets = new RepositoryCodesetsSqlite();

            _logger.InfoFormat(Application.Context.GetString(Resource.String.MessageImportRunning));

            var listOfCodeset = new List<Codeset>();

            Codeset currentCodeset = null;

            bool result = true;

            bool errorFound = false;

            try
            {
                if (File.Exists(filePath))
                {
                    using (var input = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                               FileShare.Read))
                    using (TextReader tr = new StreamReader(input, _encoding))
                    {
                        string line;
                        // Starts at 1 and is incremented after each line, so the log reports
                        // 1-based line numbers.
                        var lineNumber = 1;
                        var errorType = ErrorType.None;

                        while ((line = tr.ReadLine()) != null)
                        {
                            // Reset per line so an error type from a previous line is not carried
                            // over.
                            errorType = ErrorType.None;

                            string[] elements = line.Split(SEPARATOR);

                            // ValidateCodesetData trims the array in place, so the Codeset below
                            // is built from trimmed values.
                            if (ValidateCodesetData(elements, ref errorType))
                            {
                                // The fifth constructor argument receives field 5 (short
                                // description) and the sixth receives field 4 (description).
                                currentCodeset = new Codeset(elements[CODESET_GROUP_POS], elements[CODESET_NAME_POS],
                                elements[CODESET_VALUE_POS], elements[CODESET_VALUE_SPECIAL_POS],
                                elements[CODESET_DESCRIPTION_SHORT_POS], elements[CODESET_DESCRIPTION_POS],
                                GetCodesetStatus(elements[CODESET_ACTIVE_POS]), true);
                                listOfCodeset.Add(currentCodeset);
                            }
                            else
                            {
                                // The stored column is 1-based, so an empty name at index 1 is
                                // reported as column 2. A line with too few fields keeps -1.
                                _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, errorType, line, currentFieldNumber != -1 ? currentFieldNumber + 1 : -1, _currentRegularTechnicianNumber.PersonalNumber));

                                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidCodeset) + "|Error:" + errorType +
                                                    " | Datei:" + nameOfFile + " | ZeilenNr:" + lineNumber +
                                                    " | Inhalt:" + line + " |");

                                errorFound = true;
                            }

                            lineNumber++;
                        }

                        tr.Close();
                    }
                }
                else
                {
                    _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageCodesetFileMissing));

                    return false;
                }

                // All valid lines are saved together after the whole file has been read. A save
                // failure therefore affects every record in the file, not single lines.
                if (newData)
                {
                    _logger.InfoFormat("Save new Codesets CreateCodesetsInDatabase() after Import");

                    result = repositoryCodesets.CreateCodesetsInDatabase(listOfCodeset);
                }
                else
                {
                    _logger.InfoFormat("update Codesets UpdateCodesetInDatabase() after Import");

                    result = repositoryCodesets.UpdateCodesetInDatabase(listOfCodeset);

                }

                // A successful save with some rejected lines logs a partial-import message; a
                // successful save without rejections logs a success message.
                if (result && errorFound)
                {
                    _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllCodesetsWereImported));
                }
                else if(result && !errorFound)
                {
                    _logger.ErrorFormat(Application.Context.GetString(Resource.String.MessageCodesetsSucessfullyImported));
                }
                else
                {
                    _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageFailedToSaveCodesetsinDatabase));
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or saving makes the method return false; nothing
                // read so far is saved by this method.
                _logger.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfCodesetsFailed) +":Exception:"+ ex.Message);
                _logger.Error(ex.Message, ex);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Maps "0" or an empty string to true and "1" to false; any other value also gives true.
        /// ValidateCodesetData rejects other values before this is called during import.
        /// </summary>
        public bool GetCodesetStatus(string status)
        {
            var result = true;

            if (status.Length == 0 || status.Equals("0"))
            {
                result = true;
            }
            else if (status.Equals("1"))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The first failing check wins. It tests the field count, then group, name and value in
        /// that order, then the active flag. The special value and both descriptions may be empty.
        /// Each element of the array is trimmed in place, and the caller relies on this.
        /// </summary>
        public bool ValidateCodesetData(string[] elemente, ref ErrorType errorType)
        {
            var result = true;

            string currentField;

            for (var i = 0; i < elemente.Count(); i++)
            {
                elemente[i] = elemente[i].Trim();
            }

            // For example, "G;N;V;S;D;K" has six fields and fails here with MissingValue and
            // column -1.
            if (elemente.Count() < CODESETS_NUMBERS_OF_ELEMENTS)
            {
                currentFieldNumber = -1;

                errorType = ErrorType.MissingValue;

                return false;
            }

            if (elemente[CODESET_GROUP_POS].Length <= 0)
            {
                currentFieldNumber = CODESET_GROUP_POS;

                errorType = ErrorType.MissingValue;

                return false;
            }
            else if (elemente[CODESET_NAME_POS].Length <= 0)
            {
                currentFieldNumber = CODESET_NAME_POS;

                errorType = ErrorType.MissingValue;

                return false;
            }
            else if (elemente[CODESET_VALUE_POS].Length <= 0)
            {
                currentFieldNumber = CODESET_VALUE_POS;

                errorType = ErrorType.MissingValue;

                return false;
            }

            currentField = elemente[CODESET_ACTIVE_POS].Trim();
            // An empty active flag is valid and later counts as active via GetCodesetStatus.
            if (currentField.Length > 0)
            {
                if (currentField != "1" && currentField != "0")
                {
                    currentFieldNumber = CODESET_ACTIVE_POS;

                    errorType = ErrorType.InvalidValue;

                    return false;
                }
            }

            return result;
        }
    }
}
