/*
 * Imports a technician's bull stock file, where each semicolon-separated line gives a bull number,
 * farm number, shelf, amount and charge number, and stores the valid lines as BullStocks in the
 * database. Import reads the user role from the settings, loads all bulls and farms once, and
 * passes each line to ParseBullStocksLine, whose validators look the numbers up in those lists and
 * fill the BullStocks item field by field. After a successful save, CorrectBullStocks replays
 * inseminations and destruction movements not yet sent against the new stocks and then adds
 * missing bull and farm storages. The role stored by Import is read by ValidateAmount and the
 * storage corrections, and OpenFarmStoragesView tells the caller afterwards whether farm storages
 * need attention.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV.inseminationDatasets;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;

namespace ZalnoRen.ImportCSV.bullStocks
{
    public class ImportBullStocksHelper : ImportHelper
    {
        private IRepositoryBullStocks _bullStocksRep;
        private IRepositoryBullStorages _bullStoragesRep;
        private IRepositoryFarmStorages _farmStoragesRep;
        private IRepositoryBulls _bullsResp;
        private IRepositoryFarms _farmsResp;
        private IRepositoryInseminations _inseminationsRep;
        private IRepositoryDataEntryLogSqlite _dataEntryLogRep;
        /// <summary>
        /// Set at the start of each Import call from the current session; the validators and
        /// corrections below read it, so they only see the session's role after Import has begun.
        /// </summary>
        private UserRole _userRole;
        /// <summary>
        /// Only CorrectFarmStorages sets this, and only to true; nothing in this class sets it back
        /// to false.
        /// </summary>
        private bool _openFarmStoragesView = false;
        /// <summary>
        ///   Nach dem Import von Bullenbeständen prüfen ob die FarmStorages korrekt sind.
        /// </summary>
        public bool OpenFarmStoragesView
        {
            set { _openFarmStoragesView = value; }
            get { return _openFarmStoragesView; }
        }

        /// <summary>
        ///   Alle Implementierungen der Abstrakten Klasse müssen mit DI arbeiten!
        ///   Keine StandardKonstruktor! Privat! ohne Body!
        /// </summary>
        private ImportBullStocksHelper()
        { }
        /// <summary>
        /// Constructor for outside use; the repositories are kept for later calls and are not
        /// checked for null here.
        /// </summary>
        public ImportBullStocksHelper(IRepositoryBullStocks bullStocksRespo, IRepositoryBulls bullsRespo, IRepositoryFarms farmsRespo, IRepositoryInseminations inseminationRepo,
            IRepositoryFarmStorages farmStoragesRepo, IRepositoryBullStorages bullStoragesRepo, IRepositoryDataEntryLogSqlite dataEntryLogRep)
        {
            this._bullStocksRep = bullStocksRespo;
            this._dataEntryLogRep = dataEntryLogRep;
            this._bullsResp = bullsRespo;
            this._farmsResp = farmsRespo;
            this._inseminationsRep = inseminationRepo;

            this._bullStoragesRep = bullStoragesRepo;
            this._farmStoragesRep = farmStoragesRepo;
        }

        public override bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors)
        {
            SettingsHelper settingsHelp = new SettingsHelper();
            _userRole = settingsHelp.GetRoleForCurrentUserSession();

            // Error count before this import, so the end of the method can tell whether this file
            // added errors; a null list counts as zero and is replaced by a new list below.
            int countErrorsBefore = listOfErrors == null ? 0 : listOfErrors.Count;
            try
            {
                if (listOfErrors == null)
                    listOfErrors = new List<ImportErrorProtocol>();
                // Bullenbestände-Dateiname ermitteln
                string bullStockFileName = String.Format("{0}_{1}_n.bs2", currentTechnician.PersonalNumber, numberOfEmployee);
                FileInfo bsFile = new FileInfo(Path.Combine(importFilesPath, bullStockFileName));
                if (!bsFile.Exists)
                {
                    this.Log.InfoFormat(Application.Context.GetString(Resource.String.ErrorMessageBullStockFileMissing));
                    // A missing file counts as success, so the import of other files carries on.
                    return true;
                }

                this.Log.InfoFormat("Die Bullenbestände-Datei [" + bullStockFileName + "] wird importiert...");
                // Loaded once and reused for every line, so the bull and farm lookups for each
                // line are done in memory.
                List<Bull> bullsList = _bullsResp.GetAllBulls(_userRole);
                List<Farm> farmsList = _farmsResp.GetAllFarms();

                List<BullStocks> stocksList = new List<BullStocks>();
                // Die BullenBestände-Datei lesen
                using (FileStream fileStream = new FileStream(bsFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (TextReader tmpImportTextReader = new StreamReader(fileStream, _encoding))
                    {
                        string lineContent = string.Empty;
                        int lineCount = 0;
                        BullStocks bullstock = new BullStocks();
                        // read next line from file
                        while ((lineContent = tmpImportTextReader.ReadLine()) != null)
                        {
                            lineCount++;
                            // split line into pieces
                            if (ParseBullStocksLine(lineContent, lineCount, bullStockFileName, currentTechnician, bullsList, farmsList, out bullstock, ref listOfErrors))
                            {
                                stocksList.Add(bullstock);
                            }
                        }
                        tmpImportTextReader.Close();
                    }
                }

                //Save new Bull-Stocks in Database...
                if (_bullStocksRep.CreateNewBullStocksInDatabase(stocksList))
                {
                    CorrectBullStocks();
                }
                // False only when no line was usable and this file produced new errors; a file
                // with at least one good line, or an empty file, returns true.
                if (stocksList.Count == 0 && listOfErrors.Count > countErrorsBefore)
                {
                    return false;
                    // Es wurden Bullenbestände erwartet, aber durch Fehler nicht gefunden und importiert
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Log.ErrorFormat("{0} {1}", Application.Context.GetString(Resource.String.ErrorMessageImportOfBullStockFailed), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs after new stocks are stored: every insemination not yet sent is replayed as a stock
        /// correction, then unsent destruction movements of free and prepaid stocks are applied,
        /// then missing bull and farm storages are created. An exception in any step is logged and
        /// skips the remaining steps, but the finish message is still written.
        /// </summary>
        private void CorrectBullStocks()
        {
            try
            {
                var sqlite = new RepositoryExportTablesSqlite();
                var codesetsRep = new RepositoryCodesetsSqlite();
                var statusUnknownCodeset = codesetsRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                var statusKnownCodeset = codesetsRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                var statusDeletedKnownCodeset = codesetsRep.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT");
                var statusStornoKnownCodeset = codesetsRep.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_BEKANNT");

                Log.InfoFormat("Start BullStocks Correction");
                List<Insemination> stillNotSentInseminations = sqlite.GetAllNotSendInseminations();
                /// New --> BS eingeben
                foreach (var insemination in stillNotSentInseminations)
                {
                    // Inseminations with status KZ_STATUSBEWSATZ_NEU_UNBEKANNT or
                    // KZ_STATUSBEWSATZ_NEU_BEKANNT go in as the first MovementsHelper argument,
                    // those with the GELOESCHT or STORNO status as the second. Each handled
                    // insemination is logged with the correction result and removed from the
                    // backup; inseminations in any other status are left as they are.
                    if (insemination.DatasetStatus.Id == statusUnknownCodeset.Id ||
                        insemination.DatasetStatus.Id == statusKnownCodeset.Id)
                    {
                        var movementCorrector = new MovementsHelper(MovementEditMode.StockCorrection, insemination, null, false);
                        var result = movementCorrector.Execute();

                        _dataEntryLogRep.InsertInseminationLogEntry(insemination, result);
                        sqlite.DeleteInseminationFromBackup(insemination.Id);
                    }
                    else if (insemination.DatasetStatus.Id == statusDeletedKnownCodeset.Id ||
                        insemination.DatasetStatus.Id == statusStornoKnownCodeset.Id)
                    {
                        var movementCorrector = new MovementsHelper(MovementEditMode.StockCorrection, null, insemination, false);
                        var result = movementCorrector.Execute();

                        _dataEntryLogRep.InsertInseminationLogEntry(insemination, result);
                        sqlite.DeleteInseminationFromBackup(insemination.Id);
                    }
                }

                List<MovementDestructionOfFreeBullStocks> freeBullStockMovements = 
                    sqlite.GetAllNotSendDestructionMovementOfFreeBullStocks();
                List<MovementDestructionOfPrepaidBullStocks> prepaidBullStockMovements = 
                    sqlite.GetAllDestructionMovementOfPrepaidBullStocks(false);

                // Both movement lists are read before either correction runs, and free stock
                // movements are applied before prepaid ones.
                MovementHelperDestruction movHelper = new MovementHelperDestruction();
                movHelper.CorrectBullStocksByDestructionMovementsForFreeBullStocks(freeBullStockMovements);
                movHelper.CorrectBullStocksByDestructionMovementsForPrepaidBullStocks(prepaidBullStockMovements);

                // Storage corrections come last so they see the stocks after all insemination and
                // destruction corrections.
                CorrectBullStorages();
                CorrectFarmStorages();
            }
            catch (Exception)
            {
                Log.ErrorFormat("Exception in ImportBullStocksHelper::CorrectBullStocks()");
            }
            Log.InfoFormat("BullStocks Correction finished");
        }

        /// <summary>
        /// Works only on prepaid stocks for the current role; with none, nothing happens. Each farm
        /// that has prepaid stock but no farm storage is collected once by farm number, and
        /// storages for those farms are created in one call.
        /// </summary>
        private void CorrectFarmStorages()
        {
            List<BullStocks> bullStocks = _bullStocksRep.GetPrepaidBullStocks(_userRole);
            //Wenn vorhanden, gibt es keine privaten Besamer
            if (bullStocks != null && bullStocks.Count > 0)
            {
                List<FarmStorage> farmStorages = _farmStoragesRep.GetAllStorages();
                List<Farm> farmsForBullStocks = new List<Farm>();
                //Es gibt noch PRivate Besamer Lagerstände
                if (bullStocks.Count > 0)
                {
                    foreach (var bs in bullStocks)
                    {
                        // Storages are matched to stocks by farm number, so two stocks on the same
                        // farm need just one storage.
                        var fs = farmStorages.Where(r => r.FarmNumber == bs.Farm.Number).FirstOrDefault();
                        if (fs == null)
                        {
                            var farm = farmsForBullStocks.Where(f => f.Number == bs.Farm.Number).FirstOrDefault();
                            if (farm == null)
                                farmsForBullStocks.Add(bs.Farm);
                        }
                    }
                    //noch vorhanden
                    if (farmsForBullStocks.Count > 0)
                        _farmStoragesRep.CreateStorageFarmsForExisitingBullStocks(farmsForBullStocks);
                }
                else
                {
                    //Was du bisher gebast hast passt nicht. Setze die FarmStorage neu auf
                    _farmStoragesRep.CreateStorageFarmsForExisitingBullStocks(_userRole);
                    _openFarmStoragesView = true;
                    return;
                }

                // The link check runs only when every farm storage read above has both a shelf and
                // a container. It sets the flag and stops at the first storage whose farm has no
                // prepaid stock; storages for farms 1 and 2 with prepaid stock only on farm 1 set
                // it at farm 2.
                if (farmStorages.Where(fs => fs.Shelf == null || fs.Container == null).ToList().Count == 0)
                {
                    //Überprüfe ob es OD - Farmstorages gibt mit dem BullStocks verlinkt sind
                    foreach (var fs in farmStorages)
                    {
                        if (bullStocks.Where(bs => bs.Farm.Number == fs.FarmNumber).FirstOrDefault() == null)
                        {
                            _openFarmStoragesView = true;
                            return;
                        }
                    }
                    //Alles glatt gelaufen.
                }
            }
        }

        /// <summary>
        /// Uses every bull stock for the current role. When bull storages already exist, each bull
        /// with stock but no storage is collected once by bull number and storages are created for
        /// those bulls; when no bull storage exists at all, storages are built from all existing
        /// stocks, but only for the PROGRAMMART_BESAMER role.
        /// </summary>
        private void CorrectBullStorages()
        {
            List<BullStocks> bullStocks = _bullStocksRep.GetAnyBullStocks(_userRole);
            List<Bull> bullsForbullStocks = new List<Bull>();
            List<BullStorage> bullStorages = _bullStoragesRep.GetAllStorages();

            //Wenn vorhanden, gibt es keine privaten Besamer
            if (bullStocks != null && bullStocks.Count > 0)
            {
                //Es gibt noch PRivate Besamer Lagerstände
                if (bullStorages.Count > 0)
                {
                    foreach (var bs in bullStocks)
                    {
                        var bSorages = bullStorages.Where(r => r.BullNumber == bs.Bull.Number).FirstOrDefault();
                        if (bSorages == null)
                        {
                            var bull = bullsForbullStocks.Where(b => b.Number == bs.Bull.Number).FirstOrDefault();
                            if (bull == null)
                                bullsForbullStocks.Add(bs.Bull);
                        }
                    }
                    //noch vorhanden
                    if (bullsForbullStocks.Count > 0)
                        _bullStoragesRep.CreateBullStoragesForExisitingBullStocks(bullsForbullStocks);
                }
                else
                {
                    if (_userRole == UserRole.PROGRAMMART_BESAMER)
                    {
                        //Was du bisher gebast hast passt nicht. Setze die BUllStorage neu auf
                        _bullStoragesRep.CreateBullStoragesForExisitingBullStocks();
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least five fields in the order bull number, farm number, shelf, amount, charge
        /// number; further fields are ignored. Each field is trimmed and validated in that order,
        /// and the first failure adds one error and ends the line. The error column is 1-based, so
        /// a bad amount is reported as column 4, while a short line is reported with -1.
        /// </summary>
        private bool ParseBullStocksLine(string line, int lineNumber, string fileName, User currentTechnician,
            List<Bull> bullsList, List<Farm> farmsList, out BullStocks bullStocks, ref List<ImportErrorProtocol> listOfErrors)
        {
            // A fresh item for every line, filled step by step by the validators; on failure the
            // caller leaves it out.
            bullStocks = new BullStocks();
            char[] semiKolon = { ';' };
            string[] columnsOfLine = line.Split(semiKolon);
            if (columnsOfLine.Count() < 5)
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, ErrorType.ColumnCountsToSmall, line, -1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(Application.Context.GetString(Resource.String.ErrorMessageWithinBullStockImport) +
                    " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            ErrorType errorType = ErrorType.None;
            string messageError = Application.Context.GetString(Resource.String.ErrorMessageWithinBullStockImport);
            int curColumn = 0;
            if (!ValidateBullNr(columnsOfLine[curColumn].Trim(), bullsList, ref bullStocks, out errorType))
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, curColumn + 1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(messageError +
                    " | Code:" + (int)errorType + " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            curColumn++;
            if (!ValidateFarmNr(columnsOfLine[curColumn].Trim(), farmsList, ref bullStocks, out errorType))
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, curColumn + 1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(messageError +
                    " | Code:" + (int)errorType + " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            curColumn++;
            if (!ValidateShelf(columnsOfLine[curColumn].Trim(), ref bullStocks, out errorType))
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, curColumn + 1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(messageError +
                    " | Code:" + (int)errorType + " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            curColumn++;
            if (!ValidateAmount(columnsOfLine[curColumn].Trim(), ref bullStocks, out errorType))
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, curColumn + 1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(messageError +
                    " | Code:" + (int)errorType + " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            curColumn++;
            if (!ValidateChargeNumber(columnsOfLine[curColumn].Trim(), ref bullStocks, out errorType))
            {
                listOfErrors.Add(new ImportErrorProtocol(fileName, errorType, line, curColumn + 1, currentTechnician.PersonalNumber));
                this.Log.ErrorFormat(messageError +
                    " | Code:" + (int)errorType + " | Datei:" + fileName + " | ZeilenNr:" + lineNumber + " | Inhalt:" + line + " |");
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty charge number is stored as "0"; otherwise any text of 1 to 30 characters,
        /// already trimmed by the caller, is accepted, so a 31-character value fails with
        /// ChargeNumberIsInvalid.
        /// </summary>
        private bool ValidateChargeNumber(string chargeNumber, ref BullStocks bullStocks, out ErrorType errType)
        {
            if (!chargeNumber.Equals(string.Empty))
            {
                string reg = @"^.{1,30}$";
                if (Regex.IsMatch(chargeNumber, reg))
                {
                    errType = ErrorType.None;
                    bullStocks.ChargeNumber = chargeNumber;
                    return true;
                }
                else
                {
                    errType = ErrorType.ChargeNumberIsInvalid;
                    return false;
                }
            }
            else
            {
                bullStocks.ChargeNumber = "0";
                errType = ErrorType.None;
                return true;
            }
        }

        /// <summary>
        /// Any text int.TryParse accepts is stored, negative numbers included. For the
        /// PROGRAMMART_TIERARZT role a non-numeric amount is accepted as well, and Amount is then
        /// not set here.
        /// </summary>
        private bool ValidateAmount(string amount, ref BullStocks bullStocks, out ErrorType errType)
        {
            int tmpAmount = 0;
            if (int.TryParse(amount, out tmpAmount))
            {
                errType = ErrorType.None;
                bullStocks.Amount = tmpAmount;
                return true;
            }
            else
            {
                if (_userRole == UserRole.PROGRAMMART_TIERARZT)
                {
                    errType = ErrorType.None;
                    return true;
                }
                errType = ErrorType.AmountIsInvalid;
                return false;
            }
        }

        private bool ValidateShelf(string shelf, ref BullStocks bullStocks, out ErrorType errType)
        {
            errType = ErrorType.None;
            return true;
        }

        /// <summary>
        /// An empty farm number is allowed and leaves Farm null. Otherwise it must be exactly
        /// FAMRNUMBER_LENGTH word characters and equal a farm number in the list by String.Compare,
        /// which is case-sensitive; failures give FarmNumberIsInvalid or FarmWasNotFoundInFarmList.
        /// </summary>
        private bool ValidateFarmNr(string farmNr, List<Farm> farmsList, ref BullStocks bullStocks, out ErrorType errType)
        {
            bullStocks.Farm = null;
            if (farmNr.Length == 0)
            {
                errType = ErrorType.None;
                return true;
            }
            else
            {
                string reg = @"^\w{" + FAMRNUMBER_LENGTH + @"}$";
                if (!Regex.IsMatch(farmNr, reg))
                {
                    errType = ErrorType.FarmNumberIsInvalid;
                    return false;
                }
                if (farmsList == null || farmsList.Count == 0)
                {
                    errType = ErrorType.FarmWasNotFoundInFarmList;
                    return false;
                }

                Farm fa = farmsList.Where(f => String.Compare(f.Number, farmNr) == 0).FirstOrDefault();
                if (fa == null)
                {
                    errType = ErrorType.FarmWasNotFoundInFarmList;
                    return false;
                }
                errType = ErrorType.None;
                bullStocks.Farm = fa;
                return true;
            }
        }

        /// <summary>
        /// The bull number is required: it must be exactly BULLNUMBER_LENGTH digits and then equal
        /// the number of a bull in the list loaded for the current role; an empty list or no match
        /// gives BullWasNotFoundInBullsList. On success the found Bull is set on the item.
        /// </summary>
        private bool ValidateBullNr(string bullNr, List<Bull> bullsList, ref BullStocks bullStocks, out ErrorType errType)
        {
            bullStocks.Bull = null;
            string reg = @"^\d{" + BULLNUMBER_LENGTH + @"}$";
            if (!Regex.IsMatch(bullNr, reg))
            {
                errType = ErrorType.InvalidBullNumber;
                return false;
            }
            if (bullsList == null || bullsList.Count == 0)
            {
                errType = ErrorType.BullWasNotFoundInBullsList;
                return false;
            }

            Bull bu = bullsList.Where(b => String.Compare(b.Number, bullNr) == 0).FirstOrDefault();
            if (bu == null)
            {
                errType = ErrorType.BullWasNotFoundInBullsList;
                return false;
            }

            errType = ErrorType.None;
            bullStocks.Bull = bu;
            return true;
        }
    }
}
