using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Looper = Android.OS.Looper;
using AndroidHost;
using DorneLor.UI;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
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
        /// <summary>The registered technician of the master data (Data/Ftp).</summary>
        public const string Technician = "4711";

        private string _masterData;

        public App()
        {
            // Each instance gets a device folder of its own, so files from an earlier run never
            // show up here; Dispose deletes it again.
            Storage = Path.Combine(Path.GetTempPath(), "norsavan-tests-" + Guid.NewGuid().ToString("N"));
            // The environment is set before the host is created and started, so the app it starts
            // sees this run's folder.
            Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", Storage);
            Environment.SetEnvironmentVariable("ANDROID_DEVICE_ID", "358240051111110");
            // A second GUID keeps the server folder apart from the device folder; the leading
            // slash is the form of a server path, and FtpFolder strips it again.
            FtpPath = "/norsavan-tests-" + Guid.NewGuid().ToString("N");
            Host = new Host();
            FirstScreen = Host.Start();
        }

        /// <summary>The office FTP server's root folder on this machine (env NORSAVAN_FTP_ROOT).</summary>
        public static string FtpRoot
        {
            get { return Environment.GetEnvironmentVariable("NORSAVAN_FTP_ROOT") ?? "/tmp/norsavan-ftp"; }
        }

        /// <summary>The app's FTP_PFAD on the server, one of its own per test run.</summary>
        public string FtpPath { get; }

        /// <summary>The folder of FtpPath on this machine.</summary>
        public string FtpFolder
        {
            // Path.Combine drops everything before a rooted argument, so without the TrimStart the
            // path would point to the machine's root instead of under FtpRoot.
            get { return Path.Combine(FtpRoot, FtpPath.TrimStart('/')); }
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
            // ToList runs every command before the last result is taken. With no commands, or a
            // null result, the current screen is read instead.
            return commands.Select(Host.Execute).ToList().LastOrDefault() ?? Host.Screen();
        }

        /// <summary>Runs an action on the UI thread and waits until the app is idle again.</summary>
        public void OnUi(Action<ActivityMain> action)
        {
            // An exception in the UI callback cannot reach the test thread directly, so it is kept
            // here and thrown afterwards.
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
            // Waiting for idle makes sure the action has run before the error is checked;
            // otherwise a failure could go unnoticed.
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
                // A copy is iterated so dismissing a dialog does not change the collection being
                // enumerated.
                foreach (var dialog in Dialog.Showing.ToList())
                {
                    dialog.Dismiss();
                }
                a.ViewHelper.SwitchView(ViewDefinitions.UserLogin, true);
            });
            return Host.Screen();
        }

        /// <summary>Carries out host commands and waits (up to a minute) until the screen shows the text.</summary>
        public string WaitFor(string text, params string[] commands)
        {
            var screen = Do(commands);
            var watch = Stopwatch.StartNew();
            // The screen is read at least once, then every 0.2 s for up to a minute; the assert
            // below puts the last screen into the failure message.
            while (!screen.Contains(text) && watch.Elapsed < TimeSpan.FromMinutes(1))
            {
                screen = Do("wait 0.2");
            }
            Assert.True(screen.Contains(text), "Nicht erschienen: " + text + "\n" + screen);
            return screen;
        }

        /// <summary>Opens the drawer, picks the entry with the title (and its counter, if any) and waits for the text.</summary>
        public string Navigate(string entry, string shown)
        {
            // The drawer is opened first, because Entry reads positions from the open drawer.
            return WaitFor(shown, "pick listViewNavigation " + Steps.Entry(Do("menu home"), entry));
        }

        /// <summary>Opens the data transfer screen from the drawer's "Administration" once the network is there.</summary>
        public string OpenDataTransfer()
        {
            return Navigate("Administration", "Internetverbindung: Verbunden");
        }

        /// <summary>
        /// Once per run: licence passed, technician 4711 registered, the FTP settings pointing at the office server
        /// (127.0.0.1, a folder of this run), the master data of Data/Ftp put on the server and imported through the
        /// data transfer screen, the app restarted as the import asks and the technician logged in again (data entry).
        /// </summary>
        public string WithMasterData()
        {
            // Done only once per App: later calls return the screen of the first call without
            // importing again, whatever the app shows now.
            if (_masterData != null)
            {
                return _masterData;
            }
            // The master data must be on the server before the send and receive below fetches it.
            PutOnServer(Path.Combine(AppContext.BaseDirectory, "Data", "Ftp"));
            // The app's uploads go into these folders, and the tests later look for files there.
            Directory.CreateDirectory(Path.Combine(FtpFolder, Technician, "Download"));
            Directory.CreateDirectory(Path.Combine(FtpFolder, Technician, "Backup"));
            PassLicence();
            Do("type editTextUserNumber " + Technician, "menu submit");
            // The FTP settings are written through the repository on the UI thread, right before
            // the transfer that uses them.
            OnUi(a => new RepositorySettingsSqlite().OverrideSettings(new List<Setting>
            {
                new Setting("FTP", "FTP_SERVER", "127.0.0.1"),
                new Setting("FTP", "FTP_NUTZER", "norsavan"),
                new Setting("FTP", "FTP_PASSWORT", "norsavan"),
                new Setting("FTP", "FTP_PFAD", FtpPath)
            }));
            OpenDataTransfer();
            WaitFor("Export-Zusammenfassung", "tap imageButtonSendReceive");
            // the imported settings ask for a restart: the app starts anew behind the licence check
            WaitFor("neu gestartet", "dialog positive");
            // After the restart the licence dialog comes first again, so the licence is passed a
            // second time before logging in.
            WaitFor("Lizenzierung", "dialog positive");
            PassLicence();
            _masterData = WaitFor("Erfassen", "menu submit");
            return _masterData;
        }

        /// <summary>Copies a folder's files into this run's folder on the server; %FTP_PFAD% in them becomes FtpPath.</summary>
        public void PutOnServer(string source)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var destination = Path.Combine(FtpFolder, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                var bytes = File.ReadAllBytes(file);
                // PDFs are copied byte for byte. Other files go through Latin-1, which maps every
                // byte to one character and back, so all bytes except the placeholder come out
                // unchanged.
                if (!file.EndsWith(".pdf"))
                {
                    bytes = Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(bytes).Replace("%FTP_PFAD%", FtpPath));
                }
                File.WriteAllBytes(destination, bytes);
            }
        }

        public void Dispose()
        {
            // The app is ended before its folders are removed.
            Host.Execute("quit");
            foreach (var folder in new[] { FtpFolder, Storage })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    /// <summary>
    /// One App is shared by every test in this collection. With parallelization off, those tests
    /// run one after another, and each brings the shared app into the state it needs.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<App>
    {
    }
}
