/*
 * Farms table contract; unlike the storage views, FilterText is a read-write property rather than
 * a method, and no TableContentRows are exposed.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.FarmsOverview
{
    public interface IFarmsOverviewView : IView<IFarmsOverviewPresenter>, IFragmentView
    {
        void ShowTableOfFarms(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);

        void RestoreSelection(int position);

        string FilterText { get; set; }
    }
}
