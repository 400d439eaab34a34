/*
 * Overview screen: farm number and region can be read and written, while farm name and animal
 * details are write-only; it also enables elements by mode and shows an insemination table.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.AnimalsOverview
{
    public interface IAnimalsOverviewView : IView<IAnimalsOverviewPresenter>, IFragmentView
    {
        /// <summary>
        /// These two are the only properties with getters, so they are the only values a presenter
        /// can read back from this view.
        /// </summary>
        string FarmNumber { get; set; }
        string FarmRegion { get; set; }
        string FarmName { set; }

        string AnimalBarnNumber { set; }
        string AnimalBirthdate { set; }
        string AnimalFather { set; }
        string AnimalName { set; }

        void EnableViewElements(int mode, bool enabled);
        void ShowTableOfInseminations(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders,
            TableSortingMode sortingType);
    }
}
