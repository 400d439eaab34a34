using System;
using System.IO;
using System.Linq;
using Android.App;
using Looper = Android.OS.Looper;
using AndroidHost;
using DorneLor.UI;
using Xunit;
using ZalnoRen.Domain.Enums;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORSAVAN.Tests
{
    /// <summary>
    /// The app as the host stand-in starts it, once for all tests: a device folder of its own, the licence
    /// dialog first; tests pass the check as a passed check does and then drive the screens through the host.
    /// </summary>
    public class App : IDisposable
    {
        public App()
        {
            Storage = Path.Combine(Path.GetTempPath(), "norsavan-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", Storage);
            Environment.SetEnvironmentVariable("ANDROID_DEVICE_ID", "358240051111110");
            Host = new Host();
            FirstScreen = Host.Start();
        }

        public Host Host { get; }

        /// <summary>The screen right after the start: the licence dialog.</summary>
        public string FirstScreen { get; }

        /// <summary>The device's external storage (ANDROID_EXTERNAL_STORAGE).</summary>
        public string Storage { get; }

        public ActivityMain Activity
        {
            get { return (ActivityMain)Host.Activity; }
        }

        /// <summary>Carries out host commands one after the other and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            return commands.Select(Host.Execute).LastOrDefault() ?? Host.Screen();
        }

        /// <summary>Runs an action on the UI thread and waits until the app is idle again.</summary>
        public void OnUi(Action<ActivityMain> action)
        {
            Exception error = null;
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    action(Activity);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            Looper.MainLooper.WaitIdle();
            if (error != null)
            {
                throw new InvalidOperationException("Fehler im UI-Thread", error);
            }
        }

        /// <summary>What a passed licence check does: its dialog closes and the login screen opens.</summary>
        public string PassLicence()
        {
            OnUi(a =>
            {
                foreach (var dialog in Dialog.Showing.ToList())
                {
                    dialog.Dismiss();
                }
                a.ViewHelper.SwitchView(ViewDefinitions.UserLogin, true);
            });
            return Host.Screen();
        }

        public void Dispose()
        {
            Host.Execute("quit");
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<App>
    {
    }
}
