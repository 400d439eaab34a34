/*
 * Declares a user selection presenter and view. The presenter handles saving a row position,
 * selecting a user by id, cancelling and sort changes. Unlike the animal and farm views, this view
 * only renders the table and has no RestoreSelection.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.UserSelection
{   
    public interface IUserSelection
    {
        //Presenter functionality
        void OnSaveSelection(int position);
        void OnUserSelected(int id);
        void CancelSelection();
        void OnTableSortingModeChanged(TableSortingMode sortingType);
    }
    
    public interface IUserSelectionView : IView<IUserSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfUsers(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
    }
}
