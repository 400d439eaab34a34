// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Util, Android.Provider and the Plugin.DeviceInfo /
// Plugin.Permissions packages: the device is this machine, its main thread a looper that the host runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace Android.OS
{
    /// <summary>Saved state of an activity or fragment (always empty here: nothing is ever restored).</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>Parcelable state.</summary>
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>Window token.</summary>
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    /// <summary>Android versions.</summary>
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28
    }

    /// <summary>Build information of the device: an Android 9 tablet.</summary>
    public static class Build
    {
        public static string Manufacturer { get { return "Peltator"; } }

        public static string Model { get { return "Host " + System.Environment.MachineName; } }

        /// <summary>Serial number: the device id (see <see cref="Android.Telephony.TelephonyManager.DeviceId"/>).</summary>
        public static string Serial { get { return Android.Telephony.TelephonyManager.DeviceIdOfHost; } }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }

            public static string Release { get { return "9"; } }
        }
    }

    /// <summary>
    /// Storage of the device: the external storage is the folder named by ANDROID_EXTERNAL_STORAGE,
    /// else device/sdcard under the working directory.
    /// </summary>
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "device", "sdcard");
                }
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(System.IO.Path.GetFullPath(path));
            }
        }

        public static bool IsExternalStorageRemovable { get { return false; } }

        public static bool IsExternalStorageEmulated { get { return true; } }
    }

    /// <summary>The app's process.</summary>
    public static class Process
    {
        /// <summary>Host hook: called instead of ending the .NET process when the app kills itself.</summary>
        public static Action<int> KillHandler { get; set; }

        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            if (KillHandler != null)
            {
                KillHandler(pid);
            }
            else if (pid == MyPid())
            {
                System.Environment.Exit(0);
            }
        }
    }

    /// <summary>Clocks of the device.</summary>
    public static class SystemClock
    {
        /// <summary>Milliseconds since boot.</summary>
        public static long ElapsedRealtime()
        {
            return System.Environment.TickCount64;
        }
    }

    /// <summary>
    /// Message loop of a thread. The main looper runs on the UI thread that the host starts
    /// (<see cref="PrepareMainLooper"/> and <see cref="Loop"/> on that thread).
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        #region Fields

        private static readonly Looper _main = new Looper();
        private static readonly ILog _logger = LogManager.GetLogger("Looper");
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;
        private int _pending;

        #endregion

        #region Properties

        public static Looper MainLooper
        {
            get { return _main; }
        }

        public Thread Thread
        {
            get { return _thread; }
        }

        /// <summary>Host hook: receives what an action on the looper threw (the app would crash on a device).</summary>
        public static event Action<Exception> UncaughtException;

        internal bool IsCurrentThread
        {
            get { return _thread == null || Thread.CurrentThread == _thread; }
        }

        #endregion

        #region Methods

        public static Looper MyLooper()
        {
            return _main.IsCurrentThread ? _main : null;
        }

        public static void PrepareMainLooper()
        {
            _main._thread = Thread.CurrentThread;
        }

        /// <summary>Runs the queue of the main looper until <see cref="Quit"/>.</summary>
        public static void Loop()
        {
            foreach (var action in _main._queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _logger.Error("Ausnahme im UI-Thread: " + e);
                    UncaughtException?.Invoke(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _main._pending);
                }
            }
        }

        public void Quit()
        {
            _queue.CompleteAdding();
        }

        internal void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        /// <summary>Host hook: blocks until the queue is empty (everything posted so far has run).</summary>
        public void WaitIdle()
        {
            do
            {
                using (var done = new ManualResetEventSlim())
                {
                    Post(() => done.Set());
                    done.Wait();
                }
            }
            while (Volatile.Read(ref _pending) > 0);
        }

        #endregion
    }

    /// <summary>Posts work to a looper, at once or after a delay.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler() : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); _looper.Post(action); }, null, Math.Max(0, delayMillis), Timeout.Infinite);
            return true;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>An object of the Java side.</summary>
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    /// <summary>Casts between bound types.</summary>
    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            return (T)instance;
        }
    }

    /// <summary>Keeps members from the linker (no linker here).</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    /// <summary>Marks a bound enum parameter.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Resource ids are fixed at build time here; nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    /// <summary>The attributes of a view's element in a layout file.</summary>
    public interface IAttributeSet
    {
        /// <summary>Value of the attribute with this local name (android:, app: ...), or null.</summary>
        string GetAttributeValue(string namespaceUri, string name);
    }

    /// <summary>Screen metrics: a 1280x800 tablet at density 1.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density = 1f;
        public int WidthPixels = 1280;
        public int HeightPixels = 800;
    }
}

namespace Android.Provider
{
    /// <summary>System settings.</summary>
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                return name == AndroidId ? Android.Telephony.TelephonyManager.DeviceIdOfHost : null;
            }
        }
    }
}

namespace Plugin.DeviceInfo
{
    /// <summary>Plugin.DeviceInfo: facts about this device.</summary>
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Manufacturer { get { return Android.OS.Build.Manufacturer; } }

        public string Model { get { return Android.OS.Build.Model; } }

        public string DeviceName { get { return System.Environment.MachineName; } }

        public string Idiom { get { return "Tablet"; } }

        public string Platform { get { return "Android"; } }

        public string Version { get { return Android.OS.Build.VERSION.Release; } }
    }
}

namespace Plugin.Permissions
{
    /// <summary>Plugin.Permissions: every permission is granted on this device.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
