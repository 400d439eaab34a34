/*
 * Builds the keys and bookkeeping records for data entry of a visit: dataset keys, process
 * numbers, visitor fees and the cash bill shown at the end of a process. Every method shares the
 * static settings helper, repositories and logger declared at the bottom of the class. At process
 * stop, ManageProcessStopQuestions goes either straight to SwitchView or through ManageVisitorFee,
 * which may ask to cancel an existing visitor fee and then calls ManageAmountInCash, which shows
 * the bill and switches the view. CreateVisitorFee calls AllowedTechnicianType, IsOwnFarm and
 * GetCurrentDataset to decide whether a fee record is needed and to key it.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZalnoRen.Helper
{
    public static class DataEntryHelper
    {
        
            /// <summary>
        /// Ermittelt einen gültigen Satzschlüssl (zb. "123456789016")
        /// </summary>
        /// <returns>Immer gültiger Datensatzschlüssel</returns>
        public static string GetCurrentDataset()
        {
            int counterstart = 0;
            string datasetKZ = "";

            // The role picks the key layout: the veterinarian role uses a 3-digit counter after a
            // 5-character prefix, every other role a 4-digit counter after a 4-character prefix.
            UserRole role = _settingsHelper.GetRoleForCurrentUserSession();
            User user = _settingsHelper.GetRegularTechnician();
            int empl = GetCodesetValueAsInt( _settingsHelper.GetCurrentNumberOfEmployee());
            string lastDataset = _settingsHelper.GetDatasetOfLastInsemination();

            if(role == UserRole.PROGRAMMART_TIERARZT)
            {
                // A counter at its maximum or a stored key shorter than 8 characters starts a new
                // series from the technician's personal number and employee number with counter
                // 000.
                if (lastDataset.ToString().EndsWith("999") || lastDataset.Length < 8)
                    datasetKZ = user.PersonalNumber.Trim() + empl.ToString("0") + "000";
                else
                {
                    // The length check above guarantees at least 8 characters, so Substring(5, 3)
                    // stays in range; a non-numeric counter parses as 0 and yields 001. Example:
                    // "12345042" gives counter 42 and the key "12345043".
                    int.TryParse(lastDataset.Substring(5, 3), out counterstart);
                    datasetKZ = lastDataset.Substring(0, 5) + (counterstart + 1).ToString("000");
                }
            }
            else // Technikerausweise
            {
                if (lastDataset.EndsWith("9999") || lastDataset.Length < 8)
                    datasetKZ = user.PersonalNumber.Trim() + "0000";
                else
                {
                    // Example: "12340041" gives counter 41 and the key "12340042"; "12349999" was
                    // already sent to the branch above and restarts at 0000.
                    int.TryParse(lastDataset.Substring(4, 4), out counterstart);
                    datasetKZ = lastDataset.Substring(0, 4) + (counterstart + 1).ToString("0000");
                }
            }

            return datasetKZ;
        }

        /// <summary>
        /// Selbsterklärend
        /// </summary>
        public static int GetCodesetValueAsInt(string _codesetValue)
        {
            int result = -1;
            // Unparseable or null input yields 0, not -1, because int.TryParse assigns 0 to the
            // out value when it fails.
            int.TryParse(_codesetValue, out result);

            return result;
        }
      

        /// <summary>
        /// Prüft, ob es sich um einen zugelassenen Techniker für den aktuellen Betrieb handelt. EBB ist eine Ausnahme
        /// </summary>
        public static bool AllowedTechnicianType(Codeset codeset)
        {
            // A missing technician type counts as allowed, so a visitor fee can still be created
            // for it.
            if (codeset == null)
                return true;

            // The comparison ignores case; only these two type names return false.
            if (String.Compare(codeset.Name, "KZ_TECHNIKERART_EBB", true) == 0 || String.Compare(codeset.Name, "KZ_TECHNIKERART_EBBEIGEN", true) == 0)
                return false;

            return true;
        }
        /// <summary>
        /// Verifiziert, ob die Tierbestandsnummer des Technikers und die Inseminationsbetriebsnummer je Besamung, gleich sind, bzw. die Betriebsbetreuung hier vorliegt.
        /// </summary>
        public static bool IsOwnFarm(User user, Farm farm)
        {
            // Matching farm numbers decide first; otherwise the user must be the farm's regular
            // technician, compared by Id.
            if (user.FarmNumber == farm.Number)
                return true;

            // Prüfung ob der Techniker der Betriebsbetreuer dieses Betriebes ist
            if (farm.RegularTechnician != null)
                if (farm.RegularTechnician.Id == user.Id)
                    return true;

            return false;
        }

        /// <summary>
        /// Legt eine neue Vorgangsnummer an, setzt diese im Ref-Prameter zurück und schreibt diese auch in die DB
        /// </summary>
        public static void CreateNewProcessNumber(ref string currentProcessNumber, ref int currentSequenceNumber)
        {

            int seqNrFromDb = -1;
            string processNrFromDb = "";
            string personalNr = _settingsHelper.GetRegularTechnician()?.PersonalNumber;
            int employeeNrLength = _settingsHelper.GetCurrentNumberOfEmployee().Length;
            // Takes the second character of the employee number, so that value needs at least two
            // characters.
            string employeeNr = _settingsHelper.GetCurrentNumberOfEmployee().Substring(1, 1);

            //aktuelle Vorgangsnummer aus der DB holen
            _settingsHelper.GetSequenceNumberOfLastProcess(ref processNrFromDb, ref seqNrFromDb);

            _logger.InfoFormat("DataEntryHelper: Die Vorgangsnummer aus der DB, aktuelle Vorgangsnummer:" + processNrFromDb);

            // A stored number is continued only when it has exactly 10 characters and a sequence
            // of 0 to 99998. Example: "1234500041" with sequence 41 becomes sequence 42 and
            // "1234500042".
            if (processNrFromDb.Length == 10 && seqNrFromDb >= 0 && seqNrFromDb < 99999)
            {
                currentSequenceNumber = seqNrFromDb + 1;
                currentProcessNumber = String.Format("{0}{1:00000}", processNrFromDb.Substring(0, 5), currentSequenceNumber);
            }
            else
            {
                // Otherwise a new series starts at sequence 0 from the personal number, the
                // employee character and "00000".
                currentSequenceNumber = 0;
                currentProcessNumber = String.Format("{0}{1:0}{2:00000}", personalNr, employeeNr, currentSequenceNumber);
            }

            _logger.InfoFormat("DataEntryHelper: Die Vorgangsnummer in der DB aktualisieren, neu Vorgangsnummer:" + currentProcessNumber);

            // The new number is written back to the settings so the next call reads it as the last
            // process.
            _settingsHelper.UpdateSequencenumberOfProcess(currentProcessNumber);
        }

        public static void ManageProcessStopQuestions(Process process, IViewHelper viewHelper)
        {
            // The EBB role has no visitor fee handling, so it switches the view at once.
            if (_settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_EBB)
                viewHelper.SwitchView(viewHelper.CurrentView, true);
            else
                ManageVisitorFee(process, viewHelper);
        }

        public static bool CreateVisitorFee(Process process, User representative, Codeset representativeType, Farm farm, DateTime date, IViewHelper viewHelper)
        {
            // For the EBB role nothing is created and the method returns true.
            if (_settingsHelper.GetRoleForCurrentUserSession() != UserRole.PROGRAMMART_EBB)
            {
                User currentUser = _settingsHelper.GetCurrentUser();
                Codeset orderNumber = _codesetRep.GetCodesetWithName("KZ_DL_BETRIEBSBESUCH");
                ServiceFee fee = _serviceFeeRep.GetServiceFeeForServiceWithId(orderNumber.Id);
                Codeset datasetStatus = _codesetRep.GetCodesetWithName(DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_NEU_UNBEKANNT.ToString());

                bool valueCheck = false;

                // A fee is needed when the technician type is allowed; for the EBB technician
                // types it is needed only when the farm is not the user's own.
                valueCheck = DataEntryHelper.AllowedTechnicianType(currentUser.InseminatorType);

                if (!valueCheck)
                    valueCheck = !DataEntryHelper.IsOwnFarm(currentUser, farm);

                if (valueCheck)
                {
                    //Prüfen ob bereits eine Besuchergebühr in der VG existiert. Vermeidung von doppelten Datensätzen.
                    if (_serviceRep.GetVisitorServiceFee(process) == null)
                    {
                        // The fee record gets a fresh dataset key from the shared counter logic.
                        string neuSatzSchluessel = DataEntryHelper.GetCurrentDataset();

                        _logger.InfoFormat("Visitors Service, new Dataset string:" + neuSatzSchluessel);

                        Service newVisitorsService = new Service(process.ProcessNumber, neuSatzSchluessel, date, currentUser.PersonalNumber, farm.Number);
                        newVisitorsService.OrderNumberService = orderNumber;
                        newVisitorsService.DatasetStatus = datasetStatus;
                        // A missing fee entry for the farm-visit service gives an amount of 0.
                        newVisitorsService.Fee = fee != null ? fee.Amount : 0m;
                        newVisitorsService.PaymentMethod = farm.PaymentMethod;
                        // The record takes the process date, replacing the date given to the
                        // constructor.
                        newVisitorsService.Date = process.Date;
                        newVisitorsService.Timestamp = DateTime.Now;
                        newVisitorsService.Representative = (representative == null) ? null : representative.PersonalNumber;
                        newVisitorsService.RepresentationType = representativeType;
                        newVisitorsService.Send = false;

                        // The key is passed to UpdateSequenceNumberOfBaseServices only after the
                        // save succeeds.
                        if (_serviceRep.SaveNewService(newVisitorsService))
                        {
                            _settingsHelper.UpdateSequenceNumberOfBaseServices(neuSatzSchluessel);
                            _logger.InfoFormat("Update Dataset after Visitors Service was saved, save Dataset:" + neuSatzSchluessel);
                        }
                        else
                        {
                            viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageErrorCantSaveVisitorService));
                            _logger.ErrorFormat("Das Speichern der Besuchergebühr ist fehlgeschlagen! ProcessNr=" + process.ProcessNumber);
                            // False is returned only here, when saving fails; an existing fee or
                            // no fee needed both end in true.
                            return false;
                        }
                    }
                }
                else
                    _logger.InfoFormat("Eigener Betrieb, es wird keine Besuchergebühr erstellt!");
            }

            return true;
        }

        public static void ManageVisitorFee(Process process, IViewHelper viewHelper)
        {
            Service visitorService = _serviceRep.GetVisitorServiceFee(process);

            bool processHasServices = _serviceRep.GetServicesCountInProcess(process) > 0;
            bool processHasInseminations = _inseminationRep.GetInseminationsCountInProcess(process) > 0;

            // Cancelling is offered only when a visitor fee exists and the process has no counted
            // services and no inseminations.
            if (visitorService != null && !processHasServices && !processHasInseminations)
            {
                viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),R.GetString(Resource.String.QuestionCancelVisitorFee),R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                     SelPositive: () =>
                     {
                        Codeset statusErfasstUnbekannt = _codesetRep.GetCodesetWithName(DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_GELOESCHT_UNBEKANNT.ToString());
                         Codeset statusErfasstBernommen = _codesetRep.GetCodesetWithName(DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT.ToString());
                         bool serviseIsSend = visitorService.Send;
                         // A fee already sent is marked as deleted-known, an unsent one as
                         // deleted-unknown, and Send is cleared either way.
                         visitorService.DatasetStatus = (serviseIsSend) ? statusErfasstBernommen : statusErfasstUnbekannt;
                         visitorService.Send = false;

                         if (!_serviceRep.UpdateExisitingService(visitorService))
                         {
                             viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.ErrorWhileCancelVisitorService));
                             // On a failed update the bill and view switch are skipped.
                             return;
                         }
                         ManageAmountInCash(process, viewHelper);
                     },
                     SelNegative: () =>
                     {
                         ManageAmountInCash(process, viewHelper);
                     });
            }
            else
            {
                if (visitorService == null)
                {
                    _logger.InfoFormat("Visitor Service was not found, so cant terminate it! For ProcessNr="+process.ProcessNumber+", because processHasServices="+processHasServices.ToString()+ ", because processHasInseminations="+processHasInseminations.ToString());
                }
                else if(processHasServices || processHasInseminations)
                {
                    _logger.InfoFormat("Es wurden BEsamungen:" + processHasInseminations.ToString()+", oder Dienstleitungen:"+processHasServices.ToString()+"erfasst. Die Besuchergebühr wirde nicht storniert." );
                }
                
                // Without a cancellation question the flow goes straight on to the bill.
                ManageAmountInCash(process, viewHelper);
            }
        }
        public static void ManageAmountInCash(Process process, IViewHelper viewHelper)
        {
            Farm farm = _farmsRep.GetFarmWithFarmNumber(process.FarmNumber);
            // The bill is computed only for this payment method; the view switch below happens for
            // every farm.
            if (farm.PaymentMethod.Name == "KZ_ZAHLUNGSART_PFLICHTBAR")
            {
                decimal totalsum = 0;
                decimal mwst = 0;
                decimal gesamt = 0;
                List<Insemination> inseminations = _inseminationRep.GetInseminationsWithProcessNumber(process);
                List<Service> services = _serviceRep.GetServicesWithProcessNumber(process);
                foreach (Insemination ins in inseminations)
                {
                    // Only records in a new status add their fee; deleted ones, such as a
                    // cancelled visitor fee, are left out.
                    if (ins.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | ins.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT")
                    {
                        totalsum += ins.Fee;
                    }

                }
                foreach (Service serv in services)
                {
                    if (serv.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_BEKANNT" | serv.DatasetStatus.Name == "KZ_STATUSBEWSATZ_NEU_UNBEKANNT")
                    {
                        totalsum += serv.Fee;
                    }

                }
                // Seven percent tax is added. Example: fees 20 and 10 give 30.00, tax 2.10 and a
                // total of 32.10.
                mwst = totalsum * 0.07m;
                gesamt = totalsum + mwst;
                _logger.InfoFormat("ManageAmountInCash,show data:" + process.Date.ToString("dd.MM.yyyy") + ";" + farm.Name + ";" + totalsum.ToString("c") + ";" + mwst.ToString("c") + ";" + gesamt.ToString("c"));
                // With no chargeable fees the dialog is not shown; the amounts are formatted as
                // currency of the current culture.
                if (gesamt > 0)
                {
                    viewHelper.ShowDialogProcessBill(process.Date.ToString("dd.MM.yyyy"), farm.Name, totalsum.ToString("c"), mwst.ToString("c"), gesamt.ToString("c"));
                }
            }
            viewHelper.SwitchView(viewHelper.CurrentView, true);
        }

        public static Process ProveIfProcessOldProcessExisiting(DateTime _currentDate, Farm _currentFarm)
        {
            // Returns whatever process the repository finds for this date and farm number,
            // possibly none.
            return _processRep.GetProcessWithNumberAndDate(_currentDate, _currentFarm.Number);
        }

        public static bool ValidateCodesetsOfSelectedFarm(Farm farm, IViewHelper viewHelper)
        {
            bool validationOK = true;

            // A null farm passes the check and returns true.
            if (farm != null)
            {
                // Both payment method and payer must be set, otherwise an error dialog is shown
                // and false returned.
                if (farm.PaymentMethod == null || farm.PaidBy == null)
                    validationOK = false;
            }

            if (!validationOK)
                viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.CantLoadCodesetsForFarm));

            return validationOK;
        }
        /// <summary>
        /// Static instances shared by every method of the class, created once when the class is
        /// first used.
        /// </summary>
        private static SettingsHelper _settingsHelper = new SettingsHelper();
        private static RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        private static RepositoryServiceFeeSqlite _serviceFeeRep = new RepositoryServiceFeeSqlite();
        private static RepositoryServicesSqlite _serviceRep = new RepositoryServicesSqlite();
        private static RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
        private static RepositoryProcessSqlite _processRep = new RepositoryProcessSqlite();
        private static RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        private static ILog _logger = LogManager.GetLogger("DataEntryHelper");
    }
}
