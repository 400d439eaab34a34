/*
 * Checks a selected bull against the bull stocks held for the current farm, technician or
 * veterinarian, adjusts the paid-by value to match, and decides whether the validator chain goes
 * on to portion and charge selection. DoValidation picks its path from the type name of the
 * previous validator (animal selection, paid-by, or none), resets its per-run flags, and runs the
 * stock checks through NormalValidationForSelectedBull or ProveBullStocksForPaidBy. When the user
 * must be asked something, the chain is cut by clearing NextValidator and flagging the presenter
 * as failed. The dialog callbacks later resume the chain through CallNextValidator, using the
 * NextValidator saved in _currentNextValidator. Each run that does not return early publishes its
 * result to the presenter's flags and moves focus to the bull number or the charge number.
 */
using System;
using ZalnoRen.Database;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.Database.RepositoriesSQLite;

namespace ZalnoRen.Validation.Complex
{
    /// <summary>
    /// The flags live in fields rather than locals because the dialog callbacks created in this
    /// class read and change them when they run.
    /// </summary>
    public class BullValidator : ValidatorBase
    {
        private IRepositoryBulls _bullsRep;
        /// <summary>
        /// _bullStocksRep and _codesetsRep are also passed into each PortionValidator and
        /// ChargeValidator pair this class builds.
        /// </summary>
        private IRepositoryBullStocks _bullStocksRep;
        private IRepositoryCodesets _codesetsRep;
        /// <summary>
        /// When false, the veterinarian check skips the "no bull stocks found" message outside Full
        /// mode. DoValidation holds it false only while the animal-selection path runs
        /// NormalValidationForSelectedBull.
        /// </summary>
        private bool _meldungBestandBulle;
        /// <summary>
        /// True only during the animal-selection path. It makes the technician check stop quietly,
        /// without a question, when no stocks exist, and lets a paid test bull on a member-prepaid
        /// farm stop the chain.
        /// </summary>
        private bool _setDefaultBullValues;
        /// <summary>
        /// Result of the stock checks: false drops NextValidator, so portion and charge validation
        /// are skipped. DoValidation overwrites the initial true with false at the start of every
        /// run, so each check must set it true explicitly for the chain to continue.
        /// </summary>
        private bool _bullStocksValidation = true;
        /// <summary>
        /// Set to true by ProveBullStocksForPaidBy when prepaid stocks exist, and copied into
        /// Presenter.FlagPrepareChargeSelection. Nothing in this class sets it back to false, so
        /// its value carries over to later runs on the same instance.
        /// </summary>
        private bool _selectCharge;
        private IValidatorHelper _validatorHelper;
        /// <summary>
        /// Copy of NextValidator taken at the start of DoValidation, which may later null
        /// NextValidator. CallNextValidator restores the chain from this copy after a dialog
        /// answer.
        /// </summary>
        private IValidator _currentNextValidator;
        /// <summary>
        /// Used only to get the session role for the veterinarian's free-stock count.
        /// </summary>
        private ISettingsHelper _settingsHelper;

        /// <summary>
        /// Only stores the collaborators. Presenter, the chain links and ValidationMode are not set
        /// here.
        /// </summary>
        public BullValidator(IRepositoryBulls bullsRep, IRepositoryBullStocks bullStocksRep, IRepositoryCodesets codesetsRep, IValidatorHelper validatorHelper, ISettingsHelper settingsHelper)
        {
            this._bullsRep = bullsRep;
            this._bullStocksRep = bullStocksRep;
            this._codesetsRep = codesetsRep;
            this._validatorHelper = validatorHelper;
            this._settingsHelper = settingsHelper;
        }

        /// <summary>
        /// The three flag assignments below clear state left over from an earlier run before the
        /// branch on the predecessor is taken.
        /// </summary>
        protected override void DoValidation()
        {
            // Must be taken before any check can set NextValidator to null, otherwise a dialog
            // callback would have nothing to resume.
            _currentNextValidator = NextValidator;
            // Soll die Meldung für den Fall, dass der Bulle keine Bestandsbulle ist? angezeigt werden
            _meldungBestandBulle = true;
            // Sollen die Defaultwerte beim Bullen gesetzt werden?
            _setDefaultBullValues = false;
            // Soll die Bestandsbullen-Logik (PaidBy, Portion, Charge) weiterlaufen?
            _bullStocksValidation = false;

            // Any predecessor name other than the two cases below skips every check. In that case
            // only the reset flags are published and focus goes to the bull number.
            if (PreviousValidator != null)
            {
                switch (PreviousValidator.GetType().Name)
                {
                    case "AnimalValidator":

                        // Without a bull nothing is checked. The early return also skips
                        // publishing the flags and setting focus.
                        if (Presenter.CurrentBull == null)
                        {
                            _setDefaultBullValues = false;
                            _bullStocksValidation = false;
                            NextValidator = null;
                            return;
                        }

                        // The bull type and a zero final fee are recomputed on every path that has
                        // a bull, before any stock check reads CurrentBullType.
                        Presenter.CurrentBullType = _validatorHelper.GetTypeOfBull(Presenter.CurrentBull.IsTestBull);
                        Presenter.CurrentFinalFee = Decimal.Zero;
                        _meldungBestandBulle = false;
                        // Bestandsbullenprüfung wurde bisher nicht durchlaufen
                        _bullStocksValidation = false;
                        // Bullendefaulttwerte sollen gesetzt werden
                        _setDefaultBullValues = true;
                        // The farm's paid-by is used as the starting value and container settings
                        // are checked for it. ResetPaidBy or ChangePaidByValue may then overwrite
                        // it inside NormalValidationForSelectedBull.
                        Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                        Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                        // Bullenvalidierung soll weiterlaufen
                        NormalValidationForSelectedBull();
                        // Runs after the checks, so the view shows the paid-by value they settled
                        // on together with the bull's number, name and price.
                        RefreshViewsAfterAnimalSelection();
                        // Wenn der Bulle kein Bestandsbulle ist, wird die Bestandsbullenvalidierung nicht ausgeführt und es wird an dieser Stelle beendet
                        if (!_bullStocksValidation)
                        {
                            NextValidator = null;
                        }
                        // Meldung soll nicht unterdrückt werden
                        _meldungBestandBulle = true;
                        break;
                    // On the paid-by path the current paid-by is kept and only checked against the
                    // stocks. ResetPaidBy and ChangePaidByValue are not run here.
                    case "PaidByValidator":

                        if (Presenter.CurrentBull != null)
                        {
                            Presenter.CurrentBullType = _validatorHelper.GetTypeOfBull(Presenter.CurrentBull.IsTestBull);
                            Presenter.CurrentFinalFee = Decimal.Zero;
                            // This call is the only place where _selectCharge becomes true, so it
                            // must run before the flag is copied on the next line. It may also cut
                            // the chain and open a question.
                            ProveBullStocksForPaidBy();
                            Presenter.FlagPrepareChargeSelection = _selectCharge;
                            // When the paid-by validation did not pass, a new PortionValidator
                            // followed by a ChargeValidator becomes the next step. The
                            // ChargeValidator's predecessor is the PortionValidator, so it takes
                            // its PortionValidator branch, and its NextValidator is null, so the
                            // chain ends there.
                            if (!Presenter.FlagResultOfPaidByValidation)
                            {
                                PortionValidator portionValidator = new PortionValidator(_codesetsRep);
                                ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

                                portionValidator.Presenter = Presenter;
                                portionValidator.NextValidator = chargeValidator;
                                portionValidator.ValidationMode = ValidationMode;

                                chargeValidator.Presenter = Presenter;
                                chargeValidator.PreviousValidator = portionValidator;
                                chargeValidator.NextValidator = null;
                                chargeValidator.ValidationMode = ValidationMode;

                                // This also replaces a null left by a question dialog in
                                // ProveBullStocksForPaidBy.
                                NextValidator = portionValidator;
                            }
                        }
                        // Kein Bulle gewählt, Validierung wird abgebrochen
                        else
                        {
                            _setDefaultBullValues = false;
                            _bullStocksValidation = false;
                            NextValidator = null;
                            return;
                        }
                        break;
                }
            }
            else
            {
                // With no predecessor the bull is validated on its own. A missing bull ends the
                // run without publishing flags or setting focus.
                if (Presenter.CurrentBull == null)
                {
                    _setDefaultBullValues = false;
                    _bullStocksValidation = false;
                    NextValidator = null;
                    return;
                }
                else
                {
                    Presenter.CurrentBullType = _validatorHelper.GetTypeOfBull(Presenter.CurrentBull.IsTestBull);
                    Presenter.CurrentFinalFee = Decimal.Zero;

                    // When IsPaidByForFarm_EBB holds and the mode is not Full, the farm's paid-by
                    // is taken over before the checks. In Full mode the current paid-by is left as
                    // it is.
                    if (_validatorHelper.IsPaidByForFarm_EBB(this) && ValidationMode != ValidationMode.Full)
                    {
                        Presenter.CurrentPaidBy = Presenter.CurrentFarm.PaidBy;
                        // The view receives the codeset's value converted to an int, not the
                        // codeset itself.
                        Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                        Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                    }
                    NormalValidationForSelectedBull();
                    // Wenn der Bulle kein Bestandsbulle ist, wird die Bestandsbullenvalidierung nicht ausgeführt und es wird an dieser Stelle beendet
                    if (!_bullStocksValidation)
                    {
                        NextValidator = null;
                    }
                }
            }

            // Reached only on paths without an early return. A question dialog opened during the
            // checks leaves NextValidator null here, so focus returns to the bull number.
            Presenter.FlagResultOfBullStockValidation = _bullStocksValidation;
            Presenter.FlagShowMessageBullWithBullStocks = _meldungBestandBulle;

            // falls NextValidator einen anderen Wert als null enthält, wird der Fokus auf Chargennr gesetzt
            if (NextValidator == null)
            {
                Presenter.DataEntryInseminationView.SetControlFocus(UIControlsFocusable.BULLNUMBER);
            }
            else
            {
                Presenter.DataEntryInseminationView.SetControlFocus(UIControlsFocusable.CHARGENUMBER);
            }
        }

        /// <summary>
        /// Resumes the chain from a dialog callback. It restores NextValidator from the saved copy
        /// and takes that validator's PreviousValidator as this one's predecessor, then repeats the
        /// tail of the matching DoValidation branch. Only the default branch starts the next
        /// validator itself, and focus is not changed here.
        /// </summary>
        private void CallNextValidator()
        {
            NextValidator = _currentNextValidator;
            PreviousValidator = _currentNextValidator.PreviousValidator;
            switch (PreviousValidator.GetType().Name)
            {
                // Animal path: refresh the view with the bull and the settled paid-by, and stop
                // the chain if the answer left _bullStocksValidation false.
                case "AnimalValidator":
                    RefreshViewsAfterAnimalSelection();
                    if (!_bullStocksValidation)
                    {
                        NextValidator = null;
                    }
                    break;
                // The no-answer callbacks in ProveBullStocksForPaidBy set
                // FlagResultOfPaidByValidation to false before calling here. On this branch that
                // installs a new PortionValidator and ChargeValidator pair.
                case "PaidByValidator":
                    Presenter.FlagPrepareChargeSelection = _selectCharge;
                    if (!Presenter.FlagResultOfPaidByValidation)
                    {
                        PortionValidator portionValidator = new PortionValidator(_codesetsRep);
                        ChargeValidator chargeValidator = new ChargeValidator(_bullStocksRep, _codesetsRep, _validatorHelper);

                        portionValidator.Presenter = Presenter;
                        portionValidator.NextValidator = chargeValidator;
                        portionValidator.ValidationMode = ValidationMode;

                        chargeValidator.Presenter = Presenter;
                        chargeValidator.PreviousValidator = portionValidator;
                        chargeValidator.NextValidator = null;
                        chargeValidator.ValidationMode = ValidationMode;

                        NextValidator = portionValidator;
                    }
                    break;
                // Any other predecessor: the next validator is started here, but only when stock
                // validation passed.
                default:
                    if (!_bullStocksValidation)
                    {
                        NextValidator = null;
                    }
                    if (NextValidator != null)
                    {
                        NextValidator.Validate();
                    }
                    break;
            }
            // The callbacks set _bullStocksValidation before calling this method, so the result is
            // published again with the answered value.
            Presenter.FlagResultOfBullStockValidation = _bullStocksValidation;
            Presenter.FlagShowMessageBullWithBullStocks = _meldungBestandBulle;
        }

        /// <summary>
        /// Does nothing unless the selected container belongs to the regular technician and the
        /// paid-by is member-prepaid. For a non-veterinarian with prepaid stocks it flags charge
        /// selection; where stocks are missing in Full mode it asks whether to inseminate anyway.
        /// </summary>
        private void ProveBullStocksForPaidBy()
        {
            if (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber == Presenter.CurrentRegularTechnician.PersonalNumber)
            {
                // Inside this check, the update test below skips everything when an insemination
                // is being edited and its bull number, container and paid-by id all still match
                // the original. For example, saving such a record unchanged asks nothing.
                if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                {
                    // bei Bearbeitung einer Besamung eines Vorausbezahlungsbestandsbullen bleibt der Bestandsbullen erhalten
                    if (Presenter.ViewMode != ViewMode.UPDATE || Presenter.OriginInsemination == null || Presenter.OriginInsemination.BullNumber != Presenter.CurrentBull.Number || Presenter.OriginInsemination.Container != Presenter.CurrentContainer.PersonalNumber ||
                        (Presenter.OriginInsemination.PaidBy.Id != Presenter.CurrentPaidBy.Id))
                    {
                        // PM Programmteil
                        if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
                        {
                            // Wenn Vorausbezahlungsbestandsbullen für den Bullen vorhazen waren
                            if (_bullStocksRep.AmountOfBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentUserRole) > 0)
                            {
                                // The caller copies this into
                                // Presenter.FlagPrepareChargeSelection, which makes
                                // ChargeValidator show the charge selection.
                                _selectCharge = true;
                            }
                            else
                            {
                                if (ValidationMode == ValidationMode.Full)
                                {
                                    // Asked only once: the yes answer sets
                                    // FlagBullStocksQuestionAnswered, and this method never resets
                                    // it.
                                    if (!Presenter.FlagBullStocksQuestionAnswered)
                                    {
                                        NextValidator = null;
                                        Presenter.ValidationHasFailed = true;
                                        // While the dialog is open the chain is cut and the
                                        // validation is marked failed. Yes clears the failure,
                                        // resumes the chain and calls Presenter.OnSave(false,
                                        // false). No marks the paid-by validation as not passed,
                                        // so CallNextValidator builds the portion and charge
                                        // chain.
                                        Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                                R.GetString(Resource.String.NoBullInseminateAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                                delegate
                                                {
                                                    Presenter.FlagBullStocksQuestionAnswered = true;
                                                    Presenter.ValidationHasFailed = false;
                                                    CallNextValidator();
                                                    Presenter.OnSave(false, false);
                                                },
                                                delegate
                                                {
                                                    Presenter.FlagResultOfPaidByValidation = false;
                                                    CallNextValidator();
                                                });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Wenn das PaidBy Feld vom User geändert wird
                            if (Presenter.FlagPrepaidFieldChanged)
                            {
                                // When the paid-by field was changed, stocks are counted for the
                                // current charge, and a positive count leaves everything
                                // unchanged.
                                if (_bullStocksRep.AmountOfBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentCharge) > 0)
                                {

                                }
                                else
                                {
                                    if (ValidationMode == ValidationMode.Full)
                                    {
                                        if (!Presenter.FlagBullStocksQuestionAnswered)
                                        {
                                            NextValidator = null;
                                            Presenter.ValidationHasFailed = true;
                                            // Same question and the same callbacks as in the
                                            // non-veterinarian branch above.
                                            Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                                    R.GetString(Resource.String.NoBullInseminateAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                                    delegate
                                                    {
                                                        Presenter.FlagBullStocksQuestionAnswered = true;
                                                        Presenter.ValidationHasFailed = false;
                                                        CallNextValidator();
                                                        Presenter.OnSave(false, false);
                                                    },
                                                    delegate
                                                    {
                                                        Presenter.FlagResultOfPaidByValidation = false;
                                                        CallNextValidator();
                                                    });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the paid-by field is unchanged, any stock of the bull on
                                // this farm, whatever its charge, is enough to skip the question.
                                if (_bullStocksRep.AmountOfAnyBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull) > 0)
                                {
                                }
                                else
                                {
                                    if (ValidationMode == ValidationMode.Full)
                                    {
                                        if (!Presenter.FlagBullStocksQuestionAnswered)
                                        {
                                            NextValidator = null;
                                            Presenter.ValidationHasFailed = true;
                                            Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                                    R.GetString(Resource.String.NoBullInseminateAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                                    delegate
                                                    {
                                                        Presenter.FlagBullStocksQuestionAnswered = true;
                                                        Presenter.ValidationHasFailed = false;
                                                        CallNextValidator();
                                                        Presenter.OnSave(false, false);
                                                    },
                                                    delegate
                                                    {
                                                        Presenter.FlagResultOfPaidByValidation = false;
                                                        CallNextValidator();
                                                    });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The order matters because ChangePaidByValue reads the CurrentBullStocksType that
        /// ResetPaidBy cleared or the stock checks set. Example, Partial mode on a non-EBB farm:
        /// ResetPaidBy sets paid-by to KZ_VORAUSBEZAHLT_NEIN and the type to None. If prepaid
        /// stocks are then found, the type becomes Prepaid and paid-by stays NEIN. If no stocks are
        /// found, the type stays None and paid-by switches to KZ_VORAUSBEZAHLT_MITGLIED.
        /// </summary>
        private void NormalValidationForSelectedBull()
        {
            ValidateSelectedBull();
            ChangePaidByValue();
        }

        /// <summary>
        /// Resets paid-by first so the stock checks start from a cleared stock type, then picks the
        /// technician or veterinarian check by user role.
        /// </summary>
        private void ValidateSelectedBull()
        {
            ResetPaidBy();
            if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
            {
                // Prüfung für den Programmteil des ProgrammAssistenten
                if (Presenter.CurrentBull != null)
                {
                    ProveBullStocksInTechnicianMode();
                }

            }
            else
            {
                // Prüfung für den Programmteil des ProgrammArztes
                if (Presenter.CurrentBull != null)
                {
                    ProveBullStocksInVeterinaryMode();
                }
            }
        }

        // Wenn man einen Bestandsbullen auswählt und danach einen freien, wird der schon gesetzte PaidBy nicht zurückgesetzt.
        private void ResetPaidBy()
        {
            // Applies only to non-EBB farms in Partial mode. Paid-by becomes KZ_VORAUSBEZAHLT_NEIN
            // and the stock type None; each change is written to the view as its integer code and
            // followed by a container-settings check.
            if (!_validatorHelper.IsPaidByForFarm_EBB(this))
            {
                if (ValidationMode == ValidationMode.Partial)
                {
                    Presenter.CurrentPaidBy = _codesetsRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN.ToString());
                    Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                    Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                    Presenter.CurrentBullStocksType = BullStocksType.None;

                    // Wenn der Bulle ein Prüfbulle mit ausgefülltem Feld PaidBy ist, soll nach dem zurücksetzen das Feld PaidBy auf Mitglied gesetzt werden
                    if (Presenter.ViewMode == ViewMode.UPDATE && _validatorHelper.ProveTestBullSetting(Presenter.CurrentBull.IsTestBull, EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT))
                    {
                        // Relies on CurrentBull being set, since the condition above reads its
                        // IsTestBull.
                        Presenter.CurrentPaidBy = _codesetsRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED.ToString());
                        Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                        Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                    }
                }
            }
        }

        /// <summary>
        /// Decides _bullStocksValidation for non-veterinarian roles, checking in order: farm
        /// prepaid stocks, paid test bull, free stocks, then a fallback that may ask the user. When
        /// IsPaidByForFarm_EBB holds, no counting is done and the chain continues.
        /// </summary>
        private void ProveBullStocksInTechnicianMode()
        {
            if (!_validatorHelper.IsPaidByForFarm_EBB(this))
            {
                // Prüfung für Bestandsbullen abhängig von den Einstellungen
                if (_bullStocksRep.AmountOfBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentUserRole) > 0)
                {
                    // Prepaid stocks of this farm for the bull and role give the type Prepaid, and
                    // the chain continues.
                    Presenter.CurrentBullStocksType = BullStocksType.Prepaid;
                    _bullStocksValidation = true;
                }
                else
                {
                    // Prüfbulle
                    if (Presenter.CurrentBullType == EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT)
                    {
                        // Betriebseinstellung Vorausbezahlung ist Mitglied aber PaidBy nicht verändert worden
                        if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentFarm.PaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED) && _setDefaultBullValues)
                        {
                            // Example: a paid test bull reached through animal selection on a farm
                            // whose paid-by is member stops the chain here. Reached any other way,
                            // or with another farm setting, it continues.
                            _bullStocksValidation = false;
                        }
                        else
                        {
                            _bullStocksValidation = true;
                        }
                    }
                    else
                    {
                        // Free stocks of the bull for the role let the chain continue in every
                        // view mode, but the type Free is set only when creating a record.
                        if (_bullStocksRep.AmountOfFreeBullStocks(Presenter.CurrentBull, Presenter.CurrentUserRole) > 0)
                        {
                            if (Presenter.ViewMode == ViewMode.CREATE)
                            {
                                Presenter.CurrentBullStocksType = BullStocksType.Free;
                            }
                            _bullStocksValidation = true;
                        }
                        else
                        {
                            // ohne Nachfrage, wenn keine Bestandsbullen gefunden worden sind
                            if (_setDefaultBullValues)
                            {
                                // Animal-selection path: no question is asked and the chain simply
                                // stops.
                                _bullStocksValidation = false;
                            }
                            else
                            {
                                // Partial mode asks once. If the question was already answered,
                                // nothing here sets the flag, so it keeps the false set at the
                                // start of DoValidation. Full mode continues without asking.
                                if (ValidationMode == ValidationMode.Partial)
                                {
                                    // wenn die Frage für nicht vorhandene Lieferbullen noch nicht gefragt worden ist, wird die Bullenvalidierung kurz angehalten
                                    if (!Presenter.FlagBullStocksQuestionAnswered)
                                    {
                                        // The chain is cut and marked failed while the user is
                                        // asked. Yes sets the flag true. No clears the answered
                                        // flag, so the question comes again on the next run. Both
                                        // answers resume through CallNextValidator.
                                        NextValidator = null;
                                        Presenter.ValidationHasFailed = true;
                                        Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                                                R.GetString(Resource.String.QuestionInseminateAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                                                delegate
                                                {
                                                    Presenter.FlagBullStocksQuestionAnswered = true;
                                                    Presenter.ValidationHasFailed = false;
                                                    _bullStocksValidation = true;
                                                    CallNextValidator();
                                                },
                                                delegate
                                                {
                                                    Presenter.FlagBullStocksQuestionAnswered = false;
                                                    _bullStocksValidation = false;
                                                    CallNextValidator();
                                                });
                                    }
                                }
                                else
                                {
                                    _bullStocksValidation = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // An EBB farm paid-by skips all stock counting and always continues.
                _bullStocksValidation = true;
            }
        }

        // Veterinärmode
        private void ProveBullStocksInVeterinaryMode()
        {
            // Looks further only when the bull has stocks at all. Stocks of this farm mark
            // Prepaid; otherwise free stocks for the session role mark Free. Either one continues
            // the chain, and the type is set only in Partial mode.
            if (_bullStocksRep.AmountOfAnyBullStocks(Presenter.CurrentBull) > 0)
            {
                // TA ist Vorausbezahlungsbestandsbullenbesitzer für den Bullen
                if (_bullStocksRep.AmountOfAnyBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull) > 0)
                {
                    if (ValidationMode == ValidationMode.Partial)
                    {
                        Presenter.CurrentBullStocksType = BullStocksType.Prepaid;
                    }
                    _bullStocksValidation = true;
                    return;
                }
                // TA ist Lieferbullenbesitzer für den Bullen
                if (_bullStocksRep.AmountOfFreeBullStocks(Presenter.CurrentBull, _settingsHelper.GetRoleForCurrentUserSession()) > 0)
                {
                    if (ValidationMode == ValidationMode.Partial)
                    {
                        Presenter.CurrentBullStocksType = BullStocksType.Free;
                    }
                    _bullStocksValidation = true;
                    return;
                }
            }

            // Reached when the bull has no stocks, or has stocks that are neither this farm's nor
            // free. Full mode asks once; once the question is answered, _bullStocksValidation
            // keeps the false set in DoValidation.
            if (ValidationMode == ValidationMode.Full)
            {
                if (!Presenter.FlagBullStocksQuestionAnswered)
                {
                    NextValidator = null;
                    Presenter.ValidationHasFailed = true;
                    // Yes continues the chain and calls Presenter.OnSave(false, true), whereas the
                    // paid-by questions pass false twice. No sets the flag to false and resumes
                    // through CallNextValidator.
                    Presenter.ViewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning),
                            R.GetString(Resource.String.NoBullStocksForBullSaveAnyway), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo),
                            delegate
                            {
                                Presenter.FlagBullStocksQuestionAnswered = true;
                                Presenter.ValidationHasFailed = false;
                                _bullStocksValidation = true;
                                CallNextValidator();
                                Presenter.OnSave(false, true);
                            },
                            delegate
                            {
                                _bullStocksValidation = false;
                                CallNextValidator();
                            });
                }
            }
            else
            {
                // Outside Full mode a missing stock only shows a message, which is suppressed on
                // the animal-selection path, and never stops the chain.
                if (_meldungBestandBulle)
                {
                    Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageNoBullStocksFound));
                }
                _bullStocksValidation = true;
            }
        }

        /// <summary>
        /// Needs both CurrentBull and CurrentPaidBy to be set, since both are read without a check.
        /// </summary>
        private void RefreshViewsAfterAnimalSelection()
        {
            Presenter.DataEntryInseminationView.BullNumber = Presenter.CurrentBull.Number;
            Presenter.DataEntryInseminationView.BullName = Presenter.CurrentBull.Name;
            Presenter.DataEntryInseminationView.Price = Presenter.CurrentBull.Price;
            Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
            Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
        }

        /// <summary>
        /// Switches paid-by to KZ_VORAUSBEZAHLT_MITGLIED when no stock type was found or the bull
        /// is a paid test bull, but only for non-EBB farms in Partial mode. In every other case the
        /// paid-by left by ResetPaidBy or the caller stays.
        /// </summary>
        private void ChangePaidByValue()
        {
            if (Presenter.CurrentBullStocksType == BullStocksType.None || Presenter.CurrentBullType == EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT)
            {
                if (!_validatorHelper.IsPaidByForFarm_EBB(this) && ValidationMode == ValidationMode.Partial)
                {
                    Presenter.CurrentPaidBy = _codesetsRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED.ToString());
                    Presenter.DataEntryInseminationView.PaidBy = _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value);
                    Presenter.ProveContainerSettingsForSelectedPaidBy(Presenter.CurrentPaidBy);
                }
            }
        }
    }
}
