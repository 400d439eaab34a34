/*
 * Decides, as one step in a chain of validators, which container number the insemination entry
 * form shows and whether the user may edit that field. DoValidation picks a path from the class
 * name of PreviousValidator. After BullValidator or PaidByValidator it adjusts the field and then
 * runs the three numbered suggestion cases through CallContainerVorschlag. With no predecessor,
 * SetContainer checks the whole entry and can stop the chain. Every path reads and writes shared
 * Presenter state (CurrentContainer, CurrentPaidBy, CurrentBullStocksType, representatives) and
 * writes results straight into DataEntryInseminationView. In Partial mode the charge number is
 * cleared at the end of every run.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using System;
using System.Text;
using static ZalnoRen.Validation.Complex.ValidatorHelper;

namespace ZalnoRen.Validation.Complex
{
    public class ContainerValidator : ValidatorBase
    {
        ValidatorHelper _validatorHelper;
        /// <summary>
        /// Only the bull-stock count in suggestion case 1 uses this repository.
        /// </summary>
        Database.RepositoryInterfaces.IRepositoryBullStocks _bullStocksRepository;

        public ContainerValidator(ValidatorHelper validatorHelper)
        {
            _validatorHelper = validatorHelper;
            // The repository is built here as a SQLite instance; only the helper comes from the
            // caller.
            _bullStocksRepository = new RepositoryBullStocksSqlite();
        }

        protected override void DoValidation()
        {
            
            if (PreviousValidator != null)
            {
                // Dispatch compares class names as strings, so renaming BullValidator or
                // PaidByValidator makes the switch fall into default, where nothing is changed.
                switch (PreviousValidator.GetType().Name)
                {
                    case "BullValidator":
                        SetContainerForBullValidator();
                        break;

                    case "PaidByValidator":
                        SetContainerForPaidByValidator();
                        break;

                    default:
                        break;
                }
            }
            else
            {
                SetContainer();
            }
            // This runs after whichever branch ran, including after SetContainer has marked the
            // validation as failed.
            if (ValidationMode == ValidationMode.Partial)
            {
                ResetChargenumber();
            }
        }

        void ResetChargenumber()
        {
            Presenter.CurrentCharge = "";
            // The view may be null, so only CurrentCharge is always cleared.
            if(Presenter.DataEntryInseminationView != null)
                Presenter.DataEntryInseminationView.ChargeNumber = "";
        }

        /// <summary>
        /// For users other than PROGRAMMART_TIERARZT, paid-by KZ_VORAUSBEZAHLT_EBB or
        /// KZ_VORAUSBEZAHLT_BB clears and locks the container. Any other paid-by unlocks it, unless
        /// the bull is KZ_PRUEFBULLE_BEZAHLT, in which case the lock is left as it was. The
        /// suggestions run for every role afterwards, but CallContainerVorschlag skips
        /// PROGRAMMART_EBB itself.
        /// </summary>
        void SetContainerForPaidByValidator()
        {
            if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT)
            {
                if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB)
                    || _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_BB))
                {
                    Presenter.DataEntryInseminationView.ContainerNumber = "";
                    Presenter.DataEntryInseminationView.EnableContainer(false);
                }
                else if (Presenter.CurrentBullType != EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT)
                {
                    Presenter.DataEntryInseminationView.EnableContainer(true);
                } 
            }
            CallContainerVorschlag();
        }

        /// <summary>
        /// Case 1: the user is CurrentRegularTechnician but not the farm's RegularTechnician. It
        /// acts only when no container is set or the container is the user's own. It then proposes
        /// the farm's technician, or clears the container.
        /// </summary>
        void ContainerNummerVorschlagFall1()
        {
            if (Presenter.CurrentUser.PersonalNumber == Presenter.CurrentRegularTechnician.PersonalNumber
                && Presenter.CurrentUser.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber)
            {
                if (Presenter.CurrentContainer == null || (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber == Presenter.CurrentUser.PersonalNumber))
                {
                    // The count is queried before the stock type is tested, so the repository is
                    // called whenever the outer conditions hold.
                    int bullStocksCount = _bullStocksRepository.AmountOfBullStocks(Presenter.CurrentFarm, Presenter.CurrentBull, Presenter.CurrentUserRole);
                    // Both conditions must hold. A stock type of KZ_BULLENBESTAND_ICH with a count
                    // of 0 clears the container.
                    if (Presenter.CurrentBullStocksType == BullStocksType.KZ_BULLENBESTAND_ICH && bullStocksCount > 0)
                    {
                        Presenter.CurrentContainer = Presenter.CurrentFarm.RegularTechnician;
                        Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentFarm.RegularTechnician.PersonalNumber;
                    }
                    else
                    {
                        Presenter.CurrentContainer = null;
                        Presenter.DataEntryInseminationView.ContainerNumber = "";
                    }
                }
            }
        }
        /// <summary>
        /// Case 2: the user is neither CurrentRegularTechnician nor the farm's technician, and
        /// those two are the same person. It acts only when the container is empty or belongs to
        /// someone other than the user.
        /// </summary>
        void ContainerNummerVorschlagFall2()
        {
            if (Presenter.CurrentUser.PersonalNumber != Presenter.CurrentRegularTechnician.PersonalNumber
                    && Presenter.CurrentUser.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber
                    && Presenter.CurrentRegularTechnician.PersonalNumber == Presenter.CurrentFarm.RegularTechnician.PersonalNumber)
            {
                if (Presenter.CurrentContainer == null || (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentUser.PersonalNumber))
                {
                    // KZ_BULLENBESTAND_ICH together with KZ_VORAUSBEZAHLT_MITGLIED proposes the
                    // farm's technician. Any other stock type together with KZ_VORAUSBEZAHLT_NEIN
                    // proposes CurrentRegularTechnician. Every other combination leaves the
                    // container untouched.
                    if (Presenter.CurrentBullStocksType == BullStocksType.KZ_BULLENBESTAND_ICH
                        && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                    {
                        Presenter.CurrentContainer = Presenter.CurrentFarm.RegularTechnician;
                        Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentFarm.RegularTechnician.PersonalNumber;
                    }
                    else if (Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH
                        && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN))
                    {
                        Presenter.CurrentContainer = Presenter.CurrentRegularTechnician;
                        Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentRegularTechnician.PersonalNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Case 3 makes the same proposals as case 2, for the case where CurrentRegularTechnician
        /// differs from the farm's technician. The outer conditions of the three cases exclude one
        /// another on these personal numbers, so at most one case acts per call, and none acts when
        /// the user is the farm's technician.
        /// </summary>
        void ContainerNummerVorschlagFall3()
        {
            if (Presenter.CurrentUser.PersonalNumber != Presenter.CurrentRegularTechnician.PersonalNumber
                    && Presenter.CurrentUser.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber
                    && Presenter.CurrentRegularTechnician.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber)
            {
                if (Presenter.CurrentContainer == null || (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentUser.PersonalNumber))
                {
                    if (Presenter.CurrentBullStocksType == BullStocksType.KZ_BULLENBESTAND_ICH
                        && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                    {
                        Presenter.CurrentContainer = Presenter.CurrentFarm.RegularTechnician;
                        Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentFarm.RegularTechnician.PersonalNumber;
                    }
                    else if (Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH
                        && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN))
                    {
                        Presenter.CurrentContainer = Presenter.CurrentRegularTechnician;
                        Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentRegularTechnician.PersonalNumber;
                    }
                }
            }
        }

        /// <summary>
        /// In Partial mode, the container is unlocked and filled with the representative's number
        /// when all of these hold: the user is not PROGRAMMART_TIERARZT, is not the farm's
        /// technician, paid-by is KZ_VORAUSBEZAHLT_MITGLIED, and the representative is the farm's
        /// technician.
        /// </summary>
        void SetContainerForBullValidator()
        {
            if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_TIERARZT
                && Presenter.CurrentUser.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber 
                && _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED)
                && Presenter.CurrentRepresentative != null)
            {
                if (Presenter.CurrentRepresentative?.PersonalNumber == Presenter.CurrentFarm.RegularTechnician.PersonalNumber &&
                        ValidationMode == ValidationMode.Partial)
                {
                    Presenter.DataEntryInseminationView.EnableContainer(true);
                    Presenter.DataEntryInseminationView.ContainerNumber = Presenter.CurrentRepresentative?.PersonalNumber;
                }
            }
            // With KZ_VORAUSBEZAHLT_MITGLIED this call locks the field again for every role except
            // PROGRAMMART_EBB, so the unlock above lasts only for that role. The suggestion cases
            // may also overwrite the number that was just set.
            CallContainerVorschlag();
        }

        /// <summary>
        /// PROGRAMMART_EBB is skipped entirely. For other roles the three cases run in order, then
        /// paid-by sets the lock: MITGLIED locks, NEIN unlocks, and EBB or BB clears and locks. Any
        /// other paid-by leaves the field as it is.
        /// </summary>
        private void CallContainerVorschlag()
        {
            if (Presenter.CurrentUserRole != UserRole.PROGRAMMART_EBB)
            {
                ContainerNummerVorschlagFall1();
                ContainerNummerVorschlagFall2();
                ContainerNummerVorschlagFall3();

                if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED))
                {
                    Presenter.DataEntryInseminationView.EnableContainer(false);
                }
                else if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN))
                {
                    Presenter.DataEntryInseminationView.EnableContainer(true);
                }
                else if (_validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB)
                            || _validatorHelper.ProvePaidBySetting(Presenter.CurrentPaidBy, IsPaidByFarm.KZ_VORAUSBEZAHLT_BB))
                {
                    // Clearing happens after the cases, so a container proposed by case 1 under
                    // EBB or BB paid-by is dropped here.
                    Presenter.CurrentContainer = null;
                    Presenter.DataEntryInseminationView.ContainerNumber = "";
                    Presenter.DataEntryInseminationView.EnableContainer(false);
                }
            }
        }

        /// <summary>
        /// This path is used when the validator starts the chain. If setOnNext becomes true in the
        /// first test, the detailed checks are skipped and the chain continues unchanged.
        /// </summary>
        void SetContainer()
        {
            bool setOnNext = false;
            if (Presenter.CurrentContainer == null && Presenter.CurrentUser.PersonalNumber == Presenter.CurrentFarm.RegularTechnician.PersonalNumber)
            {
                //Container was empty and User is our RegularTechnician
                setOnNext = true;
            }
            else if (Presenter.CurrentContainer == null || (Presenter.CurrentContainer != null &&
                    Presenter.CurrentContainer.PersonalNumber == Presenter.CurrentFarm.RegularTechnician.PersonalNumber &&
                    Presenter.CurrentUser.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber))
            {
                //Container was TechnicianArtificialInsemination and User not our RegularTechnician
                setOnNext = true;
            }

            if (!setOnNext)
            {
                if (Presenter.CurrentFarm.RegularTechnician.PersonalNumber == Presenter.CurrentUser.PersonalNumber)
                {
                    // The technician path returns without running the suggestions.
                    setOnNext = SetContainerForRegularTechnician();
                }
                else
                {
                    setOnNext = SetContainerForRepresentative();
                    // The suggestions run even when the check failed, so the field may be
                    // rewritten before focus moves to it.
                    CallContainerVorschlag();
                }

                if (!setOnNext)
                {
                    System.Console.WriteLine("ContainerValidation Failed");

                    // Clearing NextValidator stops the chain after this step, and the flag on
                    // Presenter records the failure.
                    NextValidator = null;
                    Presenter.DataEntryInseminationView.SetControlFocus(UIControlsFocusable.CONTAINERNUMBER);
                    Presenter.ValidationHasFailed = true;
                    return;
                }
                System.Console.WriteLine("ContainerValidation Done");
                // Focus moves on only when the detailed checks ran and passed; a skipped check
                // leaves the focus unchanged.
                Presenter.DataEntryInseminationView.SetControlFocus(UIControlsFocusable.ANIMALNUMBER2);

            }
        }

        /// <summary>
        /// Returns whether the entry may continue for a user who is the farm's technician, and may
        /// show warnings or set FlagSpermExchange along the way. The first and third blocks exclude
        /// each other on the bull type; the second block only clears the container.
        /// </summary>
        bool SetContainerForRegularTechnician()
        {
            bool setOnNext = false;

            if (Presenter.CurrentBullType != EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT && Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH)
            {
                // Paid-by 0 or 1 passes with a container belonging to someone other than the
                // farm's technician; paid-by 2 or 3 passes with no container. For example, paid-by
                // 1 with a foreign container passes, while paid-by 1 with no container, or paid-by
                // 2 with any container, returns false.
                if ((Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber
                    && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) >= 0
                    && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) <= 1) 
                        || (Presenter.CurrentContainer == null && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) > 1  
                            && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) <= 3))
                {
                    setOnNext = true;

                    // The foreign-container handling needs a portion that is set and is not
                    // KZ_PORTTEIL_TEIL1; a null portion skips it.
                    if (Presenter.CurrentContainer != null &&
                        Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber && Presenter.CurrentPortion != null
                        && !_validatorHelper.ProvePortion(Presenter.CurrentPortion, PortionType.KZ_PORTTEIL_TEIL1))
                    {
                        CheckForForeignContainer();
                    }
                }
            }

            // For a KZ_PRUEFBULLE_BEZAHLT bull from KZ_BULLENBESTAND_ICH with paid-by above 1, the
            // container is cleared. No block sets setOnNext in this case, so the method returns
            // false and the chain stops.
            if (Presenter.CurrentBullType == EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT && Presenter.CurrentBullStocksType == BullStocksType.KZ_BULLENBESTAND_ICH
                && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) > 1)
            {
                Presenter.CurrentContainer = null;
                Presenter.DataEntryInseminationView.ContainerNumber = "";
            }

            if (Presenter.CurrentBullType == EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT && Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH)
            {
                // The portion must be absent or have the value "2" or "3"; any other value leaves
                // setOnNext false without a dialog. After that, only the first missing item among
                // representation type, representative and prepaid container is reported.
                if (Presenter.CurrentPortion == null || (Presenter.CurrentPortion.Value == "2" || Presenter.CurrentPortion.Value == "3"))
                {
                    setOnNext = true;

                    if (Presenter.CurrentRepresentativeType == null)
                    {
                        setOnNext = false;
                        Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageNoRepresentation));
                    }
                    else if (Presenter.CurrentRepresentative == null)
                    {
                        setOnNext = false;
                        Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageNoRepresentative));
                    }
                    else if (Presenter.CurrentContainer == null && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) > 2)
                    {
                        setOnNext = false;
                        Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessagePortionHasToBePrepaid));
                    }
                }
            }


            return setOnNext;
        }

        /// <summary>
        /// Counterpart for users who are not the farm's technician. Unlike the technician path, a
        /// set container passes with any paid-by below 2 whoever owns it, and outside the first
        /// branch KZ_BULLENBESTAND_ICH or paid-by above 1 passes outright.
        /// </summary>
        bool SetContainerForRepresentative()
        {
            bool setOnNext = false;
            if (Presenter.CurrentBullType != EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT && Presenter.CurrentBullStocksType != BullStocksType.KZ_BULLENBESTAND_ICH)
            {
                if ((Presenter.CurrentContainer != null && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) < 2) || 
                    (Presenter.CurrentContainer == null && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) > 1 && 
                    _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) <= 3))
                {
                    setOnNext = true;

                    if (Presenter.CurrentContainer != null &&
                        Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber 
                        && (Presenter.CurrentPortion == null || (Presenter.CurrentPortion != null && !_validatorHelper.ProvePortion(Presenter.CurrentPortion, PortionType.KZ_PORTTEIL_TEIL1)))
                        && _validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) < 2)
                    {
                        CheckForForeignContainer();
                    }
                }
            }
            else if(Presenter.CurrentBullStocksType == BullStocksType.KZ_BULLENBESTAND_ICH ||
                (_validatorHelper.GetCodesetValueAsInt(Presenter.CurrentPaidBy.Value) > 1))
            {
                setOnNext = true;
            }
            else //TestBullPaid
            {
                // What remains is a KZ_PRUEFBULLE_BEZAHLT bull, a stock type other than ICH, and
                // paid-by at most 1. Only a missing representation type fails here; the
                // representative itself is not checked.
                setOnNext = true;

                if (Presenter.CurrentRepresentativeType == null)
                {
                    setOnNext = false;
                    Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageNoRepresentation));
                }
                else if (Presenter.CurrentContainer != null && Presenter.CurrentContainer.PersonalNumber != Presenter.CurrentFarm.RegularTechnician.PersonalNumber && 
                    Presenter.CurrentPortion != null
                    && !_validatorHelper.ProvePortion(Presenter.CurrentPortion, PortionType.KZ_PORTTEIL_TEIL1))
                {
                    CheckForForeignContainer();
                }
            }

            return setOnNext;
        }


        /// <summary>
        /// FlagSpermExchange is set on every call, while the warning appears only in Partial mode.
        /// The return value of the caller is not affected, so the entry still continues.
        /// </summary>
        void CheckForForeignContainer()
        {
            if (ValidationMode == ValidationMode.Partial)
            {
                Presenter.ViewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageSpermFromForeignContainer));
            }
            Presenter.FlagSpermExchange = true;
        }
    }
}
