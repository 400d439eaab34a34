using System.IO;
using Xunit;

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
            get { return Path.Combine(_app.FtpFolder, App.Technician, "Upload"); }
        }

        [Fact]
        public void ImportFromServer()
        {
            _app.WithMasterData();

            var navigation = _app.Do("menu home");
            Assert.Contains("Betriebe (3)", navigation);
            Assert.Contains("Tiere (4)", navigation);
            Assert.Contains("Bullen (4)", navigation);
            var farms = _app.Do("pick listViewNavigation 8");
            Assert.Contains("Paul Brenner | 75111112 | München", farms);
            var bulls = _app.WaitFor("Arian | 91111111", "menu home", "pick listViewNavigation 5");
            Assert.Contains("Danny | 91111114", bulls);
            // the technician's files are taken from the server, the public ones stay; documents are filed by petition
            Assert.Equal(new string[0], Directory.GetFiles(Upload));
            Assert.True(File.Exists(Path.Combine(_app.FtpFolder, "public", "Code2.ein")));
            Assert.True(File.Exists(Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Documents", "A", "2024", "Merkblatt.pdf")));
        }
    }
}
