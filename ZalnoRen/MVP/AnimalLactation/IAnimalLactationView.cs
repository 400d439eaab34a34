/*
 * Lactation screen: write-only strings describe the animal, and a table of inseminations is shown
 * with headers and a sorting mode.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System.Collections.Generic;

namespace ZalnoRen.MVP.AnimalLactation
{
    public interface IAnimalLactationView : IView<IAnimalLactationPresenter>, IFragmentView
    {
        /// <summary>
        /// These have setters only, so the presenter can push text but never read it back.
        /// </summary>
        string Animal { set; }
        string AnimalBarnNumber { set; }
        string AnimalBirthdate { set; }
        string AnimalFather { set; }

        void ShowTableOfInseminations(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
    }
}
