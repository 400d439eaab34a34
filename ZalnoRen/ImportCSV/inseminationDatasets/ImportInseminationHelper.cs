/*
 * Imports one .dl2 export file of inseminations ("B") and services ("D") for the current
 * technician into the local database. Import finds a file whose name ends in the technician's
 * personal number, the employee number and the suffix _n (new) or _e (changed). It reads that file
 * through ReadAndValidateInseminationFile, where ParseLine turns each valid line into an
 * Insemination or a Service kept in two list fields. It then either inserts all of them or matches
 * them against existing rows by dataset number, and afterwards ensures a process for every parsed
 * dataset. Lines that fail validation go to the error protocol and are skipped without stopping
 * the import.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV.inseminationDatasets
{
    /// <summary>
    /// Importiert die Besamungs- und Dienstleistungsdatensätze (Datei TECHNIKER_MITARBEITERNR_n.dl2 oder _e.dl2).
    /// Das Format ist das der exportierten .dl2-Datei: "B" = Besamung, "D" = Dienstleistung.
    /// </summary>
    public class ImportInseminationHelper : ImportHelper
    {
        #region List-Indexes

        /// <summary>
        /// These are the zero-based column positions of a split line. ParseLine reads every field
        /// through these constants, so a change in the file layout is made here.
        /// </summary>
        private const int DL_DATASET = 0;
        private const int DL_DATE = 1;
        private const int DL_TECHNICIAN = 2;
        private const int DL_FARMNUMBER = 3;
        private const int DL_TYPE = 4;
        private const int DL_ANIMAL_TYPE = 5;
        private const int DL_EARNUMBER = 6;
        private const int DL_COUNTER = 7;
        private const int DL_BULLNUMBER = 8;
        private const int DL_BARNNUMBER = 9;
        private const int DL_ANIMAL_NAME = 10;
        private const int DL_FEE = 11;
        private const int DL_STATUS = 12;
        private const int DL_PORTION = 13;
        private const int DL_REPRESENTATION_TYPE = 14;
        private const int DL_REPRESENTATIVE = 15;
        private const int DL_PAYMENT_METHOD = 16;
        private const int DL_PAID_BY = 17;
        private const int DL_CONTAINER = 18;
        private const int DL_EMBRYO_TRANSFER = 19;
        private const int DL_CHARGE = 20;
        private const int DL_TIMESTAMP = 21;
        private const int DL_SERVICE_BASE_PRICE = 22;
        private const int DL_SERVICE_NUMBER_AMOUNT = 23;
        private const int DL_AMOUNT = 24;
        private const int DL_SERVICE_NUMBER_TIME_UNIT = 25;
        private const int DL_TIME_UNIT = 26;
        private const int DL_SPECIAL_VALUE = 27;
        private const int DL_REASON = 28;
        private const int DL_PROCESSNUMBER = 29;
        /// <summary>
        /// This is a minimum column count, not an index. A line with fewer fields is rejected as a
        /// whole, while a line with more fields is accepted and the extra fields are ignored.
        /// </summary>
        private const int DL_NUMBER_OF_ELEMENTS = 30;

        #endregion

        #region Fields

        /// <summary>
        /// These repositories are injected by the constructor. The farm and codeset repositories
        /// are queried while parsing; the others are used while saving.
        /// </summary>
        private IRepositoryInseminations _inseminationsRepo;
        private IRepositoryServices _servicesRepo;
        private IRepositoryCodesets _codesetsRepo;
        private IRepositoryProcess _processRepo;
        private IRepositoryAnimals _animalsRepo;
        private IRepositoryFarms _farmsRepo;

        /// <summary>
        /// Import sets this at its start. ReadAndValidateInseminationFile reads its personal number
        /// for every error protocol entry, so it must be set before that method meets an invalid
        /// line.
        /// </summary>
        private User _currentRegularTechnician;
        /// <summary>
        /// Holds the index of the field that failed the last check, or -1 when the whole line
        /// failed because it had too few columns. Check sets it and ReadAndValidateInseminationFile
        /// reports it one-based.
        /// </summary>
        private int _currentFieldNumber = -1;
        /// <summary>
        /// ParseLine fills these lists, and they are replaced with empty lists at the start of each
        /// read. The save methods and the process loop in Import work on them.
        /// </summary>
        private List<Insemination> _listOfInseminations;
        private List<Service> _listOfServices;

        #endregion

        #region Constructor

        public ImportInseminationHelper(IRepositoryInseminations inseminationsRepo, IRepositoryServices servicesRepo, IRepositoryCodesets codesetsRepo,
            IRepositoryProcess processRepo, IRepositoryAnimals animalsRepo, IRepositoryFarms farmsRepo)
        {
            _inseminationsRepo = inseminationsRepo;
            _servicesRepo = servicesRepo;
            _codesetsRepo = codesetsRepo;
            _processRepo = processRepo;
            _animalsRepo = animalsRepo;
            _farmsRepo = farmsRepo;
        }

        #endregion

        #region Import

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            _currentRegularTechnician = currentTechnician;
            _viewHelper = viewHelper;

            // For example, personal number "1234" and employee number "56" give the names
            // "1234_56_n.dl2" and "1234_56_e.dl2".
            string prefix = currentTechnician.PersonalNumber.Trim() + "_" + new SettingsHelper().GetCurrentNumberOfEmployee().Trim();
            string fileNameNew = prefix + "_n.dl2";
            string fileNameChanged = prefix + "_e.dl2";

            // Files are matched by suffix, so any file whose name ends with either name is taken.
            // With several matches, only the first one in the order Directory.GetFiles returns is
            // imported.
            string[] files = Directory.GetFiles(importFilesPath).Where(name => name.EndsWith(fileNameNew) || name.EndsWith(fileNameChanged)).ToArray();
            // A missing file is not an error, and this part of the import counts as successful.
            if (files.Length == 0)
            {
                Log.InfoFormat("Keine Besamungsdaten-Datei zum Importieren gefunden.");
                return true;
            }

            // The suffix of the chosen file decides the mode: _n inserts all datasets, while _e
            // inserts or updates them.
            bool newDatasets = files[0].EndsWith(fileNameNew);
            // Only an exception while reading stops the import here. Lines that fail validation
            // are reported and left out, and the remaining lines are still saved.
            if (!ReadAndValidateInseminationFile(files[0], newDatasets ? fileNameNew : fileNameChanged, ref listOfErrors))
            {
                return false;
            }

            bool success = newDatasets ? SaveNewDatasets() : UpdateDatasets();

            // Inseminations and services share the ServiceBase fields used here, so one loop
            // covers both lists. It runs whether or not saving succeeded and creates a process for
            // each process number, farm and date not yet stored.
            foreach (ServiceBase dataset in _listOfInseminations.Cast<ServiceBase>().Concat(_listOfServices))
            {
                _processRepo.CreateNewProcessIfNotExisiting(dataset.ProcessNumber, dataset.FarmNumber, dataset.Date);
            }

            if (!success)
            {
                Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinImportOfInseminations));
            }

            return success;
        }

        /// <summary>
        /// Because of &amp;&amp;, services are only saved after the inseminations were saved
        /// successfully, and the result is false as soon as one save fails.
        /// </summary>
        private bool SaveNewDatasets()
        {
            return _inseminationsRepo.SaveNewImportedInsemination(_listOfInseminations)
                && _servicesRepo.SaveNewImportedServices(_listOfServices);
        }

        /// <summary>
        /// Each dataset is looked up by its dataset number. Unknown ones are inserted one by one,
        /// while known ones receive the database id and are collected for one batch update per
        /// type. The non-short-circuit &amp;= keeps going after a failure, so every dataset is
        /// attempted and the result is false if any step failed.
        /// </summary>
        private bool UpdateDatasets()
        {
            bool success = true;
            List<Insemination> existingInseminations = new List<Insemination>();
            foreach (Insemination insemination in _listOfInseminations)
            {
                int id = -1;
                if (_inseminationsRepo.IsCurrentInseminationInTheDatabase(insemination.Dataset, ref id))
                {
                    insemination.Id = id;
                    existingInseminations.Add(insemination);
                }
                else
                {
                    success &= _inseminationsRepo.SaveNewInsemination(insemination);
                }
            }

            List<Service> existingServices = new List<Service>();
            foreach (Service service in _listOfServices)
            {
                int id = -1;
                if (_servicesRepo.IsCurrentServiceInTheDatabase(service.Dataset, ref id))
                {
                    service.Id = id;
                    existingServices.Add(service);
                }
                else
                {
                    success &= _servicesRepo.SaveNewService(service);
                }
            }

            // The batch updates run only after all inserts are done, and each is skipped when no
            // dataset of its type matched.
            if (existingInseminations.Count > 0)
            {
                success &= _inseminationsRepo.UpdateExisitingInsemination(existingInseminations);
            }

            if (existingServices.Count > 0)
            {
                success &= _servicesRepo.UpdateListOfExisitingServices(existingServices);
            }

            return success;
        }

        /// <summary>
        /// Reads the file; valid lines become inseminations or services, invalid lines are written to the error list.
        /// </summary>
        public bool ReadAndValidateInseminationFile(string filePath, string nameOfFile, ref List<ImportErrorProtocol> listOfErrors)
        {
            Log.InfoFormat("Die Besamungsdaten-Datei [" + nameOfFile + "] wird importiert...");
            // The lists are reset here, so each read starts empty and a second call drops the
            // datasets of the first.
            _listOfInseminations = new List<Insemination>();
            _listOfServices = new List<Service>();

            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (TextReader reader = new StreamReader(fileStream, _encoding))
                {
                    string line;
                    int rowNumber = 0;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // rowNumber also counts blank lines, so the logged row matches the line in
                        // the file. Blank or whitespace-only lines are skipped without an error.
                        rowNumber++;
                        if (line.Trim() == "")
                        {
                            continue;
                        }

                        ErrorType errorType = ErrorType.None;
                        // Fields are trimmed before parsing, so length checks such as the
                        // eight-digit dataset number apply to the trimmed value.
                        if (!ParseLine(line.Split(SEPARATOR).Select(e => e.Trim()).ToArray(), ref errorType))
                        {
                            // The column is reported one-based: a bad fee at index 11 is logged as
                            // column 12. A value of -1 stays -1 when the line had too few columns.
                            listOfErrors.Add(new ImportErrorProtocol(nameOfFile, errorType, line, _currentFieldNumber == -1 ? -1 : _currentFieldNumber + 1, _currentRegularTechnician.PersonalNumber));
                            Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinImportOfInseminations)
                                + "|Error:" + errorType + " | Datei:" + nameOfFile + " | ZeilenNr:" + rowNumber + " | Inhalt:" + line + " |");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example a file that cannot be opened, ends the read with
                // false. Datasets parsed before it stay in the lists, but Import then returns
                // without saving them.
                Log.ErrorFormat("ImportInseminationHelper::ReadAndValidateInseminationFile::Exception:" + ex.Message);
                return false;
            }

            return true;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Validates one split line and, when all checks pass, adds an Insemination or a Service to
        /// its list. It checks the common fields first, then the type decides which further fields
        /// are required. On the first failing check it returns false with errorType and
        /// _currentFieldNumber set.
        /// </summary>
        private bool ParseLine(string[] elemente, ref ErrorType errorType)
        {
            // The field index is reset so that a field from the previous line is never reported
            // for this one.
            _currentFieldNumber = -1;
            if (elemente.Length < DL_NUMBER_OF_ELEMENTS)
            {
                errorType = ErrorType.ColumnCountsToSmall;
                return false;
            }

            DateTime date, timestamp;
            decimal fee;
            Codeset status, paymentMethod, representationType;

            // The || chain stops at the first failing check, so only the first bad field of a line
            // is reported. The dataset number must be exactly eight digits (e.g. "00012345"),
            // dates use dd.MM.yyyy in the invariant culture, the farm must exist in the farm list,
            // and the type must be B or D.
            if (!Check(DL_DATASET, elemente[DL_DATASET].Length == 8 && elemente[DL_DATASET].All(char.IsDigit), ErrorType.DatasetNumberIsInvalid, ref errorType)
                || !Check(DL_DATE, DateTime.TryParseExact(elemente[DL_DATE], "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date), ErrorType.ServiceDateIsInvalid, ref errorType)
                || !Check(DL_TECHNICIAN, elemente[DL_TECHNICIAN].Length == TECHNICIAN_PERSONALNUMBER_LENGTH, ErrorType.InvalidTechnicianNumber, ref errorType)
                || !Check(DL_FARMNUMBER, elemente[DL_FARMNUMBER].Length == FAMRNUMBER_LENGTH && _farmsRepo.GetFarmWithFarmNumber(elemente[DL_FARMNUMBER]) != null, ErrorType.FarmWasNotFoundInFarmList, ref errorType)
                || !Check(DL_TYPE, elemente[DL_TYPE] == "B" || elemente[DL_TYPE] == "D", ErrorType.InvalidValue, ref errorType)
                || !Check(DL_FEE, decimal.TryParse(elemente[DL_FEE], NumberStyles.Number, CultureInfo.InvariantCulture, out fee), ErrorType.InvalidFeeInfo, ref errorType)
                || !TryCodeset(elemente, DL_STATUS, "KZ_STATUSBEWSATZ", true, ErrorType.CodesetMissing, out status, ref errorType)
                || !TryCodeset(elemente, DL_REPRESENTATION_TYPE, "KZ_VETRET", false, ErrorType.InvalidRepresentationType, out representationType, ref errorType)
                || !TryCodeset(elemente, DL_PAYMENT_METHOD, "KZ_ZAHLUNGSART", true, ErrorType.InvalidPaymentMethod, out paymentMethod, ref errorType)
                || !Check(DL_TIMESTAMP, DateTime.TryParseExact(elemente[DL_TIMESTAMP], "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp), ErrorType.InvalidTimestamp, ref errorType)
                || !Check(DL_PROCESSNUMBER, elemente[DL_PROCESSNUMBER].Length > 0, ErrorType.MissingProcessNumber, ref errorType))
            {
                return false;
            }

            // The representative is taken as it stands, without a check, and may be empty.
            string representative = elemente[DL_REPRESENTATIVE];

            // Any other type reaching the code below is "D", because the checks above let only B
            // and D through.
            if (elemente[DL_TYPE] == "B")
            {
                int counter;
                Codeset animalType, portion, paidBy, embryoTransfer;
                // These fields apply only to inseminations. Animal type, portion and paid-by are
                // required codesets and the embryo transfer codeset is optional. The counter must
                // be an integer of zero or more, and the bull number must have the fixed bull
                // number length.
                if (!TryCodeset(elemente, DL_ANIMAL_TYPE, "KZ_TIERART", true, ErrorType.InvalidAnimalType, out animalType, ref errorType)
                    || !Check(DL_EARNUMBER, elemente[DL_EARNUMBER].Length > 0, ErrorType.MissingEarNumber, ref errorType)
                    || !Check(DL_COUNTER, int.TryParse(elemente[DL_COUNTER], out counter) && counter >= 0, ErrorType.InvalidInseminationCounter, ref errorType)
                    || !Check(DL_BULLNUMBER, elemente[DL_BULLNUMBER].Length == BULLNUMBER_LENGTH, ErrorType.InvalidBullNumber, ref errorType)
                    || !TryCodeset(elemente, DL_PORTION, "KZ_PORTTEIL", true, ErrorType.InvalidPortionInfo, out portion, ref errorType)
                    || !TryCodeset(elemente, DL_PAID_BY, "KZ_VORAUSBEZAHLT", true, ErrorType.InvalidPaidByInfo, out paidBy, ref errorType)
                    || !TryCodeset(elemente, DL_EMBRYO_TRANSFER, "KZ_ET", false, ErrorType.InvalidEmpryoTransfer, out embryoTransfer, ref errorType))
                {
                    return false;
                }

                _listOfInseminations.Add(new Insemination(elemente[DL_PROCESSNUMBER], elemente[DL_DATASET], date, elemente[DL_TECHNICIAN], elemente[DL_FARMNUMBER],
                    elemente[DL_EARNUMBER], animalType, counter, elemente[DL_BULLNUMBER], elemente[DL_BARNNUMBER], elemente[DL_ANIMAL_NAME], fee, portion,
                    representationType, representative, paymentMethod, paidBy, elemente[DL_CONTAINER], embryoTransfer, elemente[DL_CHARGE], status, timestamp, true));
                return true;
            }

            // These start at 0, so an empty amount, time unit or special value is stored as 0.
            // Only a non-empty value must parse as an integer.
            int amount = 0, timeUnit = 0, specialValue = 0;
            Codeset basePrice, orderNumberService, orderNumberTimeUnit, reason;
            // All order numbers are looked up in the group KZ_DL, and only the order number for
            // the amount is required.
            if (!TryCodeset(elemente, DL_SERVICE_BASE_PRICE, "KZ_DL", false, ErrorType.InvalidOrderNumberBasePrice, out basePrice, ref errorType)
                || !TryCodeset(elemente, DL_SERVICE_NUMBER_AMOUNT, "KZ_DL", true, ErrorType.InvalidOrderNumberCount, out orderNumberService, ref errorType)
                || !Check(DL_AMOUNT, elemente[DL_AMOUNT].Length == 0 || int.TryParse(elemente[DL_AMOUNT], out amount), ErrorType.InvalidServiceCount, ref errorType)
                || !TryCodeset(elemente, DL_SERVICE_NUMBER_TIME_UNIT, "KZ_DL", false, ErrorType.InvalidOrderNumberTimeUnit, out orderNumberTimeUnit, ref errorType)
                || !Check(DL_TIME_UNIT, elemente[DL_TIME_UNIT].Length == 0 || int.TryParse(elemente[DL_TIME_UNIT], out timeUnit), ErrorType.InvalidServiceTimeUnit, ref errorType)
                || !Check(DL_SPECIAL_VALUE, elemente[DL_SPECIAL_VALUE].Length == 0 || int.TryParse(elemente[DL_SPECIAL_VALUE], out specialValue), ErrorType.InvalidServiceValue, ref errorType)
                || !TryCodeset(elemente, DL_REASON, "KZ_GRUNDRU", false, ErrorType.InvalidReason, out reason, ref errorType))
            {
                return false;
            }

            // The representation type and representative, which inseminations receive through
            // their constructor, are assigned to the service as properties along with the special
            // value.
            Service service = new Service(elemente[DL_PROCESSNUMBER], elemente[DL_DATASET], date, elemente[DL_TECHNICIAN], elemente[DL_FARMNUMBER],
                elemente[DL_EARNUMBER], basePrice, orderNumberService, orderNumberTimeUnit, timeUnit, reason, status, fee, paymentMethod, timestamp, amount, true);
            service.SpecialValue = specialValue;
            service.RepresentationType = representationType;
            service.Representative = representative;
            _listOfServices.Add(service);
            return true;
        }

        /// <summary>
        /// Notes the field and the error if the condition does not hold.
        /// </summary>
        private bool Check(int fieldNumber, bool valid, ErrorType error, ref ErrorType errorType)
        {
            // Only a failure writes the field and the error, so a passing check leaves the values
            // of an earlier failure in place. ParseLine resets the field at the start of each
            // line.
            if (!valid)
            {
                _currentFieldNumber = fieldNumber;
                errorType = error;
            }

            return valid;
        }

        /// <summary>
        /// Looks up the codeset of the field's value in the given group; an empty optional field gives no codeset.
        /// </summary>
        private bool TryCodeset(string[] elemente, int fieldNumber, string group, bool required, ErrorType invalid, out Codeset codeset, ref ErrorType errorType)
        {
            codeset = null;
            // For an empty field, a required one fails with MissingValue and an optional one
            // passes with a null codeset. For example, an empty status fails at index 12, while an
            // empty embryo transfer passes.
            if (elemente[fieldNumber].Length == 0)
            {
                return Check(fieldNumber, !required, ErrorType.MissingValue, ref errorType);
            }

            // A non-empty value must exist in the given codeset group; otherwise the caller's
            // specific error is set.
            codeset = _codesetsRepo.GetCodesetWithGroupAndValue(group, elemente[fieldNumber]);
            return Check(fieldNumber, codeset != null, invalid, ref errorType);
        }

        #endregion
    }
}
