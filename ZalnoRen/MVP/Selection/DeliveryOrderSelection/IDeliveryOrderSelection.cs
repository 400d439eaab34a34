/*
 * Declares a small selection contract: the presenter only handles choosing a delivery order by id
 * or cancelling, and the view only displays the delivery order table with headers and a sort mode.
 */
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.DeliveryOrderSelection
{
    public interface IDeliveryOrderSelection
    {
        //Presenter functionality
        void OnDeliveryOrderSelected(int deliveryOrderId);
        void CancelSelection();
    }
    
    public interface IDeliveryOrderSelectionView : IView<IDeliveryOrderSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfDeliveryOrders(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType); 
    }
}
