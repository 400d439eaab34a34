/*
 * Process details contract: farm fields, a nullable Date, a sortable table read back through
 * TableContentRows, and edit and farm selection switches.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;

namespace ZalnoRen.MVP.ProcessDetails
{
    public interface IProcessDetailsView : IView<IProcessDetailsPresenter>, IFragmentView
    {
        string FarmName { get; set; }

        string FarmNumber { get; set; }

        string FarmRegion { get; set; }

        DateTime? Date { get; set; }

        List<TableContentRow> TableContentRows { get; }

        /// <summary>
        /// This and the following count properties are set-only strings, so the view shows
        /// preformatted text and the presenter cannot read the numbers back.
        /// </summary>
        string CountInseminations { set; }

        string CountRU { set; }

        string CountRUAmount { set; }

        string CountTUPositive { set; }

        string CountTUNegative { set; }

        string CountTUUnsafe { set; }

        string CountTUAmount { set; }

        void EnableViewElements(int mode, bool enabled);

        void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);

        void RestoreSelection(int position);

        void EnableEditMode(bool enableEditButton);

        void EnableFarmSelection(bool disable);
    }
}
