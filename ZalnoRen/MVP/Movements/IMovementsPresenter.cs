/*
 * Filter form callbacks for movements: booking type by codeset id, delivery order bounds as
 * strings, nullable date bounds, bull, farm, supplier and recipient searches, and applying or
 * resetting the filter with an int mode.
 */
using System;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.Movements
{
    public interface IMovementsPresenter
    {
        void OnBookingTypeSelected(int codesetId);

        void OnDeliveryOrderMinSelected(string number);

        void OnDeliveryOrderMaxSelected(string number);

        void OnDateMinSelected(DateTime? date);

        void OnDateMaxSelected(DateTime? date);

        void OnSearchBull();

        void SearchBullByNumber();

        void OnSearchFarm();

        void OnRegionOfFarmChanged();

        void SearchFarmByNumberAndRegion();

        void OnSearchSupplier();

        void SearchSupplierByNumber();

        void OnSearchRecipient();

        void SearchRecipientByNumber();

        void OnSetFilter();

        void OnResetView(int mode);
    }
}
