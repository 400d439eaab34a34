namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// View elements of the stock movements view (IStockMovementsView.EnableViewElements).
    /// </summary>
    public enum ViewElement
    {
        /// <summary>
        /// The values have gaps (2, then 10 to 13). Only these numbers map to a named member.
        /// </summary>
        ButtonSearchBull = 2,
        ButtonSearchCharge = 10,
        ButtonSaveMovementData = 11,
        ButtonPrintDeliveryOrder = 12,
        ButtonSearchFarm = 13
    }
}
