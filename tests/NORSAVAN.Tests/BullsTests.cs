/*
 * End-to-end tests of the bull screens, from the overview and its PDF list through selection,
 * details, stocks and breed values, each checked against the printed screen text. The constructor
 * loads the master data before every test, so the bulls, charges and farms asserted here are there
 * whatever earlier tests did to the shared app. Screens are reached through StockSteps.Open or the
 * home drawer; list rows are addressed by numbers from StockSteps.Row, and table buttons by a
 * list/row/column address that tap commands take.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace NORSAVAN.Tests
{
    /// <summary>Bulls: overview and its PDF, selection, details, stocks by bull and by farm, stock details, breed values.</summary>
    [Collection("App")]
    public class BullsTests
    {
        private readonly App _app;

        public BullsTests(App app)
        {
            _app = app;
            // xUnit builds a new instance for each test, so this runs before every test.
            _app.WithMasterData();
        }

        #region Jobs

        [Fact]
        public void BullsOverviewFiltersAndPrints()
        {
            // Drawer position 5 opens the bulls overview; waiting for a row of it ensures the list
            // has loaded before the assertions.
            var overview = _app.WaitFor("Danny | 91111114", "menu home", "pick listViewNavigation 5");
            Assert.Contains("Bestand nach Bullen", overview);
            Assert.Contains("Boris | 91111112 | P |", overview);

            // The search term Ar keeps Arian and drops Boris.
            var filtered = _app.Do("type action_search Ar");
            Assert.Contains("Arian | 91111111", filtered);
            Assert.DoesNotContain("Boris", filtered);

            // the list goes to the documents, filed by its name: Bestände/Nach Bullen/Liste-<time>.pdf
            var documents = Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Documents", "Bestände", "Nach Bullen");
            // Earlier lists are counted first, zero when the directory does not exist yet, so
            // exactly one new file is expected whatever ran before.
            var before = Directory.Exists(documents) ? Directory.GetFiles(documents, "Liste-*.pdf").Length : 0;
            // The search is cleared with an empty term before the list is opened, and the wait
            // ends when the screen reports that no PDF viewer is present.
            _app.WaitFor("No PDF viewer", "type action_search ", "menu action_open");
            var lists = Directory.GetFiles(documents, "Liste-*.pdf");
            Assert.Equal(before + 1, lists.Length);
            // its text, read back by poppler's pdftotext: the bulls of the list
            var pdftotext = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", new[] { lists.OrderBy(File.GetLastWriteTime).Last(), "-" }) { RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // pdftotext.
            var text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            Assert.Contains("Arian", text);
            // Danny's number 91111114 in the text shows that the printed list is the full one
            // after the search was cleared, not the filtered one.
            Assert.Contains("91111114", text);
        }

        [Fact]
        public void BullSelectionTakesTheBull()
        {
            // The stock screen opens with its movement-type spinner, and the search button next to
            // the bull field opens the bull selection.
            StockSteps.Open(_app, "Lager", "spinnerMovementType");
            var selection = _app.WaitFor("Danny | 91111114", "tap imageButtonSearchBull");
            Assert.Contains("Bullenauswahl", selection);

            var row = StockSteps.Row(selection, "Boris | 91111112");
            // Picking Boris and applying the choice returns to the stock screen with his name and
            // number filled in.
            var back = _app.Do("pick listWidgetTableView " + row, "menu action_apply");
            Assert.Contains("textViewBullName [TextView] Boris", back);
            Assert.Contains("editTextNumberOfBull [EditText] 91111112", back);
        }

        [Fact]
        public void BullDetailsShowTheBull()
        {
            var overview = StockSteps.Open(_app, "Bullen", "Danny | 91111114");
            var details = _app.Do("pick listWidgetTableView " + StockSteps.Row(overview, "Arian | 91111111"), "menu action_details");
            Assert.Contains("Bullendetails", details);
            Assert.Contains("editTextName [EditText] Arian", details);
            Assert.Contains("editTextFather [EditText] Dark", details);
            Assert.Contains("editTextBreed [EditText] HF", details);
            // The price 25.50 is shown with a decimal comma and no trailing zero.
            Assert.Contains("editTextPrice [EditText] 25,5", details);

            // Back from the details returns to the bulls overview.
            Assert.Contains("Bestand nach Bullen", _app.Do("menu action_back"));
        }

        [Fact]
        public void StocksByBullOpenTheChargesOfABull()
        {
            var stocks = StockSteps.Open(_app, "Bestandsdetails", "Danny | 91111114");
            Assert.Contains("== ActivityMain: Bestandsdetails ==", stocks);

            // Tapping column 3 of Danny's row opens his charges, and the wait ends when charge
            // CH-D1 is shown.
            var details = _app.WaitFor("CH-D1 |", "tap listWidgetTableView/" + StockSteps.Row(stocks, "Danny | 91111114") + "/3");
            Assert.Contains("Danny(91111114)", details);
            Assert.Contains("Bestandsdetails", _app.Do("menu action_back"));
        }

        [Fact]
        public void StockDetailsShowPrepaidStocksPerFarm()
        {
            var overview = StockSteps.Open(_app, "Bullen", "Anton | 91111113");
            // the row's stock button, printed by the host under its address: list, row, column
            var button = "listWidgetTableView/" + StockSteps.Row(overview, "Anton | 91111113") + "/4";
            // Column 4 of Anton's row is a button labelled with his stock, 5 here; tapping it
            // lists that stock farm by farm.
            Assert.Contains(button + " [Button] 5", overview);
            var details = _app.WaitFor("Greta Lind | CH-C1 | 5", "tap " + button);
            Assert.Contains("tableViewBullStocks", details);
        }

        [Fact]
        public void StocksByFarmListThePrepaidBullsOfTheFarm()
        {
            var farms = StockSteps.Open(_app, "Bestand nach Betrieb", "Paul Brenner | 75111112");
            // Accepting a farm row opens its stock list, which fills in later, so the screen is
            // waited on until Arian appears.
            var stocks = _app.Do("pick listWidgetTableView " + StockSteps.Row(farms, "Paul Brenner | 75111112"), "menu menu_accept");
            Assert.Contains("Bestand nach Betrieb", stocks);
            Assert.Contains("textViewFarmName [TextView] Paul Brenner", stocks);
            stocks = _app.WaitFor("Arian | 91111111", "screen");
            // Anton must not be listed for this farm.
            Assert.DoesNotContain("Anton", stocks);
        }

        [Fact]
        public void BreedValuesOfABull()
        {
            var overview = StockSteps.Open(_app, "Bullen", "Arian | 91111111");
            // The surcharges menu item opens the breed values of the picked bull, with breeder,
            // RZG, milk value and the chart.
            var values = _app.Do("pick listWidgetTableView " + StockSteps.Row(overview, "Arian | 91111111"), "menu action_surcharges");
            Assert.Contains("Zuchtwerte", values);
            Assert.Contains("editTextBreeder [EditText] Zuchtbetrieb Lind", values);
            Assert.Contains("textViewBreedValues_RZG [TextView] RZG 131", values);
            Assert.Contains("textViewBreedValues_MilchKg [TextView] +820", values);
            Assert.Contains("breedValuesChart_Charachteristics [WidgetBreedValuesChart]", values);

            // The search item of the breed values menu leads back to the bulls overview.
            Assert.Contains("Bestand nach Bullen", _app.Do("menu breedValuesMenu_search"));
        }

        #endregion

        #region Rules

        [Fact]
        public void BullWithoutBreedValuesIsRefused()
        {
            var overview = StockSteps.Open(_app, "Bullen", "Danny | 91111114");
            // Danny has no breed values, so the same menu item gives a warning while the overview
            // stays behind it; the dialog is closed for the next test.
            var screen = _app.Do("pick listWidgetTableView " + StockSteps.Row(overview, "Danny | 91111114"), "menu action_surcharges");
            Assert.Contains("-- Dialog Warnung --", screen);
            Assert.Contains("Bestand nach Bullen", screen);
            _app.Do("dialog positive");
        }

        #endregion
    }
}
