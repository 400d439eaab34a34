/*
 * UI tests of the farm screens, driven through the shared App fixture's text commands. Each test
 * reaches its screen through the drawer with master data loaded, acts on it with commands such as
 * tap, pick, type and menu, and checks the text dump that comes back. Rows parses the table out of
 * that dump and TapHeader sorts by a column. OpenFarms saves the farms overview's sort as the
 * first column ascending before navigating, so header taps in one test do not change the starting
 * order of the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Xunit;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

namespace NORSAVAN.Tests
{
    /// <summary>Farms overview, farm selection, farm details and farm storages with the imported farms.</summary>
    [Collection("App")]
    public class FarmsTests
    {
        private readonly App _app;

        public FarmsTests(App app)
        {
            _app = app;
        }

        #region Steps

        /// <summary>Master data there, no dialog open, the navigation entry starting with the title picked.</summary>
        internal static string Open(App app, string entry, string shown)
        {
            app.WithMasterData();
            // Dialogs left by an earlier test are dismissed, so navigation starts from a screen
            // with no dialog on top.
            app.OnUi(a => Dialog.Showing.ToList().ForEach(d => d.Dismiss()));
            return app.Navigate(entry, shown);
        }

        /// <summary>The screen once no progress dialog shows any more.</summary>
        internal static string Idle(App app)
        {
            var screen = app.Do("screen");
            // Polls at most 100 times, 0.2 s apart, for about 20 seconds in total, while the dump
            // still shows a progress dialog. After that the last screen is returned as it is.
            for (var i = 0; i < 100 && screen.Contains("(Fortschritt)"); i++)
            {
                screen = app.Do("wait 0.2");
            }
            return screen;
        }

        /// <summary>The rows of the first table on the screen (texts joined by " | ").</summary>
        internal static string[] Rows(string screen)
        {
            // The table begins after the ListView's line. Its rows are the following lines
            // indented four spaces with a row index, and the prefix "N: " or "N (x) " is cut off.
            // The (x) prefix appears on a selected row, as after picking row 2. For example, "
            // 0: Greta Lind | 75111111 | Berlin" gives "Greta Lind | 75111111 | Berlin".
            return screen.Split('\n').SkipWhile(l => !l.Contains("listWidgetTableView [ListView]")).Skip(1)
                .TakeWhile(l => Regex.IsMatch(l, @"^    \d+")).Select(l => Regex.Replace(l, @"^    \d+(: | \(x\) )", "")).ToArray();
        }

        /// <summary>Taps a column header of the table on the screen (its first child is a margin), as the user sorts.</summary>
        internal static string TapHeader(App app, int column)
        {
            // Child 0 is the margin, so column 2 (Ort) is child 3, matching the header line
            // linearlayoutWidgetTableViewHeader/3.
            return app.Do("tap linearlayoutWidgetTableViewHeader/" + (column + 1));
        }

        private string OpenFarms()
        {
            // Sorting by column 0 ascending gives every test the same start, by name: Greta Lind,
            // Kurt Stahl, Paul Brenner.
            _app.OnUi(a => new SettingsHelper().SaveListSortingType(new TableSortingMode(ViewDefinitions.FarmsOverview, 0, true)));
            return Open(_app, "Betriebe", "Greta Lind");
        }

        #endregion

        [Fact]
        public void FarmsOverviewListsAndSearchesFarms()
        {
            var screen = OpenFarms();
            Assert.Equal("Betriebsübersicht", Regex.Match(screen, "ActivityMain: (.*) ==").Groups[1].Value);
            Assert.Equal(new[] { "Greta Lind | 75111111 | Berlin", "Kurt Stahl | 75111113 | Frankfurt", "Paul Brenner | 75111112 | München" }, Rows(screen));

            Assert.Equal(new[] { "Paul Brenner | 75111112 | München" }, Rows(_app.Do("type menu_action_search pa")));
            // An empty query brings back all three farms.
            Assert.Equal(3, Rows(_app.Do("type menu_action_search ")).Length);
        }

        [Fact]
        public void FarmDetailsShowTheChosenFarm()
        {
            OpenFarms();
            // In name order, row 2 is Paul Brenner.
            _app.Do("pick tableViewWidget 2");
            var details = _app.Do("menu menu_action_details");
            Assert.Contains("Betriebsdetails", details);
            Assert.Contains("textEditTextNumber [EditText] 75111112", details);
            Assert.Contains("editTextName [EditText] Paul Brenner", details);
            Assert.Contains("editTextStreet [EditText] Mozartstraße 2", details);
            Assert.Contains("editTextCity [EditText] München", details);
            Assert.Contains("editTextTechnician [EditText] 4711", details);
            Assert.DoesNotContain("Fehler", details);

            var back = _app.Do("menu action_Save");
            // Saving returns to the overview with the edited farm still selected.
            Assert.Contains("2 (x) Paul Brenner | 75111112", back);
        }

        [Fact]
        public void FarmSelectionHandsTheFarmToTheCaller()
        {
            Open(_app, "Tiere", "Tierübersicht");
            // Region 75 is typed before the selection opens, and WaitFor holds until Kurt Stahl is
            // listed.
            var selection = _app.WaitFor("Kurt Stahl", "type editTextRegion 75", "tap imageButtonSelectFarm");
            Assert.Contains("Betriebsauswahl", selection);

            // The row is looked up by name, so the test does not depend on the order of the
            // selection list.
            var row = Array.FindIndex(Rows(selection), r => r.StartsWith("Kurt Stahl"));
            var animals = _app.Do("pick tableViewWidget " + row, "menu menu_accept");
            Assert.Contains("textViewFarmNameValue [TextView] Kurt Stahl", animals);
            Assert.Contains("editTextNumber [EditText] 111113", animals);
            Assert.DoesNotContain("imageButtonSelectAnimal [ImageButton] (deaktiviert)", animals);

            // Cancelling the selection keeps the farm chosen before.
            var canceled = _app.Do("tap imageButtonSelectFarm", "menu menu_cancel");
            Assert.Contains("Tierübersicht", canceled);
            Assert.Contains("textViewFarmNameValue [TextView] Kurt Stahl", canceled);
        }

        [Fact]
        public void FarmsOverviewSortsByTheTappedColumn()
        {
            var screen = OpenFarms();
            Assert.Contains("linearlayoutWidgetTableViewHeader/3 [TextView] Ort", screen);

            // The first tap on Ort sorts ascending, and a second tap on the same column reverses
            // the order.
            Assert.Equal(new[] { "Berlin", "Frankfurt", "München" }, Rows(TapHeader(_app, 2)).Select(r => r.Split(" | ")[2]));
            Assert.Equal(new[] { "München", "Frankfurt", "Berlin" }, Rows(TapHeader(_app, 2)).Select(r => r.Split(" | ")[2]));
        }

        [Fact]
        public void FarmStoragesListTheStoragesAndPrintThem()
        {
            _app.WithMasterData();
            // the drawer offers the farm storages to the vet (administrator) only
            Steps.WithRole(_app, "TIERARZT", () =>
            {
                var screen = Open(_app, "Betriebslager", "Greta Lind");
                Assert.Contains("Greta Lind | 75111111 | 1 | 2", Rows(screen));
                Assert.Contains("Paul Brenner | 75111112 | 1 | 3", Rows(screen));

                // PDFs are counted before printing, so an older Liste-*.pdf left from another run
                // cannot make the test pass on its own.
                var before = Directory.GetFiles(_app.Storage, "*.pdf", SearchOption.AllDirectories).Length;
                _app.WaitFor("Toast", "menu menu_print");
                var pdfs = Directory.GetFiles(_app.Storage, "Liste-*.pdf", SearchOption.AllDirectories);
                Assert.Contains(pdfs, p => p.Contains(Path.Combine("Lagerorte", "Nach Betrieben")));
                Assert.True(Directory.GetFiles(_app.Storage, "*.pdf", SearchOption.AllDirectories).Length > before);
            });
        }

        #region Rules

        /// <summary>
        /// The search applies to the currently sorted column. After tapping column 1, "7511111"
        /// matches all three farm numbers, listed in number order. After tapping column 2, FRANK
        /// matches Frankfurt regardless of case.
        /// </summary>
        [Theory]
        [InlineData(0, "pa", "Paul Brenner")]
        [InlineData(1, "7511111", "Greta Lind,Paul Brenner,Kurt Stahl")]
        [InlineData(2, "FRANK", "Kurt Stahl")]
        public void SearchFiltersTheSortedColumn(int column, string query, string farms)
        {
            OpenFarms();
            if (column > 0)
            {
                TapHeader(_app, column);
            }
            var found = Rows(_app.Do("type menu_action_search " + query)).Select(r => r.Split(" | ")[0]);
            Assert.Equal(farms, string.Join(",", found));
            // Clears the search, so the filter does not carry over to the next test.
            _app.Do("type menu_action_search ");
        }

        /// <summary>
        /// "7*" is expected to match like "75", "76" matches no farm, and an empty region shows all
        /// three.
        /// </summary>
        [Theory]
        [InlineData("75", 3)]
        [InlineData("7*", 3)]
        [InlineData("76", 0)]
        [InlineData("", 3)]
        public void FarmSelectionShowsTheFarmsOfTheRegion(string region, int count)
        {
            Open(_app, "Tiere", "Tierübersicht");
            _app.WaitFor("Betriebsauswahl", "type editTextRegion " + region, "tap imageButtonSelectFarm");
            // Idle waits for the loading dialog to close before the rows are counted.
            var selection = Idle(_app);
            Assert.Equal(count, Rows(selection).Length);
            _app.Do("menu menu_cancel");
        }

        #endregion
    }
}
