/*
 * Process list contract: farm fields, nullable date bounds, and a table with sort mode read back
 * through TableContentRows. Next to RestoreSelection it offers RemovePreviousSelection, and
 * ShowResetFilterOption takes a bool as in the data entry overview.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;

namespace ZalnoRen.MVP.ProcessOverview
{
    public interface IProcessOverviewView : IView<IProcessOverviewPresenter>, IFragmentView
    {
        string FarmName { get; set; }

        string FarmNumber { get; set; }

        string FarmRegion { get; set; }

        List<TableContentRow> TableContentRows { get; }
        DateTime? DateMin { get; set; }
        DateTime? DateMax { get; set; }

        void EnableViewElements(int mode, bool enabled);

        void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);

        void RestoreSelection(int position);

        void RemovePreviousSelection();

        void ShowResetFilterOption(bool show);
    }
}
