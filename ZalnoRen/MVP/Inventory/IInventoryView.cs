/*
 * Inventory view contract whose only own member is a set-only Date the presenter writes.
 */
using ZalnoRen.MVP.MvpInterfaces;
using System;

namespace ZalnoRen.MVP.Inventory
{
    public interface IInventoryView : IView<IInventoryPresenter>, IFragmentView
    {
        DateTime Date { set; }
    }
}
