using System;
using System.Linq;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;
using static NORSAVAN.Tests.FarmsTests;

namespace NORSAVAN.Tests
{
    /// <summary>Animals overview, selection, details, lactation, inspection and recommended mating with the imported animals.</summary>
    [Collection("App")]
    public class AnimalsTests
    {
        private readonly App _app;

        public AnimalsTests(App app)
        {
            _app = app;
        }

        #region Steps

        /// <summary>The animals overview with the farm chosen through the farm selection.</summary>
        private string OpenAnimalsAt(string farm)
        {
            Open(_app, "Tiere", "Tierübersicht");
            var selection = _app.WaitFor(farm, "type editTextRegion 75", "tap imageButtonSelectFarm");
            var row = Array.FindIndex(Rows(selection), r => r.StartsWith(farm));
            return _app.Do("pick tableViewWidget " + row, "menu menu_accept");
        }

        /// <summary>The animal selection of the chosen farm.</summary>
        private string SelectAnimalAt(string farm)
        {
            OpenAnimalsAt(farm);
            _app.Do("tap imageButtonSelectAnimal");
            return Idle(_app);
        }

        /// <summary>The insemination data entry with a running process at Greta Lind.</summary>
        private string InseminationWithProcess()
        {
            _app.WithMasterData();
            _app.OnUi(a => a.ViewHelper.SwitchView(ViewDefinitions.DataEntryInsemination, true));
            var screen = Idle(_app);
            if (screen.Contains("edittext_AnimalNumber2 [EditText]  (deaktiviert)"))
            {
                var selection = _app.WaitFor("Greta Lind", "tap imageButton_selectFarm");
                _app.Do("pick tableViewWidget " + Array.FindIndex(Rows(selection), r => r.StartsWith("Greta Lind")), "menu menu_accept");
                screen = _app.WaitFor("Vorgang wurde gestartet", "tap imageButton_process");
            }
            Assert.Contains("textview_farmName [TextView] Greta Lind", screen);
            return screen;
        }

        #endregion

        [Fact]
        public void AnimalsOverviewShowsTheChosenAnimal()
        {
            var selection = SelectAnimalAt("Greta Lind");
            Assert.Contains("ANNA | 12", selection);

            var animal = _app.Do("pick tableView 0", "menu action_select");
            Assert.Contains("Tierübersicht", animal);
            Assert.Contains("textViewNameValue [TextView] ANNA (DE00 0912345671)", animal);
            Assert.Contains("editTextEarTag [EditText] 12", animal);
            Assert.Contains("editTextFather [EditText] Arian, 10, 91111111", animal);
            Assert.DoesNotContain("imageButtonRecommendedCopulation [ImageButton] (deaktiviert)", animal);
        }

        [Fact]
        public void AnimalSelectionListsTheAnimalsOfTheFarm()
        {
            var selection = SelectAnimalAt("Greta Lind");
            Assert.Contains("Tierauswahl Greta Lind(75111111)", selection);
            Assert.Contains("textViewAnimalCount [TextView] 2", selection);
            Assert.Equal(new[] { "ANNA | 12", "BELLA | 13" }, Rows(selection).Select(r => string.Join(" | ", r.Split(" | ").Take(2))));

            Assert.Equal(new[] { "BELLA" }, Rows(_app.Do("type action_search be")).Select(r => r.Split(" | ")[0]));
            _app.Do("type action_search ");
            var back = _app.Do("menu action_close");
            Assert.Contains("Tierübersicht", back);
            Assert.Contains("textViewNameValue [TextView] \n", back.Replace("\r", ""));
        }

        [Fact]
        public void AnimalDetailsSaveTheEditedAnimal()
        {
            SelectAnimalAt("Kurt Stahl");
            var details = _app.Do("pick tableView 0", "menu action_edit");
            Assert.Contains("Tier bearbeiten Kurt Stahl(75111113)", details);
            Assert.Contains("editTextName [EditText] RITA", details);
            Assert.Contains("editTextBarnNumber [EditText] 2", details);

            try
            {
                var saved = _app.Do("type editTextName RIKE", "menu action_save");
                Assert.Contains("Toast: ", saved);
                Assert.Contains("RIKE | 2", Idle(_app));
                string name = null;
                _app.OnUi(a => name = new RepositoryAnimalsSqlite().GetAnimalWithEarnumberAndFarmnumber("276000912345674", "75111113").Name);
                Assert.Equal("RIKE", name);
            }
            finally
            {
                _app.Do("pick tableView 0", "menu action_edit", "type editTextName RITA", "menu action_save");
            }
        }

        [Fact]
        public void RecommendedMatingShowsTheBullsAndTheirStock()
        {
            SelectAnimalAt("Greta Lind");
            _app.Do("pick tableView 0", "menu action_select");
            var mating = _app.Do("tap imageButtonRecommendedCopulation");
            Assert.Contains("-- Dialog Anpaarungsvorschläge --", mating);
            // bull, name, free and prepaid stock (other tests book the stock)
            var rows = Rows(mating.Substring(mating.IndexOf("Anpaarungsvorschläge")));
            Assert.Equal(new[] { "91111111 | Arian", "91111112 | Boris" }, rows.Select(r => string.Join(" | ", r.Split(" | ").Take(2))));
            Assert.All(rows, r => Assert.Matches(@"^\d+ \| [A-Za-z]+ \| \d+ \| \d+$", r));
            Assert.DoesNotContain("Anpaarungsvorschläge", _app.Do("dialog positive"));
        }

        [Fact]
        public void LactationOffersTheNextInsemination()
        {
            InseminationWithProcess();
            _app.Do("type edittext_AnimalNumber2 45671");
            var lactation = Idle(_app);
            Assert.Contains("Laktationen", lactation);
            Assert.Contains("editTextAnimal [EditText] ANNA (DE00 0912345671)", lactation);
            Assert.StartsWith("1 | ", Rows(lactation).Last());

            _app.Do("pick tableView " + (Rows(lactation).Length - 1), "type numberPicker 3", "dialog positive");
            Assert.StartsWith("3 | ", Rows(Idle(_app)).Last());
            var entry = _app.Do("menu action_save");
            Assert.Contains("Erfassen", entry);
            Assert.Contains("textview_animalName [TextView] ANNA", entry);
        }

        [Fact]
        public void InspectionListsTheAnimalsOfTheRunningProcess()
        {
            InseminationWithProcess();
            _app.Do("menu modeInseminationBEDIENUNG");
            _app.Do("tap imagebuttonShowAnimalInspection");
            var inspection = Idle(_app);
            Assert.Contains("Trächtigkeitsuntersuchung", inspection);
            Assert.Contains("textViewFarm [TextView] 75111111 Greta Lind", inspection);
            Assert.Contains("textViewAnimalCount [TextView] 0", inspection);

            Assert.Contains("FragmentDataEntryService", _app.Do("menu action_close"));
        }

        #region Rules

        [Fact]
        public void RecommendedMatingWithoutProposalsSaysSo()
        {
            SelectAnimalAt("Paul Brenner");
            _app.Do("pick tableView 0", "menu action_select");
            var message = _app.Do("tap imageButtonRecommendedCopulation");
            Assert.DoesNotContain("Anpaarungsvorschläge", message);
            Assert.Contains("-- Dialog", message);
            _app.Do("dialog positive");
        }

        [Theory]
        [InlineData("00", "12345", "", "", "Der erste Teil der Ohrmarke muss siebenstellig sein.")]
        [InlineData("0912345", "123", "", "", "Der zweite Teil der Ohrmarke muss fünfstellig sein.")]
        [InlineData("0912345", "12345", "VIELZULANGE", "", "Der Tiername ist zu lang.")]
        [InlineData("0912345", "12345", "", "12345", "Die Stallnummer ist ungültig.")]
        public void NewAnimalIsCheckedBeforeSaving(string seven, string five, string name, string barn, string message)
        {
            SelectAnimalAt("Paul Brenner");
            Assert.Contains("Tierdetails", _app.Do("menu action_new"));
            var refused = _app.Do("type editTextEarNumberSeven " + seven, "type editTextEarNumberFive " + five,
                "type editTextName " + name, "type editTextBarnNumber " + barn, "menu action_save");
            Assert.Contains("-- Dialog Fehler --\n  " + message, refused.Replace("\r", ""));
            _app.Do("dialog positive", "menu action_cancel");
            int saved = -1;
            _app.OnUi(a => saved = new RepositoryAnimalsSqlite().GetAnimalWithEarnumber("276" + seven + five).Count);
            Assert.Equal(0, saved);
        }

        #endregion
    }
}
