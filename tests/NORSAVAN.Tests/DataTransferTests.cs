/*
 * End-to-end tests of the data exchange with the server folder that the App exposes as FtpFolder,
 * plus a direct test of the FTP listing parser. Import tests load master data through
 * WithMasterData; export tests send and receive through Transfer. Results are checked on the
 * screen and as files in the FTP folder and in app storage.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZalnoRen.Helper;

namespace NORSAVAN.Tests
{
    /// <summary>Data transfer with the office FTP server: import, export, automatic transfer, export protocol.</summary>
    [Collection("App")]
    public class DataTransferTests
    {
        private readonly App _app;

        public DataTransferTests(App app)
        {
            _app = app;
        }

        private string Upload
        {
            // The technician's upload folder on the server side, which an import must leave empty.
            get { return Path.Combine(_app.FtpFolder, App.Technician, "Upload"); }
        }

        /// <summary>Send and receive on the data transfer screen; returns the export summary and closes the dialogs.</summary>
        private string Transfer()
        {
            _app.OpenDataTransfer();
            // Sending waits for the export summary, then for the upload success dialog; both
            // dialogs are closed, so the next step starts with no dialog open.
            var summary = _app.WaitFor("Export-Zusammenfassung", "tap imageButtonSendReceive");
            _app.WaitFor("erfolgreich hochgeladen", "dialog positive");
            _app.Do("dialog positive");
            return summary;
        }

        [Fact]
        public void ImportFromServer()
        {
            _app.WithMasterData();

            var navigation = _app.Do("menu home");
            // The counts in the drawer titles show how many rows were imported.
            Assert.Contains("Betriebe (3)", navigation);
            Assert.Contains("Tiere (4)", navigation);
            Assert.Contains("Bullen (4)", navigation);
            // Drawer position 8 lists the farms, and position 5 the bulls, each waited on until an
            // imported row shows.
            _app.WaitFor("Paul Brenner | 75111112 | München", "pick listViewNavigation 8");
            _app.WaitFor("Danny | 91111114", "menu home", "pick listViewNavigation 5");
            // the technician's files are taken from the server, the public ones stay; documents are filed by petition
            Assert.Equal(new string[0], Directory.GetFiles(Upload));
            Assert.True(File.Exists(Path.Combine(_app.FtpFolder, "public", "Code2.ein")));
            Assert.True(File.Exists(Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Documents", "A", "2024", "Merkblatt.pdf")));
        }

        [Fact]
        public void ExportToServerAndProtocol()
        {
            _app.WithMasterData();

            var summary = Transfer();
            Assert.Contains("editTextTechnician [EditText] 4711", summary);
            Assert.Contains("editTextInseminations [EditText] 0", summary);
            Assert.True(File.Exists(Path.Combine(_app.FtpFolder, App.Technician, "Download", App.Technician + ".pl2")));
            Assert.True(File.Exists(Path.Combine(_app.FtpFolder, "log.pr2")));
            // the export protocol overview lists the export; its "Details" show the summary
            var date = summary.Split("editTextDate [EditText] ")[1].Substring(0, 10);
            Assert.Contains("action_details [ActionMenuItemView] Details", _app.WaitFor("0: " + date, "tap imageButtonExportProtocolOverview"));
            // Row 0, shown with that date, is picked, and its details show the same summary as the
            // export.
            var details = _app.WaitFor("Export-Zusammenfassung", "pick listWidgetTableView 0", "menu action_details");
            Assert.Contains("editTextTechnician [EditText] 4711", details);
            // Closes the summary dialog and then leaves the protocol screen.
            _app.Do("dialog positive", "menu action_Cancel");
        }

        [Fact]
        public void MalformedLineIsReportedNotImported()
        {
            _app.WithMasterData();
            // The Malformed data set beside the test binaries is put on the server before the
            // transfer.
            _app.PutOnServer(Path.Combine(System.AppContext.BaseDirectory, "Data", "Malformed"));

            Transfer();

            var protocol = File.ReadAllText(Path.Combine(_app.FtpFolder, App.Technician, "Download", "ErrorProtocol.txt"));
            // The protocol names the technician and the file, and it lists the bad farm line but
            // not the valid one.
            Assert.Contains("4711 : 4711_01_e.kn2 : ", protocol);
            Assert.Contains("7511X114;Hans Fehler", protocol);
            Assert.DoesNotContain("Paul Brenner", protocol);
            // The farm count stays at 3, so the bad line added nothing; back then closes the
            // drawer.
            Assert.Contains("Betriebe (3)", _app.Do("menu home"));
            _app.Do("back");
        }

        [Theory]
        [InlineData("-rw-r--r--   1 norsavan ftp     593 Mar 04  2024 A_2024_Merkblatt.pdf", "A_2024_Merkblatt.pdf", false, 593, "2024-03-04 00:00")]
        [InlineData("drwxr-xr-x   2 norsavan ftp    4096 Jan 15 2023 Upload", "Upload", true, 0, "2023-01-15 00:00")]
        [InlineData("03-04-24  02:15PM                  294 4711_01_n.kn2", "4711_01_n.kn2", false, 294, "2024-03-04 14:15")]
        [InlineData("01-15-23  09:05AM       <DIR>          Download", "Download", true, 0, "2023-01-15 09:05")]
        public void FtpListingLinesUnixAndWindows(string line, string name, bool directory, long size, string time)
        {
            // The helper is built only so that its private parser can be called.
            var helper = new FtpHelper(new Uri("ftp://127.0.0.1/"), "norsavan", "norsavan");
            // The second slot stands for the out parameter; Invoke writes the parsed info back
            // into it.
            var arguments = new object[] { line, null };

            // The private instance method is found by reflection and must accept each line.
            Assert.True((bool)typeof(FtpHelper).GetMethod("GetFileInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, arguments));

            var info = (FTPFileInfo)arguments[1];
            // Unix lines that give a year carry no time, so 00:00 results; Windows lines are
            // month-day-year, so 03-04-24 02:15PM gives 2024-03-04 14:15, and <DIR> marks a
            // directory of size 0.
            Assert.Equal((name, directory, size, time), (info.Name, info.IsDirectory, info.Size, info.DateTime.ToString("yyyy-MM-dd HH:mm")));
        }
    }
}
