using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.ServiceFeesOverview
{
    /// <summary>
    /// Callbacks of the service fees overview; the view only shows the table of service fees.
    /// </summary>
    public interface IServiceFeesOverviewPresenter : IPresenter
    {
    }
}
