// Stand-in for Mono.Android's Android.Content (Context, Intent, BroadcastReceiver, PM), Android.Net, Android.Net.Wifi,
// Android.Telephony and Android.Media: broadcasts really reach their receivers (on the UI thread), the network is
// this machine's, the device id comes from ANDROID_DEVICE_ID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Access to the app's environment: resources, system services, broadcasts, activities.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        #region Constants

        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        #endregion

        #region Fields

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();

        #endregion

        #region Properties

        public virtual Resources Resources
        {
            get { return Resources.Instance; }
        }

        public virtual Context ApplicationContext
        {
            get { return Application.Context ?? this; }
        }

        public virtual string PackageName
        {
            // A fixed name in this stub, unlike Android, which returns the package named in the
            // app's manifest.
            get { return "Peltator.Norsavan.Pellevik"; }
        }

        public virtual PackageManager PackageManager
        {
            get { return new PackageManager(); }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return new ContentResolver(); }
        }

        public virtual Looper MainLooper
        {
            get { return Looper.MainLooper; }
        }

        #endregion

        #region Methods

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        /// <summary>The system service of this name (one per process, the inflater one per context).</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
            {
                return new Android.Views.LayoutInflater(this);
            }
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case AlarmService: service = new AlarmManager(); break;
                        case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
                        case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                        case TelephonyService: service = new Android.Telephony.TelephonyManager(); break;
                        case WifiService: service = new Android.Net.Wifi.WifiManager(); break;
                        default: return null;
                    }
                    _services[name] = service;
                }
                return service;
            }
        }

        /// <summary>App folders on the external storage: Android/data/PACKAGE/files[/type] below it.</summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new[] { new Java.IO.File(path) };
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
            {
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            // the connectivity broadcast is sticky: a new receiver gets the current state at once
            if (filter.HasAction(Android.Net.ConnectivityManager.ConnectivityAction))
            {
                var sticky = new Intent(Android.Net.ConnectivityManager.ConnectivityAction);
                Deliver(receiver, sticky);
                return sticky;
            }
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                if (_receivers.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Delivers the intent to its receiver class (explicit) or to every registered receiver whose filter matches.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                Deliver((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType), intent);
                return;
            }
            List<BroadcastReceiver> targets;
            lock (_receivers)
            {
                // Only the action is matched here, unlike Android, whose intent filters also test
                // categories, data schemes and MIME types, so an intent's Data and Type never keep
                // it from a receiver.
                targets = _receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            }
            foreach (var receiver in targets)
            {
                Deliver(receiver, intent);
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Activity.Start(this, intent);
        }

        private void Deliver(BroadcastReceiver receiver, Intent intent)
        {
            var context = ApplicationContext;
            new Handler(Looper.MainLooper).Post(() => receiver.OnReceive(context, intent));
        }

        #endregion
    }

    /// <summary>A context that hands on to another.</summary>
    public class ContextWrapper : Context
    {
    }

    /// <summary>Content provider access.</summary>
    public class ContentResolver : Java.Lang.Object
    {
    }

    /// <summary>Flags of an intent that starts an activity.</summary>
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
        ClearTop = 0x4000000
    }

    /// <summary>A message to an activity or receiver.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMediaMounted = "android.intent.action.MEDIA_MOUNTED";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The context argument is ignored in this stub; only the class is kept, so an explicit
        /// intent has no Action and SendBroadcast creates a fresh receiver of that class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The class an explicit intent goes to.</summary>
        public Type ComponentType { get; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            return "Intent { " + (Action ?? ComponentType?.FullName) + (Data != null ? " " + Data : "") + " }";
        }
    }

    /// <summary>The actions a receiver listens to.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }
    }

    /// <summary>Receives broadcasts; its OnReceive runs on the UI thread.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a receiver in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    /// <summary>A dialog as its buttons' listeners see it.</summary>
    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    /// <summary>Which button or item of a dialog was clicked.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    /// <summary>Result of a permission request.</summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    /// <summary>Package information of the app (its assembly's version).</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var assembly = Application.Context?.GetType().Assembly ?? System.Reflection.Assembly.GetEntryAssembly();
            var version = assembly?.GetName().Version ?? new Version(1, 0);
            // The flags are ignored, and the version comes from the assembly rather than from a
            // manifest: version 2.3.4 gives VersionName "2.3.4" and VersionCode 2*10000 + 3*100 +
            // 4 = 20304.
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(3), VersionCode = version.Major * 10000 + version.Minor * 100 + version.Build };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
        public int VersionCode;
    }
}

namespace Android.Net
{
    /// <summary>A URI (file:// or content://).</summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public string Path
        {
            get { return new System.Uri(_uri).AbsolutePath; }
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        public static Uri Parse(string uri)
        {
            return new Uri(uri);
        }

        public override string ToString()
        {
            return _uri;
        }
    }

    /// <summary>Kinds of network.</summary>
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9
    }

    /// <summary>
    /// The network state of this machine (System.Net.NetworkInformation). Sends ConnectivityAction when it changes.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal ConnectivityManager()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) => Application.Context?.SendBroadcast(new Android.Content.Intent(ConnectivityAction));
        }

        /// <summary>The first interface that is up (not loopback), as the tablet's Wifi (it has no mobile data, no Ethernet).</summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                var nic = Up().FirstOrDefault();
                // The type is always reported as Wifi here, even for a wired host interface,
                // unlike Android, which reports the real type of the active network.
                return nic == null ? null : new NetworkInfo(ConnectivityType.Wifi, true);
            }
        }

        public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
        {
            switch (networkType)
            {
                case ConnectivityType.Wifi:
                    return new NetworkInfo(networkType, Up().Any());
                default:
                    return null;
            }
        }

        private static IEnumerable<NetworkInterface> Up()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }

    /// <summary>State of one kind of network.</summary>
    public class NetworkInfo : Java.Lang.Object
    {
        private readonly bool _connected;

        internal NetworkInfo(ConnectivityType type, bool connected)
        {
            Type = type;
            _connected = connected;
        }

        public ConnectivityType Type { get; }

        public bool IsConnected
        {
            get { return _connected; }
        }

        public State GetState()
        {
            return _connected ? State.Connected : State.Disconnected;
        }

        public enum State
        {
            Connected,
            Disconnected
        }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>Wifi of this machine.</summary>
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo
        {
            get
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
                return new WifiInfo { MacAddress = nic == null ? "02:00:00:00:00:00" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))) };
            }
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress { get; internal set; }
    }
}

namespace Android.Telephony
{
    /// <summary>State of a SIM card.</summary>
    public enum SimState
    {
        Absent = 1,
        Ready = 5
    }

    /// <summary>
    /// The phone part of the device: one SIM, ready; the device id (IMEI) comes from ANDROID_DEVICE_ID.
    /// </summary>
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>Device id of this host: ANDROID_DEVICE_ID, else a fixed one.</summary>
        internal static string DeviceIdOfHost
        {
            get
            {
                var id = System.Environment.GetEnvironmentVariable("ANDROID_DEVICE_ID");
                return string.IsNullOrEmpty(id) ? "358240051111110" : id;
            }
        }

        public SimState SimState { get { return SimState.Ready; } }

        /// <summary>
        /// A fixed serial in this stub, where Android reads it from the SIM and needs a permission
        /// for it.
        /// </summary>
        public string SimSerialNumber { get { return "89490200001234567890"; } }

        public string DeviceId { get { return DeviceIdOfHost; } }

        public string Imei { get { return DeviceIdOfHost; } }

        public SimState GetSimState(int slotIndex)
        {
            return slotIndex == 0 ? SimState.Ready : SimState.Absent;
        }

        public string GetDeviceId(int slotIndex)
        {
            // For any slot but 0 this stub gives an empty string, while GetImei gives null, as
            // Android does when no id is available.
            return slotIndex == 0 ? DeviceIdOfHost : "";
        }

        public string GetImei(int slotIndex)
        {
            return slotIndex == 0 ? DeviceIdOfHost : null;
        }
    }

    /// <summary>The SIM subscriptions: one.</summary>
    public class SubscriptionManager : Java.Lang.Object
    {
        public static SubscriptionManager From(Android.Content.Context context)
        {
            // The context is ignored in this stub.
            return new SubscriptionManager();
        }

        public IList<SubscriptionInfo> ActiveSubscriptionInfoList
        {
            get { return new List<SubscriptionInfo> { new SubscriptionInfo() }; }
        }
    }

    public class SubscriptionInfo : Java.Lang.Object
    {
        public int SubscriptionId { get { return 1; } }
    }

    /// <summary>Listens to the phone state (no signal changes here).</summary>
    public class PhoneStateListener : Java.Lang.Object
    {
        /// <summary>
        /// Nothing in this stub ever calls this method, since the signal never changes.
        /// </summary>
        public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength)
        {
        }
    }

    public class SignalStrength : Java.Lang.Object
    {
        public bool IsGsm { get { return true; } }

        /// <summary>
        /// A fixed strength in this stub; Android reports the measured one.
        /// </summary>
        public int GsmSignalStrength { get { return 31; } }
    }
}

namespace Android.Media
{
    /// <summary>Media scanner: there is no media library here; a scan completes at once.</summary>
    public class MediaScannerConnection : Java.Lang.Object
    {
        private readonly IMediaScannerConnectionClient _client;

        public MediaScannerConnection(Android.Content.Context context, IMediaScannerConnectionClient client)
        {
            _client = client;
        }

        public void Connect()
        {
            // The client is called at once, on the caller's thread, unlike Android, which binds to
            // the scanner service and calls back later.
            _client.OnMediaScannerConnected();
        }

        public void Disconnect()
        {
        }

        public void ScanFile(string path, string mimeType)
        {
            _client.OnScanCompleted(path, Android.Net.Uri.FromFile(new Java.IO.File(path)));
        }

        public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        public interface IMediaScannerConnectionClient : IOnScanCompletedListener
        {
            void OnMediaScannerConnected();
        }
    }
}
