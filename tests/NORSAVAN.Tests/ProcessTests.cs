using System;
using System.Linq;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;

namespace NORSAVAN.Tests
{
    /// <summary>
    /// Visits at a farm (processes) driven through the insemination screen: started with imageButton_process, looked
    /// over in the process overview and details, ended with the cash bill.
    /// </summary>
    [Collection("App")]
    public class ProcessTests
    {
        private readonly App _app;

        public ProcessTests(App app)
        {
            _app = app;
        }

        [Fact]
        public void StartedProcessIsListedAndItsDetailsSwitchToEditing()
        {
            // Start asserts the start toast and returns the running process read back from the
            // repository.
            var number = Visit.Start(_app, "111112").Process.ProcessNumber;

            // Waits until the new process number is listed in the overview.
            var overview = _app.WaitFor(number, "menu home", "pick listViewNavigation 6");
            // The row is found by process number, not position. "BS: 0" is awaited as the sign
            // that the details have loaded.
            var details = _app.WaitFor("BS: 0", "pick listWidgetTableView " + Visit.Row(overview, number), "tap actionDetails");
            var editing = _app.Do("tap actionProcessEdit");
            var viewing = _app.Do("menu actionCancel");

            Assert.Contains("== ActivityMain: Vorgang " + number + " ==", details);
            Assert.Contains("75111112 | 0/0 | 0 | 20 |", details);
            // The farm number field appears only while editing.
            Assert.DoesNotContain("editTextFarmNumber", details);
            Assert.Contains("editTextFarmNumber [EditText] 111112", editing);
            Assert.Contains("Menü: actionSave \"Speichern\", actionCancel \"Abbrechen\"", editing);
            Assert.DoesNotContain("editTextFarmNumber", viewing);
            Assert.Contains("Menü: actionUp \"Zurück\"", viewing);
        }

        [Fact]
        public void EditedProcessMovesItsVisitAndCancelsTheOriginal()
        {
            var process = Visit.Start(_app, "111112").Process;
            _app.Do("tap imageButton_process", "dialog positive", "dialog negative");
            var overview = _app.WaitFor(process.ProcessNumber, "menu home", "pick listViewNavigation 6");
            _app.WaitFor("BS: 0", "pick listWidgetTableView " + Visit.Row(overview, process.ProcessNumber), "tap actionDetails");

            // Changing the farm asks for confirmation first, and the positive answer confirms it.
            var asked = _app.Do("tap actionProcessEdit", "type editTextFarmNumber 111111", "menu actionSave");
            _app.Do("dialog positive");

            Assert.Contains("Soll der Vorgang wirklich geändert werden?", asked);
            // the visit fee stands anew at the new farm; the original, cancelled, keeps its farm
            System.Collections.Generic.List<Service> services = null;
            // The repository is read inside OnUi, and the result is carried out through the
            // captured local.
            _app.OnUi(a => services = new RepositoryServicesSqlite().GetServicesWithProcessNumber(process));
            // Sorting the texts makes the check independent of the order the repository returns.
            Assert.Equal(new[] { "75111111 KZ_STATUSBEWSATZ_NEU_UNBEKANNT", "75111112 KZ_STATUSBEWSATZ_STORNO_UNBEKANNT" },
                services.Select(s => s.FarmNumber + " " + s.DatasetStatus.Name).OrderBy(t => t));
        }

        [Fact]
        public void EndingProcessAtCashFarmShowsBillOfVisitAndInsemination()
        {
            var process = Visit.Start(_app, "111113").Process;
            Visit.Inseminate(_app, "45674", "type edittext_bullNumber 91111114", "type edittext_representationType 2");

            var asked = _app.Do("tap imageButton_process");
            var bill = _app.Do("dialog positive");

            Assert.Contains("Soll der Vorgang für den Betrieb 75111113 Kurt Stahl wirklich beendet werden?", asked);
            Assert.Contains("-- Dialog Kassenbeleg --", bill);
            Assert.Contains("textViewFarm [TextView] Kurt Stahl", bill);
            // Fee 15 + 12.75 + 20 = 47.75. Price 47.75 × 1.07 = 51.0925, which the "c" format of
            // the current culture shows as 51,09 € or similar.
            Assert.Contains("textViewFee [TextView] " + (15m + 12.75m + 20m).ToString("c"), bill);
            Assert.Contains("textViewPrice [TextView] " + (47.75m * 1.07m).ToString("c"), bill);
            // Ending the process leaves none running.
            Assert.False(Visit.Running(_app));
            _app.Do("dialog positive");
        }
    }

    /// <summary>Shared steps: a visit started at a farm of the master data, inseminations entered on the screen.</summary>
    internal static class Visit
    {
        /// <summary>The insemination screen with no process running, opened from the drawer's "Neuer Vorgang".</summary>
        public static string Idle(App app)
        {
            app.WithMasterData();
            app.OnUi(a =>
            {
                foreach (var dialog in Android.App.Dialog.Showing.ToList())
                {
                    dialog.Dismiss();
                }
                var processes = new RepositoryProcessSqlite();
                // Stops a process left running, so Start begins with none.
                if (processes.GetRunningProcess(out var running))
                {
                    processes.StopRunningProcessWithId(running.Id);
                }
            });
            return app.Navigate("Neuer Vorgang", "FragmentDataEntryInsemination");
        }

        /// <summary>Starts a new process at farm 75NNNNNN as the user does: farm number, then the process button.</summary>
        public static (string Screen, Process Process) Start(App app, string farmNumber)
        {
            Idle(app);
            // Region 75 and six digits make the farm number 75NNNNNN. Start still answers
            // "negative" if the app reports an existing process.
            var screen = app.Do("type edittext_FarmRegion 75", "type edittext_FarmNumber " + farmNumber, "tap imageButton_process");
            if (screen.Contains("Es gibt bereits einen Vorgang"))
            {
                screen = app.Do("dialog negative");
            }
            Assert.Contains("Toast: Ein neuer Vorgang wurde gestartet.", screen);
            Process process = null;
            // process stays null if the repository reports none running.
            app.OnUi(a => new RepositoryProcessSqlite().GetRunningProcess(out process));
            return (screen, process);
        }

        /// <summary>Animal by its five digits, lactation taken over, animal type 1, then the given commands.</summary>
        public static string Animal(App app, string animal, params string[] commands)
        {
            // Waits for the first list row after the animal number before saving takes it over.
            app.WaitFor("    0: 1 |", "type edittext_AnimalNumber2 " + animal);
            return app.Do(new[] { "menu action_save", "type edittext_animalType 1" }.Concat(commands).ToArray());
        }

        /// <summary>Animal and the given commands, then saved; asserts the toast.</summary>
        public static string Inseminate(App app, string animal, params string[] commands)
        {
            Animal(app, animal, commands);
            var saved = app.Do("menu action_save");
            Assert.Contains("Toast: Die Besamung wurde gespeichert.", saved);
            return saved;
        }

        public static bool Running(App app)
        {
            // Starts as true, so the result reads as running if OnUi never sets it.
            var running = true;
            app.OnUi(a => running = new RepositoryProcessSqlite().GetRunningProcess(out _));
            return running;
        }

        /// <summary>Index of the first list row on the screen that holds the text.</summary>
        public static int Row(string screen, string text)
        {
            // List rows are lines indented four spaces that hold ": ". The index is the text
            // before the first ':' or space, so "    3: Vorgang 12" gives 3. First throws if no
            // row holds the text.
            var rows = screen.Split('\n').Where(l => l.StartsWith("    ") && l.Contains(": ")).ToList();
            var row = rows.First(l => l.Contains(text));
            return int.Parse(row.Trim().Split(':', ' ')[0]);
        }

        /// <summary>The text of a view on the screen ("id [Type] text").</summary>
        public static string Text(string screen, string id)
        {
            var line = screen.Split('\n').First(l => l.StartsWith("  " + id + " ["));
            // Takes the text after "] " and drops " (deaktiviert)", so a disabled view reads the
            // same as an enabled one.
            return line.Substring(line.IndexOf("] ") + 2).Replace(" (deaktiviert)", "");
        }
    }
}
