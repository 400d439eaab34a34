/*
 * Relays Android signal-strength callbacks as a C# event, passing the GSM strength value only when
 * the reading is GSM and a handler is subscribed.
 */
using Android.Telephony;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    public class GsmSignalStrengthListener : PhoneStateListener
    {
        public delegate void SignalStrengthChangedDelegate(int strength);

        public event SignalStrengthChangedDelegate SignalStrengthChanged;

        public override void OnSignalStrengthsChanged(SignalStrength newSignalStrength)
        {
            if (newSignalStrength.IsGsm && SignalStrengthChanged != null)
            {
                SignalStrengthChanged(newSignalStrength.GsmSignalStrength);
            }
        }
    }
}
