/*
 * Animal details form as seen by its presenter: readable and writable text for each field, a
 * country code list with a position, and a switch that enables elements by mode.
 */
using System.Collections.Generic;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.AnimalDetails
{
    public interface IAnimalDetailsView : IView<IAnimalDetailsPresenter>, IFragmentView
    {
        string CountryCode { get; set; }
        string EarNumberSeven { get; set; }
        string EarNumberFive { get; set; }
        string Name { get; set; }
        string BarnNumber { get; set; }
        string Birthdate { get; set; }
        string FatherBIC { get; set; }
        string FatherNumber { get; set; }
        string FatherName { get; set; }

        /// <summary>
        /// Each entry pairs an int key with an array of strings; position is an index into this
        /// list.
        /// </summary>
        void ShowCountryCodes(List<System.Collections.Generic.KeyValuePair<int, string[]>> listCountryCodes,
            int position);

        /// <summary>
        /// mode is a plain int, not an enum type.
        /// </summary>
        void EnableViewElements(int mode, bool enabled);
    }
}
