/*
 * Drives the app through text commands sent to the shared App fixture, then checks both the
 * returned screen text and the SQLite repositories, which are read inside OnUi. Destroy and Book
 * build the common booking flow: open the stock screen, read the delivery order number already
 * shown, type a bull, take the first charge, type the portions and add the movement. StockSteps
 * parses the screen dumps: FieldOf takes the value after a field's "[Type]" marker, and Row takes
 * the leading number of an indented list line. Every Open closes the dialogs that are showing
 * before it navigates. All tests share the "App" collection, so stock, movements and inventory
 * entries pile up between tests, and assertions compare before and after values rather than fixed
 * totals.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Xunit;
using ZalnoRen.Database.RepositoriesSQLite;

namespace NORSAVAN.Tests
{
    /// <summary>
    /// Semen stock: charge and delivery order selection, stock movements (destruction of own and prepaid semen),
    /// movements with overview and details, bull storages, inventory, service fees.
    /// </summary>
    [Collection("App")]
    public class StockTests
    {
        /// <summary>
        /// Shared through the "App" collection, so data written by one test is still there in the
        /// next.
        /// </summary>
        private readonly App _app;

        public StockTests(App app)
        {
            _app = app;
            // xUnit builds a new instance for each test, so this call runs before every test.
            _app.WithMasterData();
        }

        #region Jobs

        [Fact]
        public void ChargeSelectionListsTheChargesOfTheBull()
        {
            StockSteps.Open(_app, "Lager", "spinnerMovementType");
            _app.Do("type editTextNumberOfBull 91111112");
            var charges = _app.Do("tap imageButtonSelectCharge");
            Assert.Contains("Chargenauswahl Boris(91111112)", charges);
            // Row 0 of the charge list holds CH-B1; Book always picks row 0, which is why
            // StockMovementDestroysOwnSemen expects CH-B1.
            Assert.Contains("0: CH-B1 |", charges);

            var back = _app.Do("menu MenuActionCancel");
            Assert.Contains("Bestandsbewegungen", back);
        }

        [Fact]
        public void DeliveryOrderSelectionReopensADeliveryOrder()
        {
            var number = Destroy("91111112", 1);
            // Clearing the form means the checks below can pass only if the order is reloaded
            // through the search, not left over on screen.
            _app.Do("tap imageButtonReset");
            var orders = _app.WaitFor(number, "tap imageButtonSearchDeliveryOrder");
            Assert.Contains("Lieferscheine Vernichtung frei verfügbares Sperma", orders);

            // Row turns the order number into the list index; a line "    3: 0042 ..." gives 3.
            var back = _app.Do("pick tableViewDeliveryOrder " + StockSteps.Row(orders, number), "menu action_Save");
            Assert.Contains("editTextDeliveryOrderNumber [EditText] " + number, back);
            Assert.Contains("| Boris | HF |", back);
        }

        [Fact]
        public void StockMovementDestroysOwnSemen()
        {
            // Read before booking, so the check below measures a drop of exactly 2 no matter what
            // earlier tests booked.
            var before = FreeStock("91111112");
            var number = Destroy("91111112", 2);

            Assert.Equal(before - 2, FreeStock("91111112"));
            var movements = Movements(number);
            Assert.Contains(movements, m => m.Bull.Number == "91111112" && m.Portions == 2 && m.ChargeNumber == "CH-B1");
        }

        [Fact]
        public void MovementsOverviewAndDetails()
        {
            var number = Destroy("91111114", 1);
            StockSteps.Open(_app, "Buchungen", "spinner_booking_type");
            // The new delivery order number is the text awaited, so the overview must already list
            // the new movement.
            var overview = _app.WaitFor(number, "menu menu_filter");
            Assert.Contains("Bewegungsübersicht", overview);

            var details = _app.Do("pick widget_tableView " + StockSteps.Row(overview, number), "menu menu_details");
            Assert.Contains("Bewegungsdetails", details);
            Assert.Contains("movementDetails_movementType [TextView] Vernichtung frei verfügbares Sperma", details);
            Assert.Contains("movementDetails_editText_movementNumber [EditText] " + number, details);
            Assert.Contains("1 | Danny | BV", details);
        }

        [Fact]
        public void BullStoragesKeepTheContainer()
        {
            // the drawer offers the bull storages to the vet (administrator) only
            Steps.WithRole(_app, "TIERARZT", () =>
            {
                // The row is found by its text because its position depends on the data.
                var storages = StockSteps.Open(_app, "Bullenlager", "Danny | 91111114");
                var row = StockSteps.Row(storages, "Danny | 91111114");
                // Column 2 of the row opens the container picker, and 7 is typed into it.
                var picker = _app.Do("tap listWidgetTableView/" + row + "/2", "type numberPicker 7");
                Assert.Contains("-- Dialog Behälter --", picker);
                _app.Do("dialog positive");

                int container = 0;
                // Single throws when the bull has no storage or more than one.
                _app.OnUi(a => container = new RepositoryBullStoragesSqlite().GetAllStorages().Single(s => s.BullNumber == "91111114").ContainerFree);
                Assert.Equal(7, container);

                // Counts the PDFs in every subfolder before printing, so the check below expects
                // exactly one new document.
                var documents = Directory.GetFiles(Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Documents"), "*.pdf", SearchOption.AllDirectories).Length;
                _app.WaitFor("No PDF viewer", "menu MenuActionPrint");
                Assert.Equal(documents + 1, Directory.GetFiles(Path.Combine(_app.Storage, "NORSAVAN_PELLEVIK", "Documents"), "*.pdf", SearchOption.AllDirectories).Length);
            });
        }

        [Fact]
        public void InventoryIsSavedAndAskedAgainInTheSameYear()
        {
            // Reads the count through OnUi and returns the value captured by the lambda.
            int Entries()
            {
                int count = 0;
                _app.OnUi(a => count = new RepositoryInventorySqlite().GetAllInventoryEntries(true).Rows.Count);
                return count;
            }

            var before = Entries();
            // the drawer offers the inventory to the farmer's programme (guest) and the vet only
            Steps.WithRole(_app, "EBB", () =>
            {
                StockSteps.Open(_app, "Inventur", "-- Dialog Inventur --");
                var saved = _app.Do("dialog positive");
                // This confirmation shows up when a current-year inventory already exists, for
                // example one saved by an earlier run in the shared app. Answering yes still
                // saves.
                if (saved.Contains("Trotzdem speichern?"))
                {
                    saved = _app.Do("dialog positive");
                }
                Assert.Contains("Der Inventureintrag wurde gespeichert.", saved);
                Assert.Equal(before + 1, Entries());

                StockSteps.Open(_app, "Inventur", "-- Dialog Inventur --");
                var asked = _app.Do("dialog positive");
                // The message contains the current year, so it is built from DateTime.Now.
                Assert.Contains("Für das Jahr " + DateTime.Now.Year + " gibt es bereits eine Inventur. Trotzdem speichern?", asked);
                // Declining must leave the count at before + 1.
                _app.Do("dialog negative");
                Assert.Equal(before + 1, Entries());
            });
        }

        [Fact]
        public void ServiceFeesOverviewListsTheFees()
        {
            // the drawer offers the fees to the farmer's programme (guest) and the vet only
            Steps.WithRole(_app, "EBB", () =>
            {
                var fees = StockSteps.Open(_app, "Gebühren", "Besamung");
                Assert.Contains("FragmentServiceFeesOverview", fees);
                // Fees appear as "name | price €" with a decimal comma.
                Assert.Contains("Besamung | 20,00 €", fees);
                Assert.Contains("Ultraschall Grundpreis | 25,00 €", fees);
            });
        }

        #endregion

        #region Rules

        /// <summary>
        /// Free row: bull 91111112 is offered as Boris and Anton also appears. Prepaid row: bull
        /// 91111111 is offered as Arian, and Boris must not appear for farm 75/111112.
        /// </summary>
        [Theory]
        [InlineData(false, "91111112", "Boris", "Anton")]
        [InlineData(true, "91111111", "Arian", "Boris")]
        public void DestructionBooksOnTheStockOfItsType(bool prepaid, string bull, string shown, string hidden)
        {
            // free semen: every bull is offered; prepaid semen: only the bulls with prepaid stock at the farm
            StockSteps.Open(_app, "Lager", "spinnerMovementType");
            if (prepaid)
            {
                // Spinner index 1 is the prepaid type; the farm typed here is the same one
                // PrepaidStock reads.
                _app.Do("pick spinnerMovementType 1", "type editTextRegionOfFarm 75", "type editTextNumberOfFarm 111112");
            }
            var selection = _app.WaitFor(shown + " | " + bull, "tap imageButtonSearchBull");
            // The hidden bull is listed only when prepaid is false.
            Assert.Equal(!prepaid, selection.Contains(hidden));
            var freeBefore = FreeStock(bull);
            var prepaidBefore = PrepaidStock(bull);
            _app.Do("pick listWidgetTableView " + StockSteps.Row(selection, shown + " | " + bull), "menu action_apply");
            var saved = Book(1);

            Assert.Contains("Die Bewegung wurde angelegt.", saved);
            // Only the stock of the chosen type drops by one. For example, prepaid leaves free
            // stock unchanged and lowers prepaid stock by 1.
            Assert.Equal(prepaid ? freeBefore : freeBefore - 1, FreeStock(bull));
            Assert.Equal(prepaid ? prepaidBefore - 1 : prepaidBefore, PrepaidStock(bull));
        }

        [Theory]
        [InlineData(false, "91111113", "1", "Für diesen Bullen gibt es keinen Bestand.")]
        [InlineData(false, "91111114", "", "Bitte die Portionen eingeben.")]
        [InlineData(true, "91111111", "1", "Bitte einen Betrieb auswählen.")]
        public void DestructionIsRefusedWithoutItsData(bool prepaid, string bull, string portion, string warning)
        {
            var screen = StockSteps.Open(_app, "Lager", "spinnerMovementType");
            // Read before any booking attempt, so an empty Movements(number) proves nothing was
            // stored under this order.
            var number = FieldOf(screen, "editTextDeliveryOrderNumber");
            if (prepaid)
            {
                _app.Do("pick spinnerMovementType 1");
            }
            // An empty portion string types nothing, which triggers the "enter portions" warning.
            screen = _app.Do("type editTextNumberOfBull " + bull, "type editTextPortion " + portion, "tap imageButtonAddMovement");
            Assert.Contains(warning, screen);
            // Dismisses the warning dialog before the repository is queried.
            StockSteps.CloseDialogs(_app);
            Assert.Empty(Movements(number));
        }

        [Fact]
        public void PortionAboveTheStockIsWarned()
        {
            StockSteps.Open(_app, "Lager", "spinnerMovementType");
            // A charge is picked first, so the portions are checked against that charge's stock;
            // 999 exceeds it.
            _app.Do("type editTextNumberOfBull 91111114", "tap imageButtonSelectCharge", "pick TableViewCharges 0", "menu MenuActionOK");
            var screen = _app.Do("type editTextPortion 999");
            Assert.Contains("-- Dialog Achtung --", screen);
            Assert.Contains("Der Bestand reicht für diese Bewegung nicht aus.", screen);
            // Dismisses the warning; nothing is saved, because the movement is never added.
            _app.Do("dialog positive");
        }

        #endregion

        #region Steps

        /// <summary>Destroys own semen of the bull on a new delivery order and returns its number.</summary>
        private string Destroy(string bull, int portions)
        {
            var screen = StockSteps.Open(_app, "Lager", "spinnerMovementType");
            // The stock screen opens with a delivery order number already filled in, and that
            // number is returned once the booking succeeds.
            var number = FieldOf(screen, "editTextDeliveryOrderNumber");
            _app.Do("type editTextNumberOfBull " + bull);
            var saved = Book(portions);
            Assert.Contains("Die Bewegung wurde angelegt.", saved);
            return number;
        }

        /// <summary>Takes the first charge of the chosen bull, types the portions and saves the movement.</summary>
        private string Book(int portions)
        {
            // The bull must already be typed, because the charge list is filled for it;
            // MenuActionOK takes row 0.
            _app.Do("tap imageButtonSelectCharge", "pick TableViewCharges 0", "menu MenuActionOK");
            return _app.Do("type editTextPortion " + portions, "tap imageButtonAddMovement");
        }

        private static string FieldOf(string screen, string id)
        {
            // Dump lines look like "editTextDeliveryOrderNumber [EditText] 123", which yields
            // "123". First throws when the field is missing.
            var line = screen.Split('\n').First(l => l.Contains(id + " ["));
            return line.Substring(line.IndexOf(']') + 1).Trim();
        }

        private int FreeStock(string bull)
        {
            int amount = 0;
            // Adds up Amount over all of the bull's free stock entries, across every charge.
            _app.OnUi(a => amount = new RepositoryBullStocksSqlite().GetFreeBullStocksForCurrentBull(new RepositoryBullsSqlite().GetBullWithNumber(bull)).Sum(s => s.Amount));
            return amount;
        }

        private int PrepaidStock(string bull)
        {
            int amount = 0;
            // Covers only the prepaid stock held for farm 111112 in region 75.
            _app.OnUi(a => amount = new RepositoryBullStocksSqlite().GetPrepaidBullStocksForCurrentBull(new RepositoryBullsSqlite().GetBullWithNumber(bull),
                new RepositoryFarmsSqlite().GetFarmWithNumberAndRegion("111112", "75")).Sum(s => s.Amount));
            return amount;
        }

        private System.Collections.Generic.List<ZalnoRen.Domain.MovementDestructionOfFreeBullStocks> Movements(string number)
        {
            System.Collections.Generic.List<ZalnoRen.Domain.MovementDestructionOfFreeBullStocks> movements = null;
            // Only free-stock destruction movements booked under this delivery order number are
            // returned.
            _app.OnUi(a => movements = new RepositoryMovementsSqlite().GetAllDestructionMovementOfFreeBullStocks(number));
            return movements;
        }

        #endregion
    }

    /// <summary>Steps of the bulls and stock tests.</summary>
    internal static class StockSteps
    {
        /// <summary>Closes what dialogs are open, as the user would.</summary>
        public static void CloseDialogs(App app)
        {
            // Runs the dismissal through the fixture's UI callback.
            app.OnUi(a =>
            {
                // Iterates a snapshot taken with ToList.
                foreach (var dialog in Dialog.Showing.ToList())
                {
                    dialog.Dismiss();
                }
            });
        }

        /// <summary>Opens the screen from its drawer entry and waits for the text.</summary>
        public static string Open(App app, string entry, string text)
        {
            // Closing first stops a dialog left by an earlier step from staying open over the
            // screen being opened.
            CloseDialogs(app);
            return app.Navigate(entry, text);
        }

        /// <summary>The number of the shown list row that holds the text.</summary>
        public static int Row(string screen, string text)
        {
            // List rows are the lines indented by four spaces. After Trim, the number runs up to
            // the first ':' or space, so "    12: CH-B1 | ..." gives 12. First throws when no row
            // holds the text.
            var line = screen.Split('\n').First(l => l.StartsWith("    ") && l.Contains(text)).Trim();
            return int.Parse(line.Substring(0, line.IndexOfAny(new[] { ':', ' ' })));
        }
    }
}
