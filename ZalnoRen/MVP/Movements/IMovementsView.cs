/*
 * Movement filter form contract: delivery order bounds stay strings, date bounds are nullable, and
 * bull, farm, supplier and recipient each have name and number fields. ShowBookingTypes takes int
 * and string-array pairs with a position, like the other codeset lists.
 */
using ZalnoRen.MVP.MvpInterfaces;
using System;
using System.Collections.Generic;

namespace ZalnoRen.MVP.Movements
{
    public interface IMovementsView : IView<IMovementsPresenter>, IFragmentView
    {
        string DeliveryOrderMin { get; set; }

        string DeliveryOrderMax { get; set; }

        DateTime? DateMin { get; set; }

        DateTime? DateMax { get; set; }

        string BullName { get; set; }

        string BullNumber { get; set; }

        string FarmName { get; set; }

        string FarmNumber { get; set; }

        string FarmRegion { get; set; }

        string SupplierName { get; set; }

        string SupplierNumber { get; set; }

        string RecipientName { get; set; }

        string RecipientNumber { get; set; }

        void ShowBookingTypes(List<KeyValuePair<int, string[]>> bookingTypes, int position);
    }
}
