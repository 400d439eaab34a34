/*
 * Generic view base: TCallbacks is the presenter interface the view calls, handed over through
 * onAttach, and MyViewCreated is a parameterless event.
 */
using System;

namespace ZalnoRen.MVP.MvpInterfaces
{
    public  interface IView<TCallbacks> {
        void onAttach(TCallbacks presenter);

        event Action MyViewCreated;
    }
}
