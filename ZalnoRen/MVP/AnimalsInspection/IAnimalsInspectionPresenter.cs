/*
 * Presenter actions for animal inspection: saving a selection position, changing the sort, cancel
 * and save, a change in a table cell, and the two date bounds.
 */
using ZalnoRen.Domain;
using System;

namespace ZalnoRen.MVP.AnimalsInspection
{
    public interface IAnimalsInspectionPresenter
    {
        void OnSaveSelection(int position);
        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void OnCancel();
        void OnSave();
        /// <summary>
        /// The cell is given by its row position in the table and its header number.
        /// </summary>
        void OnAnimalTUChanged(int positionInTableOfRows, int headerNumber);
        void OnDateMinSelected(DateTime? dateTime);
        void OnDateMaxSelected(DateTime? dateTime);
    }
}
