/*
 * Checks the device's active network and reports through one of two callbacks: the failure
 * callback when nothing usable is connected, otherwise a flag set naming whichever of mobile and
 * Wi-Fi report the Connected state.
 */
using System;

using Android.App;
using Android.Net;

namespace Peltator.Api.Internet
{
    public sealed class ConnectionHelper
    {
        /// <summary>
        /// Flags lets Mobile and Wifi combine, so a value of 3 means both are connected at once.
        /// </summary>
        [Flags]
        internal enum ConnectionType
        {
            Unknown = 0,
            Wifi = 1,
            Mobile = 2
        }

        internal static void DetectNetwork(Action<ConnectionType> isConnected, Action failed)
        {
            ConnectionHelper.ConnectionType conType = ConnectionType.Unknown;
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);

            NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;

            // A missing or not-yet-connected active network ends here, before either type is
            // checked.
            if (null == activeConnection || !activeConnection.IsConnected)
            {
                failed();
                return;
            }

            if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile) != null
                    && connectivityManager.GetNetworkInfo(ConnectivityType.Mobile).GetState() == NetworkInfo.State.Connected)
            {
                conType |= ConnectionType.Mobile;
            }
            if (connectivityManager.GetNetworkInfo(ConnectivityType.Wifi) != null
                    && connectivityManager.GetNetworkInfo(ConnectivityType.Wifi).GetState() == NetworkInfo.State.Connected)
            {
                conType |= ConnectionType.Wifi;
            }

            // An active connection of another kind, such as Ethernet, leaves the value at Unknown
            // and still ends in failed.
            if (ConnectionType.Unknown != conType)
            {
                isConnected(conType);
                return;
            }

            failed();
        }
    }
}
