/*
 * Declares a user login presenter and view. The view exposes number, name, region and information
 * text as read/write strings, and PrepareView is told by a flag whether it serves a registration.
 */
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Validation.Complex;

namespace ZalnoRen.MVP.UserLogin {
public interface IUserLoginPresenter {
    //Presenter functionality
    void OnUserNumberChanged ();
    void OnSearchUser ();
    void OnCancel ();
    void OnSubmit ();
}

public interface IUserLoginView : IView<IUserLoginPresenter>,IFragmentView {
    //View functionality
    string Information { get; set; }
    string UserNumber { get; set; }
    string UserName { get; set; }
    string UserRegion { get; set; }
    void PrepareView (bool isRegistration);
}
}
