using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Presenter;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Interfaces;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Utility.SQLite;
using ZalnoRen.MVP.Navigation;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.ServiceFeesOverview
{   
    public interface IServiceFeesOverviewView : IView<IServiceFeesOverviewPresenter>, IFragmentView
    {
        //View functionality
        void ShowTableOfServiceFees(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders); 
    }
}
