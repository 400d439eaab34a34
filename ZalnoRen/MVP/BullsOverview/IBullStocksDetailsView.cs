/*
 * Bull stocks details table contract, attached to an IBullStocksDetailsPresenter; unlike the
 * overview views it receives only rows and headers, with no sort mode and no selection restore.
 */
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.BullsOverview;
using ZalnoRen.Domain;
using System.Collections.Generic;
using ZalnoRen.MVP.BullStocksDetails;

namespace ZalnoRen.MVP.BullsOverview
{
    public interface IBullStocksDetailsView : IView<IBullStocksDetailsPresenter>, IFragmentView
    {
        void ShowTableOfBullStocks(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders);
    }
}
