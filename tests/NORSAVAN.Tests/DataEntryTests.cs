/*
 * End-to-end tests of the insemination and service entry screens, each starting a farm visit
 * through Visit.Start and typing into fields named by their ids. Saved records are read back
 * through the SQLite repositories inside App.OnUi, so the assertions check stored values as well
 * as the screen. The theories vary farm, paid-by code, bull and portion to walk through the checks
 * named in the class comment, with the fee read back from the price field.
 */
using System.Linq;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;

namespace NORSAVAN.Tests
{
    /// <summary>
    /// Data entry of inseminations and services and their overview, and the validation chain behind the insemination
    /// screen (paid by, portion and fee, charge, container), driven through the screen's fields.
    /// Master data: farm 75111111 paid by BB (3), 75111112 by member (1), 75111113 not prepaid (0, cash payer);
    /// bulls 91111111 (25.50, free stock and a member stock at 75111112), 91111114 (12.75, one free charge CH-D1);
    /// service fees: insemination 20.00, half portion 10.00, farm visit 15.00.
    /// </summary>
    [Collection("App")]
    public class DataEntryTests
    {
        private readonly App _app;

        public DataEntryTests(App app)
        {
            _app = app;
        }

        [Fact]
        public void InseminationIsSavedWithItsValues()
        {
            // The visit's process number is used to pick out the inseminations saved by this test.
            var process = Visit.Start(_app, "111111").Process;

            // A dialog shown after the bull number is confirmed before the charge and the portion
            // are typed.
            Visit.Inseminate(_app, "45671", "type edittext_bullNumber 91111111", "dialog positive", "type edittext_chargeNumber CH-A1", "type edittext_portion 1");

            Insemination saved = null;
            // Single requires exactly one insemination for the new process.
            _app.OnUi(a => saved = new RepositoryInseminationsSqlite().GetInseminationsWithProcessNumber(process).Single());
            // The farm is paid by BB, so the fee is 0; the stored ear number ends with the typed
            // digits 45671.
            Assert.Equal(("276000912345671", "91111111", "CH-A1", 0m), (saved.EarNumber, saved.BullNumber, saved.ChargeNumber, saved.Fee));
            Assert.Equal(("KZ_PORTTEIL_TEIL1", "KZ_VORAUSBEZAHLT_BB", "KZ_STATUSBEWSATZ_NEU_UNBEKANNT"), (saved.Portion.Name, saved.PaidBy.Name, saved.DatasetStatus.Name));
        }

        [Fact]
        public void ServiceIsSaved()
        {
            var process = Visit.Start(_app, "111112").Process;

            // Switching to service mode and typing the animal fills in the default service and the
            // animal's name.
            var service = _app.Do("menu modeInseminationBEDIENUNG", "type editTextAnimalNumber2 45673");
            var saved = _app.Do("menu menuImageButtonSave");

            Assert.Contains("spinnerService [Spinner] Trächtigkeitsuntersuchung tragend", service);
            Assert.Contains("textViewAnimalNameValue [TextView] NINA", service);
            Assert.Contains("Toast: Die Leistung wurde gespeichert.", saved);
            Service tu = null;
            // The saved service is picked among the process's services by the name of its
            // order-number code.
            _app.OnUi(a => tu = new RepositoryServicesSqlite().GetServicesWithProcessNumber(process).Single(s => s.OrderNumberService.Name == "KZ_DL_TUTRAGEND"));
            Assert.Equal(("276000912345673", 12m), (tu.EarNumber, tu.Fee));
        }

        [Fact]
        public void ServiceTypeChangeOpensTheAnimalAgain()
        {
            Visit.Start(_app, "111112");
            _app.Do("menu modeInseminationBEDIENUNG");

            // Service item 5 disables the animal field; item 6 enables it again.
            var counted = _app.Do("pick spinnerService 5");
            var examined = _app.Do("pick spinnerService 6");

            Assert.Contains("spinnerService [Spinner] Ultraschall Anzahl", counted);
            Assert.Contains("editTextAnimalNumber2 [EditText]  (deaktiviert)", counted);
            Assert.Contains("spinnerService [Spinner] Rektaluntersuchung", examined);
            Assert.DoesNotContain("editTextAnimalNumber2 [EditText]  (deaktiviert)", examined);
        }

        [Fact]
        public void OverviewListsTheEntriesOfTheProcess()
        {
            var process = Visit.Start(_app, "111113").Process;
            Visit.Inseminate(_app, "45674", "type edittext_bullNumber 91111114", "type edittext_representationType 2");

            var overview = _app.Navigate("Erfassungsübersicht", "75111113 | 45674 | ");

            Assert.Contains("== ActivityMain: Erfassungsübersicht ==", overview);
            // The row must hold the farm, the animal, one digit, the bull and today's date as
            // dd.MM.
            Assert.Matches(@"75111113 \| 45674 \| \d \| 91111114 \| " + System.DateTime.Today.ToString("dd.MM") + " ", overview);
            Assert.Contains("75111113 | 0/0 | 0 | 20 |", overview);
            // the running process refuses changes of its entries
            Assert.DoesNotContain("action_dataentry_edit", overview);
        }

        [Theory]
        [InlineData("111113", "2", "Ungültiger Wert: der Betrieb ist kein EBB-Betrieb.")]
        [InlineData("111111", "2", "Ungültiger Zahler: der Betrieb ist BB-Betrieb.")]
        [InlineData("111111", "1", null)]
        public void PaidByMustSuitTheFarm(string farm, string paidBy, string message)
        {
            Visit.Start(_app, farm);

            var screen = _app.Do("type edittext_PaidBy " + paidBy);

            // A null message means no warning may show; Contains with an empty string then passes
            // for any screen, so only the dialog check applies.
            Assert.Equal(message != null, screen.Contains("-- Dialog Warnung --"));
            Assert.Contains(message ?? "", screen);
        }

        [Theory]
        [InlineData("111113", "91111114", "", null, 32.75)]
        [InlineData("111113", "91111114", "1", "Ungültiger Wert für Portion.", 32.75)]
        [InlineData("111111", "91111114", "1", null, 0)]
        [InlineData("111111", "91111114", "2", null, 10)]
        [InlineData("111111", "91111114", "3", "Ungültiger Wert für Portion.", 0)]
        [InlineData("111111", "91111114", "9", "Ungültiger Wert für Portionsteilung.", 0)]
        public void PortionIsCheckedAndTheFeeFollowsPaidByAndPortion(string farm, string bull, string portion, string message, double fee)
        {
            Visit.Start(_app, farm);

            // The animal is chosen by farm: 45674 at farm 111113, 45671 elsewhere.
            var screen = Visit.Animal(_app, farm == "111113" ? "45674" : "45671", "type edittext_bullNumber " + bull, "type edittext_portion " + portion);

            // The fees are double in the attributes, because attributes cannot take decimal
            // constants; converted to decimal and formatted as C2 in the current culture, each
            // must equal the price text. At the cash-paying farm 32.75 is bull 12.75 plus
            // insemination 20.00; a half portion at the BB farm costs the half-portion fee of 10.
            Assert.Equal(((decimal)fee).ToString("C2"), Visit.Text(screen, "edittext_PriceValue"));
            // Both portion errors begin with "Ungültiger Wert", so one check covers both of them.
            Assert.Equal(message != null, screen.Contains("Ungültiger Wert"));
            Assert.Contains(message ?? "", screen);
        }

        [Theory]
        [InlineData("111113", "91111114", "CH-D1")]
        [InlineData("111111", "91111113", "CH-C1")]
        [InlineData("111111", "91111111", "Es wurde keine Charge gefunden.")]
        [InlineData("111112", "91111111", "Chargenauswahl Arian(91111111)")]
        public void ChargeIsFoundForBullAndPaidBy(string farm, string bull, string expected)
        {
            Visit.Start(_app, farm);

            var screen = _app.Do("type edittext_bullNumber " + bull);

            // A charge number is looked for in the charge field and any other text anywhere on the
            // screen, such as no charge found or the charge selection opening.
            Assert.Contains(expected, expected.StartsWith("CH-") ? Visit.Text(screen, "edittext_chargeNumber") : screen);
        }

        [Theory]
        [InlineData("111113", "0", true)]
        [InlineData("111111", "1", false)]
        [InlineData("111111", "0", true)]
        [InlineData("111111", "3", false)]
        public void ContainerIsOpenOnlyWhenNotPrepaid(string farm, string paidBy, bool open)
        {
            Visit.Start(_app, farm);

            var screen = _app.Do("type edittext_PaidBy " + paidBy);

            // The container field must be deactivated exactly when it is not expected to be open,
            // which in these cases is every paid-by code except 0.
            Assert.Equal(!open, screen.Contains("edittext_containerNumber [EditText]  (deaktiviert)"));
        }
    }
}
