/*
 * Defines the stock movements screen contract. The view holds farm, delivery order, bull and
 * portion details as string properties the presenter can read and write. The presenter reacts to
 * searches, selections, portion edits, region changes, resets and saving a destruction. Movement
 * types and destruction reasons are offered as lists of int to string-array pairs and chosen back
 * by codeset id.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.StockMovements
{   
    public interface IStockMovementsPresenter
    {        
        void OnDeliveryOrderDateSelected(DateTime date);  
        void OnMovementTypeSelected(int codesetId);
        void OnPortionChanged();
        void OnReasonOfDestructionSelected(int codesetId);
        void OnResetView(int mode);
        void OnSaveDestruction();
        void OnSearchBull();
        void OnSearchCharge();   
        void OnSearchDeliveryOrder();
        void OnSearchFarm();
        void SearchBullByNumber();
        void SearchFarmByNumberAndRegion();
        void OnRegionOfFarmChanged();
    }
    
    public interface IStockMovementsView : IView<IStockMovementsPresenter>, IFragmentView
    {
        string FarmName { get; set; }
        string FarmNumber { get; set; }
        string FarmRegion { get; set;}
        string DeliveryOrderNumber { get; set; }
        string DeliveryOrderDate { get; set;}
        string BullName { get; set; }
        string BullNumber { get; set; }
        string BullBreed { get; set; }
        /// <summary>
        /// BullPrice is a write-only decimal, unlike the other bull fields, which are readable
        /// strings.
        /// </summary>
        decimal BullPrice { set; }
        string Portion { get; set; }
                
        void ShowMovementTypes(List<KeyValuePair<int, string[]>> movementTypes, MovementType movementType);
        void ShowReasonsOfDestruction(List<KeyValuePair<int, string[]>> listReasons, int position);
        void PrepareViewForMovementType(MovementType movementType);
        void ResetDatePickerToDate(DateTime date);
        /// <summary>
        /// Takes the same kind of int mode as the presenter's OnResetView, together with an enabled
        /// flag.
        /// </summary>
        void EnableViewElements(int mode, bool enabled);
        void ShowMovementsTable(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType);
    }
}
