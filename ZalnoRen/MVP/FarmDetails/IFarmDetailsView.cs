/*
 * Farm details contract made only of read-write strings, so values such as UsesEvaluatedBulls,
 * IsMemberOfMlp, PaidBy and FarmStatus reach the view as display text rather than bool or enum
 * values.
 */
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.FarmsOverview;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.FarmDetails
{
    public interface IFarmDetailsView : IView<IFarmDetailsPresenter>, IFragmentView
    {
        string Number { get; set; }

        string Name { get; set; }

        string City { get; set; }

        string Street { get; set; }

        string District { get; set; }

        string Zip { get; set; }

        string MethodOfPayment { get; set; }

        string RegularTechnicianNumber { get; set; }

        string UsesEvaluatedBulls { get; set; }

        string IsMemberOfMlp { get; set; }

        string PaidBy { get; set; }

        string FixedLinePhonenumber { get; set; }

        string MobilePhonenumber { get; set; }

        string FarmStatus { get; set; }
    }
}
