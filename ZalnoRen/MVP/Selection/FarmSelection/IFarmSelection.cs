/*
 * Pairs a farm selection presenter with its view. The view shows farm rows with headers and a sort
 * mode and can restore a row position. The presenter receives a position through OnSaveSelection,
 * plus selection, details, sorting and filter text events.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.FarmSelection
{   
    public interface IFarmSelection
    {
        //Presenter functionality
        void OnSaveSelection(int position);
        void OnFarmSelected(int farmId);
        void CancelSelection();
        void OnShowDetails(int farmId);
        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void SaveFilterText(string filterText);
    }
    
    public interface IFarmSelectionView : IView<IFarmSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfFarms(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
        void RestoreSelection(int position);
    }
}
