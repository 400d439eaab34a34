/*
 * Reads service fee records from a semicolon-separated file in an import directory, checks each
 * line, and saves the accepted fees through the service fee repository. Import finds the file and
 * hands it to ImportServiceFeeFile. That method splits each line and runs ValidateServiceFeeData,
 * GetCodesetOfService, IsFeeValid and IsDateValid in that order. Those helpers store the
 * zero-based column they are checking in _currentFieldNumber, and the code reads that value back
 * together with _errorType when a refused line goes into the error protocol and the log.
 * ResetValues clears both fields before each line, and the accepted fees are kept in memory and
 * stored in one call after the file has been read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.servicefees
{
    /// <summary>
    /// Each call to Import replaces the per-run state: the technician, the error list and the view
    /// helper. _currentFieldNumber holds the zero-based column being checked, or -1 when a fault
    /// concerns the whole line, and the helper methods set it as a side effect that the error
    /// entries read afterwards.
    /// </summary>
    public class ImportServiceFeeHelper : ImportHelper
    {
        #region PROPERTIES

        /// <summary>
        /// Zero-based positions of the fields in one semicolon-separated line: service number,
        /// price, valid-from date and valid-until date. Lines with fewer than four fields are
        /// refused, and extra fields are ignored.
        /// </summary>
        private const int SERVICEFEES_NUMBER_OF_ELEMENTS = 4;
        private const int SERVICEDFEE_SERVICE_NUMBER = 0;
        private const int SERVICEDFEE_PRICE = 1;
        private const int SERVICEFEE_DATE_VALID_FROM = 2;
        private const int SERVICEFEE_DATE_VALID_UNTIL = 3;

        /// <summary>
        /// Handles all IRepositoryServiceFee requests
        /// </summary>
        private readonly IRepositoryServiceFee _serviceFeeRep;
        /// <summary>
        /// Handles all IRepositoryCodesets requests
        /// </summary>
        private readonly IRepositoryCodesets _codesetsRepo;
        /// <summary>
        /// Collection of error for log protocol
        /// </summary>
        private List<ImportErrorProtocol> _listOfErrors;
        /// <summary>
        /// The current field number
        /// </summary>
        private int _currentFieldNumber = -1;
        /// <summary>
        /// The current error type
        /// </summary>
        private ErrorType _errorType = ErrorType.None;
        /// <summary>
        /// The user of technician
        /// </summary>
        private User _currentRegularTechnician;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="codesetsRepo">The codesets repository</param>
        /// <param name="serviceFeesRepo">The service fees repository</param>
        public ImportServiceFeeHelper(IRepositoryCodesets codesetsRepo, IRepositoryServiceFee serviceFeesRepo)
        {
            _codesetsRepo = codesetsRepo;
            _serviceFeeRep = serviceFeesRepo;
        }

        /// <summary>
        /// Gets the codesets repository.
        /// </summary>
        /// <param name="contAct">The cont act.</param>
        /// <param name="errAct">The err act.</param>
        private void GetCodesetsRepository(Action<IRepositoryCodesets> contAct, Action<string> errAct)
        {
            // Continuation style: contAct runs only with a non-null repository; otherwise errAct
            // receives a message and contAct is not called.
            if (_codesetsRepo == null)
            {
                errAct("IRepositoryCodesets object in ImportServiceFeeHelper is not initialized!");
                return;
            }
            contAct(_codesetsRepo);
        }

        /// <summary>
        /// Gets the service fees repository.
        /// </summary>
        /// <param name="contAct">The cont act.</param>
        /// <param name="errAct">The err act.</param>
        private void GetServiceFeesRepository(Action<IRepositoryServiceFee> contAct, Action<string> errAct)
        {
            // Same pattern as GetCodesetsRepository, applied to the service fee repository.
            if (_serviceFeeRep == null)
            {
                errAct("IRepositoryServiceFee object in ImportServiceFeeHelper is not initialized!");
                return;
            }
            contAct(_serviceFeeRep);
        }


        #endregion CONSTRUCTOR

        #region PUBLIC STUFF

        /// <summary>
        /// Imports the specified import files path.
        /// </summary>
        /// <param name="importFilesPath">The import files path.</param>
        /// <param name="viewHelper">The view helper.</param>
        /// <param name="currentTechnician">The current technician.</param>
        /// <param name="numberOfEmployee">The number of employee.</param>
        /// <param name="listOfErrors">The list of errors.</param>
        /// <returns>true / false if import was successfull</returns>
        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            // _listOfErrors refers to the same list object the caller passed, so entries added
            // while reading the file end up in the caller's list.
            _currentRegularTechnician = currentTechnician;
            _listOfErrors = listOfErrors;
            var isSucessfull = false;
            _viewHelper = viewHelper;


            // Name fragment that identifies the service fee file in the import directory.
            const string filter2 = "DLGebuehr2.neu";

            // Matches any file whose path contains the fragment; only the first match is used
            // below.
            var filesOfServiceFee = Directory.GetFiles(importFilesPath).Where(name => name.Contains(filter2)).ToArray<string>();

            List<ServiceFee> listOfServiceFees = new List<ServiceFee>();

            // A missing service fee file is not treated as a failure: the absence is logged and
            // the import reports success.
            if (filesOfServiceFee == null || filesOfServiceFee.Length == 0)
            {
                Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageServiceFeeFileMissing));
                return true;
            }

            var filePathServiceFeeName = filesOfServiceFee[0];

            // A match must also end with the fragment. A name that only contains it, for example
            // one with an extra suffix, is not imported, and Import then returns false.
            if (filePathServiceFeeName != null
                && filePathServiceFeeName.Length > 0
                && filePathServiceFeeName.Contains(filter2)
                && filePathServiceFeeName.EndsWith(filter2))
            {
                // Returns true when something went wrong while reading; the fees collected so far
                // stay in the list either way.
                bool errorsOccurred = ImportServiceFeeFile(filePathServiceFeeName, filter2, ref listOfServiceFees);

                if (errorsOccurred)
                {
                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageNotAllServiceFeesWereSuccessfullyImported));
                }

                // Accepted fees are saved even when some lines were refused, so a partly faulty
                // file still stores its valid rows. The result of this save alone decides what
                // Import returns.
                isSucessfull = _serviceFeeRep.CreateNewServiceFeesInDatabase(listOfServiceFees);

                if (isSucessfull)
                {
                    Log.InfoFormat(Application.Context.GetString(Resource.String.InfoMessageServiceFeesWereSuccessfullyImported));
                }
                else
                {
                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageFailedToSaveServiceFeesinDatabase));
                }

                return isSucessfull;
            }

            return isSucessfull;
        }

        /// <summary>
        /// Imports a service fee file and if service fee is valid, counts it to list of all valid imported service fees.
        /// </summary>
        /// <param name="filePath">The file path of service fee file.</param>
        /// <param name="nameOfFile">The name of service fee file.</param>
        /// <param name="listOfServiceFees">The list of all valid service fees.</param>
        /// <returns>true if a line was refused or the import failed</returns>
        public bool ImportServiceFeeFile(string filePath, string nameOfFile, ref List<ServiceFee> listOfServiceFees)
        {
            Log.InfoFormat("Die Dienstleistungen-Datei [" + nameOfFile + "] wird importiert...");
            Log.InfoFormat(Application.Context.GetString(Resource.String.InfoMessageImportServiceFeesStarted));

            var errorsOccurred = false;
            Codeset codesetObject = null;
            ServiceFee serviceFee = null;

            // Per-line results of the parsing helpers, filled through ref and out parameters and
            // reset at the end of each accepted line.
            DateTime dateValidFrom = DateTime.Now;
            DateTime? dateValidUntil = null;
            decimal feeAmount = 0;
            bool isFeeValid = false;

            try
            {
                if (File.Exists(filePath))
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (TextReader streamReader = new StreamReader(fs, _encoding))
                        {
                            int i = 1;
                            string line;
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                // Clears _errorType and _currentFieldNumber so a fault from the
                                // previous line is not reported for this one.
                                ResetValues();
                                // A line such as 'A1;12.50;<from>;' splits into four fields; the
                                // empty fourth field means the fee has no end date.
                                var elementArray = line.Split(';');

                                // ValidateServiceFeeData trims the fields of elementArray in
                                // place, so the checks below see trimmed values. On failure it
                                // leaves the error type in _errorType through the ref argument.
                                var ok = ValidateServiceFeeData(elementArray, ref _errorType);
                                if (ok)
                                {
                                    // The codeset is looked up first, but a missing one is
                                    // reported only after the price and dates have passed, in the
                                    // else branch further down.
                                    codesetObject = GetCodesetOfService(elementArray[SERVICEDFEE_SERVICE_NUMBER]);

                                    // IsFeeValid sets _currentFieldNumber to the price column, so
                                    // the error entry below reports column 2.
                                    isFeeValid = IsFeeValid(elementArray[SERVICEDFEE_PRICE], ref feeAmount);

                                    if (!isFeeValid)
                                    {
                                        _errorType = ErrorType.InvalidValue;

                                        // Columns are reported one-based: the zero-based index
                                        // plus one, while -1 stays -1 for a whole-line fault.
                                        _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, line,
                                            (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));

                                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService)+"|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                        continue;
                                    }

                                    // IsDateValid sets _currentFieldNumber to the valid-from
                                    // column, so this entry reports column 3.
                                    var isFeeDateValid = IsDateValid(elementArray[SERVICEFEE_DATE_VALID_FROM], ref dateValidFrom);
                                    if (!isFeeDateValid)
                                    {
                                        _errorType = ErrorType.InvalidValue;

                                        _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, line,
                                            (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));

                                        Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService) + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                        continue;
                                    }

                                    // Stays true when the optional end-date field is empty.
                                    bool isOptionalDateInputValid = true;

                                    // The valid-until field is optional: empty means no end date
                                    // (null), and anything else must parse as a date.
                                    if (elementArray[SERVICEFEE_DATE_VALID_UNTIL].Length > 0)
                                    {
                                        DateTime optionalDate = DateTime.Now;
                                        isOptionalDateInputValid = IsDateValid(elementArray[SERVICEFEE_DATE_VALID_UNTIL], ref optionalDate);

                                        if (!isOptionalDateInputValid)
                                        {
                                            _errorType = ErrorType.InvalidValue;
                                            // IsDateValid always records the valid-from column, so
                                            // the valid-until column is set here afterwards, and
                                            // the entry reports column 4.
                                            _currentFieldNumber = SERVICEFEE_DATE_VALID_UNTIL;

                                            _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, line,
                                                (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));

                                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService) + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                            continue;
                                        }

                                        dateValidUntil = optionalDate;

                                    }
                                    else
                                    {
                                        dateValidUntil = null;
                                    }

                                    // By this point the price and both dates have passed, because
                                    // each failure above ends the line with continue. This branch
                                    // is therefore taken exactly when the service number matched a
                                    // codeset.
                                    if (codesetObject != null && isFeeDateValid && isOptionalDateInputValid && isFeeValid)
                                    {
                                        serviceFee = new ServiceFee(codesetObject, feeAmount, dateValidFrom, dateValidUntil);

                                        // Duplicates are decided by service Id. The first fee for
                                        // a service in the file is kept, and later lines for the
                                        // same service are dropped without an error entry.
                                        var isServiceFeeAlreadyExist = listOfServiceFees.Where(r => r.Service.Id == serviceFee.Service.Id)
                                            .FirstOrDefault();

                                        if (!listOfServiceFees.Contains(serviceFee)
                                            && isServiceFeeAlreadyExist == null)
                                        {
                                            listOfServiceFees.Add(serviceFee);
                                        }
                                    }
                                    else
                                    {
                                        if (codesetObject == null)
                                        {
                                            // Reported as NoMatch because the service number is
                                            // not among the codesets of the service group.
                                            _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, ErrorType.NoMatch, line,
                                                (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));

                                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService) + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                        }
                                        else
                                        {
                                            _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, (_errorType), line, (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));

                                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService) + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                        }

                                        errorsOccurred = true;
                                    }

                                    i++;
                                    // Clears the per-line results. Lines refused above skip this
                                    // step through continue, which does no harm because each value
                                    // is overwritten on the next line before it is read.
                                    feeAmount = 0;
                                    isFeeValid = false;
                                    dateValidFrom = new DateTime();
                                    dateValidUntil = null;
                                    codesetObject = null;

                                }
                                else
                                {
                                    // A line that fails ValidateServiceFeeData marks the file as
                                    // faulty; the column and error type it recorded go into the
                                    // protocol entry.
                                    errorsOccurred = true;
                                    _listOfErrors.Add(new ImportErrorProtocol(nameOfFile, _errorType, line, (_currentFieldNumber != -1 ? _currentFieldNumber + 1 : _currentFieldNumber = -1), _currentRegularTechnician.PersonalNumber));
                                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageInvalidService) + "|Error:" + _errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + i + " | Inhalt:" + line + " |");
                                }
                            }
                            streamReader.Close();
                        }
                    }
                }
                else
                {
                    Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageServiceFeeFileMissing));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or reading ends the loop. Fees accepted before it
                // stay in listOfServiceFees and are still saved by Import.
                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageImportOfServiceFeeFailed) + ":Exception:" + ex.Message);
                errorsOccurred = true;
            }
            return errorsOccurred;
        }

        #endregion PUBLIC STUFF


        #region P R I V A T E

        /// <summary>
        /// Resets the errorType and current field number.
        /// </summary>
        private void ResetValues()
        {
            _errorType = ErrorType.None;
            _currentFieldNumber = -1;
        }

        /// <summary>
        /// Checks if the date value is valid.
        /// </summary>
        /// <param name="date">The received data value from the file as string.</param>
        /// <returns>dateValid - is the data valid or not</returns>
        public bool IsDateValid(string date, ref DateTime dateValidFrom)
        {
            // Dates are parsed by German culture rules, so the day comes before the month.
            CultureInfo culture = new CultureInfo("de-DE");

            bool dateValid = DateTime.TryParse(date, culture, DateTimeStyles.None, out var dateOut);

            // On failure TryParse yields DateTime.MinValue, which is still written to the ref
            // argument; callers must check the return value.
            dateValidFrom = dateOut;
            // Always records the valid-from column, even when the method is called for the
            // valid-until field.
            _currentFieldNumber = SERVICEFEE_DATE_VALID_FROM;

            return dateValid;
        }

        /// <summary>
        /// Checks if the fee amount value is valid.
        /// </summary>
        /// <param name="feeAmountString">The received fee amount value from the file as string.</param>
        /// <returns>true / false - is the value valid or not</returns>
        public bool IsFeeValid(string feeAmountString, ref decimal feeAmount)
        {
            _currentFieldNumber = SERVICEDFEE_PRICE;

            // Invariant format with Float style: a dot is the decimal separator, and a leading
            // sign or an exponent is accepted. So '12.50' gives 12.50 and '1e2' gives 100, while
            // '12,50' fails because thousands separators are not allowed. On failure feeAmount
            // becomes 0.
            return decimal.TryParse(feeAmountString, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.Float, NumberFormatInfo.InvariantInfo, out feeAmount);
        }

        /// <summary>
        /// Gets the codeset with specific value and category.
        /// </summary>
        /// <param name="codesetValue">The codeset value.</param>
        /// <returns>The codeset.</returns>
        public Codeset GetCodesetOfService(string codesetValue)
        {
            // Set before the lookup so a fault here is reported against the service number column.
            _currentFieldNumber = SERVICEDFEE_SERVICE_NUMBER;

            Codeset result = null;
            List<Codeset> serviceCodesets = null;

            GetCodesetsRepository(repo =>
            {
                // Loads every codeset of the service group on each call; the match on the value
                // happens in memory below.
                serviceCodesets = repo.GetCodesetsWithGroup("KZ_DL");

            },
            errorMessage =>
            {
                Log.Error(errorMessage);
            });

            if (serviceCodesets.Count > 0)
            {
                // Exact, case-sensitive match on the trimmed service number; if several codesets
                // share the value, the first one is taken and an empty result gives null.
                List<Codeset> listOfCodesetsForService = serviceCodesets.Where(c => c.Value == codesetValue).ToList();

                if (listOfCodesetsForService.Count >= 1)
                {
                    result = listOfCodesetsForService[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified element is a valid service fee.
        /// </summary>
        /// <param name="elemente">The string array elements.</param>
        /// <returns>
        ///   <c>true</c> if the specified element is a valid service fee; otherwise, <c>false</c>.
        /// </returns>
        public bool ValidateServiceFeeData(string[] elemente, ref ErrorType errorType)
        {
            // Trims every element in place. Because the caller passes its own array, the trimmed
            // values are the ones used later for lookup and parsing.
            for (int i = 0; i < elemente.Count(); i++)
            {
                elemente[i] = elemente[i].Trim();
            }

            // The count check must come before any indexing. A line like 'A1;12.50' has two fields
            // and is refused as InvalidValue with column -1 before elemente[2] could be read. An
            // empty line splits into one empty field and is refused here too.
            if (elemente.Count() < SERVICEFEES_NUMBER_OF_ELEMENTS)
            {
                _currentFieldNumber = -1;
                errorType = ErrorType.InvalidValue;
                return false;
            }
            // Required fields are checked in column order, so only the first empty one is
            // reported; the valid-until field (index 3) may stay empty.
            if (elemente[SERVICEDFEE_SERVICE_NUMBER].Length <= 0)
            {

                _currentFieldNumber = SERVICEDFEE_SERVICE_NUMBER;
                errorType = ErrorType.MissingValue;
                return false;
            }

            if (elemente[SERVICEDFEE_PRICE].Length <= 0)
            {
                _currentFieldNumber = SERVICEDFEE_PRICE;
                errorType = ErrorType.MissingValue;
                return false;
            }

            if (elemente[SERVICEFEE_DATE_VALID_FROM].Length <= 0)
            {
                _currentFieldNumber = SERVICEFEE_DATE_VALID_FROM;
                errorType = ErrorType.MissingValue;
                return false;
            }
            return true;
        }

        #endregion P R I V A T E
    }
}
