using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Presenter;
using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Interfaces;
using ZalnoRen.Utility.SQLite;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.Navigation;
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
