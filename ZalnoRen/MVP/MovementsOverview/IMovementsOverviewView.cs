/*
 * Movements table contract: the presenter shows rows with headers and sort mode and restores a row
 * position, and reads no filter text or rows back.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.MovementsOverview {

    public interface IMovementsOverviewView : IView<IMovementsOverviewPresenter>, IFragmentView {

        void ShowTableOfMovements(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);

        void RestoreSelection(int position);
    }
}
