namespace ZalnoRen.MVP.MvpInterfaces
{
    /// <summary>
    /// Marks a view that the view helper shows as a fragment (see IViewHelper.SwitchView).
    /// </summary>
    public interface IFragmentView
    {
    }
}
