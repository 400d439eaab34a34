/*
 * Service entry form contract: farm, animal and last-entry fields, Amount and Time as ints, and
 * lists of services and reasons shown together with a position.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.DataEntry.DataEntryService
{
    public interface IDataEntryServiceView : IView<IDataEntryServicePresenter>, IFragmentView
    {
        DateTime Date { set; }

        string AnimalName { get; set; }

        string AnimalNumber1 { get; set; }

        string AnimalNumber2 { get; set; }

        string FarmNumber { get; set; }

        string FarmName { get; set; }

        string FarmRegion { get; set; }

        string DatasetNumber { get; set; }

        string LastService { get; set; }

        string LastReason { get; set; }

        /// <summary>
        /// LastDate, like Date, is set-only, so the presenter cannot read either back.
        /// </summary>
        DateTime LastDate { set; }

        int Amount { get; set; }

        int Time { get; set; }

        void EnableViewElements(int mode, bool enabled);

        /// <summary>
        /// Entries pair an int key with a string array, the same shape ShowTypes and
        /// ShowBookingTypes use.
        /// </summary>
        void ShowReasons(List<KeyValuePair<int, string[]>> listReasons, int position);

        void ShowServices(List<KeyValuePair<int, string[]>> listServices, int position);

        void ShowDatasetNumber(bool enable);

        void SwitchServicePanels(string name, bool _isProcessRunning);
    }
}
