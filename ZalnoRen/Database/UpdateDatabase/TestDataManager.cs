/*
 * Fills the SQLite database with fixed sample data: users, farms, bulls, bull stocks, animals and
 * service fees. Each public Add method builds a list of domain objects and resolves codesets by
 * name through the codeset repository. It looks up users, bulls and farms by numeric id through
 * the other repositories. It then passes the list to a private Create helper, which saves the
 * items one at a time in list order. Because of these id lookups, call order matters: users must
 * be present before farms and animals, and bulls and farms before bull stocks. Only user insertion
 * checks for existing rows and catches SQLite errors; the other helpers hand every item straight
 * to their repository.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
using System;
using System.Collections.Generic;

namespace ZalnoRen.Database.UpdateDatabase
{
    public class TestDataManager
    {
        /// <summary>
        /// Database helper taken from the shared SQLiteDbHelper.DBHelper property; in this class it
        /// is used only for its Logger when a user insert fails.
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        /// <summary>
        /// Each instance creates its own repository objects once; every Add method shares them for
        /// both lookups and saves, so no repository is built per item.
        /// </summary>
        RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        RepositoryBullStocksSqlite _bullStocksRep = new RepositoryBullStocksSqlite();
        RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();
        RepositoryMovementsSqlite _movementsRep = new RepositoryMovementsSqlite();
        RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();

        public TestDataManager()
        {
            // Only the helper is assigned here; the repositories are already set by their field
            // initializers, which run before this body.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Builds seven animals, two on the first farm and five on the second, and saves them
        /// through CreateNewAnimals. Each animal gets its own new Farm object with an explicit id
        /// (1 or 2) instead of a farm loaded from the database. Only the users and codesets are
        /// read from storage, so user ids 1 and 2 must exist when this runs.
        /// </summary>
        public void AddAnimals()
        {
            // Collects all animals first, so every codeset and user lookup finishes before the
            // first insert starts.
            List<Animal> listOfAnimals = new List<Animal> { };
               
            // Farm id 1 is passed explicitly together with user 1; the farm data repeats in the
            // next entry because each animal builds a fresh Farm instance rather than sharing one.
            listOfAnimals.Add(new Animal(
                            new Farm(1, "75111111", "Test Betrieb A", "Bahnhofstrasse", "DE", "80800",
                                "Ortsteil Berlin", "Berlin",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_ABBUCHUNG.ToString()),
                                _usersRep.GetUserWithId(1),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_BB.ToString()))
                                , "276001000000000", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "1", "ANNA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            // Second animal on farm 1; it differs from the first only in the identifier string,
            // the "2", the name, the number and the last name argument.
            listOfAnimals.Add(new Animal(
                            new Farm(1, "75111111", "Test Betrieb A", "Bahnhofstrasse", "DE", "80800",
                                "Ortsteil Berlin", "Berlin",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_ABBUCHUNG.ToString()),
                                _usersRep.GetUserWithId(1),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_BB.ToString()))
                                , "276001000000001", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "2", "INA", "10", "234446", "BILL",
                            DateTime.Now, DateTime.Now));

            // From here on, all five animals use farm id 2 and user 2, with the RECHNUNG payment
            // code, the ROTBUNT code and the EBB code in place of farm 1's values.
            listOfAnimals.Add(new Animal(
                            new Farm(2, "75111112", "Test Betrieb B", "Mozart Strasse", "DE", "80400",
                                "Ortsteil München", "München",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                                _usersRep.GetUserWithId(2),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()))
                                , "276001000000002", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "1", "NINA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            listOfAnimals.Add(new Animal(
                            new Farm(2, "75111112", "Test Betrieb B", "Mozart Strasse", "DE", "80400",
                                "Ortsteil München", "München",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                                _usersRep.GetUserWithId(2),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()))
                                , "276001000000003", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "2", "RITA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            listOfAnimals.Add(new Animal(
                            new Farm(2, "75111112", "Test Betrieb B", "Mozart Strasse", "DE", "80400",
                                "Ortsteil München", "München",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                                _usersRep.GetUserWithId(2),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()))
                                , "276001000000004", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "3", "NINA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            listOfAnimals.Add(new Animal(
                            new Farm(2, "75111112", "Test Betrieb B", "Mozart Strasse", "DE", "80400",
                                "Ortsteil München", "München",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                                _usersRep.GetUserWithId(2),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()))
                                , "276001000000005", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "4", "AKIRA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            // Identifiers run 276001000000000 to 276001000000006 across the seven entries, so each
            // one is distinct, even where names such as "NINA" repeat.
            listOfAnimals.Add(new Animal(
                            new Farm(2, "75111112", "Test Betrieb B", "Mozart Strasse", "DE", "80400",
                                "Ortsteil München", "München",
                                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                                _usersRep.GetUserWithId(2),
                                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()))
                                , "276001000000006", _codesetRep.GetCodesetWithName("KZ_LKZ_DE"), "5", "OLIVIA", "10", "234456", "ALEX",
                            DateTime.Now, DateTime.Now));

            // Inserts happen only after the whole list is built; a lookup that throws earlier
            // means nothing from this method is saved.
            CreateNewAnimals(listOfAnimals);
        }

        /// <summary>
        /// Creates eighteen bulls with numbers 91111111 to 91111128, spread over the three
        /// EvaluatedBull codes BEZAHLT, JA and NEIN, and saves them through CreateBulls. No id is
        /// passed, unlike in AddMuchBulls, so the stored ids come from the repository.
        /// AddBullStocks later looks bulls up by ids up to 16.
        /// </summary>
        public void AddBulls()
        {
            List<Bull> listOFBulls = new List<Bull> { };

            // Every bull gets the same 9 and default(DateTime), which is DateTime.MinValue; only
            // the names, numbers, three-letter codes, colour words and the last number vary.
            listOFBulls.Add(new Bull(
                                     "Arian", "91111111",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "FGB", "DARK", "COOKIE", 9, default(DateTime), 50));
            listOFBulls.Add(new Bull(
                                     "Alex", "91111112",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "RTT", "SUN", "HONEY", 9, default(DateTime), 11));
            listOFBulls.Add(new Bull(
                                      "Anton", "91111113",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "DFS", "DARK", "COOKIE", 9, default(DateTime), 123));

            listOFBulls.Add(new Bull(
                                     "Boris", "91111114",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "SDF", "SUN", "COOKIE", 9, default(DateTime), 123));

            listOFBulls.Add(new Bull(
                                     "Bah", "91111115",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "DSF", "SUN", "HONEY", 9, default(DateTime), 456));

            listOFBulls.Add(new Bull(
                                     "Gorilla", "91111116",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "MBV", "DARK", "COOKIE", 9, default(DateTime), 789));

            listOFBulls.Add(new Bull(
                                     "Genry", "91111117",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "GGV", "DARK", "HONEY", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Fin", "91111118",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "UIO", "SUN", "COOKIE", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Danny", "91111119",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString()),
                                     "ZOU", "DARK", "HONEY", 9, default(DateTime), 78));
            listOFBulls.Add(new Bull(
                                     "Domino", "91111120",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString()),
                                     "ZUI", "MOON", "COOKIE", 9, default(DateTime), 78));
            listOFBulls.Add(new Bull(
                                     "Dmitrij", "91111121",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "RTZ", "DARK", "COOKIE", 9, default(DateTime), 78));

            // The name "Maxim" appears twice, with 91111122 here and 91111126 below, so names are
            // not unique across the list; the numbers are.
            listOFBulls.Add(new Bull(
                                     "Maxim", "91111122",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString()),
                                     "DDD", "MOON", "HONEY", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Michael", "91111123",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString()),
                                     "FFF", "DARK", "CANDY", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Nick", "91111124",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString()),
                                     "EEE", "MOON", "COOKIE", 9, default(DateTime), 78));
            listOFBulls.Add(new Bull(
                                     "Mike", "91111125",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_JA.ToString()),
                                     "FFF", "DARK", "COOKIE", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Maxim", "91111126",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "QQQ", "SUN", "CANDY", 9, default(DateTime), 78));
            listOFBulls.Add(new Bull(
                                     "Neon", "91111127",
                                      _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "DDD", "DARK", "COOKIE", 9, default(DateTime), 78));

            listOFBulls.Add(new Bull(
                                     "Amadeus", "91111128",
                                     _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                     "EWE", "DARK", "CANDY", 9, default(DateTime), 78));

            // Bulls are saved only after every codeset lookup has finished.
            CreateBulls(listOFBulls);
        }

        /// <summary>
        /// Builds twenty-four bull stock entries that pair bulls with ids 1 to 8, 10, 11, 15 and 16
        /// with farms 1 to 4 or with no farm, then saves them through CreateNewBullStocks. The
        /// bulls and farms are loaded from storage, so rows with those ids must exist first, for
        /// example from AddBulls and AddFarms. The third argument is a free string, filled here
        /// sometimes with date-like text and sometimes with codes.
        /// </summary>
        public void AddBullStocks()
        {
            List<BullStocks> listOfBullStocks = new List<BullStocks> { };

            // The order is bull first, then farm, then string, then amount; bull 2 appears both
            // with farm 4 and, two lines below, without a farm.
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(2), _farmsRep.GetFarmWithId(4), "12.14.2015", 10));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(1), _farmsRep.GetFarmWithId(1), "13.09.2010", 10));
            // A null farm is passed on purpose here and in several later entries, so the
            // repository's SaveBullStock has to accept stocks without a farm.
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(2), null, "01.03.2009", 5));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(3), _farmsRep.GetFarmWithId(2), "AR0007899", 13));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(4), null, "BR0007899", 17));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(5), null, "AL6810000", 15));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), _farmsRep.GetFarmWithId(3), "BRK300600", 13));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(7), _farmsRep.GetFarmWithId(1), "BRK300600", 24));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(2), "AL6810000", 34));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(4), null, "13.09.2012", 24));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(5), _farmsRep.GetFarmWithId(1), "09.01.2007", 34));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "10.08.2007", 12));
            // Bull 6 gets several entries in a row, four of them without a farm, so one bull can
            // hold many stock rows.
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "09.07.2010", 45));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "09.11.2013", 45));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "BGG300600", 56));

            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), _farmsRep.GetFarmWithId(1), "TTK300600", 24));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(7), _farmsRep.GetFarmWithId(4), "TTK300600", 13));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(1), "09.11.2013", 14));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(3), "BGG300600", 14));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(4), "09.11.2013", 14));
            // Bull 9 and bulls 12 to 14 are skipped, so not every bull in the database gets a
            // stock.
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(10), null, "10.08.2007", 23));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(11), _farmsRep.GetFarmWithId(3), "BFG3567600", 5));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(15), _farmsRep.GetFarmWithId(1), "BTT67567600", 6));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(16), _farmsRep.GetFarmWithId(2), "RTfg6600", 2));

            CreateNewBullStocks(listOfBullStocks);
        }

        //for testing veterinary checkboxes
        public void AddBullStocksForVeterinary()
        {
            // Uses the same twenty-four bull and farm pairs in the same order as AddBullStocks,
            // but gives each entry a short text and an amount of 0, so each pair gets a second,
            // empty stock.
            List<BullStocks> listOfBullStocks = new List<BullStocks> { };

            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(2), _farmsRep.GetFarmWithId(4), "123", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(1), _farmsRep.GetFarmWithId(1), "456", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(2), null, "789", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(3), _farmsRep.GetFarmWithId(2), "110", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(4), null, "220", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(5), null, "332", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), _farmsRep.GetFarmWithId(3), "566", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(7), _farmsRep.GetFarmWithId(1), "899", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(2), "888", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(4), null, "444", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(5), _farmsRep.GetFarmWithId(1), "555", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "556", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "666", 0));
            // The strings need not be numeric; entries such as "hhh" and "ggg" are stored just
            // like the digit strings above.
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "hhh", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), null, "ggg", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(6), _farmsRep.GetFarmWithId(1), "fff", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(7), _farmsRep.GetFarmWithId(4), "rrr", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(1), "wwww", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(3), "rrrd", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(8), _farmsRep.GetFarmWithId(4), "7896", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(10), null, "iii", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(11), _farmsRep.GetFarmWithId(3), "ttt", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(15), _farmsRep.GetFarmWithId(1), "zzz", 0));
            listOfBullStocks.Add(new BullStocks(_bullRep.GetBullWithId(16), _farmsRep.GetFarmWithId(2), "yyy", 0));

            CreateNewBullStocks(listOfBullStocks);
        }

        /// <summary>
        /// Builds five farms with numbers 75111111 to 75111113, 74111114 and 74111115 and saves
        /// them through CreateNewFarms. This constructor takes no id, unlike the inline farms in
        /// AddAnimals. Users 1, 2 and 3 are loaded as the related user, so they must already be
        /// stored.
        /// </summary>
        public void AddFarms()
        {
            List<Farm> listOfFarms = new List<Farm> { };

            // The first farm uses the GELOESCHT status code, the second NORMAL and the other three
            // GEAENDERT, so all three statuses are covered.
            listOfFarms.Add(new Farm("75111111", "Greta Lind", "Bahnhofstrasse", "DE", "80800", "Ortsteil Berlin", "Berlin",
                 _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_GELOESCHT.ToString()),
                 _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_ABBUCHUNG.ToString()),
                 _usersRep.GetUserWithId(1),
                 _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                 _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString()),
                 _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_BB.ToString()),
                 "+490000000001", "+491500000002"));

            listOfFarms.Add(new Farm("75111112", "Paul Brenner", "Mozart Strasse", "DE", "80400", "Ortsteil München", "München",
                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString()),
                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                _usersRep.GetUserWithId(2),
                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED.ToString()),
                "+490000000001", "+491500000002"));

            listOfFarms.Add(new Farm("75111113", "Kurt Egon Stahl", "Industriestrasse", "DE", "80800", "Ortsteil Franfurkt", "Frankfurt",
                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_GEAENDERT.ToString()),
                 _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_RECHNUNG.ToString()),
                 _usersRep.GetUserWithId(3),
                 _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_NEIN.ToString()),
                 _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString()),
                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_MITGLIED.ToString()),
                 "+490000000001", "+491500000002"));

            // The farm number 74111114 matches the third string given to the first test user in
            // AddTestUser.
            listOfFarms.Add(new Farm("74111114", "Emil Ross", "Puschkin Strasse", "DE", "80800", "Ortsteil Amsterdam", "Amsterdam",
                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_GEAENDERT.ToString()),
                _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_ABBUCHUNG.ToString()),
                _usersRep.GetUserWithId(1),
                _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString()),
                _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString()),
                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_NEIN.ToString()),
                "+490000000001", "+491500000002"));

            // This is the only farm using the PFLICHTBAR payment code; the others use ABBUCHUNG or
            // RECHNUNG.
            listOfFarms.Add(new Farm("74111115", "Karl Mertens", "Bach Strasse", "DE", "80800", "Ortsteil Paris", "Paris",
                _codesetRep.GetCodesetWithName(FarmStatus.KZ_BETRIEBSSTATUS_GEAENDERT.ToString()),
                 _codesetRep.GetCodesetWithName(MethodOfPaymentForFarm.KZ_ZAHLUNGSART_PFLICHTBAR.ToString()),
                 _usersRep.GetUserWithId(2),
                 _codesetRep.GetCodesetWithName(IsFarmMemberOfMlp.KZ_MITGLIEDMLP_NEIN.ToString()),
                 _codesetRep.GetCodesetWithName(FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString()),
                _codesetRep.GetCodesetWithName(IsPaidByFarm.KZ_VORAUSBEZAHLT_EBB.ToString()),
                 "+490000000001", "+491500000002"));

            // Farms are saved in list order, so with sequential ids the first farm in this list
            // would be the one that later lookups by id 1 find.
            CreateNewFarms(listOfFarms);
        }

        /// <summary>
        /// Bulk load: creates 999 bulls with explicit ids 1 to 999 and two stock entries for each,
        /// 1998 stocks in all. All bulls are saved before any stock, because each stock refers to
        /// its bull object.
        /// </summary>
        public void AddMuchBulls()
        {
            List<Bull> listOFBulls = new List<Bull> { };

            List<BullStocks> listOfBullStocks = new List<BullStocks> { };

            // The loop runs for i = 1 to 999; i = 1000 fails the i < 1000 test, so there are 999
            // bulls, not 1000.
            for (int i = 1; i < 1000; i++)
            {
                // The bull number is one higher than its id and zero-padded to eight digits: i = 1
                // gives "00000002" and i = 999 gives "00001000".
                Int64 number = i + 1;

                 
                    // This overload takes the loop index as the bull id, so ids run from 1 to 999,
                    // while every bull shares the name "Amadeus" and the same other attributes.
                    listOFBulls.Add(new Bull(i,
                                         "Amadeus", number.ToString("00000000"),
                                     _codesetRep.GetCodesetWithName(EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString()),
                                         "EWE", "DARK", "CANDY", 9, default(DateTime), 78));
                
            }

            // Each bull gets one stock on farm 1 with amount 10 and one without a farm with amount
            // 15; farm 1 is looked up again on every pass of the loop.
            foreach (var item in listOFBulls)
            {
                // The farm lookup runs 999 times inside the loop, once per bull.
                listOfBullStocks.Add(new BullStocks(item, _farmsRep.GetFarmWithId(1), "12345678", 10));
                listOfBullStocks.Add(new BullStocks(item, null, "456456456", 15));
            }
            // Bulls go in before stocks, so each stock's bull is already saved when SaveBullStock
            // runs.
            CreateBulls(listOFBulls);
            CreateNewBullStocks(listOfBullStocks);
        }

        /// <summary>
        /// Creates three users, each tied to a technician-type codeset, and saves them through
        /// CreateNewUser, which skips any user whose personal number is already stored, so running
        /// this again does not add duplicates.
        /// </summary>
        public void AddTestUser()
        {
            // The three technician-type codesets are fetched once and reused; the names are
            // literals, so they must match stored codeset names exactly.
            Codeset kzTechnikertyp = _codesetRep.GetCodesetWithName("KZ_TECHNIKERART_TIERARZT");
            Codeset kzTechnikertypAngestelter = _codesetRep.GetCodesetWithName("KZ_TECHNIKERART_TECHANGESTELL");
            Codeset kzTechnikertypFreiberufler = _codesetRep.GetCodesetWithName("KZ_TECHNIKERART_TECHFREI");

            List<User> listOfUsers = new List<User> { };

            listOfUsers.Add(new User("Jonas Keller", "4889", "74111114", kzTechnikertypAngestelter));
            // The third string is empty for this user, while the other two carry farm numbers that
            // AddFarms uses.
            listOfUsers.Add(new User("Felix Braun", "4444", "", kzTechnikertyp));
            // The name literal keeps a trailing space as written, so it is saved with that space.
            listOfUsers.Add(new User("Clara Vogt ", "1232", "75111111", kzTechnikertypFreiberufler));

            CreateNewUser(listOfUsers);
        }

        /// <summary>
        /// Inserts two service fees, one per codeset name, with amounts 10 and 20, a start time of
        /// DateTime.Now and null as the last argument. A repository is created locally here because
        /// the class has no service-fee field, and the whole list goes in one repository call
        /// rather than item by item.
        /// </summary>
        public void CreateServiceFeesForImport()
        {
            List<ServiceFee> newServiceFees = new List<ServiceFee>
            {
                new ServiceFee(_codesetRep.GetCodesetWithName("KZ_DL_NUTZUNGPORTIONIERUNG2"), 10, DateTime.Now, null)
             ,  new ServiceFee(_codesetRep.GetCodesetWithName("KZ_DL_INSEMINATION"), 20, DateTime.Now, null)
            };

            // A new repository instance per call; it is not kept after the method returns.
            RepositoryServiceFeeSqlite _serviceFeeSql = new RepositoryServiceFeeSqlite();
            
            _serviceFeeSql.CreateNewServiceFeesInDatabase(newServiceFees);
            
        }

        
        /// <summary>
        /// insert bullswith rep into the database
        /// </summary>
        /// <param name="listOFBulls">Takes a list of new bulls</param>
        private void CreateBulls(List<Bull> listOFBulls)
        {
            // One repository call per bull in list order; any id the repository assigns depends on
            // this order.
            foreach (var bull in listOFBulls)
            {
                _bullRep.SaveNewBull(bull);
            }
        }
        
        /// <summary>
        /// insert new animal into the database
        /// </summary>
        /// <param name="listOfAnimals"> Takes a list of new animals</param>
        private void CreateNewAnimals(List<Domain.Animal> listOfAnimals)
        {

            // The animal repository is created on each call instead of being a field like the
            // others.
            RepositoryAnimalsSqlite _animalsRep = new RepositoryAnimalsSqlite();

            foreach (var animal in listOfAnimals)
            {
                // No check for an existing animal is made here, so each animal in the list is
                // passed straight to SaveNewAnimal.
                _animalsRep.SaveNewAnimal(animal);
            }
        }

        /// <summary>
        /// insert bullStocksrep into the database
        /// </summary>
        /// <param name="listOfBullStocks"> Takes a list of new bullstocks</param>
        private void CreateNewBullStocks(List<BullStocks> listOfBullStocks)
        {
            // Every stock is passed on as it is, including those whose farm is null.
            foreach (var bullStock in listOfBullStocks)
            {
                _bullStocksRep.SaveBullStock(bullStock);
            }
        }

        /// <summary>
        /// insert new farm into the database
        /// </summary>
        /// <param name="listOfFarms"> Takes a list of new farms</param>
        private void CreateNewFarms(List<Farm> listOfFarms)
        {
            foreach (var farm in listOfFarms)
            {
                // Farms are inserted without a check for an existing farm number.
                _farmsRep.SaveNewFarm(farm);
            }
        }

        /// <summary>
        /// insert new users into the database
        /// </summary>
        /// <param name="listOfUsers"> Takes a list of new users</param>
        private void CreateNewUser(List<User> listOfUsers)
        {
            // The try wraps the whole loop, so an SqliteException stops the remaining users from
            // being inserted, while users saved before the failure are not undone here.
            try
            {
                foreach (var user in listOfUsers)
                {
                    // Skips the insert when a user with the same personal number is found, which
                    // makes AddTestUser safe to repeat for users that are already stored.
                    if(_usersRep.GetUserWithPersonalNumber(user.PersonalNumber) == null)
                        _usersRep.CreateNewUser(user);
                }
            }

            catch (Mono.Data.Sqlcipher.SqliteException ex)
            {
                // Only SQLite errors are caught and logged through the helper's logger; the
                // message combines a method tag, a localized resource string and the exception
                // text, and any other exception type passes on to the caller.
                _dbHelper.Logger.ErrorFormat("FillTestDataToDatabase::CreateNewUser" + R.GetString(Resource.String.ExceptionIn) + "ExecuteNoneQueryList(): " + ex.Message);
            } 
        }
    }
}
