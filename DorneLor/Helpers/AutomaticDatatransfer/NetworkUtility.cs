/*
 * Checks connectivity synchronously and reports through one of two callbacks. isConnected receives
 * Wifi, Mobile or both as flags; failed receives a message when neither is connected.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;

namespace DorneLor.Helpers.AutomaticDatatransfer
{
    public static class NetworkUtility
    {
        // Detect the network type on device
        [Flags]
        internal enum ConnectionType
        {
            Unknown = 0,
            Wifi = 1,
            Mobile = 2
        }

        internal static void DetectNetwork(Action<ConnectionType> isConnected, Action<string> failed)
        {
            var result = ConnectionType.Unknown;
            ConnectivityManager connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var activeNetwork = connectivityManager.ActiveNetworkInfo;
            // Flags are set only while the active network is connected. If it is connected but
            // neither the mobile nor the Wi-Fi network reports Connected, the result stays Unknown
            // and failed is called.
            if ((activeNetwork != null) && (activeNetwork.IsConnected))
            {
                if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile) != null)
                {
                    if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile).GetState() == NetworkInfo.State.Connected)
                    {
                        // When both types are connected the result is Wifi | Mobile, value 3.
                        result |= ConnectionType.Mobile;
                    }
                }

                if (connectivityManager.GetNetworkInfo(ConnectivityType.Wifi) != null)
                {
                    if (connectivityManager.GetNetworkInfo(ConnectivityType.Wifi).GetState() == NetworkInfo.State.Connected)
                    {
                        result |= ConnectionType.Wifi;
                    }
                }
            }

            if (result != ConnectionType.Unknown)
            {
                isConnected.Invoke(result);
            }
            else
            {
                failed.Invoke("Internetverbindung ist nicht vorhanden!");
            }
        }

    }
}
