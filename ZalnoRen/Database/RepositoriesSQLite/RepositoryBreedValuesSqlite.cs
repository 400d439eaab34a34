/*
 * Replaces the breed values of all bulls with rows from an imported DataTable and reads them back
 * one bull at a time. The data is kept in two SQLite tables, Zuchtwerte1 and Zuchtwerte2. All work
 * goes through the connection and logger of the shared SQLiteDbHelper instance taken in the
 * constructor. Saving empties both tables and refills them inside one transaction: each DataTable
 * row is split by column position, with indices 0 to 37 going to the first table and index 0 plus
 * 38 to 82 to the second. The bull number at index 0 links the two halves. Reading joins both
 * tables on that number and maps the combined row onto a BreedValues object, and HasBreedValues is
 * that same read tested for null.
 */
using System;
using System.Data;

using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;

using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite {
	/// <summary>
	/// Callers reach this class through IRepositoryBreedValues. It keeps no state beyond the helper
	/// reference, so every call works directly on the current table contents.
	/// </summary>
	public class RepositoryBreedValuesSqlite : IRepositoryBreedValues {
		/// <summary>
		/// Supplies the ConnectionCipher connection used by every statement here and the Logger
		/// that the catch blocks write to; no method opens a connection of its own.
		/// </summary>
		private SQLiteDbHelper _dbHelper;

		/// <summary>
		/// Takes the helper from the static DBHelper property instead of receiving one, so every
		/// instance of this repository shares that same helper and its connection.
		/// </summary>
		public RepositoryBreedValuesSqlite () {
			_dbHelper = SQLiteDbHelper.DBHelper;
		}

		/// <summary>
		/// Expects a DataTable with at least 83 columns in the fixed import order, because values
		/// are read by index up to 82. Returns false when an exception is caught or an insert
		/// reports a negative row count.
		/// </summary>
		public bool SaveImportedBreedValues (DataTable breedValues) {
			// Set to false only by a negative insert count or by the catch block; otherwise the
			// method returns true.
			var result = true;
			// Holds the affected-row count of the most recent insert. Starting at -1 matters for
			// an empty DataTable: no insert runs, the check before commit still sees -1 and rolls
			// back, so the deletes are undone and the previous data stays.
			var saveResult = -1;

			// One transaction spans both deletes and both insert loops, so the two tables are
			// either replaced together or left as they were. The using block disposes it after the
			// commit or rollback.
			using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction ()) {

				// The try covers every statement up to the commit, so any failure on the way
				// reaches the rollback in the catch.
				try {
					// zuerst die alten Daten löschen
					using (var commandDeleteOldData1 = _dbHelper.ConnectionCipher.CreateCommand ()) {
						// Every existing row is removed, not only the rows for bulls in the
						// import, so after a commit the table holds exactly the imported rows.
						commandDeleteOldData1.CommandText = "DELETE FROM Zuchtwerte1;";
						Convert.ToInt32 (commandDeleteOldData1.ExecuteScalar ());
					}
					using (var commandDeleteOldData2 = _dbHelper.ConnectionCipher.CreateCommand ()) {
						// The second table is emptied too, because both tables are refilled from
						// the same rows; otherwise it would keep rows for bull numbers that are no
						// longer in the import.
						commandDeleteOldData2.CommandText = "DELETE FROM Zuchtwerte2;";
						Convert.ToInt32 (commandDeleteOldData2.ExecuteScalar ());
					}

					// Neue Daten anlegen in der Datei1
					using (var commandInsertData = _dbHelper.ConnectionCipher.CreateCommand ()) {
						// The 38 columns listed here map in order to DataTable indices 0 to 37
						// assigned in the loop below. Adding or moving a column means changing
						// this list, the parameter declarations and the index together.
						commandInsertData.CommandText = @"INSERT INTO Zuchtwerte1 ( bullenNummer, genomisch, geburtsdatum, zuechter, besitzer, vater, vaterVater, mutter, mutterVater, mutterMutter, mutterMutterVater, mutterMutterMutter, RZM, RZE, RZS, RZN, RZR, RZG, RZMSicherheit, RZESicherheit, RZSSicherheit, RZNSicherheit, RZRSicherheit, RZGSicherheit, Eigenschaft1, Eigenschaft2, Eigenschaft3, Eigenschaft4, Eigenschaft5, milchKg, fettProz, fettKg, eiweissProz, eiweissKg, milchTyp,koerper, fundament, euter) VALUES ( @bullenNummer, @genomisch, @geburtsdatum, @zuechter, @besitzer, @vater, @vaterVater, @mutter, @mutterVater, @mutterMutter, @mutterMutterVater, @mutterMutterMutter, @RZM, @RZE, @RZS, @RZN, @RZR, @RZG, @RZMSicherheit, @RZESicherheit, @RZSSicherheit, @RZNSicherheit, @RZRSicherheit, @RZGSicherheit, @Eigenschaft1, @Eigenschaft2, @Eigenschaft3, @Eigenschaft4, @Eigenschaft5, @milchKg, @fettProz, @fettKg, @eiweissProz, @eiweissKg, @milchTyp,@koerper, @fundament, @euter);";
						// Parameters are declared once, outside the loop, and only their values
						// change per row, so one command object serves every insert into this
						// table.
						commandInsertData.Parameters.Add ("@bullenNummer", DbType.String);
						commandInsertData.Parameters.Add ("@genomisch", DbType.String);
						commandInsertData.Parameters.Add ("@geburtsdatum", DbType.String);
						commandInsertData.Parameters.Add ("@zuechter", DbType.String);
						commandInsertData.Parameters.Add ("@besitzer", DbType.String);
						commandInsertData.Parameters.Add ("@vater", DbType.String);
						commandInsertData.Parameters.Add ("@vaterVater", DbType.String);
						commandInsertData.Parameters.Add ("@mutter", DbType.String);
						commandInsertData.Parameters.Add ("@mutterVater", DbType.String);
						commandInsertData.Parameters.Add ("@mutterMutter", DbType.String);
						commandInsertData.Parameters.Add ("@mutterMutterVater", DbType.String);
						commandInsertData.Parameters.Add ("@mutterMutterMutter", DbType.String);
						// The RZ values and their Sicherheit counterparts are declared as strings
						// like all other columns of this table, and the loop below applies no
						// conversion before binding them.
						commandInsertData.Parameters.Add ("@RZM", DbType.String);
						commandInsertData.Parameters.Add ("@RZE", DbType.String);
						commandInsertData.Parameters.Add ("@RZS", DbType.String);
						commandInsertData.Parameters.Add ("@RZN", DbType.String);
						commandInsertData.Parameters.Add ("@RZR", DbType.String);
						commandInsertData.Parameters.Add ("@RZG", DbType.String);
						commandInsertData.Parameters.Add ("@RZMSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZESicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZSSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZNSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZRSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZGSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@Eigenschaft1", DbType.String);
						commandInsertData.Parameters.Add ("@Eigenschaft2", DbType.String);
						commandInsertData.Parameters.Add ("@Eigenschaft3", DbType.String);
						commandInsertData.Parameters.Add ("@Eigenschaft4", DbType.String);
						commandInsertData.Parameters.Add ("@Eigenschaft5", DbType.String);
						commandInsertData.Parameters.Add ("@milchKg", DbType.String);
						commandInsertData.Parameters.Add ("@fettProz", DbType.String);
						commandInsertData.Parameters.Add ("@fettKg", DbType.String);
						commandInsertData.Parameters.Add ("@eiweissProz", DbType.String);
						commandInsertData.Parameters.Add ("@eiweissKg", DbType.String);
						commandInsertData.Parameters.Add ("@milchTyp", DbType.String);
						commandInsertData.Parameters.Add ("@koerper", DbType.String);
						commandInsertData.Parameters.Add ("@fundament", DbType.String);
						commandInsertData.Parameters.Add ("@euter", DbType.String);


						// Each row is written here to Zuchtwerte1 and then, with its remaining
						// columns, to Zuchtwerte2 in the second loop; both loops walk the rows in
						// the same order.
						foreach (DataRow row in breedValues.Rows) {
							// Values are taken by position, not by column name, so the DataTable
							// columns must be in exactly the import order. Index 0 is the bull
							// number that also keys the second table and the lookup in
							// GetBreedValues. An empty cell arrives as DBNull and is bound as SQL
							// NULL.
							commandInsertData.Parameters["@bullenNummer"].Value = row.ItemArray.GetValue (0);
							commandInsertData.Parameters["@genomisch"].Value = row.ItemArray.GetValue (1);
							commandInsertData.Parameters["@geburtsdatum"].Value = row.ItemArray.GetValue (2);
							commandInsertData.Parameters["@zuechter"].Value = row.ItemArray.GetValue (3);
							commandInsertData.Parameters["@besitzer"].Value = row.ItemArray.GetValue (4);
							commandInsertData.Parameters["@vater"].Value = row.ItemArray.GetValue (5);
							commandInsertData.Parameters["@vaterVater"].Value = row.ItemArray.GetValue (6);
							commandInsertData.Parameters["@mutter"].Value = row.ItemArray.GetValue (7);
							commandInsertData.Parameters["@mutterVater"].Value = row.ItemArray.GetValue (8);
							commandInsertData.Parameters["@mutterMutter"].Value = row.ItemArray.GetValue (9);
							commandInsertData.Parameters["@mutterMutterVater"].Value = row.ItemArray.GetValue (10);
							commandInsertData.Parameters["@mutterMutterMutter"].Value = row.ItemArray.GetValue (11);
							commandInsertData.Parameters["@RZM"].Value = row.ItemArray.GetValue (12);
							commandInsertData.Parameters["@RZE"].Value = row.ItemArray.GetValue (13);
							commandInsertData.Parameters["@RZS"].Value = row.ItemArray.GetValue (14);
							commandInsertData.Parameters["@RZN"].Value = row.ItemArray.GetValue (15);
							commandInsertData.Parameters["@RZR"].Value = row.ItemArray.GetValue (16);
							commandInsertData.Parameters["@RZG"].Value = row.ItemArray.GetValue (17);
							commandInsertData.Parameters["@RZMSicherheit"].Value = row.ItemArray.GetValue (18);
							commandInsertData.Parameters["@RZESicherheit"].Value = row.ItemArray.GetValue (19);
							commandInsertData.Parameters["@RZSSicherheit"].Value = row.ItemArray.GetValue (20);
							commandInsertData.Parameters["@RZNSicherheit"].Value = row.ItemArray.GetValue (21);
							commandInsertData.Parameters["@RZRSicherheit"].Value = row.ItemArray.GetValue (22);
							commandInsertData.Parameters["@RZGSicherheit"].Value = row.ItemArray.GetValue (23);
							commandInsertData.Parameters["@Eigenschaft1"].Value = row.ItemArray.GetValue (24);
							commandInsertData.Parameters["@Eigenschaft2"].Value = row.ItemArray.GetValue (25);
							commandInsertData.Parameters["@Eigenschaft3"].Value = row.ItemArray.GetValue (26);
							commandInsertData.Parameters["@Eigenschaft4"].Value = row.ItemArray.GetValue (27);
							commandInsertData.Parameters["@Eigenschaft5"].Value = row.ItemArray.GetValue (28);
							commandInsertData.Parameters["@milchKg"].Value = row.ItemArray.GetValue (29);
							commandInsertData.Parameters["@fettProz"].Value = row.ItemArray.GetValue (30);
							commandInsertData.Parameters["@fettKg"].Value = row.ItemArray.GetValue (31);
							commandInsertData.Parameters["@eiweissProz"].Value = row.ItemArray.GetValue (32);
							commandInsertData.Parameters["@eiweissKg"].Value = row.ItemArray.GetValue (33);
							commandInsertData.Parameters["@milchTyp"].Value = row.ItemArray.GetValue (34);
							commandInsertData.Parameters["@koerper"].Value = row.ItemArray.GetValue (35);
							commandInsertData.Parameters["@fundament"].Value = row.ItemArray.GetValue (36);
							commandInsertData.Parameters["@euter"].Value = row.ItemArray.GetValue (37);

							// ExecuteNonQuery returns the number of inserted rows, normally 1.
							// Only a negative count marks the result as failed, and the count is
							// kept in saveResult for the commit decision.
							saveResult = commandInsertData.ExecuteNonQuery ();
							if (saveResult < 0) {
								result = false;
							}
						}
					}

					// Neue Daten anlegen in der Datei2
					using (var commandInsertData = _dbHelper.ConnectionCipher.CreateCommand ()) {

						// Second half of each row: the bull number again, then 18 integer columns
						// and 27 string columns, filled from DataTable index 0 and indices 38 to
						// 82.
						commandInsertData.CommandText = @"INSERT INTO Zuchtwerte2 ( bullenNummer, groesse, milchcharakter, koerpertiefe, staerke, beckenneigung, beckenbreite,  hinterbeinwinklung, klauenwinkel,sprunggelenk,hinterbeinstellung,bewegung,hintereuterhoehe,zentralband, strichplazierungVorne, strichplazierungHinten, vordereuterAufhaengung, eutertiefe,strichlaenge,aAaCode,RZD,RZKm,RZKd, RZDSicherheit, RZKmSicherheit, RZKdSicherheit, RZFit, RZFitSicherheit, RZRobot, RZRobotSicherheit, MilchleistungTochter, MilchleistungBetrieb, ExterieurTochter, ExterieurBetrieb, RZGesund, RZGesundSicherheit, RZRepro, RzReproSicherheit, RZMetabol, RZMetabolSicherheit, RZKlauen,  RZKlauenSicherheit, DDControl, DDControlSicherheit, RZEuterFit, RZEuterFitSicherheit ) VALUES ( @bullenNummer, @groesse, @milchcharakter, @koerpertiefe, @staerke, @beckenneigung, @beckenbreite, @hinterbeinwinklung, @klauenwinkel,@sprunggelenk,@hinterbeinstellung,@bewegung,@hintereuterhoehe,@zentralband, @strichplazierungVorne, @strichplazierungHinten, @vordereuterAufhaengung, @eutertiefe,@strichlaenge, @aAaCode, @RZD,@RZKm,@RZKd, @RZDSicherheit, @RZKmSicherheit, @RZKdSicherheit, @RZFit, @RZFitSicherheit, @RZRobot, @RZRobotSicherheit, @MilchleistungTochter, @MilchleistungBetrieb, @ExterieurTochter, @ExterieurBetrieb, @RZGesund, @RZGesundSicherheit, @RZRepro, @RzReproSicherheit, @RZMetabol, @RZMetabolSicherheit, @RZKlauen,  @RZKlauenSicherheit, @DDControl, @DDControlSicherheit, @RZEuterFit, @RZEuterFitSicherheit )";
						commandInsertData.Parameters.Add ("@bullenNummer", DbType.String);
						// These 18 parameters are typed Int32 and receive the values parsed in the
						// loop. From aAaCode on, the parameters are strings again, as in the first
						// table.
						commandInsertData.Parameters.Add ("@groesse", DbType.Int32);
						commandInsertData.Parameters.Add ("@milchcharakter", DbType.Int32);
						commandInsertData.Parameters.Add ("@koerpertiefe", DbType.Int32);
						commandInsertData.Parameters.Add ("@staerke", DbType.Int32);
						commandInsertData.Parameters.Add ("@beckenneigung", DbType.Int32);
						commandInsertData.Parameters.Add ("@beckenbreite", DbType.Int32);
						commandInsertData.Parameters.Add ("@hinterbeinwinklung", DbType.Int32);
						commandInsertData.Parameters.Add ("@klauenwinkel", DbType.Int32);
						commandInsertData.Parameters.Add ("@sprunggelenk", DbType.Int32);
						commandInsertData.Parameters.Add ("@hinterbeinstellung", DbType.Int32);
						commandInsertData.Parameters.Add ("@bewegung", DbType.Int32);
						commandInsertData.Parameters.Add ("@hintereuterhoehe", DbType.Int32);
						commandInsertData.Parameters.Add ("@zentralband", DbType.Int32);
						commandInsertData.Parameters.Add ("@strichplazierungVorne", DbType.Int32);
						commandInsertData.Parameters.Add ("@strichplazierungHinten", DbType.Int32);
						commandInsertData.Parameters.Add ("@vordereuterAufhaengung", DbType.Int32);
						commandInsertData.Parameters.Add ("@eutertiefe", DbType.Int32);
						commandInsertData.Parameters.Add ("@strichlaenge", DbType.Int32);
						commandInsertData.Parameters.Add ("@aAaCode", DbType.String);
						commandInsertData.Parameters.Add ("@RZD", DbType.String);
						commandInsertData.Parameters.Add ("@RZKm", DbType.String);
						commandInsertData.Parameters.Add ("@RZKd", DbType.String);
						commandInsertData.Parameters.Add ("@RZDSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZKmSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZKdSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZFit", DbType.String);
						commandInsertData.Parameters.Add ("@RZFitSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZRobot", DbType.String);
						commandInsertData.Parameters.Add ("@RZRobotSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@MilchleistungTochter", DbType.String);
						commandInsertData.Parameters.Add ("@MilchleistungBetrieb", DbType.String);
						commandInsertData.Parameters.Add ("@ExterieurTochter", DbType.String);
						commandInsertData.Parameters.Add ("@ExterieurBetrieb", DbType.String);
						commandInsertData.Parameters.Add ("@RZGesund", DbType.String);
						commandInsertData.Parameters.Add ("@RZGesundSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZRepro", DbType.String);
						commandInsertData.Parameters.Add ("@RzReproSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZMetabol", DbType.String);
						commandInsertData.Parameters.Add ("@RZMetabolSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZKlauen", DbType.String);
						commandInsertData.Parameters.Add ("@RZKlauenSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@DDControl", DbType.String);
						commandInsertData.Parameters.Add ("@DDControlSicherheit", DbType.String);
						commandInsertData.Parameters.Add ("@RZEuterFit", DbType.String);
						commandInsertData.Parameters.Add ("@RZEuterFitSicherheit", DbType.String);

						// A row that is already inserted into Zuchtwerte1 but throws here, for
						// example because it has fewer than 83 columns, sends control to the catch
						// block, which rolls back both tables.
						foreach (DataRow row in breedValues.Rows) {
							// Repeats index 0 so that the two halves can be matched on
							// bullenNummer when reading.
							commandInsertData.Parameters["@bullenNummer"].Value = row.ItemArray.GetValue (0);

							// Each integer column is parsed from the value's text. For example,
							// "7" is stored as 7 and "-3" as -3. DBNull (whose text is empty),
							// "3.5", "abc" or a number beyond the Int32 range make TryParse fail
							// and leave 0, so a stored 0 cannot be told apart from a missing or
							// unreadable value.
							var lgroesse = 0;
							Int32.TryParse (row.ItemArray.GetValue (38).ToString (), out lgroesse);
							commandInsertData.Parameters["@groesse"].Value = lgroesse;
							var lmilchcharakter = 0;
							Int32.TryParse (row.ItemArray.GetValue (39).ToString (), out lmilchcharakter);
							commandInsertData.Parameters["@milchcharakter"].Value = lmilchcharakter;
							var lkoerpertiefe = 0;
							Int32.TryParse (row.ItemArray.GetValue (40).ToString (), out lkoerpertiefe);
							commandInsertData.Parameters["@koerpertiefe"].Value = lkoerpertiefe;
							var lstaerke = 0;
							Int32.TryParse (row.ItemArray.GetValue (41).ToString (), out lstaerke);
							commandInsertData.Parameters["@staerke"].Value = lstaerke;
							var lbeckenneigung = 0;
							Int32.TryParse (row.ItemArray.GetValue (42).ToString (), out lbeckenneigung);
							commandInsertData.Parameters["@beckenneigung"].Value = lbeckenneigung;
							var lbeckenbreite = 0;
							Int32.TryParse (row.ItemArray.GetValue (43).ToString (), out lbeckenbreite);
							commandInsertData.Parameters["@beckenbreite"].Value = lbeckenbreite;
							var lhinterbeinwinklung = 0;
							Int32.TryParse (row.ItemArray.GetValue (44).ToString (), out lhinterbeinwinklung);
							commandInsertData.Parameters["@hinterbeinwinklung"].Value = lhinterbeinwinklung;
							var lklauenwinkel = 0;
							Int32.TryParse (row.ItemArray.GetValue (45).ToString (), out lklauenwinkel);
							commandInsertData.Parameters["@klauenwinkel"].Value = lklauenwinkel;
							var lsprunggelenk = 0;
							Int32.TryParse (row.ItemArray.GetValue (46).ToString (), out lsprunggelenk);
							commandInsertData.Parameters["@sprunggelenk"].Value = lsprunggelenk;
							var lhinterbeinstellung = 0;
							Int32.TryParse (row.ItemArray.GetValue (47).ToString (), out lhinterbeinstellung);
							commandInsertData.Parameters["@hinterbeinstellung"].Value = lhinterbeinstellung;
							var lbewegung = 0;
							Int32.TryParse (row.ItemArray.GetValue (48).ToString (), out lbewegung);
							commandInsertData.Parameters["@bewegung"].Value = lbewegung;
							var lhintereuterhoehe = 0;
							Int32.TryParse (row.ItemArray.GetValue (49).ToString (), out lhintereuterhoehe);
							commandInsertData.Parameters["@hintereuterhoehe"].Value = lhintereuterhoehe;
							var lzentralband = 0;
							Int32.TryParse (row.ItemArray.GetValue (50).ToString (), out lzentralband);
							commandInsertData.Parameters["@zentralband"].Value = lzentralband;
							var lstrichplazierungVorne = 0;
							Int32.TryParse (row.ItemArray.GetValue (51).ToString (), out lstrichplazierungVorne);
							commandInsertData.Parameters["@strichplazierungVorne"].Value = lstrichplazierungVorne;
							var plstrichplazierungHinten = 0;
							Int32.TryParse (row.ItemArray.GetValue (52).ToString (), out plstrichplazierungHinten);
							commandInsertData.Parameters["@strichplazierungHinten"].Value = plstrichplazierungHinten;
							var lvordereuterAufhaengung = 0;
							Int32.TryParse (row.ItemArray.GetValue (53).ToString (), out lvordereuterAufhaengung);
							commandInsertData.Parameters["@vordereuterAufhaengung"].Value = lvordereuterAufhaengung;
							var leutertiefe = 0;
							Int32.TryParse (row.ItemArray.GetValue (54).ToString (), out leutertiefe);
							commandInsertData.Parameters["@eutertiefe"].Value = leutertiefe;
							var lstrichlaenge = 0;
							Int32.TryParse (row.ItemArray.GetValue (55).ToString (), out lstrichlaenge);
							commandInsertData.Parameters["@strichlaenge"].Value = lstrichlaenge;
							// From index 56 to 82 the values are bound unchanged, without parsing.
							commandInsertData.Parameters["@aAaCode"].Value = row.ItemArray.GetValue (56);
							commandInsertData.Parameters["@RZD"].Value = row.ItemArray.GetValue (57);
							commandInsertData.Parameters["@RZKm"].Value = row.ItemArray.GetValue (58);
							commandInsertData.Parameters["@RZKd"].Value = row.ItemArray.GetValue (59);
							commandInsertData.Parameters["@RZDSicherheit"].Value = row.ItemArray.GetValue (60);
							commandInsertData.Parameters["@RZKmSicherheit"].Value = row.ItemArray.GetValue (61);
							commandInsertData.Parameters["@RZKdSicherheit"].Value = row.ItemArray.GetValue (62);
							commandInsertData.Parameters["@RZFit"].Value = row.ItemArray.GetValue (63);
							commandInsertData.Parameters["@RZFitSicherheit"].Value = row.ItemArray.GetValue (64);
							commandInsertData.Parameters["@RZRobot"].Value = row.ItemArray.GetValue (65);
							commandInsertData.Parameters["@RZRobotSicherheit"].Value = row.ItemArray.GetValue (66);
							commandInsertData.Parameters["@MilchleistungTochter"].Value = row.ItemArray.GetValue (67);
							commandInsertData.Parameters["@MilchleistungBetrieb"].Value = row.ItemArray.GetValue (68);
							commandInsertData.Parameters["@ExterieurTochter"].Value = row.ItemArray.GetValue (69);
							commandInsertData.Parameters["@ExterieurBetrieb"].Value = row.ItemArray.GetValue (70);
							commandInsertData.Parameters["@RZGesund"].Value = row.ItemArray.GetValue (71);
							commandInsertData.Parameters["@RZGesundSicherheit"].Value = row.ItemArray.GetValue (72);
							commandInsertData.Parameters["@RZRepro"].Value = row.ItemArray.GetValue (73);
							commandInsertData.Parameters["@RzReproSicherheit"].Value = row.ItemArray.GetValue (74);
							commandInsertData.Parameters["@RZMetabol"].Value = row.ItemArray.GetValue (75);
							commandInsertData.Parameters["@RZMetabolSicherheit"].Value = row.ItemArray.GetValue (76);
							commandInsertData.Parameters["@RZKlauen"].Value = row.ItemArray.GetValue (77);
							commandInsertData.Parameters["@RZKlauenSicherheit"].Value = row.ItemArray.GetValue (78);
							commandInsertData.Parameters["@DDControl"].Value = row.ItemArray.GetValue (79);
							commandInsertData.Parameters["@DDControlSicherheit"].Value = row.ItemArray.GetValue (80);
							commandInsertData.Parameters["@RZEuterFit"].Value = row.ItemArray.GetValue (81);
							commandInsertData.Parameters["@RZEuterFitSicherheit"].Value = row.ItemArray.GetValue (82);

							// After this loop saveResult holds the count of the very last
							// Zuchtwerte2 insert, and that count is what the check below looks at.
							saveResult = commandInsertData.ExecuteNonQuery ();
							if (saveResult < 0) {
								result = false;
							}
						}
					}

					// The commit depends only on that last count. With at least one row and a
					// positive last count, the deletes and all inserts are kept. With an empty
					// table (-1) or a zero count, everything in the transaction is undone.
					// Negative counts from earlier inserts change only the returned value.
					if (saveResult > 0) {
						transaction.Commit ();
					} else {
						transaction.Rollback ();

					}

				} catch (Exception e) {
					// Any exception, such as a failing statement or a row with too few columns, is
					// logged with its message only. The transaction is rolled back and false is
					// returned, so the old data stays in place.
					_dbHelper.Logger.ErrorFormat ("RepositoryBreedValues::SaveImportedBreedValues(): " + e.Message);
					transaction.Rollback ();
					result = false;
				}
			}
			return result;

		}

		/// <summary>
		/// Runs the full query and mapping of GetBreedValues and tests only for null. It therefore
		/// returns false both when the bull has no rows and when the read failed with a logged
		/// exception.
		/// </summary>
		public bool HasBreedValues (Bull bull) {
			return GetBreedValues (bull) != null;
		}

		/// <summary>
		/// Returns null when the bull number is missing from either table, because the query needs
		/// a match in both. Any exception, including one from a null bull, is logged and also gives
		/// null.
		/// </summary>
		public BreedValues GetBreedValues (Bull bull) {
			BreedValues breedValues = null;

			try {
				using (var command = new SqliteCommand (_dbHelper.ConnectionCipher)) {
					// Listing both tables with an equality test on bullenNummer for each acts as
					// an inner join, so a bull needs a row in Zuchtwerte1 and a row in
					// Zuchtwerte2. SELECT * returns both bullenNummer columns; the WHERE clause
					// makes them equal, so it does not matter which one the reader returns for
					// that name.
					command.CommandText = @"SELECT * FROM  Zuchtwerte1, Zuchtwerte2  WHERE Zuchtwerte1.bullenNummer=@bullenNummer AND Zuchtwerte2.bullenNummer=@bullenNummer";
					// One named parameter supplies the bull number for both places in the WHERE
					// clause.
					command.Parameters.Add ("@bullenNummer", DbType.String).Value = bull.Number;
					using (var reader = command.ExecuteReader ()) {
						// If a bull number appears more than once in a table, the join yields
						// several rows. For example, two rows in Zuchtwerte1 and one in
						// Zuchtwerte2 give two combined rows; each is mapped, and the last one
						// read is returned.
						while (reader.Read ()) {
							breedValues = TransformReaderToBullCard (reader);
						}
						reader.Close ();
					}
				}
			} catch (Exception e) {
				_dbHelper.Logger.ErrorFormat ("RepositoryBreedValues::GetBreedValues(): " + e.Message);
			}

			// Still null here when no row matched or when the catch block ran.
			return breedValues;
		}


		/// <summary>
		/// Maps one joined row onto BreedValues by column name, so it relies on the SELECT *
		/// returning all columns of both tables. A NULL text field comes back as DBNull, which is
		/// not null, so the != null test passes and DBNull.ToString gives an empty string. The 18
		/// integer columns use IsDBNull and fall back to 0, the same value the import writes for
		/// unparsable input.
		/// </summary>
		private BreedValues TransformReaderToBullCard (SqliteDataReader reader) {
			// A column name missing from the result makes the lookup throw, which reaches the
			// catch in GetBreedValues and produces a null result, so these names must stay in step
			// with both INSERT statements. The column spellings follow the table, not the property
			// names: RzRepro is read from column RZRepro, while RzReproSicherheit is read from
			// column RzReproSicherheit.
			return new BreedValues {
				BullenNummer = reader["bullenNummer"] != null ? reader["bullenNummer"].ToString () : "",
				Genomisch = reader["genomisch"] != null ? reader["genomisch"].ToString () : "",
				Geburtsdatum = reader["geburtsdatum"] != null ? reader["geburtsdatum"].ToString () : "",
				Zuechter = reader["zuechter"] != null ? reader["zuechter"].ToString () : "",
				Besitzer = reader["besitzer"] != null ? reader["besitzer"].ToString () : "",
				Vater = reader["vater"] != null ? reader["vater"].ToString () : "",
				VaterVater = reader["vaterVater"] != null ? reader["vaterVater"].ToString () : "",
				Mutter = reader["mutter"] != null ? reader["mutter"].ToString () : "",
				MutterVater = reader["mutterVater"] != null ? reader["mutterVater"].ToString () : "",
				MutterMutter = reader["mutterMutter"] != null ? reader["mutterMutter"].ToString () : "",
				MutterMutterVater = reader["mutterMutterVater"] != null ? reader["mutterMutterVater"].ToString () : "",
				MutterMutterMutter = reader["mutterMutterMutter"] != null ? reader["mutterMutterMutter"].ToString () : "",
				RZM = reader["RZM"] != null ? reader["RZM"].ToString () : "",
				RZE = reader["RZE"] != null ? reader["RZE"].ToString () : "",
				RZS = reader["RZS"] != null ? reader["RZS"].ToString () : "",
				RZN = reader["RZN"] != null ? reader["RZN"].ToString () : "",
				RZR = reader["RZR"] != null ? reader["RZR"].ToString () : "",
				RZG = reader["RZG"] != null ? reader["RZG"].ToString () : "",
				RZMSicherheit = reader["RZMSicherheit"] != null ? reader["RZMSicherheit"].ToString () : "",
				RZESicherheit = reader["RZESicherheit"] != null ? reader["RZESicherheit"].ToString () : "",
				RZSSicherheit = reader["RZSSicherheit"] != null ? reader["RZSSicherheit"].ToString () : "",
				RZNSicherheit = reader["RZNSicherheit"] != null ? reader["RZNSicherheit"].ToString () : "",
				RZRSicherheit = reader["RZRSicherheit"] != null ? reader["RZRSicherheit"].ToString () : "",
				RZGSicherheit = reader["RZGSicherheit"] != null ? reader["RZGSicherheit"].ToString () : "",
				Eigenschaft1 = reader["Eigenschaft1"] != null ? reader["Eigenschaft1"].ToString () : "",
				Eigenschaft2 = reader["Eigenschaft2"] != null ? reader["Eigenschaft2"].ToString () : "",
				Eigenschaft3 = reader["Eigenschaft3"] != null ? reader["Eigenschaft3"].ToString () : "",
				Eigenschaft4 = reader["Eigenschaft4"] != null ? reader["Eigenschaft4"].ToString () : "",
				Eigenschaft5 = reader["Eigenschaft5"] != null ? reader["Eigenschaft5"].ToString () : "",
				MilchKg = reader["milchKg"] != null ? reader["milchKg"].ToString () : "",
				FettProz = reader["fettProz"] != null ? reader["fettProz"].ToString () : "",
				FettKg = reader["fettKg"] != null ? reader["fettKg"].ToString () : "",
				EiweissProz = reader["eiweissProz"] != null ? reader["eiweissProz"].ToString () : "",
				EiweissKg = reader["eiweissKg"] != null ? reader["eiweissKg"].ToString () : "",
				MilchTyp = reader["milchTyp"] != null ? reader["milchTyp"].ToString () : "",
				Koerper = reader["koerper"] != null ? reader["koerper"].ToString () : "",
				Fundament = reader["fundament"] != null ? reader["fundament"].ToString () : "",
				Euter = reader["euter"] != null ? reader["euter"].ToString () : "",
				Groesse = reader.IsDBNull (reader.GetOrdinal ("groesse")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("groesse")),
				Milchcharakter = reader.IsDBNull (reader.GetOrdinal ("milchcharakter")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("milchcharakter")),
				Koerpertiefe = reader.IsDBNull (reader.GetOrdinal ("koerpertiefe")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("koerpertiefe")),
				Staerke = reader.IsDBNull (reader.GetOrdinal ("staerke")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("staerke")),
				Beckenneigung = reader.IsDBNull (reader.GetOrdinal ("beckenneigung")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("beckenneigung")),
				Beckenbreite = reader.IsDBNull (reader.GetOrdinal ("beckenbreite")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("beckenbreite")),
				Hinterbeinwinklung = reader.IsDBNull (reader.GetOrdinal ("hinterbeinwinklung")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("hinterbeinwinklung")),
				Klauenwinkel = reader.IsDBNull (reader.GetOrdinal ("klauenwinkel")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("klauenwinkel")),
				Sprunggelenk = reader.IsDBNull (reader.GetOrdinal ("sprunggelenk")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("sprunggelenk")),
				Hinterbeinstellung = reader.IsDBNull (reader.GetOrdinal ("hinterbeinstellung")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("hinterbeinstellung")),
				Bewegung = reader.IsDBNull (reader.GetOrdinal ("bewegung")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("bewegung")),
				Hintereuterhoehe = reader.IsDBNull (reader.GetOrdinal ("hintereuterhoehe")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("hintereuterhoehe")),
				Zentralband = reader.IsDBNull (reader.GetOrdinal ("zentralband")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("zentralband")),
				StrichplazierungVorne = reader.IsDBNull (reader.GetOrdinal ("strichplazierungVorne")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("strichplazierungVorne")),
				StrichplazierungHinten = reader.IsDBNull (reader.GetOrdinal ("strichplazierungHinten")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("strichplazierungHinten")),
				VordereuterAufhaengung = reader.IsDBNull (reader.GetOrdinal ("vordereuterAufhaengung")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("vordereuterAufhaengung")),
				Eutertiefe = reader.IsDBNull (reader.GetOrdinal ("eutertiefe")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("eutertiefe")),
				Strichlaenge = reader.IsDBNull (reader.GetOrdinal ("strichlaenge")) ? 0 : reader.GetInt32 (reader.GetOrdinal ("strichlaenge")),
				AAaCode = reader["aAaCode"] != null ? reader["aAaCode"].ToString () : "",
				RZD = reader["RZD"] != null ? reader["RZD"].ToString () : "",
				RZKm = reader["RZKm"] != null ? reader["RZKm"].ToString () : "",
				RZKd = reader["RZKd"] != null ? reader["RZKd"].ToString () : "",
				RZDSicherheit = reader["RZDSicherheit"] != null ? reader["RZDSicherheit"].ToString () : "",
				RZKmSicherheit = reader["RZKmSicherheit"] != null ? reader["RZKmSicherheit"].ToString () : "",
				RZKdSicherheit = reader["RZKdSicherheit"] != null ? reader["RZKdSicherheit"].ToString () : "",
				RZFit = reader["RZFit"] != null ? reader["RZFit"].ToString () : "",
				RZFitSicherheit = reader["RZFitSicherheit"] != null ? reader["RZFitSicherheit"].ToString () : "",
				RZRobot = reader["RZRobot"] != null ? reader["RZRobot"].ToString () : "",
				RZRobotSicherheit = reader["RZRobotSicherheit"] != null ? reader["RZRobotSicherheit"].ToString () : "",
				MilchleistungTochter = reader["MilchleistungTochter"] != null ? reader["MilchleistungTochter"].ToString () : "",
				MilchleistungBetrieb = reader["MilchleistungBetrieb"] != null ? reader["MilchleistungBetrieb"].ToString () : "",
				ExterieurTochter = reader["ExterieurTochter"] != null ? reader["ExterieurTochter"].ToString () : "",
				ExterieurBetrieb = reader["ExterieurBetrieb"] != null ? reader["ExterieurBetrieb"].ToString () : "",
				RZGesund = reader["RZGesund"] != null ? reader["RZGesund"].ToString () : "",
				RZGesundSicherheit = reader["RZGesundSicherheit"] != null ? reader["RZGesundSicherheit"].ToString () : "",
				RzRepro = reader["RZRepro"] != null ? reader["RZRepro"].ToString () : "",
				RzReproSicherheit = reader["RzReproSicherheit"] != null ? reader["RzReproSicherheit"].ToString () : "",
				RZMetabol = reader["RZMetabol"] != null ? reader["RZMetabol"].ToString () : "",
				RZMetabolSicherheit = reader["RZMetabolSicherheit"] != null ? reader["RZMetabolSicherheit"].ToString () : "",
				RZKlauen = reader["RZKlauen"] != null ? reader["RZKlauen"].ToString () : "",
				RZKlauenSicherheit = reader["RZKlauenSicherheit"] != null ? reader["RZKlauenSicherheit"].ToString () : "",
				DDControl = reader["DDControl"] != null ? reader["DDControl"].ToString () : "",
				DDControlSicherheit = reader["DDControlSicherheit"] != null ? reader["DDControlSicherheit"].ToString () : "",
				RZEuterFit = reader["RZEuterFit"] != null ? reader["RZEuterFit"].ToString () : "",
				RZEuterFitSicherheit = reader["RZEuterFitSicherheit"] != null ? reader["RZEuterFitSicherheit"].ToString () : "",
			};
		}
	}
}
