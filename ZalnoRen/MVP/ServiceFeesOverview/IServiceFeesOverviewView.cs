/*
 * Declares only the view side of the service fees overview, typed to
 * IServiceFeesOverviewPresenter. It receives table rows and headers with no sort mode.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.ServiceFeesOverview
{   
    public interface IServiceFeesOverviewView : IView<IServiceFeesOverviewPresenter>, IFragmentView
    {
        //View functionality
        void ShowTableOfServiceFees(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders); 
    }
}
