/*
 * Tracks whether the device is offline, on Wi-Fi or on another connected network, using a receiver
 * registered for connectivity broadcasts on the application context. Start must run before
 * NetworkStatusChanged can fire, Stop detaches it again, and each does nothing when monitoring is
 * already in that state. Reading State queries the system each time, so it is current even while
 * monitoring is stopped.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using ZalnoRen.Domain.Enums;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    /// <summary>
    /// Überwacht die Netzwerkverbindung des Geräts und meldet Änderungen ihres Zustands.
    /// </summary>
    public class NetworkStatusMonitor
    {
        #region Private fields

        private NetworkStatusBroadcastReceiver _broadcastReceiver;
        /// <summary>
        /// Last refreshed state, written both by the State getter and by the broadcast handling.
        /// </summary>
        private NetworkState _state;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Der aktuelle Zustand der Netzwerkverbindung.
        /// </summary>
        public NetworkState State
        {
            get
            {
                UpdateNetworkStatus();
                return _state;
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Tritt ein, wenn sich der Zustand der Netzwerkverbindung geändert hat.
        /// </summary>
        public event EventHandler NetworkStatusChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// Startet die Überwachung.
        /// </summary>
        public void Start()
        {
            if (_broadcastReceiver != null)
            {
                return;
            }
            _broadcastReceiver = new NetworkStatusBroadcastReceiver();
            _broadcastReceiver.ConnectionStatusChanged += OnConnectionStatusChanged;
            // Registering on Application.Context rather than on an activity lets monitoring
            // outlive any single screen; Stop unregisters from the same context.
            Application.Context.RegisterReceiver(_broadcastReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        /// <summary>
        /// Beendet die Überwachung.
        /// </summary>
        public void Stop()
        {
            if (_broadcastReceiver == null)
            {
                return;
            }
            Application.Context.UnregisterReceiver(_broadcastReceiver);
            _broadcastReceiver.ConnectionStatusChanged -= OnConnectionStatusChanged;
            _broadcastReceiver = null;
        }

        private void OnConnectionStatusChanged(object sender, EventArgs e)
        {
            // The comparison is against the last refresh by either path, so if State was read
            // after the network changed, this broadcast finds no difference and raises no event.
            var previousState = _state;
            UpdateNetworkStatus();
            if (previousState != _state)
            {
                NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateNetworkStatus()
        {
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var activeNetwork = connectivityManager.ActiveNetworkInfo;
            if (activeNetwork == null || !activeNetwork.IsConnected)
            {
                _state = NetworkState.Disconnected;
            }
            else
            {
                // Any connected type other than Wifi, such as mobile or ethernet, counts as
                // ConnectedData.
                _state = activeNetwork.Type == ConnectivityType.Wifi ? NetworkState.ConnectedWifi : NetworkState.ConnectedData;
            }
        }

        #endregion Methods
    }
}
