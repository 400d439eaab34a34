/*
 * Keeps bull semen stock records, movements and each bull's insemination count in step with
 * insemination changes. Execute first adds the old insemination's portion back in Update, Delete,
 * Insemination2RU and StockCorrection modes. Except in Delete and Insemination2RU, it then takes
 * the new portion either from the regular technician's container through stock records or from a
 * representative's container through a single movement. On the regular path, one method picks the
 * stock record and sets booking flags in fields, and the helpers it calls read those flags and the
 * cached bull, farm and technician. Execute returns the deduction flag, and under the veterinarian
 * program type nothing is booked.
 */
using log4net;
using System;
using System.Linq;
using ZalnoRen.Domain;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Helper
{
    /// <summary>
    /// Execute never clears the booking flags. A second Execute on the same instance therefore
    /// starts from the flags left by the first.
    /// </summary>
    public class MovementsHelper
    {
        private SettingsHelper settingsHelper = new SettingsHelper();
        private RepositoryCodesetsSqlite codesetsRep = new RepositoryCodesetsSqlite();
        private RepositoryUsersSqlite usersRep = new RepositoryUsersSqlite();
        private RepositoryMovementsSqlite movementsRep = new RepositoryMovementsSqlite();
        private RepositoryFarmsSqlite farmsRep = new RepositoryFarmsSqlite();
        private RepositoryBullsSqlite bullsRep = new RepositoryBullsSqlite();
        private RepositoryBullStocksSqlite bullStocksRep = new RepositoryBullStocksSqlite();
        /// <summary>
        /// The insemination after the edit. When it is null, nothing is deducted.
        /// </summary>
        private Insemination inseminationNew;
        /// <summary>
        /// The insemination before the edit. When it is null, nothing is added back.
        /// </summary>
        private Insemination inseminationOld;
        /// <summary>
        /// Read only on the representative-container path, where a movement is saved only while
        /// this is true.
        /// </summary>
        private bool flagSpermExchange;
        /// <summary>
        /// Selects which of the add-back and deduct steps Execute runs. StockCorrection also leaves
        /// the bull's insemination count and date untouched and skips the representative movement.
        /// </summary>
        private MovementEditMode mode = MovementEditMode.Update;
        private ILog _logger = LogManager.GetLogger("MovementsHelper");
        /// <summary>
        /// Set at the start of DecreaseStockContainerRegular. The technician, farm and bull are
        /// then read by the helpers it calls, so those helpers depend on being called after that
        /// point.
        /// </summary>
        private UserRole _currentUserRole;
        private User _regularTechnician;
        private Farm _currentFarmFromInsemination;
        private Bull _currentBullFromInsemination;

        /// <summary>
        /// Set when the new insemination is to be deducted. It is returned by Execute and gates
        /// CorrectBullStocksAfterInsemination.
        /// </summary>
        private bool _bookFlag;

        /// <summary>
        /// Set when the chosen stock belongs to another farm or to the other payment pool, so a
        /// portion has to be moved back and rebook movements written.
        /// </summary>
        private bool _rebookFlag;

        // Mitgliedsbetrieb = true, Verwaltungsbetrieb =false
        private bool _prepaidFlag;
        /// <summary>
        /// Set by IncreaseStock when the old insemination's bull is unknown. It suppresses the
        /// rebook movements written later by DecreaseStockContainerRegular.
        /// </summary>
        private bool _oldBullIsNotInDB;

        /// <summary>
        /// Only stores the arguments; no repository is touched until Execute.
        /// </summary>
        public MovementsHelper(MovementEditMode mode, Insemination inseminationNew, Insemination inseminationOld, bool flagSpermExchange)
        {
            this.mode = mode;
            this.inseminationNew = inseminationNew;
            this.inseminationOld = inseminationOld;
            this.flagSpermExchange = flagSpermExchange;
        }

        /**
         * Erstelle Bewegungen
         * Bei Korrektur oder Löschung wird der Bestand der alten Besamung wieder zugebucht.
         * Die neue Besamung wird vom Stammtechniker-Container abgebucht oder über den Vertreter-Container gebucht.
         */
        public bool Execute()
        {
            // Returns _bookFlag unchanged, which is false on a fresh instance.
            if(settingsHelper.GetRoleForCurrentUserSession() == UserRole.PROGRAMMART_TIERARZT)
            {
                return _bookFlag;
            }

            Console.WriteLine("Movement execution started");

            // The add-back runs before the deduction and can set _oldBullIsNotInDB, which the
            // deduction reads.
            if (mode == MovementEditMode.Update || mode == MovementEditMode.Delete || mode == MovementEditMode.Insemination2RU || mode == MovementEditMode.StockCorrection)
            {
                if (inseminationOld != null)
                    IncreaseStock();
            }

            // Delete and Insemination2RU only add back; every other mode also deducts the new
            // insemination if there is one.
            if (mode != MovementEditMode.Delete && mode != MovementEditMode.Insemination2RU && inseminationNew != null)
            {
                // GetContainerType yields only RegularTechnician or Representative, so the else
                // branch is the representative case.
                if (GetContainerType(inseminationNew) == ContainerType.RegularTechnician)
                {
                    Console.WriteLine("Buchen nach Besamung - ContainerTyp Stammtechniker");
                    DecreaseStockContainerRegular();
                }
                else
                {
                    Console.WriteLine("Buchen nach Besamung - ContainerTyp Vertreter");
                    DecreaseStockContainerRepresentative();
                }
            }

            Console.WriteLine("Movement execution finished");
            return _bookFlag;
        }

        /// <summary>
        /// Methode, um der Container-Typ (Regular, Representative ) aus dem Objekt 'insemination' zu holen
        /// Als Return (enum ContainerType) gibt es Regular, Representative und None
        /// </summary>
        /// <param name="insemination">Besamung, aus dem Container-Nummer entnommen wird </param>
        /// <returns></returns>
        private ContainerType GetContainerType(Insemination insemination)
        {
            ContainerType containerType = ContainerType.None;
            // A null container counts as the regular technician's, and any other value not equal
            // to that technician's personal number counts as a representative's, so None is never
            // returned.
            if (insemination.Container == null || insemination.Container == settingsHelper.GetRegularTechnician().PersonalNumber)
            {
                containerType = ContainerType.RegularTechnician;
            }
            else if (insemination.Container != null && insemination.Container != settingsHelper.GetRegularTechnician().PersonalNumber)
            {
                containerType = ContainerType.Representative;
            }
            return containerType;
        }

        /// <summary>
        /// Joins the regular technician's trimmed personal number with the stored sequence number
        /// plus one, padded to four digits. For example, "12345 " with a stored 41 gives
        /// "123450042" and sequenceNumber 42. Without a regular technician the result is an empty
        /// string, and sequenceNumber is the stored value, or −1 when the setting is missing.
        /// </summary>
        private string GenerateDeliveryOrderNumber(out int sequenceNumber)
        {
            string deliveryOrderNumber = "";
            User regularTechnician = settingsHelper.GetRegularTechnician();
            sequenceNumber = settingsHelper.GetCurrentSequenceNumber();
            if (regularTechnician != null)
            {
                sequenceNumber = sequenceNumber + 1;
                deliveryOrderNumber = regularTechnician.PersonalNumber.Trim() + sequenceNumber.ToString("0000");
            }
            return deliveryOrderNumber;
        }

        private void DecreaseStockContainerRegular()
        {
            // Caches the session role, technician, bull and farm, then picks the stock record to
            // deduct. Only a missing portion or a second-part portion is booked; any other portion
            // sets no flag and therefore changes nothing, not even the bull's counter.
            _currentUserRole = settingsHelper.GetRoleForCurrentUserSession();
            _regularTechnician = settingsHelper.GetRegularTechnician();
            _currentBullFromInsemination = bullsRep.GetBullWithNumber(inseminationNew.BullNumber);
            _currentFarmFromInsemination = farmsRep.GetFarmWithFarmNumber(inseminationNew.FarmNumber);
            BullStocks foundBullStocks = null;
            Farm farmToRebook = null;

            if (_currentBullFromInsemination != null && _currentFarmFromInsemination != null)
            {
                // The portion is matched by codeset id here, with the ids looked up by codeset
                // name.
                if (inseminationNew.Portion == null || (inseminationNew.Portion != null && inseminationNew.Portion.Id == codesetsRep.GetCodesetWithName("KZ_PORTTEIL_TEIL2").Id || inseminationNew.Portion != null && inseminationNew.Portion.Id == codesetsRep.GetCodesetWithName("KZ_PORTTEIL_TEIL2GLT").Id))
                {
                    if (inseminationNew.PaidBy.Name == "KZ_VORAUSBEZAHLT_MITGLIED")
                    {
                        // First choice for a member-prepaid insemination is this farm's prepaid
                        // stock of the bull with exactly the inseminated charge. If found, it is
                        // simply deducted.
                        foundBullStocks = bullStocksRep.GetPrepaidBullStocks(_currentBullFromInsemination, _currentFarmFromInsemination, inseminationNew.ChargeNumber);
                        if (foundBullStocks == null)
                        {
                            var foundPrepaidbullStocks = bullStocksRep.GetPrepaidAnyBullStocksForCurrentBull(_currentBullFromInsemination);

                            // In a stock correction where the bull already has prepaid stock on
                            // any farm, no record is chosen and no flag is set, so nothing is
                            // deducted.
                            if (!(mode == MovementEditMode.StockCorrection && foundPrepaidbullStocks.Count > 0))
                            {
                                foundBullStocks = bullStocksRep.GetPrepaidBullStocksForCurrentBull(_currentBullFromInsemination, _currentFarmFromInsemination).FirstOrDefault();
                                // If this farm holds no prepaid stock of the bull at all, no
                                // record is chosen. CorrectBullStocksAfterInsemination then saves
                                // a record of −1 for this farm and charge.
                                if (foundBullStocks == null)
                                {
                                    _bookFlag = true;
                                }
                                else
                                {
                                    // This farm has prepaid stock of the bull but not this charge.
                                    // The charge is looked for in another farm's prepaid stock and
                                    // then in free stock, and either find flags a rebook.
                                    foundBullStocks = bullStocksRep.GetPrepaidBullStocks(_currentBullFromInsemination, inseminationNew.ChargeNumber);
                                    if (foundBullStocks == null)
                                    {
                                        foundBullStocks = bullStocksRep.GetFreeBullStocks(_currentBullFromInsemination, inseminationNew.ChargeNumber);
                                        if (foundBullStocks == null)
                                        {
                                            // The charge exists nowhere, so a −1 record for this
                                            // farm is created without rebooking.
                                            _bookFlag = true;
                                        }
                                        else
                                        {
                                            // Taken from free stock; farmToRebook stays null, so
                                            // the moved portion goes to a record without a farm.
                                            _bookFlag = true;
                                            _rebookFlag = true;
                                        }
                                    }
                                    else
                                    {
                                        _bookFlag = true;
                                        _rebookFlag = true;
                                        // The farm whose prepaid charge was used receives a
                                        // portion back in RebookForRegularContainer.
                                        farmToRebook = foundBullStocks.Farm;
                                    }
                                }
                            }
                        }
                        else
                        {
                            _bookFlag = true;
                        }

                        _prepaidFlag = true;
                    }
                    else if (inseminationNew.PaidBy.Name == "KZ_VORAUSBEZAHLT_NEIN")
                    {
                        // When not prepaid, the search order is: the free record of this charge
                        // first, then a prepaid record of the charge on any farm with a rebook,
                        // and last any free record of the bull regardless of charge.
                        foundBullStocks = bullStocksRep.GetFreeBullStocks(_currentBullFromInsemination, inseminationNew.ChargeNumber);
                        if (foundBullStocks != null)
                        {
                            _bookFlag = true;
                            _rebookFlag = false;
                        }
                        else
                        {
                            foundBullStocks = bullStocksRep.GetPrepaidBullStocks(_currentBullFromInsemination, inseminationNew.ChargeNumber);
                            if (foundBullStocks != null)
                            {
                                _bookFlag = true;
                                _rebookFlag = true;
                                farmToRebook = foundBullStocks.Farm;
                            }
                            else
                            {
                                // This may still be null. In that case a free record of −1 for the
                                // inseminated charge is created.
                                foundBullStocks = bullStocksRep.GetAnyFreeBullStocks(_currentBullFromInsemination);
                                _bookFlag = true;
                                _rebookFlag = false;
                            }
                        }

                        _prepaidFlag = false;
                    }
                }

                // clean up BullStocks and create any BullStock item if not exist, if already exist then update record
                CorrectBullStocksAfterInsemination(foundBullStocks);

                // Filled by RebookForRegularContainer with the charge actually moved. It stays
                // empty for a rebook of a non-prepaid insemination, which skips that method.
                string chargeToRebook = "";
                if (_rebookFlag)
                {
                    if (_prepaidFlag && _currentBullFromInsemination != null)
                        RebookForRegularContainer(foundBullStocks, farmToRebook, ref chargeToRebook);
                    // No rebook movements are written when IncreaseStock found no bull for the old
                    // insemination.
                    if (!_oldBullIsNotInDB)
                        CreateRebookMovement(farmToRebook, chargeToRebook);
                }
                // Outside stock corrections, a flagged booking raises the bull's insemination
                // count by one and records the new insemination's date as its latest.
                if ((_bookFlag || _rebookFlag) && mode != MovementEditMode.StockCorrection)
                {
                    _currentBullFromInsemination.InseminationAmount = _currentBullFromInsemination.InseminationAmount + 1;
                    _logger.InfoFormat("Info", "Letze Besamungsdatum wird für Bulle Aktualisiert:" + inseminationNew.Date.ToString("dd:MM:yyyy"));
                    _currentBullFromInsemination.InseminationDate = inseminationNew.Date;
                   _logger.InfoFormat("Info", "Letze Besamungsdatum wird für Bulle Aktualisiert:" + inseminationNew.Date.ToString("dd:MM:yyyy"));
                    bullsRep.UpdateBull(_currentBullFromInsemination);
                }
            }
            else
            {
                _logger.InfoFormat("Bulle oder Betrieb ist nicht in der Datenbank vorhanden!");
            }
        }

        private void CorrectBullStocksAfterInsemination(BullStocks foundBullStocks)
        {
            // Applies the chosen deduction. A found record loses one unit, for example 3 becomes
            // 2, and may go below zero. Without one, a new record of −1 is saved, tied to the
            // insemination farm when prepaid or to no farm when free. Nothing happens unless
            // _bookFlag is set.
            if (_bookFlag && foundBullStocks == null && _prepaidFlag)
            {
                bullStocksRep.SaveBullStock(new BullStocks(_currentBullFromInsemination, _currentFarmFromInsemination, inseminationNew.ChargeNumber, -1));
            }
            else if (_bookFlag && foundBullStocks == null && !_prepaidFlag)
            {
                bullStocksRep.SaveBullStock(new BullStocks(_currentBullFromInsemination, null, inseminationNew.ChargeNumber, -1));
            }
            else if (_bookFlag && foundBullStocks != null)
            {
                foundBullStocks.Amount = foundBullStocks.Amount - 1;
                bullStocksRep.UpdateBullStock(foundBullStocks);
            }
        }

        private void RebookForRegularContainer(BullStocks foundBullStocks, Farm farmToRebook, ref string chargeToRebook)
        {
            // Gives one portion back to the farm whose stock was used. The portion comes from this
            // farm's first prepaid record of the bull, or else from any free record of the bull.
            // For example, if farm A inseminates with farm B's charge X while holding charge Y,
            // B's X was deducted, A's Y goes down by one and B's Y goes up by one. If no record is
            // found, nothing moves and the charge stays empty.
            BullStocks foundPrepaidBullStocks = null;

            foundPrepaidBullStocks = (bullStocksRep.GetPrepaidBullStocksForCurrentBull(_currentBullFromInsemination, _currentFarmFromInsemination)).FirstOrDefault();

            if (foundPrepaidBullStocks == null)
            {
                foundPrepaidBullStocks = bullStocksRep.GetAnyFreeBullStocks(_currentBullFromInsemination);
            }

            // This is to get the charge number from the query
            if (foundPrepaidBullStocks != null)
            {
                foundPrepaidBullStocks.Amount = foundPrepaidBullStocks.Amount - 1;
                bullStocksRep.UpdateBullStock(foundPrepaidBullStocks);
                chargeToRebook = foundPrepaidBullStocks.ChargeNumber;

                // The receiving farm's prepaid record for the moved charge is incremented, or a
                // new record with amount 1 is saved if it does not exist.
                BullStocks stock = bullStocksRep.GetPrepaidBullStocks(_currentBullFromInsemination, farmToRebook, chargeToRebook);
                if (stock != null)
                {
                    stock.Amount = stock.Amount + 1;
                    bullStocksRep.UpdateBullStock(stock);
                }
                else
                {
                    bullStocksRep.SaveBullStock(new BullStocks(_currentBullFromInsemination, farmToRebook, chargeToRebook, 1));
                }
            }
        }

        private void CreateRebookMovement(Farm farmToRebook, string chargeToRebook)
        {
            // Saves two mirrored movements with the insemination's dataset and date. One carries
            // the inseminated charge with the two farms in one order, and the other carries
            // chargeToRebook with the farms swapped.
            Codeset codesetRebook = codesetsRep.GetCodesetWithName("KZ_BUCHUNG_UMBUCHUNG");
            Codeset codesetExchange = codesetsRep.GetCodesetWithName("KZ_ZUABGANG_UMBUCHUNG_VORBEZ");

            MovementOfAnyType newMovement = new MovementOfAnyType(_regularTechnician, _regularTechnician, farmToRebook, _regularTechnician, _currentFarmFromInsemination, _currentBullFromInsemination, inseminationNew.ChargeNumber, 1, inseminationNew.Dataset, 1, inseminationNew.Date, codesetRebook, codesetExchange, null, inseminationNew.Dataset, false);
            MovementOfAnyType oldMovement = new MovementOfAnyType(_regularTechnician, _regularTechnician, _currentFarmFromInsemination, _regularTechnician, farmToRebook, _currentBullFromInsemination, chargeToRebook, 1, inseminationNew.Dataset, 2, inseminationNew.Date, codesetRebook, codesetExchange, null, inseminationNew.Dataset, false);
            movementsRep.SaveMovementOfAnyType(newMovement);
            movementsRep.SaveMovementOfAnyType(oldMovement);
        }

        /**
         * Buchung für Erstellen von Reservationsliste durch Umbuchung vom Stammtechniker -> Tierarzt
         * Beim Buchen nach Besamung
         */
        public void DecreaseStockContainerRepresentative()
        {
            // No stock record changes for a representative container. A movement is saved only
            // when the container differs from the farm's regular technician, the portion is not a
            // first part, sperm exchange is flagged and the mode is not a stock correction.
            string container = inseminationNew.Container;
            Farm currentFarmFromInsemination = farmsRep.GetFarmWithFarmNumber(inseminationNew.FarmNumber);
            Bull currentBullFromInsemination = bullsRep.GetBullWithNumber(inseminationNew.BullNumber);
            Codeset portion = inseminationNew.Portion;
            Codeset payedState = inseminationNew.PaidBy;

            if (currentFarmFromInsemination != null)
            {
                // Sonderbuchung
                if (container != null && container != currentFarmFromInsemination.RegularTechnician.PersonalNumber && (portion == null || (portion != null && portion.Name != "KZ_PORTTEIL_TEIL1")))
                {
                    if (flagSpermExchange && mode != MovementEditMode.StockCorrection)
                    {
                        int lastSequenceNumberOfMovements = -1;
                        string deliveryOrderNumber = GenerateDeliveryOrderNumber(out lastSequenceNumberOfMovements);

                        // The farm is attached only for member-prepaid inseminations, and the
                        // movement is dated with the current time rather than the insemination
                        // date.
                        MovementOfAnyType newMovement = (new MovementOfAnyType(
                                                                settingsHelper.GetRegularTechnician(),
                                                                usersRep.GetUserWithPersonalNumber(container),
                                                                null,
                                                                settingsHelper.GetRegularTechnician(),
                                                                (payedState.Name == "KZ_VORAUSBEZAHLT_MITGLIED") ? currentFarmFromInsemination : null,
                                                                bullsRep.GetBullWithNumber(inseminationNew.BullNumber),
                                                                inseminationNew.ChargeNumber,
                                                                1,
                                                                deliveryOrderNumber,
                                                                1,
                                                                DateTime.Now,
                                                                codesetsRep.GetCodesetWithName("KZ_BUCHUNG_BESAMUNG"),
                                                                codesetsRep.GetCodesetWithName("KZ_ZUABGANG_BESAMUNG_VORBEZ"),
                                                                null,
                                                                inseminationNew.Dataset,
                                                                false
                                                            ));
                        movementsRep.SaveMovementOfAnyType(newMovement);


                        // Counts the insemination on the bull, as on the regular path.
                        if (currentBullFromInsemination != null)
                        {
                            currentBullFromInsemination.InseminationAmount = currentBullFromInsemination.InseminationAmount + 1;
                            _logger.InfoFormat("Info", "Letze Besamungsdatum wird für Bulle Aktualisiert:" + inseminationNew.Date.ToString("dd:MM:yyyy"));
                            currentBullFromInsemination.InseminationDate = inseminationNew.Date;
                            _logger.InfoFormat("Info", "Letze Besamungsdatum wird für Bulle Aktualisiert:" + inseminationNew.Date.ToString("dd:MM:yyyy"));
                            bullsRep.UpdateBull(currentBullFromInsemination);
                        }
                    }
                }
            }
            else
            {
                _logger.InfoFormat("Betrieb ist nicht in der Datenbank vorhanden");
            }
        }

        /**
         * Buchung für Korrektur Bewegung:
         * Zustand wird wegegangen, die 'movement'- Tabelle wird geupdated
         */
        public void IncreaseStock()
        {
            Console.WriteLine("Buchen nach Besamung - Zubuchen");
            // The representative path deducted no stock, so undoing it deletes the movement saved
            // under the old insemination's dataset.
            if (GetContainerType(inseminationOld) != ContainerType.RegularTechnician)
            {
                MovementOfAnyType movementDeletion = movementsRep.GetMovementWithInseminationDataset(inseminationOld.Dataset);
                if (movementDeletion != null)
                    movementsRep.DeleteMovementWithId(movementDeletion.Id);
                return;
            }

            Codeset checkIfPortion1 = inseminationOld.Portion;
            // Mirrors the portions DecreaseStockContainerRegular books, though here the portion is
            // compared by name instead of by id.
            if (checkIfPortion1 == null || checkIfPortion1.Name == "KZ_PORTTEIL_TEIL2" || checkIfPortion1.Name == "KZ_PORTTEIL_TEIL2GLT")
            {
                Codeset paid = inseminationOld.PaidBy;
                // When prepaid, one unit goes back to this farm's prepaid record for the old
                // charge.
                if (paid.Name == "KZ_VORAUSBEZAHLT_MITGLIED")
                {
                    Bull bull = bullsRep.GetBullWithNumber(inseminationOld.BullNumber);
                    Farm farm = farmsRep.GetFarmWithFarmNumber(inseminationOld.FarmNumber);
                    string charge = inseminationOld.ChargeNumber;
                    if (bull != null && farm != null)
                    {
                        List<BullStocks> stocks = bullStocksRep.GetPrepaidBullStocksForCurrentBull(bull, farm, charge);
                        SaveIncreasedStock(stocks, bull, farm, charge);
                    }
                    // A missing bull skips the add-back and later suppresses the rebook movements.
                    if (bull == null)
                    {
                        _oldBullIsNotInDB = true;
                    }
                }
                // When not prepaid, one unit goes back to the free record of the old charge.
                if (paid.Name == "KZ_VORAUSBEZAHLT_NEIN")
                {
                    Bull bull = bullsRep.GetBullWithNumber(inseminationOld.BullNumber);
                    string charge = inseminationOld.ChargeNumber;
                    if (bull != null)
                    {
                        List<BullStocks> stocks = bullStocksRep.GetFreeBullStocksForCurrentBull(bull, charge);
                        SaveIncreasedStock(stocks, bull, null, charge);
                    }
                    if (bull == null)
                    {
                        _oldBullIsNotInDB = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one to the first matching record, or saves a new record of 1 when none exists.
        /// Outside stock corrections it also lowers the bull's insemination count without going
        /// below zero, so 4 becomes 3 and 0 stays 0. The bull's last insemination date is left as
        /// it is.
        /// </summary>
        private void SaveIncreasedStock(List<BullStocks> stocks, Bull bull, Farm farm, string charge)
        {
            if (stocks.Count > 0)
            {
                stocks[0].Amount++;
                bullStocksRep.UpdateBullStock(stocks[0]);
            }
            else
            {
                BullStocks stock = new BullStocks(bull, farm, charge, 1);
                bullStocksRep.SaveBullStock(stock);
            }
            if (mode != MovementEditMode.StockCorrection)
            {
                int amount = bull.InseminationAmount - 1;
                bull.InseminationAmount = amount >= 0 ? amount : 0;
                _logger.InfoFormat("Info", "Letze Besamungsdatum wird für Bulle Aktualisiert:" + inseminationOld.Date.ToString("dd:MM:yyyy"));
                bullsRep.UpdateBull(bull);
            }
        }
    }
}
