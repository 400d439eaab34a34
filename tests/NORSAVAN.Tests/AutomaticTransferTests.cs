using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using DorneLor.Helpers.AutomaticDatatransfer;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;

namespace NORSAVAN.Tests
{
    /// <summary>Automatic data transfer in the background: the alarms fire, the export files and the database go to the server.</summary>
    [Collection("App")]
    public class AutomaticTransferTests
    {
        private readonly App _app;

        public AutomaticTransferTests(App app)
        {
            _app = app;
        }

        /// <summary>Lets time pass (up to a minute) until the condition holds.</summary>
        private void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Checks at most every 0.2 s of app time, for up to a minute.
            while (!condition() && watch.Elapsed < TimeSpan.FromMinutes(1))
            {
                _app.Do("wait 0.2");
            }
            // The condition is evaluated once more, so the result is the state at the end; the
            // message carries the current screen.
            Assert.True(condition(), "Nicht eingetreten\n" + _app.Do("screen"));
        }

        /// <summary>The office sends sub-settings; the app imports them on send and receive and starts anew (logged in again).</summary>
        private void OfficeSettings(string lines)
        {
            // File.WriteAllText does not create folders, so the Upload folder must already exist
            // on the server. The file sits in this run's server folder, where the next send and
            // receive picks it up.
            File.WriteAllText(Path.Combine(_app.FtpFolder, App.Technician, "Upload", App.Technician + "_01_e.es2"), lines);
            _app.OpenDataTransfer();
            _app.WaitFor("Export-Zusammenfassung", "tap imageButtonSendReceive");
            _app.WaitFor("neu gestartet", "dialog positive");
            _app.WaitFor("Lizenzierung", "dialog positive");
            _app.PassLicence();
            _app.WaitFor("Erfassen", "menu submit");
        }

        [Fact]
        public void AlarmsUploadExportFilesAndDatabaseBackup()
        {
            Visit.Idle(_app);
            // no process running; the office switches the automatic transfer on (rest interval 0): the app starts anew and sets its alarms
            OfficeSettings("DATATRANSFER;DATATRANSFER_ACTIVE;1\r\nDATATRANSFER;DATATRANSFER_INTERVAL;0\r\n");
            var services = new RepositoryServicesSqlite();
            // a farm visit not sent yet
            var codes = new RepositoryCodesetsSqlite();
            _app.OnUi(a => services.SaveNewService(new Service("", "", DateTime.Now, App.Technician, "75111111", "", null, codes.GetCodesetWithName("KZ_DL_BETRIEBSBESUCH"),
                null, 0, null, null, 15m, codes.GetCodesetWithName("KZ_ZAHLUNGSART_RECHNUNG"), DateTime.Now, 1, false)));
            var download = Path.Combine(_app.FtpFolder, App.Technician, "Download");
            var backup = Path.Combine(_app.FtpFolder, App.Technician, "Backup", "norsavan.db");
            // Old export files and the old backup are removed, so the waits below only succeed on
            // files from this test's transfers. Deleting a file that is not there does not throw.
            foreach (var file in Directory.GetFiles(download).Append(backup))
            {
                File.Delete(file);
            }
            var alarms = (AlarmManager)_app.Activity.GetSystemService(Context.AlarmService);

            // the transfer's time of day comes: the export files are uploaded, the service counts as sent
            Assert.True(alarms.FireNow(typeof(DatatransferExportFilesHelper)));
            // Waiting for the progress display to go away as well makes sure the transfer has
            // finished before the sent count is checked.
            WaitUntil(() => File.Exists(Path.Combine(download, App.Technician + ".pl2")) && !_app.Do("screen").Contains("Fortschritt"));
            // Single requires exactly one .dl2 file, which holds because the folder was emptied
            // before the alarm.
            Assert.Contains(";75111111;D;", File.ReadAllText(Directory.GetFiles(download, "*.dl2").Single()));
            Assert.Equal(0, services.GetAmountOfNotSendServices());

            // the first of the month comes: the database is backed up on the server
            Assert.True(alarms.FireNow(typeof(DatatransferDatabaseHelper)));
            WaitUntil(() => File.Exists(backup) && !_app.Do("screen").Contains("Fortschritt"));

            // and off again (the alarms stop)
            OfficeSettings("DATATRANSFER;DATATRANSFER_ACTIVE;0\r\n");
            Assert.False(alarms.FireNow(typeof(DatatransferExportFilesHelper)));
        }
    }
}
