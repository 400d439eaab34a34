/*
 * Bull details screen made of string properties: name, number, father and mother's father, breed,
 * test bull, price, free and prepaid stock, and insemination amount and date.
 */
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.BullDetails
{
    public interface IBullDetailsView : IView<IBullDetailsPresenter>, IFragmentView
    {
        string Name { get; set; }
        string Number { get; set; }
        string Father { get; set; }
        string MotherFather { get; set; }
        string Breed { get; set; }
        string TestBull { get; set; }
        string Price { get; set; }

        /// <summary>
        /// Stocks are strings, so any number formatting must happen before they are set.
        /// </summary>
        string StockFree { get; set; }
        string StockPrepaid { get; set; }

        string InseminationAmount { get; set; }
        string InseminationDate { get; set; }
    }
}
