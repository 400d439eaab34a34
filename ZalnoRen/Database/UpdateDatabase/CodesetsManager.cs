/*
 * Builds a fixed in-memory list of standard codeset rows when the class is constructed. On
 * request, it seeds the codeset table with those rows and reloads the repository's cache. The
 * constructor must run first so the list is filled. ManageRequiredCodesetsInDatabase then asks the
 * repository for all codesets regardless of status and writes the whole list through
 * CreateStandardCodesets only when exactly one row comes back. After that it refreshes the cache,
 * so adding a row here affects only databases that reach the seeding branch.
 */
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
namespace ZalnoRen.Database.UpdateDatabase
{
    /// <summary>
    /// Manages the creation and update of codesets for the database
    /// </summary>
    class CodesetsManager
    {
        /// <summary>
        /// All database work in this class goes through this repository, which is created per
        /// manager instance by the field initializer before the constructor body runs.
        /// </summary>
        RepositoryCodesetsSqlite _codesetsRepo = new RepositoryCodesetsSqlite();

        SQLiteDbHelper _dbHelper;

        /// <summary>
        /// Holds the seed rows in insertion order and is passed whole to the repository, so the
        /// order of the Add calls is the order handed to CreateStandardCodesets.
        /// </summary>
        private List<Codeset> _listOfCodesets = new List<Codeset>();

        public CodesetsManager()
        {
            // Filling the list here means ManageRequiredCodesetsInDatabase always sees the
            // complete seed set; calling this method a second time would append another copy of
            // every row.
            AddNewCodesetToListOfCodesets();
            _dbHelper = SQLiteDbHelper.DBHelper;
        }


        /**
         * Creates standardCodesets in the database if there are none.
         * Gets all codesets -> refreshes cache to actual codesets from database
         */
        public void ManageRequiredCodesetsInDatabase()
        {
            if (_listOfCodesets != null)
            {
                //if there are none codesets in the codeset table
                if (_codesetsRepo.GetAllCodesetsWithAnyStatus().Count == 1)
                {
                    // Example: a repository reporting 1 codeset leads to every row of the list
                    // being passed in one call, while a count of 0 or 2 skips seeding entirely.
                    _codesetsRepo.CreateStandardCodesets(_listOfCodesets);
                }

                // Runs whether or not seeding happened, so the cache reflects the table after any
                // insert made just above.
                _codesetsRepo.RefreshCodesetCache();
            }

        }


        /// <summary>
        /// Appends rows grouped by their first argument; within a group the third argument differs
        /// from row to row, e.g. "0", "1", "2" for KZ_BETRIEBSSTATUS.
        /// </summary>
        private void AddNewCodesetToListOfCodesets()
        {
            if (_listOfCodesets != null)
            {
                // Group names here are string literals while most later keys come from enum
                // ToString(), so renaming one of those enum members changes the text stored for
                // that row.
                _listOfCodesets.Add(new Codeset("PROGRAMMART", UserRole.PROGRAMMART_TECHNIKER.ToString(), "TECHNIKER", "", "", "Techniker", true, false));
                _listOfCodesets.Add(new Codeset("PROGRAMMART", UserRole.PROGRAMMART_TIERARZT.ToString(), "TIERARZT", "", "", "Tierarzt", true, false));
                //UPDATE 1.4 ---------------------
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_TESTBULLENEINSATZ.ToString(), FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_NEIN.ToString(), "0", "", "", "nein", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_TESTBULLENEINSATZ.ToString(), FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_ROTBUNT.ToString(), "1", "", "", "Rotbunt", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_TESTBULLENEINSATZ.ToString(), FarmUsesEvaluatedBulls.KZ_TESTBULLENEINSATZ_SCHWARZROT.ToString(), "2", "", "", "Schwarz- und Rotbunt", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_MITGLIEDMLP.ToString(), IsFarmMemberOfMlp.KZ_MITGLIEDMLP_JA.ToString(), "1", "", "", "Mitglied MLP", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_MITGLIEDMLP.ToString(), IsFarmMemberOfMlp.KZ_MITGLIEDMLP_NEIN.ToString(), "0", "", "", "kein Mitglied MLP", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_BETRIEBSSTATUS.ToString(), FarmStatus.KZ_BETRIEBSSTATUS_NORMAL.ToString(), "0", "", "", "", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_BETRIEBSSTATUS.ToString(), FarmStatus.KZ_BETRIEBSSTATUS_GELOESCHT.ToString(), "1", "", "", "gelöschter Betrieb", true, false));
                _listOfCodesets.Add(new Codeset(FarmProperties.KZ_BETRIEBSSTATUS.ToString(), FarmStatus.KZ_BETRIEBSSTATUS_GEAENDERT.ToString(), "2", "", "", "", true, false));
                // In the KZ_PRUEFBULLE rows the third argument is repeated in the fifth position,
                // except in the last row, which passes empty strings for both.
                _listOfCodesets.Add(new Codeset("KZ_PRUEFBULLE", EvaluatedBull.KZ_PRUEFBULLE_BEZAHLT.ToString(), "B", "", "B", "vorbezahlter Bulle", true, false));
                _listOfCodesets.Add(new Codeset("KZ_PRUEFBULLE", EvaluatedBull.KZ_PRUEFBULLE_JA.ToString(), "P", "", "P", "Prüfbulle", true, false));
                _listOfCodesets.Add(new Codeset("KZ_PRUEFBULLE", EvaluatedBull.KZ_PRUEFBULLE_NEIN.ToString(), "", "", "", "kein Prüfbulle", true, false));

                // The KZ_ZUABGANG values are not contiguous in list order (1–4, then 9–10, 13–14,
                // 11–12, 15); the list position, not the numeric value, decides insertion order.
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_LIEFER_FREI", "1", "", "", "Lieferschein frei verfügbares Sperma", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_LIEFER_VORBEZ", "2", "", "", "Lieferschein vorbezahltes Sperma", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_VERNICHT_FREI", "3", "", "", "Vernichtung frei verfügbares Sperma", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_VERNICHT_VORBEZ", "4", "", "", "Vernichtung vorbezahltes Sperma", true, false));

                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_VERKAUF_FREI", "9", "", "", "Verkauf frei verfügbares Sperma", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_VERKAUF_VORBEZ", "10", "", "", "Verkauf vorbezahltes Sperma", true, false));

                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_INVENT_FREI", "13", "", "", "Inventur frei verfügbares Sperma", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_INVENT_VORBEZ", "14", "", "", "Inventur vorbezahltes Sperma", true, false));

                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_BESAMUNG_FREI", "11", "", "", "Besamung frei verfügbar", true, false));
                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_BESAMUNG_VORBEZ", "12", "", "", "Besamung vorbezahlt", true, false));

                _listOfCodesets.Add(new Codeset("KZ_ZUABGANG", "KZ_ZUABGANG_UMBUCHUNG_VORBEZ", "15", "", "", "Umbuchung vorbezahlt", true, false));


                //UPDATE 1.5 ---------------------
                _listOfCodesets.Add(new Codeset("KZ_TECHNIKERART", "KZ_TECHNIKERART_TECHANGESTELL", "2", "", "", "TechnikerAngestellt", true, true));
                // These rows, together with the KZ_TECHNIKERART row above, are the only ones
                // passing true as the last constructor argument; every other row passes false.
                _listOfCodesets.Add(new Codeset("KZ_ET", "KZ_ET_FRISCH", "1", "", "", "Frischsperma", true, true));
                _listOfCodesets.Add(new Codeset("KZ_ET", "KZ_ET_ET", "2", "", "", "ET", true, true));
                _listOfCodesets.Add(new Codeset("KZ_GRUNDRU", "KZ_GRUNDRU_1", "1", "", "", "Grund 1", true, true));

                //UPDATE 1.9 -----------------------------
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_NEU_UNBEKANNT", "0", "", "Status Bewegungssatz: neu, Satz bei PELLEVIK unbekannt", "", true, false));
                // In the KZ_STATUSBEWSATZ group the descriptive text sits in the fifth argument
                // and the sixth is empty, the reverse of most earlier groups.
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_STORNO_UNBEKANNT", "S", "", "Status Bewegungssatz: Storno, Satz bei PELLEVIK unbekannt", "", true, false));
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_NEU_BEKANNT", "N", "", "Status Bewegungssatz: neu, Satz bei PELLEVIK bekannt", "", true, false));
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_STORNO_BEKANNT", "U", "", "Status Bewegungssatz: Storno, Satz bei PELLEVIK bekannt", "", true, false));
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_GELOESCHT_UNBEKANNT", "L", "", "Status Bewegungssatz: gelöscht, Satz bei PELLEVIK unbekannt", "", true, false));
                _listOfCodesets.Add(new Codeset("KZ_STATUSBEWSATZ", "KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT", "D", "", "Status Bewegungssatz: gelöscht, Satz bei PELLEVIK bekannt", "", true, false));

                // These DATATRANSFER rows use the same group and key names as the DATATRANSFER
                // settings inserted by RequiredDataManager.AddRequiredSettings, which carry the
                // values such as "11:02".
                _listOfCodesets.Add(new Codeset("DATATRANSFER", "DATATRANSFER_TIME", "t", "", "The time when the Datatransfer should be started", "time", true, false));
                _listOfCodesets.Add(new Codeset("DATATRANSFER", "DATATRANSFER_INTERVAL", "i", "", "Valid interval of time between lastUserAction and time to start datatransfer", "interval", true, false));
                _listOfCodesets.Add(new Codeset("DATATRANSFER", "DATATRANSFER_LIMIT", "l", "", "A limited amount of tries per day that should be executed to trasnfer data", "limit", true, false));

            }
        }
    }
}
