/*
 * Insemination entry form contract: read-write fields for date, animal, farm, bull, charge,
 * payment and representative, with dialog-backed choices such as EmbryoTransfer, AnimalType,
 * Portion and PaidBy held as ints and search numbers as strings. Through it the presenter enables
 * control groups, hides the container, moves focus and loads saved DataEntryArguments.
 */
using System;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.MVP.DataEntry.DataEntryInsemination
{
    public interface IDataEntryInseminationView : IView<IDataEntryInseminationPresenter>, IFragmentView
    {
        /// <summary>
        /// Set-only, so the presenter writes the date but cannot read it back from the view.
        /// </summary>
        DateTime Date { set; }

        string AnimalName { get; set; }

        string AnimalNumber1 { get; set; }

        string AnimalNumber2 { get; set; }

        string DatasetNumber { get; set; }

        string FarmNumber { get; set; }

        string FarmName { get; set; }

        string FarmRegion { get; set; }

        int EmbryoTransfer { get; set; }

        int AnimalType { get; set; }

        int Lactation { get; set; }

        string ChargeNumber { get; set; }

        string BullName { get; set; }

        string BullNumber { get; set; }

        int Portion { get; set; }

        int PaidBy { get; set; } 

        /// <summary>
        /// Set-only decimal, the same type as the presenter's CurrentFinalFee.
        /// </summary>
        decimal Price { set; }

        string PaymentMethod { get; set; }

        int RepresentationType { get; set; }

        string RepresentativeName { get; set; }

        string RepresentativeNumber { get; set; }

        string ContainerNumber { get; set; }

        void EnableContainer(bool enable);

        void EnableRepresentative(bool enable);

        void EnableRepresentativeType(bool enable);

        void EnableSelectCharge(bool enable);

        /// <summary>
        /// Takes the user role together with mode and enable, unlike the service view's
        /// two-argument EnableViewElements.
        /// </summary>
        void EnableViewElements(int mode, bool enable, UserRole userRole);

        void HideContainer(bool hidden);

        /// <summary>
        /// Takes the same DataEntryArguments type that IViewHelper.DataEntryFields holds.
        /// </summary>
        void LoadDataFromOldBundle(Domain.DataEntryArguments _dataEntryArguments);

        void SetControlFocus(UIControlsFocusable control);

        void SetLactationClickable(bool clickable);

        void ShowDatasetNumber(bool enable);

        void DeactivateProcessForEBB(bool deactivate, bool processActive);
    }
}
