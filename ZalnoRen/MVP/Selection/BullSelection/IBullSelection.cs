/*
 * Pairs a bull selection presenter with its view. The view renders bull rows with headers and a
 * sort mode. User actions such as selecting, printing, or showing details, breed values or stocks
 * reach the presenter by bull id. The view also exposes its filter text and current rows for
 * reading.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.Selection.BullSelection
{   
    public interface IBullSelection
    {
        //Presenter functionality
        void OnSaveSelection(int position);
        void OnBullSelected(int bullId);
        void CancelSelection();
        void OnPrintCalled();
        void OnShowDetails(int bullId);
        void OnShowBreedValues(int bullId);
        void OnTableSortingModeChanged(TableSortingMode sortingType);
        void OnShowBullStocks(int bullId, bool prepaid);
        void SaveFilterText(string filterText);
        void OnShowAllBulls(bool noFilterForBulls);
    }
    public interface IBullSelectionView : IView<IBullSelection>, IFragmentView
    {
        //View functionality
        void ShowTableOfBulls(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
        void RestoreSelection(int position);
        string FilterText();
        List<TableContentRow> TableContentRows { get; }
        /// <summary>
        /// Both this and NoFilterForBulls are write-only through this interface, so a presenter can
        /// set them but cannot read them back.
        /// </summary>
        bool ShowAdditionalFilter { set; }
        bool NoFilterForBulls { set;}
    }
}
