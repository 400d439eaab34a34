/*
 * Inventory callback contract holding one parameterless save action.
 */
namespace ZalnoRen.MVP.Inventory
{
    public interface IInventoryPresenter
    {
        void OnSave();
    }
}
