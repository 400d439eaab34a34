/*
 * Export protocol table contract: the presenter passes rows, headers and the current sort mode to
 * display.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.ExportProtocolOverview
{
    public interface IExportProtocolOverviewView : IView<IExportProtocolOverviewPresenter>, IFragmentView
    {
        void ShowTableOfExportProtocols(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
    }
}
