/*
 * Overview contract for inseminations and services: search fields as strings, a nullable date
 * range, a type list, and a table the presenter fills and reads back through TableContentRows.
 */
using System;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.DataEntryOverview
{
    public interface IDataEntryOverviewView : IView<IDataEntryOverviewPresenter>, IFragmentView
    {
        string FarmName { get; set; }

        string FarmNumber { get; set; }

        string FarmRegion { get; set; }

        string AnimalName { get; set; }

        string AnimalNumber1 { get; set; }

        string AnimalNumber2 { get; set; }

        string BullName { get; set; }

        string BullNumber { get; set; }

        List<TableContentRow> TableContentRows { get; }
        DateTime? DateMin { get; set; }
        DateTime? DateMax { get; set; }

        /// <summary>
        /// Entries pair an int key with a string array, and position is passed with the list.
        /// </summary>
        void ShowTypes(List<KeyValuePair<int, string[]>> types, int position);

        void EnableViewElements(int mode, bool enabled);

        /// <summary>
        /// dontSortByDefault is the one parameter this ShowTable has beyond the three-argument
        /// ShowTable of the other table views.
        /// </summary>
        void ShowTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType, bool dontSortByDefault);

        void RestoreSelection(int position);

        void ShowResetFilterOption(bool show);

        void RefuseInseminationsAndServicesChanges(bool refuseChanges);
    }
}
