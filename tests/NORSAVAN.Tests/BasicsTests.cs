/*
 * End-to-end tests that drive the shared app with text commands and check the screen text it
 * prints back, from licensing and registration through login, user selection, logout, the
 * navigation drawer, info and the document browser. Each test first reaches its starting state
 * through the static Steps helpers, which read and write settings and repositories inside
 * App.OnUi. The helpers are written to be run again on whatever state an earlier test left,
 * because every class marked with the "App" collection runs against the same App, one test at a
 * time. Screens come back as lines such as "id [Type] value" or "N: title", and Steps.Entry turns
 * the latter into drawer positions for pick commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using DorneLor.UI;
using Mono.Data.Sqlcipher;
using Xunit;
using ZalnoRen.Database;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.MVP.Licencing;

namespace NORSAVAN.Tests
{
    /// <summary>
    /// Licence, registration, login and user selection, logout, navigation drawer, info and document browser.
    /// </summary>
    [Collection("App")]
    public class BasicsTests
    {
        #region Fields

        /// <summary>
        /// The app under test, handed to the constructor by xUnit for the "App" collection; every
        /// command, wait and repository call of this class goes through it.
        /// </summary>
        private readonly App _app;

        #endregion Fields

        #region Constructor

        public BasicsTests(App app)
        {
            _app = app;
        }

        #endregion Constructor

        private string Do(params string[] commands)
        {
            // Runs the commands in the order given and returns the screen text that the assertions
            // search.
            return _app.Do(commands);
        }

        #region Jobs

        [Fact]
        public void LicenceDialogRefusesKey()
        {
            // The licence dialog must be the first screen the shared app showed, before any test
            // passed it.
            Assert.Contains("-- Dialog Lizenzierung --", _app.FirstScreen);
            Steps.ShowLicencing(_app);

            // Five digits trip the length check at once, while the field is being typed; the next
            // assertion shows that ten digits clear it.
            var screen = Do("type editTextCode 12345");
            // The serial shown beside the code field must be a group of three capital letters
            // followed by one or more dash-joined groups of one to three.
            Assert.Matches(@"editTextSerial \[EditText\] [A-Z]{3}(-[A-Z]{1,3})+", screen);
            Assert.Contains("(Fehler: Der Freischaltcode ist zu kurz.)", screen);
            Assert.DoesNotContain("zu kurz", Do("type editTextCode 1234567890"));

            // Confirming a wrong ten-digit key keeps the dialog open with an error and must not
            // write License.xml into the app directory.
            screen = Do("dialog positive");
            Assert.Contains("-- Dialog Lizenzierung --", screen);
            Assert.Contains("(Fehler: Der Freischaltcode ist falsch.)", screen);
            Assert.False(File.Exists(Path.Combine(_app.Activity.ViewHelper.DirectoryApp, "License.xml")));
            // Passing the licence at the end leaves the shared app past licensing for the tests
            // that follow.
            _app.PassLicence();
        }

        [Fact]
        public void RegistrationOfTheRegularTechnician()
        {
            // Clearing both technician settings makes the app ask for registration after the
            // licence instead of offering a login.
            Steps.SetSetting(_app, "EINSTELL_TECHNIKER_CURRENT", "");
            Steps.SetSetting(_app, "EINSTELL_STAMMTECHNIKER", "");
            Assert.Contains("== ActivityMain: Registrieren ==", _app.PassLicence());
            // An invalid technician number shows an error; that dialog is closed and the licence
            // passed again before the valid number is tried.
            Assert.Contains("Es wurde keine gültige Techniker-Nummer eingegeben.", Do("type editTextUserNumber 081", "menu submit"));

            Do("dialog positive");
            Assert.Contains("== ActivityMain: Registrieren ==", _app.PassLicence());
            // A valid number leads on to data entry and must be stored both as a setting and in
            // the XML registration file in the hidden directory.
            var screen = Do("type editTextUserNumber " + Steps.Technician, "menu submit");
            Assert.Contains("FragmentDataEntryInsemination", screen);
            Assert.Equal(Steps.Technician, Steps.Setting(_app, "EINSTELL_STAMMTECHNIKER"));
            Assert.Contains("<Stammtechniker>" + Steps.Technician + "</Stammtechniker>", File.ReadAllText(_app.Activity.ViewHelper.RegFileInNewHiddenDirectory));
            // The database key must depend on the registered number: the database opens with the
            // key made from that number and not with the key made without one.
            Assert.False(Steps.Opens(_app.Activity.ViewHelper.DatabaseInNewHiddenDirectory, ""));
            Assert.True(Steps.Opens(_app.Activity.ViewHelper.DatabaseInNewHiddenDirectory, Steps.Technician));
        }

        [Fact]
        public void LoginWithUserSelection()
        {
            Steps.LoggedIn(_app);
            // With a second user in the database, the login screen lets the user pick from a list.
            Steps.SecondUser(_app);
            Assert.Contains("== ActivityMain: Anmelden ==", _app.PassLicence());

            var screen = _app.WaitFor("Zweiter Techniker", "tap imageButtonSelectUser");
            Assert.Contains("FragmentUserSelection", screen);
            // The list line ending in the second user's name and number is found, and its text
            // before the first colon is the row number for pick; for example "2: Zweiter Techniker
            // | 0816" picks row 2.
            var line = screen.Split('\n').Select(l => l.Trim()).First(l => l.EndsWith("Zweiter Techniker | 0816"));
            screen = Do("pick listWidgetTableView " + line.Split(':')[0], "tap action_selection_ok");
            Assert.Contains("editTextUserNumber [EditText] 0816", screen);

            // Submitting logs in as the chosen user, which the current-technician setting then
            // records as 0816.
            Assert.Contains("FragmentDataEntryInsemination", Do("menu submit"));
            Assert.Equal("0816", Steps.Setting(_app, "EINSTELL_TECHNIKER_CURRENT"));
        }

        [Fact]
        public void LogoutWithRunningProcess()
        {
            Steps.LoggedIn(_app);
            Steps.SecondUser(_app);
            // A running process at its own farm makes logout warn with the process number and the
            // farm, instead of asking.
            var process = Steps.RunningProcess(_app);

            var screen = Do("pick listViewNavigation " + Steps.Entry(Do("menu home"), "Abmelden"));
            Assert.Contains("-- Dialog Abmeldung --", screen);
            Assert.Contains("Der Vorgang " + process.ProcessNumber + " läuft noch. Bitte zuerst den Vorgang beenden.", screen);
            Assert.Contains("Betrieb: 09990001 Testhof Abmeldung", screen);

            // Confirming the warning ends the app, so Relaunch must start ActivityMain again, and
            // the licence dialog comes first.
            Assert.Contains("(keine Activity: App beendet)", Do("dialog positive"));
            Assert.Contains("-- Dialog Lizenzierung --", Steps.Relaunch(_app));
            var login = _app.PassLicence();
            Assert.Contains("== ActivityMain: Anmelden ==", login);
            // After the new login, the home drawer shows the current technician number followed by
            // one of the three roles in brackets.
            Assert.Matches("textViewUserNumber \\[TextView\\] " + Steps.Setting(_app, "EINSTELL_TECHNIKER_CURRENT") + @" \((Gast|Techniker|Administrator)\)", Do("menu home"));
            Do("back");
            // Back closes the drawer; the repository must then report no running process, so the
            // process does not survive the logout and restart.
            _app.OnUi(a => Assert.False(new RepositoryProcessSqlite().GetRunningProcess(out _)));
        }

        [Fact]
        public void NavigationDrawerEntriesReachTheirScreens()
        {
            Steps.LoggedIn(_app);
            // WithRole sets role EBB for the whole loop and restores the previous role afterwards,
            // even when an assertion fails.
            Steps.WithRole(_app, "EBB", () =>
            {
                // Each pair is a drawer title and text its screen prints; the inventory entry
                // opens a dialog, so only the dialog header is matched.
                foreach (var (entry, shown) in new[]
                {
                    ("Betriebe", "FragmentFarmsOverview"),
                    ("Bullen", "FragmentBullsOverview"), ("Vorgangsübersicht", "FragmentProcessOverview"),
                    ("Gebühren", "FragmentServiceFeesOverview"), ("Inventur", "-- Dialog"), ("Buchungen", "FragmentMovements"),
                })
                {
                    // The drawer is opened afresh for every entry, so Entry reads the positions
                    // from the current screen.
                    var screen = Do("pick listViewNavigation " + Steps.Entry(Do("menu home"), entry));
                    Assert.Contains(shown, screen);
                    // Every pick must also close the drawer and must show no error text.
                    Assert.Contains("Navigation: geschlossen", screen);
                    Assert.DoesNotContain("Fehler", screen);
                }

                // Back leaves a screen whose third line serves as its marker.
                var before = Do("back").Split('\n')[2];
                // an entry that names no screen of the app keeps the screen
                var after = Do("pick listViewNavigation " + Steps.Entry(Do("menu home"), "Vorgangsverwaltung"));
                // The marker line must still be on the screen after the entry is picked.
                Assert.Contains(before, after);
            });
        }

        [Fact]
        public void Info()
        {
            Steps.LoggedIn(_app);
            var screen = _app.Navigate("Info", "FragmentInfo");
            // The version line needs non-blank version and build tokens, followed by an opening
            // bracket.
            Assert.Matches(@"TextVersion \[TextView\] VERSION \S+ BUILD \S+ \(", screen);
            // The info screen must show the regular technician from the settings and employee 01.
            Assert.Contains("Stammtechniker: " + Steps.Setting(_app, "EINSTELL_STAMMTECHNIKER") + " Mitarbeiter: 01", screen);
        }

        [Fact]
        public void DocumentBrowserListsThePdfs()
        {
            Steps.LoggedIn(_app);
            var documents = _app.Activity.ViewHelper.DirectoryDocuments;
            // A minimal PDF and a text file are written to the documents directory; only the .pdf
            // may be listed.
            File.WriteAllText(Path.Combine(documents, "Besamungsanleitung.pdf"), "%PDF-1.4\n%%EOF\n");
            File.WriteAllText(Path.Combine(documents, "Notiz.txt"), "kein PDF");

            var screen = _app.Navigate("Dokumente", "Besamungsanleitung.pdf");
            Assert.Contains("FragmentDocumentBrowser", screen);
            Assert.DoesNotContain("Notiz.txt", screen);
        }

        #endregion Jobs

        #region Rules

        [Theory]
        [InlineData("0000000000")]
        [InlineData("1234567890")]
        [InlineData("999999999999")]
        public void EveryLicenceKeyIsRefused(string key)
        {
            // Starts as true so that the assertion fails if the lambda never ran and never set it.
            var accepted = true;
            Steps.ShowLicencing(_app);
            // The presenter is built with null as its first argument and the activity's
            // ViewHelper, and only its key check is called.
            _app.OnUi(a => accepted = new LicensingPresenter(null, a.ViewHelper).CheckIfAwailable(key));
            Assert.False(accepted);

            // The same key is then typed into the dialog and confirmed, which must show the
            // wrong-key error and write no licence file.
            Assert.Contains("(Fehler: Der Freischaltcode ist falsch.)", Do("type editTextCode " + key, "dialog positive"));
            Assert.False(File.Exists(Path.Combine(_app.Activity.ViewHelper.DirectoryApp, "License.xml")));
            _app.PassLicence();
        }

        [Theory]
        [InlineData("TECHNIKER", 20, "Gebühren")]
        [InlineData("TIERARZT", 26, "")]
        [InlineData("EBB", 22, "Einstellungen")]
        public void NavigationDrawerPerRole(string programmeType, int entries, string notShown)
        {
            Steps.LoggedIn(_app);
            Steps.WithRole(_app, programmeType, () =>
            {
                var screen = Do("menu home");
                // Drawer entries are the lines after the listViewNavigation line that start with
                // four spaces, up to the first line that does not.
                var lines = screen.Split('\n').SkipWhile(l => !l.Contains("listViewNavigation")).Skip(1).TakeWhile(l => l.StartsWith("    ")).ToList();
                // Back closes the drawer before the assertions, so a failing assertion cannot
                // leave it open for the next test.
                Do("back");
                Assert.Equal(entries, lines.Count);
                Assert.EndsWith(": Abmelden", lines.Last());
                // An empty notShown, as for TIERARZT, turns this check off, so that role is
                // checked only by its count and its last entry.
                Assert.DoesNotContain(lines, l => notShown.Length > 0 && l.Contains(": " + notShown));
            });
        }

        [Fact]
        public void LogoutWithoutProcessAsksFirst()
        {
            Steps.LoggedIn(_app);
            _app.OnUi(a =>
            {
                var processes = new RepositoryProcessSqlite();
                // Running processes are stopped until none is reported, so a process left behind
                // by an earlier test cannot turn the question into the warning.
                while (processes.GetRunningProcess(out var running))
                {
                    processes.StopRunningProcessWithId(running.Id);
                }
            });

            var screen = Do("pick listViewNavigation " + Steps.Entry(Do("menu home"), "Abmelden"));
            Assert.Contains("Möchten Sie sich wirklich abmelden?", screen);
            // Declining the question keeps the user logged in on the data entry screen.
            Assert.Contains("FragmentDataEntryInsemination", Do("dialog negative"));
        }

        #endregion Rules
    }

    /// <summary>
    /// Idempotent steps that bring the shared app to the state a test needs.
    /// </summary>
    internal static class Steps
    {
        /// <summary>
        /// The same number as App.Technician, so registrations made here match what the fixture and
        /// the other test classes expect.
        /// </summary>
        public const string Technician = App.Technician;

        /// <summary>Logged in: registers the regular technician on a new database, else logs in the current user.</summary>
        public static string LoggedIn(App app)
        {
            // A finished host means an earlier test ended the app, so it is started again before
            // any setting is read.
            if (app.Host.Finished)
            {
                Relaunch(app);
            }
            var regular = Setting(app, "EINSTELL_STAMMTECHNIKER");
            if (Setting(app, "EINSTELL_TECHNIKER_CURRENT") == "" && regular != "")
            {
                // the last login was the automatic one of a single user, which keeps no current technician
                SetSetting(app, "EINSTELL_TECHNIKER_CURRENT", regular);
            }
            // The screen after the licence shows which form follows; any other screen is returned
            // unchanged, as when the user is already logged in.
            var screen = app.PassLicence();
            if (screen.Contains(": Registrieren =="))
            {
                screen = app.Do("type editTextUserNumber " + Technician, "menu submit");
            }
            else if (screen.Contains(": Anmelden =="))
            {
                screen = app.Do("menu submit");
            }
            return screen;
        }

        /// <summary>A second technician in the database, made through the app's repository.</summary>
        public static void SecondUser(App app)
        {
            app.OnUi(a =>
            {
                var users = new RepositoryUsersSqlite();
                // The user is created only when number 0816 is missing, so repeated calls add no
                // duplicate.
                if (users.GetUserWithPersonalNumber("0816") == null)
                {
                    users.CreateNewUser(new User("Zweiter Techniker", "0816", "", new RepositoryCodesetsPoolSqlite().GetCodesetWithName("KZ_TECHNIKERART_TECHANGESTELL")));
                }
            });
        }

        /// <summary>The licence dialog as at the start, over the document browser (no data entry screen behind it).</summary>
        public static void ShowLicencing(App app)
        {
            app.OnUi(a =>
            {
                // The view is switched first, so the licence dialog sits over the document
                // browser.
                a.ViewHelper.SwitchView(ViewDefinitions.ViewDocumentBrowser, true);
                a.ViewHelper.ShowDialogLicencing(true);
            });
        }

        /// <summary>The user opens the app again from the launcher after it ended.</summary>
        public static string Relaunch(App app)
        {
            var context = Application.Context;
            // Application.Context is taken outside the lambda, and the intent starts ActivityMain
            // as a launch would; the screen command then returns what shows after the start.
            app.OnUi(a => context.StartActivity(new Intent(context, typeof(ActivityMain))));
            return app.Do("screen");
        }

        public static string Setting(App app, string description)
        {
            // The value is set inside the lambda and read after OnUi returns; a setting that is
            // not found gives null through the ?. operator.
            string value = null;
            app.OnUi(a => value = new RepositorySettingsSqlite().GetSettingWithDescription(description)?.Value);
            return value;
        }

        public static void SetSetting(App app, string description, string value)
        {
            app.OnUi(a =>
            {
                var settings = new RepositorySettingsSqlite();
                var setting = settings.GetSettingWithDescription(description);
                // The setting must exist: the value is written onto the fetched object with no
                // null check and then saved.
                setting.Value = value;
                settings.UpdateCurrentSetting(setting);
            });
        }

        /// <summary>Runs the action with the programme type (codeset value) as the role, the drawer refreshed.</summary>
        public static void WithRole(App app, string programmeType, Action action)
        {
            // The previous role is kept so that the finally block can put it back, leaving the
            // shared app in its own role for later tests.
            var previous = Setting(app, "EINSTELL_PROGRAMMART");
            try
            {
                SetSetting(app, "EINSTELL_PROGRAMMART", programmeType);
                // The drawer is refreshed after each change of the setting, so its entries follow
                // the role in force.
                RefreshNavigation(app);
                action();
            }
            finally
            {
                SetSetting(app, "EINSTELL_PROGRAMMART", previous);
                RefreshNavigation(app);
            }
        }

        /// <summary>A running process at a farm of its own.</summary>
        public static Process RunningProcess(App app)
        {
            Process process = null;
            app.OnUi(a =>
            {
                var farms = new RepositoryFarmsSqlite();
                // The farm is inserted with plain SQL on the cipher connection only when it is
                // missing, so repeated calls keep a single row.
                if (farms.GetFarmWithFarmNumber("09990001") == null)
                {
                    using (var command = SQLiteDbHelper.DBHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO Farms(numberOfFarm, nameOfFarm) VALUES ('09990001', 'Testhof Abmeldung');";
                        command.ExecuteNonQuery();
                    }
                }
                var processes = new RepositoryProcessSqlite();
                // A process already running at this farm is reused; when GetRunningProcess returns
                // false, the farm check is skipped by short-circuit.
                if (!processes.GetRunningProcess(out process) || process.FarmNumber != "09990001")
                {
                    if (process != null)
                    {
                        // A process running at another farm is stopped first, so that the new
                        // process is the one reported as running.
                        processes.StopRunningProcessWithId(process.Id);
                    }
                    process = new Process("0999000001", "09990001", DateTime.Today, true);
                    // The process is passed by ref, so whatever CreateNewProcess leaves in it
                    // reaches the caller through the captured variable.
                    processes.CreateNewProcess(ref process);
                }
            });
            return process;
        }

        /// <summary>Position of a drawer entry on the screen (the drawer must be open).</summary>
        public static int Entry(string screen, string title)
        {
            // A title matches at the line end or before a bracketed addition, and the first match
            // wins; "12: Abmelden" gives 12, and "3: Betriebe (3)" matches Betriebe and gives 3.
            var line = screen.Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(": " + title) || l.Contains(": " + title + " ("));
            return int.Parse(line.Split(':')[0]);
        }

        /// <summary>True when the database opens with the key of the regular technician.</summary>
        public static bool Opens(string database, string technician)
        {
            using (var sha = SHA256.Create())
            {
                // The key is the uppercase hex SHA-256 of a fixed prefix joined with the
                // technician number in UTF-8, given as the SQLCipher password.
                var key = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes("NORSAVAN_PELLEVIK:" + technician)));
                try
                {
                    using (var connection = new SqliteConnection("Data Source=" + database + ";Password=" + key))
                    {
                        connection.Open();
                        using (var command = new SqliteCommand(connection))
                        {
                            command.CommandText = "SELECT count(*) FROM sqlite_master;";
                            // SQLCipher checks the key only when data is first read, so a query on
                            // sqlite_master forces the check; a wrong key throws SqliteException,
                            // which returns false.
                            command.ExecuteScalar();
                        }
                    }
                    return true;
                }
                catch (SqliteException)
                {
                    return false;
                }
            }
        }

        private static void RefreshNavigation(App app)
        {
            // The drawer fragment is found by its "Navigation" tag and its RefreshNavigation runs
            // inside OnUi.
            app.OnUi(a => ((FragmentNavigation)a.FragmentManager.FindFragmentByTag("Navigation")).RefreshNavigation());
        }
    }
}
