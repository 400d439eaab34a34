/*
 * Defines a charge selection presenter and view that both expose SwitchMode with a
 * ChargeSelectionMode, so a mode change can be passed either way. Selecting a charge passes its id
 * plus a flag about returning to the previous view.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.ChargeSelection
{
    public interface IChargeSelection
    {
        //Presenter functionality
        void OnChargeSelected(int chargeId, bool backToPreviousView);
        void CancelSelection();
        void SwitchMode(ChargeSelectionMode mode);
    }
    
    public interface IChargeSelectionView : IView<IChargeSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfCharges(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders);
        void SwitchMode(ChargeSelectionMode mode);
    }
}
