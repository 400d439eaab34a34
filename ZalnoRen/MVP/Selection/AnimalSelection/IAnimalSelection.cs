/*
 * Declares the two sides of an animal selection screen: the view displays a table and an animal
 * count, and forwards selection, create, edit, delete, sorting and filter actions to the
 * presenter, keyed by animal id.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.AnimalSelection
{   
    public interface IAnimalSelection
    {
        //Presenter functionality
        void OnSaveSelection(int position);
        void OnAnimalSelected(int animalId);
        void CancelSelection();
        void OnCreateNewAnimal();
        void OnEditAnimal(int animalId);
        void OnDeleteAnimal(int animalId);
        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void SaveFilterText(string filterText);
    }
    
    public interface IAnimalSelectionView : IView<IAnimalSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfAnimals(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType); 
        string AnimalCount { set; }
        /// <summary>
        /// Takes a row position, the same kind of int value that the presenter's OnSaveSelection
        /// receives.
        /// </summary>
        void RestoreSelection(int position);
    }
}
