/*
 * Inspection screen that shows a table of animals, restores a selected row, takes write-only farm
 * and count texts, and holds a readable, nullable date range.
 */
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;

namespace ZalnoRen.MVP.AnimalsInspection
{
    public interface IAnimalsInspectionView : IView<IAnimalsInspectionPresenter>, IFragmentView
    {
        void ShowTableOfAnimals(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
        void RestoreSelection(int position);

        string Farm { set; }
        string AnimalCount { set; }

        /// <summary>
        /// Nullable to match the arguments of OnDateMinSelected and OnDateMaxSelected, so either
        /// bound can be empty.
        /// </summary>
        DateTime? DateMin { get; set; }
        DateTime? DateMax { get; set; }
    }
}
