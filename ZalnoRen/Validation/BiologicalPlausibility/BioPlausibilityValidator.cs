/*
 * Checks a new insemination or service entry against the animal's most recent stored insemination
 * or service, and decides whether the entry is biologically plausible, sometimes by asking the
 * user. ProveCurrentInsemination and ProveCurrentService keep the calling presenter, find the
 * latest earlier dataset and refresh two day thresholds.
 * StartBiologicalValidationsForInseminationAndServices then handles same-day repeats of listed
 * services before passing on to the detailed insemination or service checks. The result goes back
 * by setting ValidationOfBiologicalPlausibilityWasSuccessfull on the presenter and calling its
 * OnSave, either directly or from a dialog's yes or no callback. All state is kept in fields that
 * these steps share, so the order of calls matters.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP;
using ZalnoRen.MVP.DataEntry;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;
using System;
using System.Xml.Serialization;

namespace ZalnoRen.Validation.BiologicalPlausibility
{
    public class BioPlausibilityValidator
    {
        /// <summary>
        /// Each validator instance creates its own SQLite repository objects rather than receiving
        /// them from outside.
        /// </summary>
        RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        RepositoryInseminationsSqlite _inseminationRep = new RepositoryInseminationsSqlite();
        RepositoryServicesSqlite _servicesRep = new RepositoryServicesSqlite();

        DataEntryInseminationPresenter _inseminationPresenter;
        DataEntryServicePresenter _servicePresenter;
        IViewHelper _viewHelper;
        Insemination _lastInsemination;
        Service _lastService;
        /// <summary>
        /// Both codesets are read once in the constructor and compared by Id in several checks; the
        /// other two listed service codesets are read again on every dispatch.
        /// </summary>
        Codeset _codesetTUTragend;
        Codeset _codesetRU;

        ILog _logger = LogManager.GetLogger("BioPlausibilityValidator");

        /// <summary>
        /// _lastDatasetIsInsemination is set by GetLastDatasetAndTypeForCurrentAnimal;
        /// _currentDatasetIsInsemination is set to true by ProveCurrentInsemination and decides
        /// which presenter and which detailed checks are used.
        /// </summary>
        bool _lastDatasetIsInsemination;
        bool _currentDatasetIsInsemination;
        /// <summary>
        /// Both thresholds are in days and are overwritten by ProveCodesetForBioPlausibility
        /// whenever the KZ_TAGESEIT_BES2TU or KZ_TAGESEIT_TU2BES codeset exists, so these defaults
        /// apply only while a codeset is missing.
        /// </summary>
        int _defaultValueFor_KZ_TAGESEIT_BES2TU = 42; // default value if codeset cant be readed
        int _defaultValueFor_KZ_TAGESEIT_TU2BES = 200; // default value if codeset cant be readed

        /// <summary>
        /// Absolute day distance between the previous and the current dataset. It starts at -1 and
        /// is kept in a field so that a value computed during dispatch can be reused by the
        /// detailed insemination check.
        /// </summary>
        int _differenceBetweenLastAndCurrentDatasetInDays = -1;
        /// <summary>
        /// Set only by ProveCurrentService; used to decide whether the current entry is a listed
        /// service.
        /// </summary>
        Service _currentService;

        /// <summary>
        /// Every dialog goes through the given IViewHelper. The two codesets fetched here must
        /// exist, because their Id is read later without a null check.
        /// </summary>
        public BioPlausibilityValidator(IViewHelper viewHelper)
        {
            _viewHelper = viewHelper;
            _codesetTUTragend = _codesetRep.GetCodesetWithName("KZ_DL_TUTRAGEND");
            _codesetRU = _codesetRep.GetCodesetWithName("KZ_DL_RU");
        }

        /// <summary>
        /// Entry point for an insemination. It marks the current dataset as an insemination and
        /// keeps the presenter for the callbacks, and it runs the checks only when the animal has a
        /// previous dataset; otherwise PrepareDatasetForValidation has already saved the entry.
        /// </summary>
        public void ProveCurrentInsemination(DataEntryInseminationPresenter presenter)
        {
            _currentDatasetIsInsemination = true;
            _inseminationPresenter = presenter;
            if (PrepareDatasetForValidation(presenter.CurrentAnimal))
            {
                StartBiologicalValidationsForInseminationAndServices();
            }
        }

        /// <summary>
        /// Routes the entry. A current insemination or listed service is compared with the last
        /// dataset when that was also a listed service; any other entry is saved as plausible at
        /// once.
        /// </summary>
        void StartBiologicalValidationsForInseminationAndServices()
        {
            Codeset codesetTUNichtTragend = _codesetRep.GetCodesetWithName("KZ_DL_TUNICHTTRAGEND");
            Codeset codesetTUUnsicher = _codesetRep.GetCodesetWithName("KZ_DL_TUUNSICHER");

            // A service counts as listed when its OrderNumberService Id is one of KZ_DL_TUTRAGEND,
            // KZ_DL_TUNICHTTRAGEND, KZ_DL_TUUNSICHER or KZ_DL_RU.
            bool currentDatasetIsListedService = _currentService != null && (_currentService.OrderNumberService.Id == _codesetTUTragend.Id || _currentService.OrderNumberService.Id == codesetTUNichtTragend.Id || _currentService.OrderNumberService.Id == codesetTUUnsicher.Id || _currentService.OrderNumberService.Id == _codesetRU.Id);
            bool lastDatasetIsListedService = _lastService != null && (_lastService.OrderNumberService.Id == _codesetTUTragend.Id || _lastService.OrderNumberService.Id == codesetTUNichtTragend.Id || _lastService.OrderNumberService.Id == codesetTUUnsicher.Id || _lastService.OrderNumberService.Id == _codesetRU.Id);

            // !!!!! BesamungsWarnung (false, true) !!!!!!
            if (_currentDatasetIsInsemination || currentDatasetIsListedService)
            {

                // The same-day check runs only when the latest stored dataset is a listed service;
                // otherwise the detailed checks run directly.
                if (lastDatasetIsListedService)
                {
                    // !!!!! FolgeWarnung (false, true) ZustandStatusverdoppelung !!!!!
                    if (_currentDatasetIsInsemination && _inseminationPresenter != null)
                    {
                        // The distance ignores direction. For example, a last service on the 3rd
                        // and an insemination on the 10th gives 7, which the KZ_DL_TUTRAGEND check
                        // in StartDetailedValidationsforCurrentInsemination then tests.
                        _differenceBetweenLastAndCurrentDatasetInDays = Math.Abs((_lastService.Date - _inseminationPresenter.CurrentDate).Days);

                        if (_differenceBetweenLastAndCurrentDatasetInDays == 0)
                        {
                            // On a same-day repeat the user is asked: yes continues to the
                            // detailed checks, and no saves the entry marked as implausible.
                            // Saving happens inside the callbacks, so nothing after this call
                            // saves.
                            _viewHelper.ShowDialogYesNo(
                                R.GetString(Resource.String.HeaderWarning),
                                string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationYesNoQuestion6), ((Codeset)_lastService.OrderNumberService).Description),
                                R.GetString(Resource.String.ButtonTextYes),
                                R.GetString(Resource.String.ButtonTextNo),
                                () =>
                                {
                                    StartDetailedValidationsforCurrentInsemination();
                                },
                                () =>
                                {
                                    // Falsches Tier RKZ? ja, nein
                                    _inseminationPresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                    _inseminationPresenter.OnSave(true, false);
                                }
                                );
                        }
                        else
                        {
                            StartDetailedValidationsforCurrentInsemination();
                        }
                    }

                    // !!!!! FolgeWarnung (false, true) ZustandStatusverdoppelung !!!!!
                    if (currentDatasetIsListedService && _servicePresenter != null)
                    {
                        // The same comparison for a listed service. The detailed checks called
                        // below reach the service rules when _currentDatasetIsInsemination is
                        // false.
                        _differenceBetweenLastAndCurrentDatasetInDays = Math.Abs((_lastService.Date - _servicePresenter.CurrentDate).Days);

                        if (_differenceBetweenLastAndCurrentDatasetInDays == 0)
                        {
                            _viewHelper.ShowDialogYesNo(
                                R.GetString(Resource.String.HeaderWarning),
                                string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationYesNoQuestion6), ((Codeset)_lastService.OrderNumberService).Description),
                                R.GetString(Resource.String.ButtonTextYes),
                                R.GetString(Resource.String.ButtonTextNo),
                                () =>
                                {
                                    StartDetailedValidationsforCurrentInsemination();
                                },
                                () =>
                                {
                                    // Falsches Tier RKZ? ja, nein
                                    _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                    _servicePresenter.OnSave(true);
                                }
                                );
                            return;
                        }
                        else
                        {
                            StartDetailedValidationsforCurrentInsemination();
                            return;
                        }

                    }
                }
                else
                {
                    // No listed previous service, so the detailed checks run with the day
                    // difference currently held in the field.
                    StartDetailedValidationsforCurrentInsemination();
                    return;
                }
            }
            else
            {
                // Neither an insemination nor a listed service: no plausibility rule applies, so
                // the service is saved as successful.
                _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                _servicePresenter.OnSave(true);
                return;
            }
        }

        /// <summary>
        /// For an insemination, warns when the last service was KZ_DL_TUTRAGEND and lies between 1
        /// and the TU2BES threshold days away. For example, with a threshold of 200, a gap of 30
        /// asks the user, while a gap of 250 saves the entry as successful. Entries that are not
        /// inseminations go on to the service checks.
        /// </summary>
        private void StartDetailedValidationsforCurrentInsemination()
        {
            // !!!!! BesamungsWarnung (false, true) !!!!!!
            if (_currentDatasetIsInsemination)
            {

                // !!!!! FolgeWarnung (false, true) QualitätsWarnung !!!!!
                if (_lastService != null && _lastService.OrderNumberService.Id == _codesetTUTragend.Id && _differenceBetweenLastAndCurrentDatasetInDays > 0 && _differenceBetweenLastAndCurrentDatasetInDays <= _defaultValueFor_KZ_TAGESEIT_TU2BES)
                {
                    // This dialog is posted through RunOnUiThread; the yes and no callbacks both
                    // save and differ only in the success flag.
                    _viewHelper.RunOnUiThread(() =>
                    {
                        _viewHelper.ShowDialogYesNo(
                            R.GetString(Resource.String.HeaderWarning),
                            string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentServiceYesNoQuestion1), _inseminationPresenter.CurrentAnimal.EarNumber, _lastService.Date.ToString("dd.MM.yyyy")),
                            R.GetString(Resource.String.ButtonTextYes),
                            R.GetString(Resource.String.ButtonTextNo),
                            () =>
                            {
                                _inseminationPresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                                _inseminationPresenter.OnSave(true, false);
                            },
                            () =>
                            {
                                _inseminationPresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                _inseminationPresenter.OnSave(true, false);
                            }
                        );
                    });

                    return;
                }
                else
                {
                    // No rule triggered, so the entry is marked successful and saved with false as
                    // the second OnSave argument, as on the other insemination paths here.
                    _inseminationPresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                    _inseminationPresenter.OnSave(true, false);
                    return;
                }
            }
            else
            {
                StartDetailedlValidationsForService();
            }
        }

        /// <summary>
        /// Entry point for a service: keeps the presenter and the service for the later checks,
        /// then follows the same preparation and dispatch as an insemination.
        /// </summary>
        public void ProveCurrentService(DataEntryServicePresenter presenter, Service currentService)
        {
            _servicePresenter = presenter;
            _currentService = currentService;
            if (PrepareDatasetForValidation(presenter.CurrentAnimal))
            {
                StartBiologicalValidationsForInseminationAndServices();
            }
        }

        /// <summary>
        /// Service checks against the previous dataset. After an insemination: on the same day with
        /// service type KZ_DL_RU the user is asked; on the same day otherwise a warning is shown
        /// and the entry is saved as implausible; a gap from 1 up to the BES2TU threshold asks; a
        /// longer gap saves as successful. After a service: a previous KZ_DL_TUTRAGEND asks, and
        /// anything else saves as successful.
        /// </summary>
        private void StartDetailedlValidationsForService()
        {
            if (_lastDatasetIsInsemination)
            {
                // Recomputed here from the last insemination, replacing any value from dispatch.
                // For example, an insemination 20 days earlier with a threshold of 42 reaches the
                // yes/no branch below.
                _differenceBetweenLastAndCurrentDatasetInDays = Math.Abs((_lastInsemination.Date - _servicePresenter.CurrentDate).Days);
                // !!!!! BesamungsWarnung (false, true) ZustandBesamungsverdacht !!!!!
                if (_servicePresenter.CurrentServiceType.Id == _codesetRU.Id && _differenceBetweenLastAndCurrentDatasetInDays == 0)
                {
                    // Question falsche RKZ?
                    _viewHelper.ShowDialogYesNo(
                        R.GetString(Resource.String.HeaderWarning),
                        string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationYesNoQuestion2), _servicePresenter.CurrentAnimal.EarNumber),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        () =>
                        {
                            _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                            _servicePresenter.OnSave(true);
                        },
                        () =>
                        {
                            // Falsches Tier RKZ? ja, nein
                            _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                            _servicePresenter.OnSave(true);
                        }
                    );

                    return;
                }
                // !!!!! BesamungsWarnung (false, true) Besamungsverdacht2 !!!!!
                else if (_differenceBetweenLastAndCurrentDatasetInDays == 0)
                {
                    // Only a message with no choice: the entry is saved with the success flag
                    // false right after the dialog is shown.
                    _viewHelper.ShowDialogMessage(
                        R.GetString(Resource.String.HeaderWarning),
                        string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationWarning3), _servicePresenter.CurrentAnimal.EarNumber));

                    _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                    _servicePresenter.OnSave(true);
                    return;
                }
                // !!!!! FolgeWarnung (false, true) FolgeInseminationsAbstand !!!!!
                else if (_differenceBetweenLastAndCurrentDatasetInDays > 0 && _differenceBetweenLastAndCurrentDatasetInDays <= _defaultValueFor_KZ_TAGESEIT_BES2TU)
                {
                    // The question shows the day count, and both answers save with the flag set to
                    // match the answer.
                    _viewHelper.ShowDialogYesNo(
                        R.GetString(Resource.String.HeaderWarning),
                        string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationYesNoQuestion4), _servicePresenter.CurrentAnimal.EarNumber, _differenceBetweenLastAndCurrentDatasetInDays),
                        R.GetString(Resource.String.ButtonTextYes),
                        R.GetString(Resource.String.ButtonTextNo),
                        () =>
                        {
                            _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                            _servicePresenter.OnSave(true);
                        },
                        () =>
                        {
                            _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                            _servicePresenter.OnSave(true);
                        }
                    );
                }
                else
                {
                    _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                    _servicePresenter.OnSave(true);
                    return;
                }

            }
            else
            {
                // Reached when the last dataset is a service; the question includes the current
                // entry's date formatted as dd.MM.yyyy.
                if (_lastService.OrderNumberService.Id == _codesetTUTragend.Id)
                {
                    _viewHelper.ShowDialogYesNo(
                            R.GetString(Resource.String.HeaderWarning),
                            string.Format(R.GetString(Resource.String.BiologicalPlausibilityCurrentInseminationYesNoQuestion5), _servicePresenter.CurrentAnimal.EarNumber, _servicePresenter.CurrentDate.Date.ToString("dd.MM.yyyy")),
                            R.GetString(Resource.String.ButtonTextYes),
                            R.GetString(Resource.String.ButtonTextNo),
                            () =>
                            {
                                _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                                _servicePresenter.OnSave(true);
                            },
                            () =>
                            {
                            _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = false;
                                _servicePresenter.OnSave(true);
                            }
                        );
                    return;
                }
                else
                {
                    _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                    _servicePresenter.OnSave(true);
                }

            }
        }

        /// <summary>
        /// Checks whether the last dataset is an insemination or a service
        /// </summary>
        /// <param name="animal"></param>
        private bool PrepareDatasetForValidation(Animal animal)
        {
            // Returns true only when the animal is not null and has a previous insemination or
            // service, after the thresholds have been refreshed. With no previous dataset the
            // entry is saved here as successful (an insemination with OnSave(true, true)), and
            // false is returned so no further checks run. A null animal is only logged, and
            // nothing is saved.
            bool ret = false;
            if (animal != null)
            {
                if (GetLastDatasetAndTypeForCurrentAnimal(animal))
                {
                    ret = ProveCodesetForBioPlausibility();
                }
                else
                {
                    if (_currentDatasetIsInsemination)
                    {
                        _inseminationPresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                        _inseminationPresenter.OnSave(true, true);
                        return false;
                    }
                    else
                    {
                        _servicePresenter.ValidationOfBiologicalPlausibilityWasSuccessfull = true;
                        _servicePresenter.OnSave(true);
                        return false;
                    }
                }
            }
            else
            {
                _logger.ErrorFormat("BioPlausibilityValidator:PrepareDatasetForValidation: Tier ist null!");
            }
            return ret;
        }

        /// <summary>
        /// Read specific codesets for biological plausibilities
        /// </summary>
        bool ProveCodesetForBioPlausibility()
        {
            // Each threshold is replaced only when its codeset exists. int.TryParse sets number to
            // 0 when SpecialValue does not parse, so such a codeset gives a threshold of 0.
            Codeset codesetTageseit_BES2TU = _codesetRep.GetCodesetWithName("KZ_TAGESEIT_BES2TU");
            if (codesetTageseit_BES2TU != null)
            {
                int number = -1;
                int.TryParse(codesetTageseit_BES2TU.SpecialValue.ToString(), out number);
                _defaultValueFor_KZ_TAGESEIT_BES2TU = number;
            }

            Codeset codesetTageseit_TU2BES = _codesetRep.GetCodesetWithName("KZ_TAGESEIT_TU2BES");
            if (codesetTageseit_TU2BES != null)
            {
                int number = -1;
                int.TryParse(codesetTageseit_TU2BES.SpecialValue.ToString(), out number);
                _defaultValueFor_KZ_TAGESEIT_TU2BES = number;
            }
            // Always returns true, so preparation succeeds whenever a previous dataset was found.
            return true;
        }

        /// <summary>
        /// Picks the newer of the animal's last valid insemination and last service and records it
        /// with its type; returns false only when the animal is null or neither dataset exists.
        /// </summary>
        bool GetLastDatasetAndTypeForCurrentAnimal(Animal animal)
        {
            if (animal == null)
            {
                _logger.ErrorFormat("BioPlausibilityValidator:GetLastDatasetAndTypeForCurrentAnimal: Tier ist null!");
                return false;
            }

            Insemination lastInsemination = _inseminationRep.GetLastValidInseminationForAnimal(animal);
            Service lastService = _servicesRep.GetLastServiceForAnimal(animal);
            if (lastInsemination != null && lastService != null)
            {
                // The Dataset strings are parsed as numbers to break ties on the same date; a
                // value that does not parse counts as 0.
                long currentServiceTimestamp = 0;
                long.TryParse(lastService.Dataset, out currentServiceTimestamp);
                long saveInseminationTimestamp = 0;
                long.TryParse(lastInsemination.Dataset, out saveInseminationTimestamp);

                Console.WriteLine("insem Date:" + lastService.Timestamp + ",  last service date:" + lastInsemination.Timestamp);
                // The service wins if its date is later, or, on the same date, if its Dataset
                // number is larger. For example, two entries on the same day with 1700 against
                // 1650 pick the service; equal dates with equal numbers pick the insemination.
                if (lastService.Date > lastInsemination.Date || (lastService.Date == lastInsemination.Date && currentServiceTimestamp > saveInseminationTimestamp))
                {
                    _lastDatasetIsInsemination = false;
                    _lastService = lastService;
                }
                else
                {
                    _lastDatasetIsInsemination = true;
                    _lastInsemination = lastInsemination;
                }
            }
            else if (lastInsemination != null || lastService != null)
            {
                // Only one of the two exists, so that one is taken along with its type.
                if (lastService != null && lastInsemination == null)
                {
                    _lastDatasetIsInsemination = false;
                    _lastService = lastService;
                }
                else
                {
                    _lastDatasetIsInsemination = true;
                    _lastInsemination = lastInsemination;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
