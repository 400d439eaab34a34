/*
 * Bull storages table contract: the presenter pushes rows, headers and sort mode, restores a saved
 * row position, and reads back the filter text and the current rows.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.BullStoragesOverview
{
    public interface IBullStorageOverviewView : IView<IBullStoragesOverviewPresenter>, IFragmentView
    {
        void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);

        void RestoreSelection(int position);

        string FilterText();

        List<TableContentRow> TableContentRows { get; }
    }
}
