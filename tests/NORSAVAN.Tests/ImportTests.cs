/*
 * Checks the local import of the data transfer screen against a farms file in the Import folder.
 * With no file, the screen itself must say there is nothing to import. With a bad line, the error
 * protocol must hold the technician, the file name, two numbers and the start of that line, and in
 * no case may farm 75111119 end up in the database.
 */
using System.IO;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;

namespace NORSAVAN.Tests
{
    /// <summary>The local import of the data transfer screen (behind the password): what it reports.</summary>
    [Collection("App")]
    public class ImportTests
    {
        private readonly App _app;

        public ImportTests(App app)
        {
            _app = app;
        }

        [Theory]
        [InlineData(null, "Es gibt keine Daten zum Importieren.")]
        [InlineData("75111119;;Mitte;Weg 1;DE;10115;Berlin;0;0;4711;1;2;3;;", "4711 : 4711_01_e.kn2 : 1 : 2 : 75111119;;Mitte")]
        [InlineData("7511X119;Hans Fehler;Mitte;Weg 1;DE;10115;Berlin;0;0;4711;1;2;3;;", "4711 : 4711_01_e.kn2 : 12 : 1 : 7511X119;Hans Fehler")]
        [InlineData("75111119;Zu kurz;Mitte", "4711 : 4711_01_e.kn2 : 1 : -1 : 75111119;Zu kurz;Mitte")]
        public void LocalImportReportsMissingFileAndBadLines(string farmsLine, string report)
        {
            Visit.Idle(_app);
            var import = Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Import");
            Directory.CreateDirectory(import);
            // Files from earlier runs are removed, so only this case's file is imported.
            foreach (var file in Directory.GetFiles(import))
            {
                File.Delete(file);
            }
            if (farmsLine != null)
            {
                // The file is named after the technician, and the protocol is expected to name it
                // 4711_01_e.kn2.
                File.WriteAllText(Path.Combine(import, App.Technician + "_01_e.kn2"), farmsLine + "\r\n");
            }
            _app.OpenDataTransfer();
            // three long clicks on the status open the password dialog; the FTP password unlocks the local import
            Assert.Contains("-- Dialog Passwort --", _app.Do("longtap textViewStatus", "longtap textViewStatus", "longtap textViewStatus"));
            _app.Do("type EditTextPassword norsavan", "dialog positive");

            // With no file the message shows on the screen. Otherwise the test waits for the
            // completion message and then reads the error protocol in the Export folder.
            var screen = _app.WaitFor(farmsLine == null ? report : "Der Import ist abgeschlossen.", "tap imageButtonImportFiles");

            var protocol = Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Export", "ErrorProtocol.txt");
            Assert.Contains(report, farmsLine == null ? screen : File.ReadAllText(protocol));
            // No case may store the farm, not even a line that is partly valid.
            Assert.Null(new RepositoryFarmsSqlite().GetFarmWithFarmNumber("75111119"));
            _app.Do("dialog positive");
        }
    }
}
