/*
 * Copies movement, insemination and service rows from their working tables into the
 * MovementsExport, InseminationExport and ServicesExport tables, then reads those export tables
 * back as domain objects, flat string DataTables, row counts and lowest or highest sent dataset
 * numbers, and can delete single rows or empty all three tables. Every query in this class runs on
 * the shared encrypted connection of the database helper, and most failures are logged through its
 * logger instead of thrown, with the outcome shown as false, null, a partial list or a zero count.
 * The readers that work by column position depend on the export tables keeping the column order of
 * the INSERT ... SELECT lists used to fill them. Each row read is resolved into codesets, users,
 * bulls and farms through the sibling repositories, so one row costs several lookups. The Get and
 * count methods only see data after an Export call has filled the export table, and
 * CleanExportTables removes it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;

using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Sqlite database repository implementation for export tables
    /// </summary>
    public class RepositoryExportTablesSqlite : IRepositoryExportTables
    {
        #region Fields

        /// <summary>
        /// static data helper class to use for database functionality
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        /// <summary>
        /// static data helper class to use for database functionality
        /// </summary>
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();

        /// <summary>
        /// static data helper class to use for database functionality
        /// </summary>
        private RepositoryUsersSqlite _usersRep = new RepositoryUsersSqlite();

        /// <summary>
        /// static data helper class to use for database functionality
        /// </summary>
        private RepositoryBullsSqlite _bullsRep = new RepositoryBullsSqlite();

        /// <summary>
        /// static data helper class to use for database functionality
        /// </summary>
        private RepositoryFarmsSqlite _farmsRep = new RepositoryFarmsSqlite();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RepositoryExportTablesSqlite()
        {
            // Every command in this class is created on the ConnectionCipher of this shared
            // helper, and every logged error goes to its Logger, so the class holds no connection
            // of its own and never opens or closes one.
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        #endregion Constructor

        #region Public Api

        /// <summary>
        /// Copies the rows of Movements whose status is 0 and whose movementType is the id of
        /// either destruction codeset into MovementsExport. It returns true whenever the insert
        /// ran, even if no row was copied, and false only when an exception was caught.
        /// </summary>
        public bool ExportMovementsNotSend()
        {

            // Both codesets are looked up by name before the try block; if a lookup yields null,
            // the Id read below throws inside the try, is logged, and the method returns false.
            Codeset destructionFreeBullStock = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_FREI");
            Codeset destructionPrepaidBullStock = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_VORBEZ");
            // -1 stays as the failure marker, because ExecuteNonQuery reports zero or more
            // affected rows when it succeeds.
            int result = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // INSERT ... SELECT without a column list fills MovementsExport by position,
                    // so this select list has to stay in the same order as the table's columns and
                    // as the indices 0 to 16 read in TransformReaderToMovement.
                    command.CommandText = "INSERT INTO MovementsExport " +
                                              "SELECT " +
                                                  "id, regularTechnician, outflowStorageTechnician, outFlowStorageFarm, inflowStorageTechnician, " +
                                                  " inflowStorageFarm, bullNumber, chargeNumber, portions, numberOfDeliveryOrder, sequenceNumber, date, " +
                                                  "bookingType, movementType, reasonOfLoss, inseminationDataset, status " +
                                              "FROM Movements WHERE Movements.status = 0 AND (movementType=@movementType1 OR movementType=@movementType2)";

                    command.Parameters.Add("@movementType1", DbType.Int32).Value = destructionFreeBullStock.Id;
                    command.Parameters.Add("@movementType2", DbType.Int32).Value = destructionPrepaidBullStock.Id;
                    // Nothing here marks the copied Movements rows, so calling this again before
                    // CleanExportTables selects the same rows again.
                    result = command.ExecuteNonQuery();
                }

            }
            catch (Exception)
            {
                // The exception object is discarded; only the resource text and the method name
                // are logged, and result stays at -1.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)+"RepositoryExportTablesSqlite::ExportMovementsNotSend();");
            }
            if (result < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a free-stock destruction movement from a row read by column name, converting each
        /// value through its text. Numbers that do not parse keep the -1 defaults above, and those
        /// -1 values are still passed to the id lookups. Returns null unless the id is positive and
        /// the bull number resolves to a bull; users and codesets are passed on as whatever the
        /// lookups return.
        /// </summary>
        MovementDestructionOfFreeBullStocks TransforReaderToMovementDestructionOfFreeBullStocks(SqliteDataReader reader)
        {
            // The movement type is resolved through the name of the enum member, which is the same
            // text that GetAllNotSendDestructionMovementOfFreeBullStocks uses, and it is looked up
            // again for every row read.
            Codeset freeBullStocksMovementType = _codesetRep.GetCodesetWithName(MovementType.KZ_ZUABGANG_VERNICHT_FREI.ToString());
            MovementDestructionOfFreeBullStocks movementDestructionFreeBullStocks = null;
            int movementId = -1;
            int sequenceNumber = -1;
            int bookingTypeId = -1;
            int reasonOfLossId = -1;
            int portions = -1;
            Boolean send = false;

            int.TryParse(reader["id"].ToString(), out movementId);
            string userNumberRegularTechnician = reader["regularTechnician"].ToString();
            string userNumberOutTechnician = reader["outflowStorageTechnician"].ToString();
            int.TryParse(reader["sequenceNumber"].ToString(), out sequenceNumber);
            int.TryParse(reader["portions"].ToString(), out portions);
            // Convert.ToDateTime parses the text with the current culture and throws on text it
            // cannot parse; the calling loop catches only SqliteException, so such an exception
            // passes out of this repository.
            DateTime dbtime = Convert.ToDateTime(reader["date"].ToString());
            int.TryParse(reader["bookingType"].ToString(), out bookingTypeId);
            int.TryParse(reader["reasonOfLoss"].ToString(), out reasonOfLossId);
            Boolean.TryParse(reader["status"].ToString(), out send);
            Codeset bookingType = _codesetRep.GetCodesetWithId(bookingTypeId);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(reasonOfLossId);
            User userRegularTechnician = _usersRep.GetUserWithPersonalNumber(userNumberRegularTechnician);
            User userOutflowTechnician = _usersRep.GetUserWithPersonalNumber(userNumberOutTechnician);

            String bullNumber = reader["bullNumber"].ToString();
            Bull bull = _bullsRep.GetBullWithNumber(bullNumber);

            // A row without a positive id or without a known bull becomes null, and the caller
            // skips it.
            if (movementId > 0 && bull != null)
            {
                movementDestructionFreeBullStocks = new MovementDestructionOfFreeBullStocks(movementId,
                    userRegularTechnician, userOutflowTechnician, bull, reader["chargeNumber"].ToString(), portions,
                    reader["numberOfDeliveryOrder"].ToString(), sequenceNumber, dbtime, bookingType, freeBullStocksMovementType, reasonOfLoss, send);
            }
            return movementDestructionFreeBullStocks;
        }

        /// <summary>
        /// Same conversion as the free-stock reader, plus a farm lookup: the farm number is taken
        /// from the outFlowStorageFarm column, and the row yields null unless the id is positive
        /// and both the bull and that farm are found.
        /// </summary>
        MovementDestructionOfPrepaidBullStocks TransforReaderToMovementDestructionOfPrepaidBullStocks(SqliteDataReader reader)
        {
            MovementDestructionOfPrepaidBullStocks movementDestructionPrepaidBullStocks = null;
            // Looked up by literal name here, while the free-stock reader goes through the
            // MovementType enum; both must name existing codesets for the movement type to be set.
            Codeset prepaidBullStocksMovementType = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_VORBEZ");
            int movementId = -1;
            int sequenceNumber = -1;
            int bookingTypeId = -1;
            int reasonOfLossId = -1;
            int portions = -1;
            Boolean send = false;

            int.TryParse(reader["id"].ToString(), out movementId);
            string userNumberRegularTechnician = reader["regularTechnician"].ToString();
            string farmNumberIn = reader["outFlowStorageFarm"].ToString();
            string farmNumberOut = reader["outflowStorageTechnician"].ToString();
            int.TryParse(reader["sequenceNumber"].ToString(), out sequenceNumber);
            int.TryParse(reader["portions"].ToString(), out portions);
            DateTime dbtime = Convert.ToDateTime(reader["date"].ToString());
            int.TryParse(reader["bookingType"].ToString(), out bookingTypeId);
            int.TryParse(reader["reasonOfLoss"].ToString(), out reasonOfLossId);
            Boolean.TryParse(reader["status"].ToString(), out send);
            Codeset bookingType = _codesetRep.GetCodesetWithId(bookingTypeId);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(reasonOfLossId);
            User userRegularTechnician = _usersRep.GetUserWithPersonalNumber(userNumberRegularTechnician);
            User userOutflowTechnician = _usersRep.GetUserWithPersonalNumber(farmNumberOut);

            String bullNumber = reader["bullNumber"].ToString();
            Bull bull = _bullsRep.GetBullWithNumber(bullNumber);
            Farm farmOut = _farmsRep.GetFarmWithFarmNumber(farmNumberIn);

            if (movementId > 0 && bull != null && farmOut != null)
            {
                movementDestructionPrepaidBullStocks = new MovementDestructionOfPrepaidBullStocks(movementId,
                    userRegularTechnician, userOutflowTechnician, farmOut, bull, reader["chargeNumber"].ToString(), portions,
                    reader["numberOfDeliveryOrder"].ToString(), sequenceNumber, dbtime, bookingType, prepaidBullStocksMovementType, reasonOfLoss, send);
            }
            return movementDestructionPrepaidBullStocks;
        }

        /// <summary>
        /// Export movements stored in dateRange from sqlite database to database table MovementsExport for further processing
        /// </summary>
        /// <param name="dateMin">date range minimum</param>
        /// <param name="dateMax">date range maximum</param>
        /// <returns>true if successful or false when error occur</returns>
        public bool ExportMovementsDateSpan(DateTime dateMin, DateTime dateMax)
        {
            // The minimum is moved to 00:00:00 and the maximum to 23:59:59 of their own days, so a
            // range passed as 14:30 on one day to 08:15 on another covers both days completely and
            // the given times of day are ignored.
            DateTime dateMinAsDatabaseDate = new DateTime(dateMin.Year, dateMin.Month, dateMin.Day, 0, 0, 0);
            DateTime dateMaxAsDatabaseDate = new DateTime(dateMax.Year, dateMax.Month, dateMax.Day, 23, 59, 59);
            int result = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Unlike ExportMovementsNotSend, this copies every movement in the range
                    // whatever its status or movement type; BETWEEN includes both bounds. The
                    // select list has the same order as the other movement export, so both feed
                    // the same positional reader.
                    command.CommandText = "INSERT INTO MovementsExport " +
                                              "SELECT " +
                                                    "id, regularTechnician, outflowStorageTechnician, outFlowStorageFarm, inflowStorageTechnician, " +
                                                    " inflowStorageFarm, bullNumber, chargeNumber, portions, numberOfDeliveryOrder, sequenceNumber, date, " +
                                                    "bookingType, movementType, reasonOfLoss, inseminationDataset, status " +
                                              "FROM Movements " +
                                              "WHERE Movements.date BETWEEN @dateMin AND @dateMax;";
                    command.Parameters.Add(new SqliteParameter("@dateMin", dateMinAsDatabaseDate));
                    command.Parameters.Add(new SqliteParameter("@dateMax", dateMaxAsDatabaseDate));
                    result = command.ExecuteNonQuery();
                }

            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::ExportMovementsDateSpan();");
            }
            // Zero copied rows still counts as success; only a caught exception leaves -1 and
            // yields false.
            return result >= 0;
        }

        /// <summary>
        /// Get all movements for destruction of free bull stocks
        /// </summary>
        /// <returns>All destruction movements</returns>
        public List<MovementDestructionOfFreeBullStocks> GetAllNotSendDestructionMovementOfFreeBullStocks()
        {
            // The codeset Id is read inside the try, but only SqliteException is caught below, so
            // a null codeset here raises a NullReferenceException that reaches the caller.
            Codeset freeBullStocksMovementType = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_FREI");
            List<MovementDestructionOfFreeBullStocks> movementsListDestructionFreeBullStocks = new List<MovementDestructionOfFreeBullStocks>();
            MovementDestructionOfFreeBullStocks movement = null;

            try
            {
                // Built with the SqliteCommand constructor instead of CreateCommand; it still runs
                // on the same shared connection.
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // GROUP BY numberOfDeliveryOrder returns one row per delivery order number,
                    // and SQLite takes the other columns from one of the group's rows, so several
                    // movements under one delivery order yield one object. The query filters only
                    // on movement type, so it returns whatever the last Export call put into
                    // MovementsExport.
                    command.CommandText = "SELECT * FROM MovementsExport WHERE movementType=@movementType GROUP BY numberOfDeliveryOrder;";
                    command.Parameters.Add("@movementType", DbType.Int32).Value = freeBullStocksMovementType.Id;

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows the reader cannot turn into a movement come back as null and
                            // are skipped without ending the loop.
                            movement = TransforReaderToMovementDestructionOfFreeBullStocks(reader);
                            if (movement != null)
                            {
                                movementsListDestructionFreeBullStocks.Add(movement);
                            }
                            movement = null;
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                // After a SqliteException the list gathered so far is returned, so a caller cannot
                // tell a partial result from a complete one.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfFreeBullStocks(): " + e.Message);
            }
            return movementsListDestructionFreeBullStocks;
        }

        /// <summary>
        /// Get all movements for destruction of prepaid bull stocks
        /// </summary>
        /// <returns>All destruction movements</returns>
        public List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(bool searchForNotSend = false)
        {
            Codeset prepaidBullStocksMovementType = _codesetRep.GetCodesetWithName("KZ_ZUABGANG_VERNICHT_VORBEZ");
            List<MovementDestructionOfPrepaidBullStocks> movementsListDestructionPrepaidBullStocks = new List<MovementDestructionOfPrepaidBullStocks>();
            MovementDestructionOfPrepaidBullStocks movementDestructionPrepaidBullStocks = null;

            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // Same grouping as the free-stock query, with outFlowStorageFarm<>0 added so
                    // rows without an outflow farm number are not read at all.
                    command.CommandText = "SELECT * FROM MovementsExport WHERE movementType=@movementType AND outFlowStorageFarm<>0 GROUP BY numberOfDeliveryOrder;";
                    command.Parameters.Add("@movementType", DbType.Int32).Value = prepaidBullStocksMovementType.Id;

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Null results, such as rows whose farm or bull is not found, are
                            // skipped.
                            movementDestructionPrepaidBullStocks = TransforReaderToMovementDestructionOfPrepaidBullStocks(reader);
                            if (movementDestructionPrepaidBullStocks != null)
                            {
                                movementsListDestructionPrepaidBullStocks.Add(movementDestructionPrepaidBullStocks);
                            }
                            movementDestructionPrepaidBullStocks = null;
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryMovementsSqlite::GetAllDestructionMovementOfPrepaidBullStocks(): " + e.Message);
            }
            return movementsListDestructionPrepaidBullStocks;
        }

        /// <summary>
        /// Reads a MovementsExport row by position 0 to 16, matching the select lists of both
        /// movement exports, and maps each DB NULL to a default: -1 for the id, empty text for
        /// user, farm, bull and other strings, 0 for the other integers, DateTime.MinValue for the
        /// date and false for the status. It then resolves three users or farms on each side, the
        /// bull and three codesets; only a positive id and a found bull are required, every other
        /// lookup result goes to the constructor as returned.
        /// </summary>
        private MovementOfAnyType TransformReaderToMovement(SqliteDataReader reader)
        {
            MovementOfAnyType movement = null;
            int movementId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string userNumberRegularTechnician = reader.IsDBNull(1) ? "" : reader.GetString(1);
            string userNumberOutTechnician = reader.IsDBNull(2) ? "" : reader.GetString(2);
            string farmNumberOut = reader.IsDBNull(3) ? "" : reader.GetString(3);
            string userNumberInTechnician = reader.IsDBNull(4) ? "" : reader.GetString(4);
            string farmNumberIn = reader.IsDBNull(5) ? "" : reader.GetString(5);
            string bullNumber = reader.IsDBNull(6) ? String.Empty : reader.GetString(6);
            string chargeNumber = reader.IsDBNull(7) ? String.Empty : reader.GetString(7);
            int portions = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
            string numberOfDeliveryOrder = reader.IsDBNull(9) ? String.Empty : reader.GetString(9);
            int sequenceNumber = reader.IsDBNull(10) ? 0 : reader.GetInt32(10);
            DateTime dbtime = reader.IsDBNull(11) ? DateTime.MinValue : reader.GetDateTime(11);
            int bookingTypeId = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
            int movementTypeId = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
            int reasonOfLossId = reader.IsDBNull(14) ? 0 : reader.GetInt32(14);
            string datasetId = reader.IsDBNull(15) ? String.Empty : reader.GetString(15);
            bool send = reader.IsDBNull(16) ? false : reader.GetBoolean(16);
            User userRegularTechnician = _usersRep.GetUserWithPersonalNumber(userNumberRegularTechnician);
            User userOutflowTechnician = _usersRep.GetUserWithPersonalNumber(userNumberOutTechnician);
            Farm farmOut = _farmsRep.GetFarmWithFarmNumber(farmNumberOut);
            User userInflowTechnician = _usersRep.GetUserWithPersonalNumber(userNumberInTechnician);
            Farm farmIn = _farmsRep.GetFarmWithFarmNumber(farmNumberIn);
            Bull bull = _bullsRep.GetBullWithNumber(bullNumber);
            Codeset bookingType = _codesetRep.GetCodesetWithId(bookingTypeId);
            Codeset movementType = _codesetRep.GetCodesetWithId(movementTypeId);
            Codeset reasonOfLoss = _codesetRep.GetCodesetWithId(reasonOfLossId);

            // GetDTMovements treats the null returned for a failing row as a failure of the whole
            // table.
            if (movementId > 0 && bull != null)
            {
                movement = new MovementOfAnyType(movementId, userRegularTechnician, userOutflowTechnician, farmOut,
                    userInflowTechnician, farmIn, bull, chargeNumber, portions, numberOfDeliveryOrder,
                    sequenceNumber, dbtime, bookingType, movementType, reasonOfLoss, datasetId, send);
            }

            return movement;
        }

        /// <summary>
        /// Export inseminations which are not send and stored in database to database table InseminationExport for further processing
        /// </summary>
        /// <returns>true if successful or false otherwise</returns>
        public bool ExportInseminationsNotSend()
        {
            int result = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Copies every Insemination row whose send is 0 into InseminationExport by
                    // position; this select list fixes the column order that
                    // TransformReaderToInsemination reads as indices 0 to 23. No row is marked as
                    // copied, so a second call before CleanExportTables copies the same rows
                    // again.
                    command.CommandText = "INSERT INTO InseminationExport " +
                                              "SELECT " +
                                                  "id, processNumber, dataset, date, technicianNumber, " +
                                                  " farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName, fee, portion, representationType, " +
                                                  " representative, paymentMethod,paidBy,container,embryoTransfer,chargeNumber,datasetStatus,timestamp,send " +
                                              " FROM Insemination WHERE Insemination.send=0";
                    result = command.ExecuteNonQuery();
                }

            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::ExportNotSendInseminations();");
            }
            if (result < 0)
            {
                return false;
            }
            // Zero copied rows still returns true; false means the insert threw.
            return true;
        }

        /// <summary>
        /// Export inseminations stored in dateRange from sqlite database to database table InseminationExport for further processing
        /// </summary>
        /// <param name="dateMin">date range minimum</param>
        /// <param name="dateMax">date range maximum</param>
        /// <returns>true if successful or false when error occur</returns>
        public bool ExportInseminationsDateSpan(DateTime dateMin, DateTime dateMax)
        {
            // Same whole-day widening as ExportMovementsDateSpan: the range runs from midnight of
            // dateMin to 23:59:59 of dateMax.
            DateTime dateMinAsDatabaseDate = new DateTime(dateMin.Year, dateMin.Month, dateMin.Day, 0, 0, 0);
            DateTime dateMaxAsDatabaseDate = new DateTime(dateMax.Year, dateMax.Month, dateMax.Day, 23, 59, 59);
            int result = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Copies all inseminations in the range regardless of send, in the same column
                    // order as ExportInseminationsNotSend, so both feed the same positional
                    // reader.
                    command.CommandText = "INSERT INTO InseminationExport " +
                                              "SELECT " +
                                                  "id, processNumber, dataset, date, technicianNumber, " +
                                                  " farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName, fee, portion, representationType, " +
                                                  " representative, paymentMethod, paidBy, container, embryoTransfer, chargeNumber, datasetStatus, timestamp, send " +
                                              " FROM Insemination " +
                                              "WHERE Insemination.date BETWEEN @dateMin AND @dateMax;";
                    command.Parameters.Add(new SqliteParameter("@dateMin", dateMinAsDatabaseDate));
                    command.Parameters.Add(new SqliteParameter("@dateMax", dateMaxAsDatabaseDate));
                    result = command.ExecuteNonQuery();
                }

            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::ExportInseminationsDateSpan();");
            }
            return result >= 0;
        }

        /// <summary>
        /// Get all not send inseminations
        /// </summary>
        /// <returns>list of inseminations or empty list</returns>
        public List<Insemination> GetAllNotSendInseminations()
        {
            List<Insemination> insemiationsList = new List<Insemination>();

            try
            {
                // The transaction is opened on the shared connection and disposed without a
                // commit; only a SELECT runs inside it, so the rollback on dispose changes no
                // data.
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM InseminationExport WHERE send=@send;";
                        command.Parameters.Add("@send", DbType.Int32).Value = 0;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows for which TransformReaderToInsemination returns null are
                                // skipped here, whereas GetAllInseminations gives up on them.
                                Insemination insemination = TransformReaderToInsemination(reader);
                                if (insemination != null)
                                {
                                    insemiationsList.Add(insemination);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged under the name RepositoryInseminationsSqlite and the
                // inseminations read so far are returned.
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAllNotSendInseminations():" + e.Message);
            }
            return insemiationsList;
        }

        /// <summary>
        /// Get all inseminations
        /// </summary>
        /// <returns>list of inseminations, empty list, or null if an entry is invalid</returns>
        public List<Insemination> GetAllInseminations()
        {
            List<Insemination> insemiationsList = new List<Insemination>();

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Reads every row of InseminationExport, sent or not, in the order SQLite
                    // returns them.
                    command.CommandText = "SELECT * FROM InseminationExport;";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Insemination insemination = TransformReaderToInsemination(reader);
                            if (insemination != null)
                            {
                                insemiationsList.Add(insemination);
                            }
                            else
                            {
                                // The first row without an animal type, paidBy or payment method
                                // codeset makes the whole method return null at once;
                                // GetDTInseminationsAndServices relies on that null to fail its
                                // table.
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception, by contrast, is only logged, and the rows gathered so far come
                // back as a normal list, so the caller sees no failure.
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetAllInseminations():" + e.Message);
            }
            return insemiationsList;
        }

        /// <summary>
        /// Reads an InseminationExport row by position 0 to 23, in the order of the export select
        /// lists, and maps DB NULL to defaults: -1 for id, animal type, counter and dataset status,
        /// 0 for the other code ids, empty text for strings, null for container, zero fee,
        /// DateTime.MinValue for dates and false for send. Seven codesets are then resolved by id.
        /// It returns null only when animal type, paidBy or payment method is not found; other
        /// codesets are passed on as returned.
        /// </summary>
        private Insemination TransformReaderToInsemination(SqliteDataReader reader)
        {
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string processNumber = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            string dataset = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            DateTime date = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);
            string technicianNumber = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            string farmNumber = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            string earNumber = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
            int animalTypeId = reader.IsDBNull(7) ? -1 : reader.GetInt32(7);
            int inseminationCounter = reader.IsDBNull(8) ? -1 : reader.GetInt32(8);
            string bullNumber = reader.IsDBNull(9) ? string.Empty : reader.GetString(9);
            string barnNumber = reader.IsDBNull(10) ? string.Empty : reader.GetString(10);
            string animalName = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);
            // The fee is later formatted with two decimals by GetDTInseminationsAndServices, for
            // example 12.5 as 12.50.
            decimal inseminationFee = reader.IsDBNull(12) ? decimal.Zero : reader.GetDecimal(12);
            int portionId = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
            int representationTypeId = reader.IsDBNull(14) ? 0 : reader.GetInt32(14);
            string representative = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);
            int paymentMethodId = reader.IsDBNull(16) ? 0 : reader.GetInt32(16);
            int paidById = reader.IsDBNull(17) ? 0 : reader.GetInt32(17);
            // Container is the one text field whose NULL stays null; GetDTInseminationsAndServices
            // turns that null into empty text.
            string container = reader.IsDBNull(18) ? null : reader.GetString(18);
            int embryoTransferId = reader.IsDBNull(19) ? 0 : reader.GetInt32(19);
            string chargeNumber = reader.IsDBNull(20) ? string.Empty : reader.GetString(20);
            int datasetStatusId = reader.IsDBNull(21) ? -1 : reader.GetInt32(21);
            DateTime timestamp = reader.IsDBNull(22) ? DateTime.MinValue : reader.GetDateTime(22);
            bool send = reader.IsDBNull(23) ? false : reader.GetBoolean(23);
            // Each codeset is looked up separately for every row, including ids that were
            // defaulted to -1 or 0, and whatever those lookups return is kept.
            Codeset animalType = _codesetRep.GetCodesetWithId(animalTypeId);
            Codeset representationType = _codesetRep.GetCodesetWithId(representationTypeId);
            Codeset paymentMethod = _codesetRep.GetCodesetWithId(paymentMethodId);
            Codeset paidBy = _codesetRep.GetCodesetWithId(paidById);
            Codeset embryoTransfer = _codesetRep.GetCodesetWithId(embryoTransferId);
            Codeset datasetStatus = _codesetRep.GetCodesetWithId(datasetStatusId);
            Codeset portion = _codesetRep.GetCodesetWithId(portionId);

            // These are the same three fields GetDTInseminationsAndServices checks again on the
            // built objects before adding a row.
            if (animalType == null || paidBy == null || paymentMethod == null)
            {
                return null;
            }
            return new Insemination(id, processNumber, dataset, date, technicianNumber,
              farmNumber, earNumber, animalType, inseminationCounter, bullNumber, barnNumber, animalName, inseminationFee, portion, representationType,
              representative, paymentMethod, paidBy, container, embryoTransfer, chargeNumber, datasetStatus, timestamp, send);

        }

        /// <summary>
        /// Export services stored in dateRange from sqlite database to database table ServicesExport for further processing
        /// </summary>
        /// <param name="dateMin">date range minimum</param>
        /// <param name="dateMax">date range maximum</param>
        /// <returns>true if successful or false when error occur</returns>
        public bool ExportServicesDateSpan(DateTime dateMin, DateTime dateMax)
        {
            // Same whole-day widening as the other date-span exports; in this class services reach
            // ServicesExport only through this method.
            DateTime dateMinAsDatabaseDate = new DateTime(dateMin.Year, dateMin.Month, dateMin.Day, 0, 0, 0);
            DateTime dateMaxAsDatabaseDate = new DateTime(dateMax.Year, dateMax.Month, dateMax.Day, 23, 59, 59);
            int result = -1;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // This select list fixes the ServicesExport order read by
                    // TransformReaderToService: index 17 is specialValue, 18 send, 19
                    // representative and 20 representationType, all after the columns the Service
                    // constructor receives.
                    command.CommandText = "INSERT INTO ServicesExport " +
                                          "SELECT " +
                                              "id, processNumber, dataset, date, technicianNumber, " +
                                                " farmNumber, paymentMethod, earNumber, fee, orderNumberBasePrice, orderNumberService, orderNumberTimeUnit, amount, timeUnit, " +
                                                " reason, datasetStatus, timestamp, specialValue, send, representative, representationType " +
                                        " FROM Services " +
                                        "WHERE Services.date BETWEEN @dateMin AND @dateMax;";
                        command.Parameters.Add(new SqliteParameter("@dateMin", dateMinAsDatabaseDate));
                        command.Parameters.Add(new SqliteParameter("@dateMax", dateMaxAsDatabaseDate));
                        result = command.ExecuteNonQuery();
                   
                }

            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::ExportServicesDateSpan();");
            }
            // Returns false only when an exception left result at -1; an empty range still returns
            // true.
            return result >= 0;
        }

        /// <summary>
        /// Get all services
        /// </summary>
        /// <returns>list of services, empty list, or null if an entry is invalid</returns>
        public List<Service> GetAllServices()
        {
            List<Service> servicesList = new List<Service>();

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Reads all of ServicesExport in the order SQLite returns the rows.
                    command.CommandText = "SELECT * FROM ServicesExport;";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Service service = TransformReaderToService(reader);
                            if (service != null)
                            {
                                servicesList.Add(service);
                            }
                            else
                            {
                                // The first row TransformReaderToService rejects makes the whole
                                // method return null, the signal GetDTInseminationsAndServices
                                // uses to fail the table.
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the services read so far are returned as a normal list, with
                // only the log entry showing the failure.
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetAllServices():" + e.Message);
            }
            return servicesList;
        }

        /// <summary>
        /// Reads a ServicesExport row by position 0 to 20, mapping DB NULL to -1 for the id and
        /// most code ids, 0 for amount, time unit and representation type, empty text for strings,
        /// zero for the price, DateTime.MinValue for dates and false for send. A Service is built
        /// only when the id is positive and payment method, order number service and dataset status
        /// are found; otherwise null is returned.
        /// </summary>
        private Service TransformReaderToService(SqliteDataReader reader)
        {
            Service service = null;
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            string processNumber = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            string dataset = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
            DateTime date = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);
            string technicianNumber = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
            string farmNumber = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);
            int paymentMethodId = reader.IsDBNull(6) ? -1 : reader.GetInt32(6);
            string earNumber = reader.IsDBNull(7) ? string.Empty : reader.GetString(7);
            decimal servicePrice = reader.IsDBNull(8) ? decimal.Zero : reader.GetDecimal(8);
            int orderNumberBasePriceId = reader.IsDBNull(9) ? -1 : reader.GetInt32(9);
            int orderNumberServiceId = reader.IsDBNull(10) ? -1 : reader.GetInt32(10);
            int orderNumberTimeUnitId = reader.IsDBNull(11) ? -1 : reader.GetInt32(11);
            int amount = reader.IsDBNull(12) ? 0 : reader.GetInt32(12);
            int timeUnit = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
            int reasonId = reader.IsDBNull(14) ? -1 : reader.GetInt32(14);
            int datasetStatusId = reader.IsDBNull(15) ? -1 : reader.GetInt32(15);
            DateTime timestamp = reader.IsDBNull(16) ? DateTime.MinValue : reader.GetDateTime(16);
            int specialValueId = reader.IsDBNull(17) ? -1 : reader.GetInt32(17);
            bool send = reader.IsDBNull(18) ? false : reader.GetBoolean(18);
            Codeset paymentMethod = _codesetRep.GetCodesetWithId(paymentMethodId);
            Codeset orderNumberBasePrice = _codesetRep.GetCodesetWithId(orderNumberBasePriceId);
            Codeset orderNumberService = _codesetRep.GetCodesetWithId(orderNumberServiceId);
            Codeset orderNumberTimeUnit = _codesetRep.GetCodesetWithId(orderNumberTimeUnitId);
            Codeset reason = _codesetRep.GetCodesetWithId(reasonId);
            Codeset datasetStatus = _codesetRep.GetCodesetWithId(datasetStatusId);
            // representativeId holds column 20, the representationType column, and is resolved as
            // a codeset, while column 19 is the representative text.
            var representativeId = reader.IsDBNull(20) ? 0 : reader.GetInt32(20);
            string representative = reader.IsDBNull(19) ? string.Empty : reader.GetString(19);
            Codeset representationType = _codesetRep.GetCodesetWithId(representativeId);

            if (id > 0 && paymentMethod != null && orderNumberService != null && datasetStatus != null)
            {
                service = new Service(id, processNumber, dataset, date, technicianNumber,
                    farmNumber, earNumber, orderNumberBasePrice, orderNumberService, orderNumberTimeUnit,
                    timeUnit, reason, datasetStatus, servicePrice, paymentMethod, timestamp, amount, send);
                // Special value, representative and representation type are not among the
                // constructor arguments used here, so they are set as properties afterwards; the
                // special value stays a raw number, -1 when its column was NULL.
                service.SpecialValue = specialValueId;
                service.Representative = representative;
                service.RepresentationType = representationType;
            }
            else
            {
                return null;
            }
            return service;
        }

        /// <summary>
        /// Delete Insemination from Backuptable
        /// </summary>
        /// <param name="inseminationId">id of insemination in database</param>
        /// <returns>true if successful or false otherwise</returns>
        public bool DeleteInseminationFromBackup(int inseminationId)
        {
            int result = -1;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Removes the rows with this id from InseminationExport only; the Insemination
                    // table they were copied from is not touched.
                    command.CommandText = "DELETE FROM InseminationExport WHERE id=@id;";
                    command.Parameters.Add("@id", DbType.Int32).Value = inseminationId;
                    result = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::DeleteInseminationFromBackup();");
            }
            // Deleting an id that is not present affects zero rows and still returns true; false
            // comes only from a caught exception.
            if (result < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get amount of inseminations in db
        /// </summary>
        /// <returns>Amount of inseminations in db</returns>
        public int GetAmountOfInseminations()
        {
            int amount = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // COUNT(*) counts every row, sent or not, and Convert.ToInt32 turns the scalar
                    // SQLite integer into an int. On error 0 is returned, which looks the same as
                    // an empty table.
                    command.CommandText = "SELECT COUNT(*) FROM InseminationExport;";
                    amount = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetAmountOfSendInseminations():" + e.Message);
            }
            return amount;
        }

        /// <summary>
        /// Get amount of services in db
        /// </summary>
        /// <returns>Amount of services in db</returns>
        public int GetAmountOfServices()
        {
            int amount = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts every row of ServicesExport; on error 0 is returned,
                    // indistinguishable from an empty table.
                    command.CommandText = "SELECT COUNT(*) FROM ServicesExport;";
                    amount = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetAmountOfNotSendServices():" + e.Message);
            }
            return amount;
        }

        /// <summary>
        /// Cleans tables for exports after export tables are send
        /// </summary>
        public void CleanExportTables()
        {
            // The three tables are emptied one after another without a transaction, and an
            // exception stops the remaining deletes: a failure on InseminationExport leaves
            // MovementsExport already empty and ServicesExport unchanged. The exception is only
            // logged, so the caller is not told.
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM MovementsExport;";
                    command.ExecuteNonQuery();
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM InseminationExport;";
                    command.ExecuteNonQuery();
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM ServicesExport;";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::CleanExportTables();");
            }
        }

        /// <summary>
        /// Flattens all inseminations and services from the export tables into one table of 30
        /// string columns, one row per record, with IOrS marking the kind. status is only ever set
        /// to false here, so the caller must set it to true beforehand; on failure the method
        /// returns null. There is no try block, so exceptions raised while building rows reach the
        /// caller.
        /// </summary>
        public DataTable GetDTInseminationsAndServices(ref bool status)
        {
            var dtInseminationsAndServices = new DataTable("ServicesInseminations");
            // Columns with AllowDBNull false reject DBNull when a row is added; the code below
            // fills absent codeset values with empty text instead of leaving them unset.
            dtInseminationsAndServices.Columns.Add("dataset", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("inseminationDate", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("technician", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("farmNumber", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("IOrS", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("AnimalType", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("Earnumber", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("InseminationCounter", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("bullNumber", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("barnnumber", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("animalName", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("fee", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("status", typeof(String)).AllowDBNull = true;
            dtInseminationsAndServices.Columns.Add("portion", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("representationType", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("representative", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("paymentMethod", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("paidBy", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("container", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("embryoTransfer", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("charge", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("timeStamp", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("ServiceBasePrice", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("ServiceNumberAmount", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("Amount", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("ServiceNumber", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("TimeUnit", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("PreviosServiceValue", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("reason", typeof(String)).AllowDBNull = false;
            dtInseminationsAndServices.Columns.Add("processNumber", typeof(String)).AllowDBNull = false;

            // The stopwatch only times the method for the console line at the end and has no
            // effect on the result.
            var watch = new Stopwatch();
            watch.Start();
            DataRow row = null;

            // A null list means an insemination row lacked a required codeset; the whole table is
            // abandoned and status set to false.
            List<Insemination> dsInseminations = GetAllInseminations();
            if (dsInseminations == null)
            {
                status = false;
                return null;
            }


            foreach (Insemination pair in dsInseminations)
            {
                row = dtInseminationsAndServices.NewRow();
                row["dataset"] = pair.Dataset;
                // Dates are written as text in day.month.year order, and timestamps add hours,
                // minutes and seconds in 24-hour form.
                row["inseminationDate"] = pair.Date.ToString("dd.MM.yyyy");
                row["technician"] = pair.TechnicianNumber;
                row["farmNumber"] = pair.FarmNumber;
                row["IOrS"] = "B"; //insemination
                row["AnimalType"] = pair.AnimalType != null ? pair.AnimalType.Value : "";
                row["Earnumber"] = pair.EarNumber;
                row["InseminationCounter"] = pair.Counter.ToString();
                row["bullNumber"] = pair.BullNumber;
                row["barnnumber"] = pair.BarnNumber;
                row["animalName"] = pair.AnimalName;
                // The fee always has two decimals and a dot as separator whatever the device
                // culture, so 12.5 becomes 12.50.
                row["fee"] = pair.Fee.ToString("0.00", CultureInfo.InvariantCulture);
                row["status"] = pair.DatasetStatus != null ? pair.DatasetStatus.Value : "";
                row["portion"] = pair.Portion != null ? pair.Portion.Value : "";
                row["representationType"] = pair.RepresentationType != null ? pair.RepresentationType.Value : "";
                row["representative"] = pair.Representative != null ? pair.Representative : "";
                row["paymentMethod"] = pair.PaymentMethod != null ? pair.PaymentMethod.Value : "";
                row["paidBy"] = pair.PaidBy != null ? pair.PaidBy.Value : "";
                row["container"] = pair.Container != null ? pair.Container : "";
                row["embryoTransfer"] = pair.EmbryoTransfer != null ? pair.EmbryoTransfer.Value : "";
                row["charge"] = pair.ChargeNumber;
                row["timeStamp"] = pair.Timestamp.ToString("dd.MM.yyyy HH:mm:ss");
                // Service-only columns get empty text on insemination rows so every non-nullable
                // column holds a value.
                row["ServiceBasePrice"] = "";
                row["ServiceNumberAmount"] = "";
                row["Amount"] = "";
                row["ServiceNumber"] = "";
                row["TimeUnit"] = "";
                row["PreviosServiceValue"] = "";
                row["reason"] = "";
                row["processNumber"] = pair.ProcessNumber;

                // The check runs after the row is filled but before Rows.Add, so a failing
                // insemination is never added and the partly built table is dropped with the null
                // return.
                if (pair.AnimalType == null || pair.PaidBy == null || pair.PaymentMethod == null)
                {
                    status = false;
                    return null;
                }

                dtInseminationsAndServices.Rows.Add(row);
            }


            //Services List
            List<Service> servicesList = GetAllServices();
            // A null services list means a row lacked a required codeset; the insemination rows
            // already added are discarded along with the table.
            if (servicesList == null)
            {
                status = false;
                return null;
            }

            // Service rows reuse the same columns: insemination-only fields stay empty, fee
            // carries service.Fee, and the three order number codesets fill ServiceBasePrice,
            // ServiceNumberAmount and ServiceNumber.
            foreach (Service service in servicesList)
            {
                row = dtInseminationsAndServices.NewRow();
                row["dataset"] = service.Dataset;
                row["inseminationDate"] = service.Date.ToString("dd.MM.yyyy");
                row["technician"] = service.TechnicianNumber;
                row["farmNumber"] = service.FarmNumber;
                row["IOrS"] = "D"; //services
                row["AnimalType"] = "";
                row["Earnumber"] = service.EarNumber;
                row["InseminationCounter"] = "";
                row["bullNumber"] = "";
                row["barnnumber"] = "";
                row["animalName"] = "";
                row["fee"] = service.Fee.ToString("0.00", CultureInfo.InvariantCulture);
                row["status"] = service.DatasetStatus != null ? service.DatasetStatus.Value : "";
                row["portion"] = "";
                row["representationType"] = "";
                row["representative"] = "";
                row["paymentMethod"] = service.PaymentMethod != null ? service.PaymentMethod.Value : "";
                row["paidBy"] = "";
                row["container"] = "";
                row["embryoTransfer"] = "";
                row["charge"] = "";
                row["timeStamp"] = service.Timestamp.ToString("dd.MM.yyyy HH:mm:ss");
                row["ServiceBasePrice"] = service.OrderNumberBasePrice != null ? service.OrderNumberBasePrice.Value : "";
                row["ServiceNumberAmount"] = service.OrderNumberService != null ? service.OrderNumberService.Value : "";
                // Amount and TimeUnit are int values stored into string columns, which the
                // DataTable converts to text.
                row["Amount"] = service.Amount;
                row["ServiceNumber"] = service.OrderNumberTimeUnit != null ? service.OrderNumberTimeUnit.Value : "";
                row["TimeUnit"] = service.TimeUnit;
                row["PreviosServiceValue"] = service.SpecialValue.ToString();
                row["reason"] = service.Reason != null ? service.Reason.Value : "";
                row["processNumber"] = service.ProcessNumber;

                // Same requirement as in TransformReaderToService: payment method and order number
                // service must be present, or the whole table fails.
                if (service.OrderNumberService == null || service.PaymentMethod == null)
                {
                    status = false;
                    return null;
                }

                dtInseminationsAndServices.Rows.Add(row);
            }
            // Both sort keys are string columns, so rows order by text: first by processNumber,
            // then by the dd.MM.yyyy date text within equal process numbers, with insemination and
            // service rows interleaved.
            dtInseminationsAndServices.DefaultView.Sort = "processNumber, inseminationDate ASC";
            // ToTable copies the rows in view order into a new table, which replaces the unsorted
            // one.
            dtInseminationsAndServices = dtInseminationsAndServices.DefaultView.ToTable(); //<- sorted stuff need sort for onthefly backup

            watch.Stop();
            // The timing goes to the console, not to the helper's logger.
            Console.WriteLine("GetAllInseminationsAndServices() -> " + watch.ElapsedMilliseconds + "ms" );

            return dtInseminationsAndServices;
        }

        /// <summary>
        /// Flattens every MovementsExport row into a table of 20 string columns. As in
        /// GetDTInseminationsAndServices, status is only set to false and null is returned on the
        /// first bad row. After a SqliteException the rows added so far are returned with status
        /// unchanged; other exceptions are not caught here.
        /// </summary>
        public DataTable GetDTMovements(ref bool status)
        {
            DataTable dtMovements = new DataTable();

            dtMovements = new DataTable("Movements");
            dtMovements.Columns.Add("RegularTechnician", typeof(String)).AllowDBNull = true;
            dtMovements.Columns.Add("OutflowTechnician", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("OutflowFarm", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("InflowTechnician", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("InflowFarm", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("BullNumber", typeof(String)).AllowDBNull = true;
            dtMovements.Columns.Add("BullName", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Portions", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("DeliveryOrderNumber", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("OrderNumberSmall", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Date", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("BookingType", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Send", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Empty1", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Empty2", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("MovementType", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Dataset", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("SequenceNumber", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("ChargeNumber", typeof(String)).AllowDBNull = false;
            dtMovements.Columns.Add("Reason", typeof(String)).AllowDBNull = false;

            MovementOfAnyType tempM = null;
            try
            {

                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // SELECT * returns the columns in table order, which the positional
                    // TransformReaderToMovement expects to match the export select lists.
                    command.CommandText = "SELECT * FROM MovementsExport;";

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow row = dtMovements.NewRow();
                            // TransformReaderToMovement returns null for a row without a positive
                            // id or known bull, and that ends the whole method with null.
                            tempM = TransformReaderToMovement(reader);
                            if (tempM == null)
                            {
                                status = false;
                                return null;
                            }
                            // Users and farms are written as their personal or farm numbers, and
                            // as empty text when the lookup found nothing.
                            row["RegularTechnician"] = tempM.RegularTechnician != null ? tempM.RegularTechnician.PersonalNumber : "";
                            row["OutflowTechnician"] = tempM.OutflowStorageTechnician != null ? tempM.OutflowStorageTechnician.PersonalNumber : "";
                            row["OutflowFarm"] = tempM.OutflowStorageFarm != null ? tempM.OutflowStorageFarm.Number : "";
                            row["InflowTechnician"] = tempM.InflowStorageTechnician != null ? tempM.InflowStorageTechnician.PersonalNumber : "";
                            row["InflowFarm"] = tempM.InflowStorageFarm != null ? tempM.InflowStorageFarm.Number : "";
                            // Bull is not null here because TransformReaderToMovement only builds
                            // a movement once the bull is found.
                            row["BullNumber"] = tempM.Bull.Number;
                            row["BullName"] = tempM.Bull.Name;
                            row["Portions"] = tempM.Portions;
                            row["DeliveryOrderNumber"] = tempM.NumberOfDeliveryOrder;
                            // D4 pads the sequence number to at least four digits: 7 becomes 0007,
                            // while 12345 stays 12345; the unpadded number is written again to
                            // SequenceNumber below.
                            row["OrderNumberSmall"] = tempM.SequenceNumber.ToString("D4");
                            row["Date"] = tempM.Date.ToString("dd.MM.yyyy");
                            row["BookingType"] = tempM.BookingType != null ? tempM.BookingType.Value : "";
                            row["Send"] = tempM.IsSend ? "1" : "0";
                            // Empty1 and Empty2 always hold empty text and occupy the 14th and
                            // 15th columns, ahead of MovementType.
                            row["Empty1"] = "";
                            row["Empty2"] = "";
                            row["MovementType"] = tempM.MovementType != null ? tempM.MovementType.Value : "";
                            row["Dataset"] = tempM.InseminationDataset;
                            row["SequenceNumber"] = tempM.SequenceNumber;
                            row["ChargeNumber"] = tempM.ChargeNumber;
                            row["Reason"] = tempM.ReasonOfLoss != null ? tempM.ReasonOfLoss.Value : "";
                            // Booking type and movement type must both resolve; the row is filled
                            // first and then dropped together with the whole table if either is
                            // missing.
                            if (tempM.BookingType == null || tempM.MovementType == null)
                            {
                                status = false;
                                return null;
                            }
                            dtMovements.Rows.Add(row);
                        }
                        reader.Close();
                    }
                }

            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::GetDTMovements(): " + e.Message);

            }

            return dtMovements;
        }

        /// <summary>
        /// Deletes the MovementsExport rows with this id; an id that is not present still returns
        /// true, and only a caught exception returns false.
        /// </summary>
        public bool DeleteMovement(int movementId)
        {
            int result = -1;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "DELETE FROM MovementsExport WHERE id=@id;";
                    command.Parameters.Add("@id", DbType.Int32).Value = movementId;
                    result = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportTablesSqlite::DeleteMovement();");
            }
            if (result < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the lowest numeric dataset among sent rows of InseminationExport and of
        /// ServicesExport and returns the smaller of the two as text, or "0" when neither yields
        /// one. LIMIT 1 makes each query return at most one row, so each loop runs at most once.
        /// </summary>
        public string GetSmallestDatasetNumberOfSendInseminationsAndServicesForResend()
        {
            int inseminationDataSetId = 0;
            int servicesDateId = 0;
            int result = 0;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // CAST(bb as INTEGER) orders the dataset text by number, so 95 comes before
                    // 120, which a plain text order would reverse.
                    command.CommandText = " SELECT InseminationExport.dataset as bb FROM InseminationExport WHERE InseminationExport.send=@send " +
                                          " ORDER BY CAST(bb as INTEGER) ASC LIMIT 1";
                    command.Parameters.Add("@send", DbType.Int32).Value = 1; //volatile for status
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Dataset text that does not parse as an int leaves the value at 0,
                            // the same as no row; a NULL dataset makes GetString throw, which
                            // skips the services query and goes to the catch.
                            int.TryParse(reader.GetString(0), out inseminationDataSetId);
                        }
                    }
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = " SELECT ServicesExport.dataset as bb FROM ServicesExport WHERE ServicesExport.send=@send " +
                                          " ORDER BY CAST(bb as INTEGER) ASC LIMIT 1";
                    command.Parameters.Add("@send", DbType.Int32).Value = 1; //volatile for status

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out servicesDateId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetSmallestDatasetNumberOfNotSendInseminationsAndServicesForResend():" + e.Message);
            }

            // 0 stands for no value from that table, so the other table's value is taken alone:
            // 120 and 95 give 95, 0 and 95 give 95, 0 and 0 give 0. If one value is negative and
            // the other nonzero, no branch applies and 0 is returned.
            result = 0;
            if(inseminationDataSetId == 0){
                result = servicesDateId;
            }
            else if( servicesDateId == 0){
                result = inseminationDataSetId;
            }
            else if(servicesDateId > 0 && inseminationDataSetId > 0) {
                result = inseminationDataSetId > servicesDateId ? servicesDateId : inseminationDataSetId;
            }
            return result.ToString();
        }

        /// <summary>
        /// Mirrors the smallest-dataset lookup: DESC order returns the highest numeric dataset of
        /// each table, and the larger of the two is returned, so 120 and 95 give "120".
        /// </summary>
        public string GetLatestDatasetNumberOfSendInseminationsAndServicesForResend()
        {
            int inseminationDataSetId = 0;
            int servicesDateId = 0;
            int result = 0;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = " SELECT InseminationExport.dataset as bb FROM InseminationExport WHERE InseminationExport.send=@send " +
                                          " ORDER BY CAST(bb as INTEGER) DESC LIMIT 1";
                    command.Parameters.Add("@send", DbType.Int32).Value = 1; //volatile for status
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // As in the smallest-dataset lookup, unparsable text leaves 0 and a
                            // NULL dataset throws into the catch, skipping the services query.
                            int.TryParse(reader.GetString(0), out inseminationDataSetId);
                        }
                    }
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = " SELECT ServicesExport.dataset as bb FROM ServicesExport WHERE ServicesExport.send=@send " +
                                          " ORDER BY CAST(bb as INTEGER) DESC LIMIT 1";
                    command.Parameters.Add("@send", DbType.Int32).Value = 1; //volatile for status

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out servicesDateId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryExportTablesSqlite::GetLatestDatasetNumberOfNotSendInseminationsAndServicesForResend():" + e.Message);
            }

            // Same combination rule as the smallest-dataset lookup, taking the larger value when
            // both are positive and one alone when the other is 0.
            result = 0;
            if(inseminationDataSetId == 0){
                result = servicesDateId;
            }
            else if( servicesDateId == 0){
                result = inseminationDataSetId;
            }
            else if(servicesDateId > 0 && inseminationDataSetId > 0) {
                result = inseminationDataSetId > servicesDateId ? inseminationDataSetId : servicesDateId;
            }
            return result.ToString();
        }


        #endregion
    }
}
