/*
 * Reads and writes rows of the Movements table in an encrypted SQLite database through the shared
 * connection of SQLiteDbHelper.DBHelper, and turns each row into a movement domain object. A row
 * stores only keys (personal numbers, farm numbers, a bull number, codeset ids), so three private
 * transform helpers resolve them through four other repositories, and a row becomes an object only
 * when its id is positive and its bull resolves. Query methods build a parameterized command, run
 * a reader through one of those helpers, skip null results, and on an error log it and return what
 * was collected so far. Save methods insert one row each, delete removes by id, and the export
 * path gathers unsent rows (status 0) into a DataTable, after which SetAllMovementsAsSend sets
 * status 1 on every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Implements IRepositoryMovements on top of SQLite. Each instance creates its own four lookup
    /// repositories, so constructing this class also constructs those, and every movement read
    /// through it costs several further lookups.
    /// </summary>
    public class RepositoryMovementsSqlite : IRepositoryMovements
    {

        /// <summary>
        /// Shared helper taken from the static DBHelper property; every command in this class is
        /// created on its ConnectionCipher and every caught error is written to its Logger.
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        /// <summary>
        /// Lookup repositories used only by the transform helpers and by the codeset lookups of the
        /// query methods. TransformReaderToMovement calls them up to nine times per row (five user
        /// or farm lookups, one bull lookup, three codeset lookups), so a query returning 50 rows
        /// triggers up to 450 lookups.
        /// </summary>
        private RepositoryBullsSqlite _bullRep = new RepositoryBullsSqlite();
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();
        private RepositoryFarmsSqlite _farmRep = new RepositoryFarmsSqlite();
        private RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();



        /// <summary>
        /// Only stores the shared helper; no connection is opened and no query runs here, so the
        /// connection must be ready before any other method is called.
        /// </summary>
        public RepositoryMovementsSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }


        /// <summary>
        /// Maps the current row of a SELECT * over Movements into a MovementOfAnyType, reading
        /// columns by position 0 to 16. This relies on the table's column order: id, regular
        /// technician, outflow technician, outflow farm, inflow technician, inflow farm, bull
        /// number, charge number, portions, delivery order number, sequence number, date, booking
        /// type, movement type, reason of loss, insemination dataset, status, which is also the
        /// column order the insert statements below list. Reordering table columns would silently
        /// shift every field. Returns null unless the id is positive and the bull resolves.
        /// </summary>
        private MovementOfAnyType TransformReaderToMovement(SqliteDataReader reader)
        {
            MovementOfAnyType movement = null;
            // A NULL id becomes -1, which the check below turns into a null result, so rows
            // without an id never produce a movement.
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string regularTechnicianNumber = reader.IsDBNull(1) ? "" : reader.GetString(1);
            string outflowTechnicianNumber = reader.IsDBNull(2) ? "" : reader.GetString(2);
            string outflowFarmNumber = reader.IsDBNull(3) ? "" : reader.GetString(3);
            string inflowTechnicianNumber = reader.IsDBNull(4) ? "" : reader.GetString(4);
            string inflowFarmNumber = reader.IsDBNull(5) ? "" : reader.GetString(5);
            // Each NULL text column becomes an empty string and each NULL number becomes 0, so the
            // lookups below always receive a non-null key.
            string bullNumber = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            string chargeNumber = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
            int portions = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
            string deliveryOrderNumber = reader.IsDBNull(9) ? string.Empty : reader.GetString(9);
            int sequenceNumber = reader.IsDBNull(10) ? 0 : reader.GetInt32(10);
            // A NULL date becomes DateTime.MinValue rather than failing, so such a movement still
            // loads but carries the minimum date.
            DateTime date = reader.IsDBNull(11) ? DateTime.MinValue : reader.GetDateTime(11);
            int bookingTypeId = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
            int movementTypeId = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
            int lossReasonId = reader.IsDBNull(14) ? 0 : reader.GetInt32(14);
            string inseminationDataset = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);
            // The save methods write status as 1 for sent and 0 for not sent; GetBoolean turns
            // that integer into true or false, and NULL counts as not sent.
            bool isSend = reader.IsDBNull(16) ? false : reader.GetBoolean(16);

            // Lookups run even for empty numbers; the movement keeps whatever the repositories
            // return for them, null included. Only the bull is checked below, so technicians,
            // farms and codesets may all be null on the result.
            User regularTechnician = _usersRep.GetUserWithPersonalNumber(regularTechnicianNumber);
            User outlowTechnician = _usersRep.GetUserWithPersonalNumber(outflowTechnicianNumber);
            Farm outflowFarm = _farmRep.GetFarmWithFarmNumber(outflowFarmNumber);
            User inflowTechnician = _usersRep.GetUserWithPersonalNumber(inflowTechnicianNumber);
            Farm inflowFarm = _farmRep.GetFarmWithFarmNumber(inflowFarmNumber);
            Bull bull = _bullRep.GetBullWithNumber(bullNumber);
            // Missing codeset columns were mapped to id 0 above, so these calls ask the codeset
            // repository for id 0 and the movement keeps whatever comes back.
            Codeset bookingType = _codesetRep.GetCodesetWithId(bookingTypeId);
            Codeset movementType = _codesetRep.GetCodesetWithId(movementTypeId);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(lossReasonId);

            // The bull is the one reference required for a movement to exist; a row whose bull
            // number no longer resolves is dropped by every caller, since they all skip null
            // results.
            if (id > 0 && bull != null)
            {
                movement = new MovementOfAnyType(id, regularTechnician, outlowTechnician, outflowFarm, inflowTechnician, inflowFarm, bull, chargeNumber, portions, deliveryOrderNumber, sequenceNumber, date, bookingType, movementType, reasonOfLoss, inseminationDataset, isSend);
            }
            return movement;
        }
        /// <summary>
        /// Transform reader into instance of MovementDestructionOfFreeBullStocks.
        /// </summary>
        /// <param name="reader">Instance of SqliteDataReader</param>
        /// <returns></returns>
        private MovementDestructionOfFreeBullStocks TransforReaderToMovementDestructionOfFreeBullStocks(SqliteDataReader reader)
        {

            // The movement type is not read from the row: it is looked up by the enum member's
            // name, so every object built here carries that codeset whatever the row's
            // movementType column holds. The callers filter by the same type in SQL, so the two
            // agree for their rows.
            Codeset movementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString());

            MovementDestructionOfFreeBullStocks movement = null;
            // int.TryParse sets its out value to 0 when parsing fails, so these -1 starting values
            // are always replaced; a NULL column, whose ToString gives an empty string, therefore
            // ends as 0, and an id of 0 makes the result null below.
            int Id = -1;
            int sequenceNumber = -1;
            int bookingType = -1;
            int reasonOfLostId = -1;
            int portions = -1;
            bool isSend = false;

            // Unlike TransformReaderToMovement, this helper reads columns by name, so it is
            // independent of column order but depends on these exact column names.
            int.TryParse(reader["id"].ToString(), out Id);
            string regularTechnicianNumber = reader["regularTechnician"].ToString();
            string outflowStorageTechnicianNumber = reader["outflowStorageTechnician"].ToString();
            int.TryParse(reader["sequenceNumber"].ToString(), out sequenceNumber);
            int.TryParse(reader["portions"].ToString(), out portions);
            // Parses the date column's text with the current culture; text that does not parse as
            // a date, including the empty string a NULL gives, makes Convert.ToDateTime throw and
            // ends this method.
            DateTime date = Convert.ToDateTime(reader["date"].ToString());
            int.TryParse(reader["bookingType"].ToString(), out bookingType);
            int.TryParse(reader["reasonOfLoss"].ToString(), out reasonOfLostId);
            // bool.TryParse accepts only the words True or False in any case, so isSend becomes
            // true only when the status value's text reads that way; any other text leaves it
            // false.
            bool.TryParse(reader["status"].ToString(), out isSend);

            // The parsed ids feed the codeset lookups; a failed parse gives id 0, and the movement
            // keeps whatever the lookup returns for it.
            Codeset bookingTypeCodes = _codesetRep.GetCodesetWithId(bookingType);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(reasonOfLostId);
            User regularTechnician = _usersRep.GetUserWithPersonalNumber(regularTechnicianNumber);
            User outflowStorageTechnician = _usersRep.GetUserWithPersonalNumber(outflowStorageTechnicianNumber);

            string bullNumber = reader["bullNumber"].ToString();
            // As in the other transform, the bull must resolve for the row to become a movement.
            Bull bull = _bullRep.GetBullWithNumber(bullNumber);

            if (Id > 0 && bull != null)
            {
                // Charge number and delivery order number are passed as raw text; a NULL column
                // arrives as an empty string.
                movement = new MovementDestructionOfFreeBullStocks(Id, regularTechnician, outflowStorageTechnician, bull, reader["chargeNumber"].ToString(), portions, reader["numberOfDeliveryOrder"].ToString(), sequenceNumber, date, bookingTypeCodes, movementType, reasonOfLoss, isSend);
            }

            return movement;
        }

        /// <summary>
        /// Transform reader into instance of MovementDestructionOfPrepaidBullStocks
        /// </summary>
        /// <param name="reader">Instance of SqliteDataReader</param>
        /// <returns></returns>
        private MovementDestructionOfPrepaidBullStocks TransforReaderToMovementDestructionOfPrepaidBullStocks(SqliteDataReader reader)
        {

            MovementDestructionOfPrepaidBullStocks movement = null;
            // Looks the type up by a literal name; the other methods use
            // MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ.ToString(), which yields the same text
            // because an enum member's ToString returns its name.
            Codeset movementType = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_VORBEZ");

            int Id = -1;
            int sequenceNumber = -1;
            int bookingType = -1;
            int reasonOfLostId = -1;
            int portions = -1;
            bool isSend = false;

            int.TryParse(reader["id"].ToString(), out Id);
            string regularTechnicianNumber = reader["regularTechnician"].ToString();
            // Despite its name, this variable holds the outFlowStorageFarm column and is later
            // resolved as a farm; it differs from the next variable only in the case of one
            // letter, so the two are easy to mix up when editing.
            string outFlowStorageTechnicianNumber = reader["outFlowStorageFarm"].ToString();
            string outflowStorageTechnicianNumber = reader["outflowStorageTechnician"].ToString();
            int.TryParse(reader["sequenceNumber"].ToString(), out sequenceNumber);
            int.TryParse(reader["portions"].ToString(), out portions);
            DateTime date = Convert.ToDateTime(reader["date"].ToString());
            int.TryParse(reader["bookingType"].ToString(), out bookingType);
            int.TryParse(reader["reasonOfLoss"].ToString(), out reasonOfLostId);
            bool.TryParse(reader["status"].ToString(), out isSend);

            Codeset bookingTypeCodes = _codesetRep.GetCodesetWithId(bookingType);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(reasonOfLostId);
            User regularTechnician = _usersRep.GetUserWithPersonalNumber(regularTechnicianNumber);
            User outflowStorageTechnician = _usersRep.GetUserWithPersonalNumber(outflowStorageTechnicianNumber);

            string bullNumber = reader["bullNumber"].ToString();
            Bull bull = _bullRep.GetBullWithNumber(bullNumber);

            // The prepaid variant also needs the outflow farm to resolve: a row whose farm number
            // is empty or unknown yields null and is dropped by every caller, even if its bull
            // exists.
            Farm outFlowStorageFarm = _farmRep.GetFarmWithFarmNumber(outFlowStorageTechnicianNumber);
            if (Id > 0 && bull != null && outFlowStorageFarm!=null)
            {
                movement = new MovementDestructionOfPrepaidBullStocks(Id, regularTechnician, outflowStorageTechnician, outFlowStorageFarm, bull, reader["chargeNumber"].ToString(), portions, reader["numberOfDeliveryOrder"].ToString(), sequenceNumber, date, bookingTypeCodes, movementType, reasonOfLoss, isSend);
            }

            return movement;
        }

        /// <summary>
        /// Loads one movement by id through the general transform, so the result is not limited to
        /// destruction types even though the method name says so. Unlike the other queries, this
        /// one catches any exception, so a parse or lookup failure also ends in a log entry and a
        /// null return.
        /// </summary>
        public MovementOfAnyType GetDestructionMovementWithId(int id)
        {
            MovementOfAnyType movement = null;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM Movements WHERE id = @id;";


                    cmd.Parameters.Add("@id", DbType.Int32).Value = id;


                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        // Each row read overwrites the result, so if several rows matched, the
                        // last one wins, and a last row that transforms to null leaves null.
                        while (reader.Read())//Has Rows (First Element) Do Operations
                        {
                            movement = TransformReaderToMovement(reader);

                        }

                        // Closing explicitly before the using block disposes the reader is
                        // harmless; the disposal would close it too.
                        reader.Close();
                    }



                }

            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetDestructionMovementWithId(): " + ex.Message);
                  }
            return movement;
        }
        /// <summary>
        /// Get all available destruction (Abgang Vernichtungen freie Bullen) movements. Filter for existing or not send movements.
        /// </summary>
        /// <param name="searchForNotSend">Search for not existing movements or not.</param>
        /// <returns></returns>
        public List<MovementDestructionOfFreeBullStocks> GetAllDestructionMovementOfFreeBullStocks(bool searchForNotSend = false)
        {
            // The type lookup runs before the query and must return a codeset, because its Id is
            // read when the parameter is bound below.
            Codeset movementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString());

            List<MovementDestructionOfFreeBullStocks> movements = new List<MovementDestructionOfFreeBullStocks>();
            MovementDestructionOfFreeBullStocks move = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    string sqlOrderStatement = "";

                    if (searchForNotSend)
                    {
                        // GROUP BY numberOfDeliveryOrder makes SQLite return one row per delivery
                        // order number, taking the other columns from one row of each group, so
                        // the list holds one representative movement per delivery order. The
                        // string overload below fetches all movements of one delivery order.
                        sqlOrderStatement = "SELECT * FROM Movements WHERE movementType=@movementType AND status=@status GROUP BY numberOfDeliveryOrder;";
                    }
                    else
                    {
                        // Without the status filter, sent and unsent movements of this type are
                        // both listed.
                        sqlOrderStatement = "SELECT * FROM Movements WHERE movementType=@movementType GROUP BY numberOfDeliveryOrder;";
                    }

                    cmd.CommandText = sqlOrderStatement;
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movementType.Id;
                    // The status parameter is added in both branches, but only the statement with
                    // the status filter refers to it; 0 matches rows that have not been sent.
                    cmd.Parameters.Add("@status", DbType.Int32).Value = 0;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            // Rows whose bull no longer resolves come back as null and are left
                            // out, so the list can be shorter than the number of grouped rows.
                            move = TransforReaderToMovementDestructionOfFreeBullStocks(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }


                        }

                        reader.Close();
                    }




                }
            }
            catch (SqliteException ex)
            {
                // Only SqliteException is caught here; the movements collected before the error
                // are still returned.
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfFreeBullStocks(): " + ex.Message);

            }
            return movements;
        }

        /// <summary>
        /// Get all available destruction movements (Abgang Vernichtung vorbez Bullen), which outflow storage farm is not 0.
        /// </summary>
        /// <param name="searchForNotSend">Searches also for not existing (not send) movements.</param>
        /// <returns></returns>
        public List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(bool searchForNotSend = false)
        {
            // Same pattern as the free variant, but restricted to the prepaid destruction type and
            // to rows with an outflow farm.
            Codeset movementType = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_VORBEZ");

            List<MovementDestructionOfPrepaidBullStocks> movements = new List<MovementDestructionOfPrepaidBullStocks>();
            MovementDestructionOfPrepaidBullStocks move = null;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    string sqlOrderStatement = "";

                    if (searchForNotSend)
                    {
                        // outFlowStorageFarm<>0 drops rows whose outflow farm compares equal to 0;
                        // together with the grouping this lists one movement per delivery order.
                        sqlOrderStatement = "SELECT * FROM Movements WHERE movementType=@movementType AND outFlowStorageFarm<>0 AND status=@status GROUP BY numberOfDeliveryOrder;";
                    }
                    else
                    {
                        sqlOrderStatement = "SELECT * FROM Movements WHERE movementType=@movementType AND outFlowStorageFarm<>0 GROUP BY numberOfDeliveryOrder;";
                    }



                    cmd.CommandText = sqlOrderStatement;
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movementType.Id;
                    cmd.Parameters.Add("@status", DbType.Int32).Value = 0;



                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            // The prepaid transform also drops rows whose outflow farm does not
                            // resolve, so the SQL filter and the transform both narrow the result.
                            move = TransforReaderToMovementDestructionOfPrepaidBullStocks(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }

                            move = null;
                        }

                        reader.Close();
                    }




                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfPrepaidBullStocks(): " + ex.Message);

            }
            return movements;
        }
        /// <summary>
        /// Liefert alle Movements mit dem angegebenem NumberOfDeliveryOrder.
        /// </summary>
        /// <param name="numberOfDeliveryOrder">Nummer des Lieferscheins.</param>
        /// <returns></returns>
        public List<MovementDestructionOfFreeBullStocks> GetAllDestructionMovementOfFreeBullStocks(string numberOfDeliveryOrder)
        {
            Codeset movementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString());

            List<MovementDestructionOfFreeBullStocks> movements = new List<MovementDestructionOfFreeBullStocks>();
            MovementDestructionOfFreeBullStocks move = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // Both the type and the exact delivery order text must match; a number stored
                    // with different spacing or leading zeros does not match.
                    cmd.CommandText = "SELECT * FROM Movements WHERE movementType=@movementType AND numberOfDeliveryOrder=@numberOfDeliveryOrder;";
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movementType.Id;
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = numberOfDeliveryOrder;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            move = TransforReaderToMovementDestructionOfFreeBullStocks(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }

                            move = null;
                        }

                        reader.Close();
                    }
                }

            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfPrepaidBullstocks(): " + ex.Message);

            }
            return movements;
        }

        /// <summary>
        /// Liefert alle Movements vom Typ Vernichtung vorb. BS. Sucht nach denen, deren OutflowStorageFarm = Farm.
        /// </summary>
        /// <param name="farm">Betrieb, welcher es verschickt hat.</param>
        /// <returns></returns>
        public List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(Farm farm)
        {
            // The farm must not be null, since its Number is bound below. Results are grouped per
            // delivery order, giving one representative movement for each delivery order this farm
            // sent.
            Codeset movementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ.ToString());

            List<MovementDestructionOfPrepaidBullStocks> movements = new List<MovementDestructionOfPrepaidBullStocks>();
            MovementDestructionOfPrepaidBullStocks move = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    // SQLite column names are case-insensitive, so outflowStorageFarm here refers
                    // to the same column that other statements spell outFlowStorageFarm.
                    cmd.CommandText = "SELECT * FROM Movements WHERE movementType=@movementType AND outflowStorageFarm=@outflowStorageFarm GROUP BY numberOfDeliveryOrder;";
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movementType.Id;
                    cmd.Parameters.Add("@outflowStorageFarm", DbType.String).Value = farm.Number;
                    


                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            move = TransforReaderToMovementDestructionOfPrepaidBullStocks(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }

                            move = null;
                        }

                        reader.Close();
                    }




                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfPrepaidBullStocks(): " + ex.Message);

            }
            return movements;
        }
        /// <summary>
        /// Liefert alle Movements vom Typ Vernichtung vorb. BS. Sucht nach denen, deren OutflowStorageFarm = Farm und deren NumberOfDelivery = numberOfDeliveryOrder.
        /// </summary>
        /// <param name="numberOfDeliveryOrder">Lieferscheins Nr.</param>
        /// <param name="farm">Betrieb, welcher es verschickt hat.</param>
        /// <returns></returns>
        public List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(string numberOfDeliveryOrder, Farm farm)
        {
            // Detail counterpart of the farm overload: it returns every line of one delivery order
            // sent by the given farm, without grouping. The farm must not be null.
            Codeset movementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ.ToString());

            List<MovementDestructionOfPrepaidBullStocks> movements = new List<MovementDestructionOfPrepaidBullStocks>();
            MovementDestructionOfPrepaidBullStocks move = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    cmd.CommandText = "SELECT * FROM Movements WHERE movementType=@movementType AND outflowStorageFarm=@outflowStorageFarm AND "+
                                      " numberOfDeliveryOrder = @numberOfDeliveryOrder;";
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movementType.Id;
                    cmd.Parameters.Add("@outflowStorageFarm", DbType.String).Value = farm.Number;
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = numberOfDeliveryOrder;
                    


                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            move = TransforReaderToMovementDestructionOfPrepaidBullStocks(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }

                            move = null;
                        }

                        reader.Close();
                    }




                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfPrepaidBullStocks(): " + ex.Message);

            }
            return movements;
        }

        /// <summary>
        /// Get the destruction movement types of the role of the current user session.
        /// </summary>
        /// <returns>Empty list: if nothing was found else the found Codesets will be returned.</returns>
        public List<Codeset> GetDestructionMovementTypes()
        {
            // Returns the destruction types the current session's role may book: role
            // PROGRAMMART_EBB gets only the free type, and every other role gets the free and the
            // prepaid type.
            List<Codeset> movements = new List<Codeset>();

            Helper.SettingsHelper settingsHelper = new SettingsHelper();

            // A new SettingsHelper is created per call and asked for the role of the current user
            // session.
            UserRole role = settingsHelper.GetRoleForCurrentUserSession();

            Codeset destructionTypeForFreeBullStocks = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString());
            Codeset destructionTypeForPrepaidBullStocks = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_VORBEZ.ToString());

            //Welche Rolle, welche Movements.
            if (role == UserRole.PROGRAMMART_EBB)
            {

                //Vernichtungen frei nur
                if (destructionTypeForFreeBullStocks != null)
                {
                    // The free type is added only if its codeset exists; otherwise this role gets
                    // an empty list.
                    movements.Add(destructionTypeForFreeBullStocks);
                }

            }
            else //All other roles
            {
                //Vernichtungen mit Frei und Vorbezahlt
                if(destructionTypeForFreeBullStocks !=null && destructionTypeForPrepaidBullStocks !=null)
                {
                    movements.Add(destructionTypeForFreeBullStocks);
                    movements.Add(destructionTypeForPrepaidBullStocks);
                }
                    
            }
            return movements;
        }

        /// <summary>
        /// Get inforamtions about movements depending in filter from the database.
        /// </summary>
        /// <param name="bookingType">Filter for the bookingtype (only forward or backward).</param>
        /// <param name="deliveryOrderMin">The minimum of the delivery order number.</param>
        /// <param name="deliveryOrderMax">The maximum of the delivery order number.</param>
        /// <param name="dateMin">The minimum of the movement date.</param>
        /// <param name="dateMax">The maximum of the movement date.</param>
        /// <param name="bull">The searching bull.</param>
        /// <param name="farm">Search for a connected movement with one or more movements of this farm.</param>
        /// <param name="recipient">Search for a connected movement with one or more movements of this recipient.</param>
        /// <param name="supplier">Search for a connected movement with one or more movements of this supplier.</param>
        /// <param name="textFilter">TextResult of the given filter.</param>
        /// <returns></returns>
        public List<MovementOfAnyType> GetMovementsWithFilter(Codeset bookingType, string deliveryOrderMin, string deliveryOrderMax, DateTime? dateMin, DateTime? dateMax, Bull bull, Farm farm, User recipient, User supplier, out string textFilter)
        {

            List<MovementOfAnyType> movements = new List<MovementOfAnyType>();
            textFilter = "";
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // WHERE 1=1 lets every filter below append its condition as " AND ..." without
                    // checking whether it is the first one.
                    StringBuilder stringBuilderText = new StringBuilder("SELECT * FROM Movements WHERE 1=1 ");
                    List<SqliteParameter> parameters = new List<SqliteParameter>();

                    if (bookingType != null)//bookingtype wird mitübergeben.
                    {

                        stringBuilderText.Append(" AND bookingType=@bookingType ");
                        parameters.Add(new SqliteParameter("@bookingType", bookingType.Id));

                        // Each label ends with ", " so the summaries can be chained; the separator
                        // after the last one is removed below.
                        textFilter = textFilter + "Buchungsart: " + bookingType.Description + ", ";
                        
                    }
                    // Only compared with the empty string: both bounds must be non-empty for the
                    // range to apply, and a single bound is ignored.
                    if (deliveryOrderMin != "" && deliveryOrderMax != "")//wird nur mitübergeben, wenn min und max vorhanden.
                    {
                        // Casting to INTEGER compares delivery order numbers numerically: for the
                        // range 5 to 12, the number 10 is included, while a text comparison would
                        // sort "10" before "5". SQLite's CAST reads a leading numeric prefix and
                        // gives 0 for text with no leading digits.
                        stringBuilderText.Append(" AND CAST(numberOfDeliveryOrder AS INTEGER) >= @deliveryOrderMin AND CAST(numberOfDeliveryOrder AS INTEGER) <= @deliveryOrderMax");
                        parameters.Add(new SqliteParameter("@deliveryOrderMin", deliveryOrderMin));
                        parameters.Add(new SqliteParameter("@deliveryOrderMax", deliveryOrderMax));

                        textFilter = textFilter + "Belegnummer: " + deliveryOrderMin + " - " + deliveryOrderMax + ", ";

                    }
                    // The range is applied only if both dates are given. The minimum is moved to
                    // 00:00:00 and the maximum to 23:59:59 of their days, so a range from day 3 to
                    // day 5 covers all of day 3 through all of day 5, since BETWEEN includes both
                    // ends.
                    if (dateMin.HasValue && dateMax.HasValue)
                    {
                        DateTime dateMinWithoutTime = new DateTime(((DateTime)dateMin).Year, ((DateTime)dateMin).Month, ((DateTime)dateMin).Day, 0, 0, 0);
                        DateTime dateMaxWithoutTime = new DateTime(((DateTime)dateMax).Year, ((DateTime)dateMax).Month, ((DateTime)dateMax).Day, 23, 59, 59);
                        stringBuilderText.Append(" AND date BETWEEN @dateMin AND @dateMax");
                        parameters.Add(new SqliteParameter("@dateMin", dateMinWithoutTime));
                        parameters.Add(new SqliteParameter("@dateMax", dateMaxWithoutTime));

                        // Format "d" is the current culture's short date, so the summary text
                        // depends on the device's culture.
                        textFilter = textFilter + "Datum: " + dateMinWithoutTime.ToString("d") + " - " + dateMaxWithoutTime.ToString("d") + ", ";
                    }
                    if (bull != null)
                    {
                        stringBuilderText.Append(" AND bullNumber=@bullNumber ");
                        parameters.Add(new SqliteParameter("@bullNumber", bull.Number));

                        textFilter = textFilter + "Bulle: " + bull.Name + ", ";
                    }
                    if(farm!=null)
                    {
                        // The farm filter only matches the outflow side; movements where the farm
                        // only receives stock are not found by it.
                        stringBuilderText.Append(" AND outflowStorageFarm=@farmNumber ");
                        parameters.Add(new SqliteParameter("@farmNumber", farm.Number));

                        textFilter = textFilter + "Betrieb: " + farm.Name + ", ";
                    }
                    if(recipient!=null)
                    {
                        // The recipient is matched on the inflow technician column and the
                        // supplier below on the outflow technician column, both by personal
                        // number.
                        stringBuilderText.Append(" AND inflowStorageTechnician=@inflowStorageTechnician");
                        parameters.Add(new SqliteParameter("@inflowStorageTechnician", recipient.PersonalNumber));

                        textFilter = textFilter + "Empfänger: " + recipient.Name + ", ";
                    }
                    if (supplier != null)
                    {
                        stringBuilderText.Append(" AND outflowStorageTechnician=@outflowStorageTechnician");
                        parameters.Add(new SqliteParameter("@outflowStorageTechnician", supplier.PersonalNumber));

                        textFilter = textFilter + "Lieferant: " + supplier.Name + ", ";
                    }

                    // Removes the trailing ", " left by the last label; with bull and farm filters
                    // the summary ends as "Bulle: X, Betrieb: Y".
                    if (textFilter != "")
                    {
                        textFilter = textFilter.Remove(textFilter.Length - 2, 2);
                    }


                    cmd.CommandText = stringBuilderText.ToString() + ";";

                    // Parameters were collected alongside the SQL fragments so that each added
                    // clause has its value bound; with no filters nothing is added.
                    if (parameters.Count > 0)
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());
                    }

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            // Uses the general transform, so rows whose bull no longer resolves
                            // are left out of the result.
                            MovementOfAnyType move = TransformReaderToMovement(reader);

                            if (move != null)
                            {
                                movements.Add(move);
                            }

                        }

                        reader.Close();
                    }
                }

            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementsWithFilter(): " + ex.Message);

            }
            return movements;

        }

        /// <summary>
        /// Gets all information about filtered movements and prepare it for export.
        /// </summary>
        /// <param name="dataTable">The result as DataTable.</param>
        /// <param name="bookingType">Filter for the bookingtype (only forward or backward).</param>
        /// <param name="deliveryOrderMin">The minimum of the delivery order number.</param>
        /// <param name="deliveryOrderMax">The maximum of the delivery order number.</param>
        /// <param name="dateMin">The minimum of the movement date.</param>
        /// <param name="dateMax">The maximum of the movement date.</param>
        /// <param name="bull">The searching bull.</param>
        /// <param name="farm">Search for a connected movement with one or more movements of this farm and return all informations in the DataTable.</param>
        /// <param name="recipient">Search for a connected movement with one or more movements of this recipient and return all informations in the DataTable.</param>
        /// <param name="supplier">Search for a connected movement with one or more movements of this supplier and return all informations in the DataTable.</param>
        /// <param name="textFilter">Used filter as concated string.</param>
        /// <returns>TRUE: the DataTable was created else false.</returns>
        public bool GetMovementsWithFilterDT(out DataTable dataTable, Codeset bookingType, string deliveryOrderMin, string deliveryOrderMax, DateTime? dateMin, DateTime? dateMax, Bull bull, Farm farm, User recipient, User supplier, out string textFilter)
        {
            try
            {
                // All columns allow DBNull, and farm values fall back to empty strings, so rows
                // can be added even when a movement has no farms.
                dataTable = new DataTable("Bewegungen");

                dataTable.Columns.Add("Buchungsart", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Lieferschein", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Datum", typeof(DateTime)).AllowDBNull = true;
                dataTable.Columns.Add("BulleNummer", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("BulleName", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("Portion", typeof(int)).AllowDBNull = true;
                dataTable.Columns.Add("BetriebNummerZugang", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("BetriebNameZugang", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("BetriebNummerAbgang", typeof(string)).AllowDBNull = true;
                dataTable.Columns.Add("BetriebNameAbgang", typeof(string)).AllowDBNull = true;

                // Filter handling and the summary text come entirely from GetMovementsWithFilter;
                // this method only reshapes its result.
                var temp = GetMovementsWithFilter(bookingType, deliveryOrderMin, deliveryOrderMax, dateMin, dateMax, bull, farm, recipient, supplier, out textFilter);

                foreach (MovementOfAnyType movement in temp)
                {
                    if (movement != null)
                    {

                        DataRow newRow = dataTable.NewRow();


                        // BookingType must be non-null here; a null one throws, which sends the
                        // method to the catch block so it returns false and no table.
                        newRow["Buchungsart"] = "Buchungsart: " + movement.BookingType.Value + " " + movement.BookingType.Description;
                        newRow["Lieferschein"] = movement.NumberOfDeliveryOrder;
                        // The date is written as a short date string for the current culture into
                        // a column declared as DateTime.
                        newRow["Datum"] = movement.Date.ToString("d"); ;
                        newRow["BulleNummer"] = movement.Bull.Number;
                        newRow["BulleName"] = movement.Bull.Name;
                        // When the booking type's value is the text "2", portions are written
                        // negated, so a movement of 5 portions appears as -5; every other value
                        // keeps the stored sign.
                        newRow["Portion"] = movement.BookingType.Value == "2" ? (movement.Portions * -1) : movement.Portions;

                        //Diese sind auch optional!
                        newRow["BetriebNummerZugang"] = movement.InflowStorageFarm != null?movement.InflowStorageFarm.Number:"";
                        newRow["BetriebNameZugang"] = movement.InflowStorageFarm != null ? movement.InflowStorageFarm.Name : "";

                        newRow["BetriebNummerAbgang"] = movement.OutflowStorageFarm != null ? movement.OutflowStorageFarm.Number : "";
                        newRow["BetriebNameAbgang"] = movement.OutflowStorageFarm != null ? movement.OutflowStorageFarm.Name : "";


                        dataTable.Rows.Add(newRow);

                    }

                }

                // Reaching here means every row was added; an empty table is still a success.
                return true;


            }
            catch (Exception ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementWithFilterDT(): " + ex.Message);

                dataTable = null;
                textFilter = "";
                return false;
            }
        }

        /// <summary>
        /// Get all movements with the given numberOfDeliveryOrder to display it in detailview.
        /// </summary>
        /// <param name="numberOfDeliveryOrder">numberOfDeliveryOrder of the picked movement.</param>
        /// <returns></returns>
        public List<MovementOfAnyType> GetMovementsByDeliveryOrder(string numberOfDeliveryOrder)
        {
            List<MovementOfAnyType> movements = new List<MovementOfAnyType>();
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Movements WHERE numberOfDeliveryOrder=@numberOfDeliveryOrder;";
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = numberOfDeliveryOrder;


                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            MovementOfAnyType move = TransformReaderToMovement(reader);
                            if (move != null)
                            {
                                movements.Add(move);
                            }

                        }

                        reader.Close();
                    }




                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementsByDeliveryOrder(): " + ex.Message);

            }
            return movements;
        }

        /// <summary>
        /// Get type of movement by given movement id.
        /// </summary>
        /// <param name="id">Given movement id.</param>
        /// <returns></returns>
        public Codeset GetMovementTypeById(int id)
        {
            // Reads only the movementType column of the row with this id and resolves it to a
            // codeset; returns null if no row matched, the value is not a positive integer, or an
            // error was logged.
            Codeset result = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // SQLite column names are case-insensitive, so Id here is the same column as
                    // id in the other statements.
                    cmd.CommandText = "SELECT movementType FROM Movements WHERE Id=@id;";
                    cmd.Parameters.Add("@id", DbType.Int32).Value = id;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            int typeId = -1;
                            int.TryParse(reader["movementType"].ToString(), out typeId);
                            // Values that fail to parse become 0 and are skipped, so only a
                            // positive type id triggers a lookup; if several rows match, the last
                            // one decides.
                            if (typeId > 0)
                            {
                                result = _codesetRep.GetCodesetWithId(typeId);
                            }

                        }

                        reader.Close();
                    }


                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementTypeById(): " + ex.Message);

            }
            return result;
        }
        /// <summary>
        /// Get movement with given id from database.
        /// </summary>
        /// <param name="movementId">Id of the searching movement.</param>
        /// <returns>Null: if nothing was found, Movement instance: If a movement with the given id was found.</returns>
        public MovementOfAnyType GetMovementWithId(int movementId)
        {
            MovementOfAnyType movement = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Movements WHERE id=@id;";
                    cmd.Parameters.Add("id", DbType.Int32).Value = movementId;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            movement = TransformReaderToMovement(reader);
                        }

                        reader.Close();
                    }





                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementWithId(): " + ex.Message);

            }
            return movement;
        }

        /// <summary>
        /// Finds a movement by its insemination dataset text; the match must be exact, and if
        /// several rows carry the same dataset, the last one read is returned. Returns null when
        /// nothing matches or the row's bull does not resolve.
        /// </summary>
        public MovementOfAnyType GetMovementWithInseminationDataset(string inseminationDataset)
        {
            MovementOfAnyType movement = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    cmd.CommandText = "SELECT * FROM Movements WHERE inseminationDataset=@inseminationDataset;";
                    cmd.Parameters.Add("inseminationDataset", DbType.String).Value = inseminationDataset;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            movement = TransformReaderToMovement(reader);
                        }

                        reader.Close();
                    }





                }
            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetMovementWithInseminationDataset(): " + ex.Message);

            }
            return movement;
        }

        /// <summary>
        /// Save a new free destruction movement in database.
        /// </summary>
        /// <param name="movement">Movement which will be saved.</param>
        /// <returns></returns>
        public bool SaveDestructionMovementOfFreeBullStocks(MovementDestructionOfFreeBullStocks movement)
        {
            // Starts at -1 so that only a successful ExecuteNonQuery can make the method return
            // true.
            int affectedRows = -1;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO Movements (regularTechnician, outflowStorageTechnician, outFlowStorageFarm, inflowStorageTechnician, inflowStorageFarm, bullNumber, chargeNumber,portions, numberOfDeliveryOrder,sequenceNumber,date, bookingType, movementType, reasonOfLoss, status) VALUES (@regularTechnician, @outflowStorageTechnician, @outFlowStorageFarm, @inflowStorageTechnician, @inflowStorageFarm, @bullNumber, @chargeNumber,@portions, @numberOfDeliveryOrder,@sequenceNumber,@date, @bookingType, @movementType, @reasonOfLoss, @status);";

                    // Missing technicians are stored as empty strings; TransformReaderToMovement
                    // reads them back as empty personal numbers.
                    cmd.Parameters.Add("@regularTechnician", DbType.String).Value = movement.RegularTechnician != null ? movement.RegularTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@outflowStorageTechnician", DbType.String).Value = movement.OutflowStorageTechnician != null ? movement.OutflowStorageTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@outFlowStorageFarm", DbType.String).Value = "";
                    cmd.Parameters.Add("@inflowStorageTechnician", DbType.String).Value = "";
                    cmd.Parameters.Add("@inflowStorageFarm", DbType.String).Value = "";
                    cmd.Parameters.Add("@bullNumber", DbType.String).Value = movement.Bull.Number;
                    cmd.Parameters.Add("@chargeNumber", DbType.String).Value = movement.ChargeNumber;
                    cmd.Parameters.Add("@portions", DbType.Int32).Value = movement.Portions;
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = movement.NumberOfDeliveryOrder;
                    cmd.Parameters.Add("@sequenceNumber", DbType.Int32).Value = movement.SequenceNumber;
                    cmd.Parameters.Add("@date", DbType.DateTime).Value = movement.Date;
                    cmd.Parameters.Add("@bookingType", DbType.Int32).Value = movement.BookingType.Id;
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movement.MovementType.Id;
                    cmd.Parameters.Add("@reasonOfLoss", DbType.Int32).Value = movement.ReasonOfLoss.Id;
                    // Status is stored as 1 or 0; the export query selects 0, and
                    // SetAllMovementsAsSend later sets 1.
                    cmd.Parameters.Add("@status", DbType.Int32).Value = movement.IsSend == true ? 1 : 0;

                    affectedRows = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::SaveDestructionMovementOfFreeBullStocks(): " + ex.Message);

            }

            // Any value returned by ExecuteNonQuery counts as success, including 0 rows; only an
            // exception leaves -1 and yields false.
            if (affectedRows >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save a new prepaid destruction movement in database.
        /// </summary>
        /// <param name="movement">Movement which will be saved.</param>
        /// <returns></returns>
        public bool SaveDestructionMovementOfPrepaidBullstocks(MovementDestructionOfPrepaidBullStocks movement)
        {
            int affectedRows = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO Movements (regularTechnician, outflowStorageTechnician, outFlowStorageFarm, inflowStorageTechnician, inflowStorageFarm, bullNumber, chargeNumber,portions, numberOfDeliveryOrder,sequenceNumber,date, bookingType, movementType, reasonOfLoss, status) " +
                                      " VALUES (@regularTechnician, @outflowStorageTechnician, @outFlowStorageFarm, @inflowStorageTechnician, @inflowStorageFarm, @bullNumber, @chargeNumber,@portions, @numberOfDeliveryOrder,@sequenceNumber,@date, @bookingType, @movementType, @reasonOfLoss, @status);";

                    cmd.Parameters.Add("@regularTechnician", DbType.String).Value = movement.RegularTechnician != null ? movement.RegularTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@outflowStorageTechnician", DbType.String).Value = movement.OutflowStorageTechnician != null ? movement.OutflowStorageTechnician.PersonalNumber : "";
                    // A missing outflow farm is stored as an empty string; such a row is still
                    // inserted, but the prepaid transform drops it when reading, because the farm
                    // does not resolve.
                    cmd.Parameters.Add("@outFlowStorageFarm", DbType.String).Value = movement.OutflowStorageFarm != null ? movement.OutflowStorageFarm.Number : "";
                    cmd.Parameters.Add("@inflowStorageTechnician", DbType.String).Value = "";
                    cmd.Parameters.Add("@inflowStorageFarm", DbType.String).Value = "";
                    cmd.Parameters.Add("@bullNumber", DbType.String).Value = movement.Bull.Number;
                    cmd.Parameters.Add("@chargeNumber", DbType.String).Value = movement.ChargeNumber;
                    cmd.Parameters.Add("@portions", DbType.Int32).Value = movement.Portions;
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = movement.NumberOfDeliveryOrder;
                    cmd.Parameters.Add("@sequenceNumber", DbType.Int32).Value = movement.SequenceNumber;
                    cmd.Parameters.Add("@date", DbType.DateTime).Value = movement.Date;
                    cmd.Parameters.Add("@bookingType", DbType.Int32).Value = movement.BookingType.Id;
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movement.MovementType.Id;
                    cmd.Parameters.Add("@reasonOfLoss", DbType.Int32).Value = movement.ReasonOfLoss.Id;
                    cmd.Parameters.Add("@status", DbType.Int32).Value = movement.IsSend == true ? 1 : 0;

                    affectedRows = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::SaveDestructionMovementOfPrepaidBullstocks(): " + ex.Message);

            }

            if (affectedRows >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save a new movement of any type in database.
        /// </summary>
        /// <param name="movement">Movement which will be saved.</param>
        /// <returns></returns>
        public bool SaveMovementOfAnyType(MovementOfAnyType movement)
        {
            int affectedRows = -1;
            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO Movements (regularTechnician, outflowStorageTechnician, outFlowStorageFarm, inflowStorageTechnician, inflowStorageFarm, bullNumber, chargeNumber,portions, numberOfDeliveryOrder,sequenceNumber,date, bookingType, movementType, reasonOfLoss, inseminationDataset, status) " +
                        " VALUES (@regularTechnician, @outflowStorageTechnician, @outFlowStorageFarm, @inflowStorageTechnician, @inflowStorageFarm, @bullNumber, @chargeNumber,@portions, @numberOfDeliveryOrder,@sequenceNumber,@date, @bookingType, @movementType, @reasonOfLoss, @inseminationDataset, @status);";

                    cmd.Parameters.Add("@regularTechnician", DbType.String).Value = movement.RegularTechnician != null ? movement.RegularTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@outflowStorageTechnician", DbType.String).Value = movement.OutflowStorageTechnician != null ? movement.OutflowStorageTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@outFlowStorageFarm", DbType.String).Value = movement.OutflowStorageFarm != null ? movement.OutflowStorageFarm.Number : "";
                    cmd.Parameters.Add("@inflowStorageTechnician", DbType.String).Value = movement.InflowStorageTechnician != null ? movement.InflowStorageTechnician.PersonalNumber : "";
                    cmd.Parameters.Add("@inflowStorageFarm", DbType.String).Value = movement.InflowStorageFarm != null ? movement.InflowStorageFarm.Number : "";
                    cmd.Parameters.Add("@bullNumber", DbType.String).Value = movement.Bull.Number;
                    cmd.Parameters.Add("@chargeNumber", DbType.String).Value = movement.ChargeNumber;
                    cmd.Parameters.Add("@portions", DbType.Int32).Value = movement.Portions;
                    cmd.Parameters.Add("@numberOfDeliveryOrder", DbType.String).Value = movement.NumberOfDeliveryOrder;
                    cmd.Parameters.Add("@sequenceNumber", DbType.Int32).Value = movement.SequenceNumber;
                    cmd.Parameters.Add("@date", DbType.DateTime).Value = movement.Date;
                    cmd.Parameters.Add("@bookingType", DbType.Int32).Value = movement.BookingType.Id;
                    cmd.Parameters.Add("@movementType", DbType.Int32).Value = movement.MovementType.Id;
                    // A missing reason of loss is stored as id 0, which TransformReaderToMovement
                    // reads back and passes to the codeset lookup as id 0.
                    cmd.Parameters.Add("@reasonOfLoss", DbType.Int32).Value = movement.ReasonOfLoss != null ?movement.ReasonOfLoss.Id:0;
                    cmd.Parameters.Add("@inseminationDataset", DbType.String).Value = movement.InseminationDataset;
                    cmd.Parameters.Add("@status", DbType.Int32).Value = movement.IsSend == true ? 1 : 0;

                    affectedRows = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::SaveMovementOfAnyType(): " + ex.Message);

            }

            // As in the other saves, true means the insert ran without an exception, not that a
            // particular number of rows was written.
            if (affectedRows >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delete the movement with the given id from database.
        /// </summary>
        /// <param name="id">Id of the deleting movement.</param>
        /// <returns>True: if delete was successful. False: if something went wrong while deleting.</returns>
        public bool DeleteMovementWithId(int id)
        {
            // Starts at 0 so that an id with no row, or a caught error, both yield false.
            int affectedRows = 0;

            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    cmd.CommandText = "DELETE FROM Movements WHERE id=@id;";
                    cmd.Parameters.Add("id", DbType.Int32).Value = id;
                    affectedRows = cmd.ExecuteNonQuery();
                }

            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::DeleteMovementWithId(): " + ex.Message);

            }

            // True only if at least one row was deleted, so deleting an id that does not exist
            // returns false.
            return affectedRows > 0 ? true : false;
        }

        /// <summary>
        /// Set all movements as send.
        /// </summary>
        public void SetAllMovementsAsSend()
        {
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {

                    cmd.CommandText = "UPDATE Movements SET status=@status;";
                    cmd.Parameters.Add("status", DbType.Int32).Value = 1;
                    // An UPDATE produces no result row, so ExecuteScalar has nothing to return;
                    // the update itself is what matters here.
                    int t = Convert.ToInt32(cmd.ExecuteScalar());
                }

            }
            catch (SqliteException ex)
            {
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::SetAllMovementsAsSend(): " + ex.Message);

            }
        }

        /// <summary>
        /// Transform all new movements from database in a productive DataTable.
        /// For later writing into a ffd file.
        /// </summary>
        /// <param name="fileIsReafyForExport">True: File can be exported, False: File can't be exported.</param>
        public DataTable GetAllMovementsOfAnyType(out bool fileIsReafyForExport)
        {
            fileIsReafyForExport = true;
            SettingsHelper settingsHelper = new SettingsHelper();


            settingsHelper.GetRoleForCurrentUserSession();

            // The first DataTable is replaced right away by the named one, which is the table that
            // is filled and returned.
            DataTable data = new DataTable();

            data = new DataTable("Movements");

            data.Columns.Add("RegularTechnician", typeof(string)).AllowDBNull = true;
            // Most columns disallow DBNull, so each must receive a value; the assignments below
            // fall back to empty strings for the optional references.
            data.Columns.Add("OutflowTechnician", typeof(string)).AllowDBNull = false;
            data.Columns.Add("OutflowFarm", typeof(string)).AllowDBNull = false;
            data.Columns.Add("InflowTechnician", typeof(string)).AllowDBNull = false;
            data.Columns.Add("InflowFarm", typeof(string)).AllowDBNull = false;
            data.Columns.Add("BullNumber", typeof(string)).AllowDBNull = true;
            data.Columns.Add("BullName", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Portions", typeof(string)).AllowDBNull = false;
            data.Columns.Add("DeliveryOrderNumber", typeof(string)).AllowDBNull = false;
            data.Columns.Add("OrderNumberSmall", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Date", typeof(string)).AllowDBNull = false;
            data.Columns.Add("BookingType", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Send", typeof(string)).AllowDBNull = false;

            // Empty1 and Empty2 are always filled with empty strings, keeping their positions in
            // the row layout.
            data.Columns.Add("Empty1", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Empty2", typeof(string)).AllowDBNull = false;
            //Nur bei Bewegungen:
            data.Columns.Add("MovementType", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Dataset", typeof(string)).AllowDBNull = false;
            data.Columns.Add("SequenceNumber", typeof(string)).AllowDBNull = false;
            data.Columns.Add("ChargeNumber", typeof(string)).AllowDBNull = false;
            data.Columns.Add("Reason", typeof(string)).AllowDBNull = false;


            MovementOfAnyType movement = null;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // Only unsent rows (status 0) are exported; rows already marked by
                    // SetAllMovementsAsSend are skipped.
                    cmd.CommandText = "SELECT * FROM Movements WHERE status=@status;";
                    cmd.Parameters.Add("@status", DbType.Int32).Value = 0;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {


                        while (reader.Read())
                        {
                            
                            DataRow row = data.NewRow();
                            movement = TransformReaderToMovement(reader);

                            //Es gibt ein code, der nicht gefunden wird.
                            if(movement == null || movement.BookingType ==null || movement.MovementType ==null)
                            {
                                fileIsReafyForExport = false;
                                return null;
                            }

                            row["RegularTechnician"] = movement.RegularTechnician != null ? movement.RegularTechnician.PersonalNumber : "";
                            row["OutflowTechnician"] = movement.OutflowStorageTechnician != null ? movement.OutflowStorageTechnician.PersonalNumber : "";
                            row["OutflowFarm"] = movement.OutflowStorageFarm != null ? movement.OutflowStorageFarm.Number : "";
                            row["InflowTechnician"] = movement.InflowStorageTechnician != null ? movement.InflowStorageTechnician.PersonalNumber : "";
                            row["InflowFarm"] = movement.InflowStorageFarm != null ? movement.InflowStorageFarm.Number : "";
                            // The bull is guaranteed by the transform, which returns null without
                            // one, so its number and name can be read without a check.
                            row["BullNumber"] = movement.Bull.Number;
                            row["BullName"] = movement.Bull.Name;
                            row["Portions"] = movement.Portions;
                            row["DeliveryOrderNumber"] = movement.NumberOfDeliveryOrder;
                            // D4 pads the sequence number to four digits, so 7 becomes 0007; the
                            // same number is written again unpadded in the SequenceNumber column.
                            row["OrderNumberSmall"] = movement.SequenceNumber.ToString("D4");
                            // A fixed day.month.four-digit-year pattern, independent of culture:
                            // day 3 of month 7 is written as 03.07 followed by the year.
                            row["Date"] = movement.Date.ToString("dd.MM.yyyy");
                            // The null check is redundant at this point, because a null booking
                            // type already ended the method above.
                            row["BookingType"] = movement.BookingType != null ? movement.BookingType.Value : "";
                            row["Send"] = movement.IsSend ? "1" : "0";
                            row["Empty1"] = "";
                            row["Empty2"] = "";
                            row["MovementType"] = movement.MovementType.Value;
                            // The transform turns a NULL dataset into an empty string, so this
                            // column never receives null.
                            row["Dataset"] = movement.InseminationDataset;
                            row["SequenceNumber"] = movement.SequenceNumber;
                            row["ChargeNumber"] = movement.ChargeNumber;
                            row["Reason"] = movement.ReasonOfLoss != null ? movement.ReasonOfLoss.Value : "";

                            data.Rows.Add(row);
                        }

                        reader.Close();
                    }


                }
            }
            catch (SqliteException ex)
            {
                // A database error is logged and the rows filled so far are returned, with
                // fileIsReafyForExport left true.
                this._dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllMovementsOfAnyType(): " + ex.Message);

            }

            return data;
        }
        /// <summary>
        /// Get the amount of movements between the given intervall.
        /// </summary>
        /// <param name="dateMin">Minimum of the date</param>
        /// <param name="dateMax">Maximum of the date</param>
        /// <returns></returns>
        public int AmountOfMovementsInTimeIntervall(DateTime? dateMin, DateTime? dateMax)
        {
            int amount = 0;

            try
            {
                using (SqliteCommand cmd = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Only sent rows are counted, so movements still waiting for export do not
                    // count towards the amount.
                    cmd.CommandText = "SELECT COUNT(*) FROM Movements WHERE status=@status AND date BETWEEN @dateMin AND @dateMax;";
                    cmd.Parameters.Add("@status", DbType.Int32).Value = 1;


                    // Day 3 to day 5 becomes 00:00:00 on day 3 through 23:59:59 on day 5, so
                    // movements at any time on the last day are counted.
                    DateTime dateMinWithoutTime = new DateTime(((DateTime)dateMin).Year, ((DateTime)dateMin).Month, ((DateTime)dateMin).Day, 0, 0, 0);
                    DateTime dateMaxWithoutTime = new DateTime(((DateTime)dateMax).Year, ((DateTime)dateMax).Month, ((DateTime)dateMax).Day, 23, 59, 59);
                    cmd.Parameters.Add(new SqliteParameter("@dateMin", dateMinWithoutTime));
                    cmd.Parameters.Add(new SqliteParameter("@dateMax", dateMaxWithoutTime));


                    // COUNT(*) always returns one row, so ExecuteScalar yields a number; it stays
                    // 0 if the query fails.
                    amount = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAmountOfNotSendInseminations():" + ex.Message);
            }
            return amount;
        }
    }
}
