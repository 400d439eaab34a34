/*
 * Turns every broadcast this receiver gets into a ConnectionStatusChanged event with empty
 * arguments; the intent's contents are not inspected.
 */
using Android.Content;
using EventHandler = System.EventHandler;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, System.EventArgs.Empty);
            }
        }
    }
}
