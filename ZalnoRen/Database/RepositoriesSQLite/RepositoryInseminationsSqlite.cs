/*
 * Reads and writes insemination records in an encrypted SQLite database through the connection and
 * logger of the helper taken from SQLiteDbHelper.DBHelper. Every row read goes through
 * TransformReaderToInsemination, which reads the columns of SELECT * by position and turns the
 * stored integer ids back into Codeset objects through the codeset repository. Read methods bind
 * parameters, log any caught exception and hand back what they have: an empty or partial list,
 * null, zero or false. Write methods either insert or update a single row and then tell the
 * animals repository about the insemination date, or run a whole list inside one transaction that
 * commits only when every statement reports success. A send column holding 0 or 1 marks rows not
 * yet transmitted, and several methods count, find or flip those rows, one of them together with
 * the Services, Movements and Inventory tables.
 */
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using ZalnoRen.ImportCSV.inseminationDatasets;
using Mono.Data.Sqlcipher;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalnoRen.Database.RepositoryInterfaces;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Implements the insemination repository interface from the import namespace. Each instance
    /// builds its own codeset, animal and process repositories, but every command it runs goes
    /// through the helper's ConnectionCipher, so a transaction begun in one method here belongs to
    /// that connection.
    /// </summary>
    public class RepositoryInseminationsSqlite : ZalnoRen.ImportCSV.inseminationDatasets.IRepositoryInseminations
    {
        #region - Attributes -
        /// <summary>
        /// Called only after a successful single insert or single update, with the ear number, farm
        /// number and date, so the animal record learns about the insemination; the batch methods
        /// don't call it.
        /// </summary>
        private RepositoryAnimalsSqlite _animalsRep;

        /// <summary>
        /// Turns the stored integer ids back into Codeset objects when mapping rows, and finds
        /// status codesets by name for the status filters.
        /// </summary>
        private RepositoryCodesetsSqlite _codesetRep;

        /// <summary>
        /// Used only by the batch UpdateExisitingInsemination, which calls it before each row is
        /// inserted or updated.
        /// </summary>
        private IRepositoryProcess _processRepo;

        /// <summary>
        /// Source of ConnectionCipher, on which every command and transaction here runs, and of
        /// Logger, which receives every caught exception.
        /// </summary>
        private SQLiteDbHelper _dbHelper;
        #endregion - Attributes -


        #region - Constructor -
        public RepositoryInseminationsSqlite()
        {
            // The helper comes from the static DBHelper property instead of being created here, so
            // this repository works on whatever connection that property hands out.
            _dbHelper = SQLiteDbHelper.DBHelper;
            // Creating this repository therefore creates three more repository objects, and each
            // of them runs its own constructor.
            _codesetRep = new RepositoryCodesetsSqlite();
            _animalsRep = new RepositoryAnimalsSqlite();
            _processRepo = new RepositoryProcessSqlite();
        }
        #endregion - Constructor -


        #region - Own Methods -
        /// <summary>
        /// Transforms the reader to insemination.
        /// </summary>
        /// <param name="reader">Reader.</param>
        /// <returns>The reader to insemination.</returns>
        private Insemination TransformReaderToInsemination(SqliteDataReader reader)
        {
            // Columns are read by index, so the mapping relies on the physical column order of the
            // Insemination table: id first, then the 23 columns in the order the INSERT statements
            // list them. Adding or reordering a column shifts every index after it. A NULL id
            // becomes -1.
            int id = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);


            // NULL text columns become string.Empty, so callers get empty strings and not null for
            // these fields.
            string processNumber = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);


            string dataset = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);


            // A NULL date becomes DateTime.MinValue, which is older than any real date and so
            // sorts first.
            DateTime date = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);


            string technicianNumber = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);


            string farmNumber = reader.IsDBNull(5) ? string.Empty : reader.GetString(5);


            string earNumber = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);


            // The defaults for NULL differ by column: -1 for animal type, counter and status, and
            // 0 for portion, fee type, payment method, paid-by and embryo transfer. The write
            // methods store 0 when a codeset is null, so such a row comes back through a lookup of
            // id 0.
            int animaltypeId = reader.IsDBNull(7) ? -1 : reader.GetInt32(7);


            int counter = reader.IsDBNull(8) ? -1 : reader.GetInt32(8);


            string bullNumber = reader.IsDBNull(9) ? string.Empty : reader.GetString(9);


            string barnNumber = reader.IsDBNull(10) ? string.Empty : reader.GetString(10);


            string animalName = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);


            // A NULL fee reads as decimal.Zero, so a missing fee can't be told apart from a fee of
            // zero.
            decimal fee = reader.IsDBNull(12) ? decimal.Zero : reader.GetDecimal(12);


            int portionId = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);


            int feeTypeId = reader.IsDBNull(14) ? 0 : reader.GetInt32(14);


            string representative = reader.IsDBNull(15) ? string.Empty : reader.GetString(15);


            int paymentMethodId = reader.IsDBNull(16) ? 0 : reader.GetInt32(16);


            int paidById = reader.IsDBNull(17) ? 0 : reader.GetInt32(17);


            // Unlike the other text columns, a NULL container stays null. Callers must check for
            // null here and not only for an empty string.
            string container = reader.IsDBNull(18) ? null : reader.GetString(18);


            int embryoTransferId = reader.IsDBNull(19) ? 0 : reader.GetInt32(19);


            string chargeNumber = reader.IsDBNull(20) ? string.Empty : reader.GetString(20);


            int statusId = reader.IsDBNull(21) ? -1 : reader.GetInt32(21);


            DateTime timestamp = reader.IsDBNull(22) ? DateTime.MinValue : reader.GetDateTime(22);


            // The writers store send as the integers 1 or 0, and GetBoolean turns them back into
            // true or false.
            bool send = reader.IsDBNull(23) ? false : reader.GetBoolean(23);

            // There are seven codeset lookups per row, each a call into the codeset repository, so
            // reading N rows costs 7N lookups on top of the query itself.
            Codeset animalType = _codesetRep.GetCodesetWithId(animaltypeId);

            Codeset portion = _codesetRep.GetCodesetWithId(portionId);

            Codeset representationType = _codesetRep.GetCodesetWithId(feeTypeId);

            Codeset paymentMethod = _codesetRep.GetCodesetWithId(paymentMethodId);

            Codeset paidBy = _codesetRep.GetCodesetWithId(paidById);

            Codeset embryoTransfer = _codesetRep.GetCodesetWithId(embryoTransferId);

            Codeset datasetStatus = _codesetRep.GetCodesetWithId(statusId);

            // The arguments are positional, so their order must match the Insemination
            // constructor. The fee-type codeset is passed in the representationType slot, which
            // matches the column it was written from.
            return new Insemination(id, processNumber, dataset, date, technicianNumber, farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName, fee, portion, representationType, representative, paymentMethod, paidBy, container, embryoTransfer, chargeNumber, datasetStatus, timestamp, send);
        }

        /// <summary>
        /// Resets the status of datasets.
        /// </summary>
        /// <param name="codeset">Codeset.</param>
        private void ResetStatusOfDataset(ref Codeset codeset)
        {
            // A separate codeset repository is created for each call instead of using _codesetRep.
            // The six name lookups run every time, even when the status needs no change.
            RepositoryCodesetsSqlite codesets = new RepositoryCodesetsSqlite();

            // The six codesets form three pairs, canceled, new and deleted, each with an unknown
            // and a known variant. The unknown variant is matched and the known variant replaces
            // it.
            Codeset canceledDatasetUnknown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_UNBEKANNT");

            Codeset newDatasetUnknown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");

            Codeset deletedDatasetUnknown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_UNBEKANNT");

            Codeset canceledDatasetKnown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_STORNO_BEKANNT");

            Codeset newDatasetKnown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");

            Codeset deletedDatasetKnown = codesets.GetCodesetWithName("KZ_STATUSBEWSATZ_GELOESCHT_BEKANNT");

            // Statuses are compared by Id. The first pair that matches replaces the caller's
            // object through ref and stops, and any other status leaves the caller's codeset
            // unchanged. For example, a codeset with the Id of newDatasetUnknown comes back as the
            // newDatasetKnown object. The codeset passed in must not be null, because its Id is
            // read directly.
            if (codeset.Id == canceledDatasetUnknown.Id) { codeset = canceledDatasetKnown; return; }

            if (codeset.Id == newDatasetUnknown.Id) { codeset = newDatasetKnown; return; }

            if (codeset.Id == deletedDatasetUnknown.Id) { codeset = deletedDatasetKnown; return; }
        }
        #endregion - Own Methods -


        #region - Interface Methods -
        /// <summary>
        /// Gets all not send inseminations.
        /// </summary>
        /// <returns>The not send inseminations.</returns>
        public List<Insemination> GetAllNotSendInseminations()
        {
            List<Insemination> data = new List<Insemination>();
            try
            {
                // A transaction is opened on the shared connection around the read, but it isn't
                // kept in a variable or committed. Disposing it at the end of the block ends it,
                // which for a SELECT changes no data.
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // send is stored as an integer, so 0 selects exactly the rows not yet
                        // transmitted.
                        command.CommandText = "SELECT * FROM Insemination WHERE send=@send;";
                        command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Insemination row = TransformReaderToInsemination(reader);
                                if (row != null)
                                {
                                    data.Add(row);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The list built so far is returned, so a failure partway
                // through looks the same as a shorter result.
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAllNotSendInseminations():" + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Gets the valid inseminations of an animal ordered by date and counter.
        /// </summary>
        /// <returns>The inseminations with ear number.</returns>
        /// <param name="earNumber">Ear number.</param>
        public List<Insemination> GetInseminationsWithEarNumber(string earNumber)
        {
            List<Insemination> data = new List<Insemination>();
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Only rows whose status is the new-known or the new-unknown codeset are
                        // kept, which leaves out the canceled and deleted statuses. Rows are
                        // ordered oldest first, and several on one date are ordered by counter.
                        command.CommandText = "SELECT * FROM Insemination WHERE earNumber=@earNumber AND (datasetStatus=@csIdKnown OR datasetStatus=@csIdUnknown) ORDER BY date ASC, counter ASC;";
                        command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = earNumber;
                        // Both status ids are looked up by name each time the method runs, because
                        // the codeset ids themselves aren't fixed in this code.
                        command.Parameters.Add("@csIdKnown", System.Data.DbType.Int32).Value = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT").Id;
                        command.Parameters.Add("@csIdUnknown", System.Data.DbType.Int32).Value = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT").Id;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Insemination row = TransformReaderToInsemination(reader);
                                if (row != null)
                                {
                                    data.Add(row);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationsForCurrentLactation():" + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Gets the inseminations with filter.
        /// </summary>
        /// <returns>The inseminations with filter.</returns>
        /// <param name="farm">Farm.</param>
        /// <param name="animal">Animal.</param>
        /// <param name="bull">Bull.</param>
        /// <param name="dateMin">Date minimum.</param>
        /// <param name="dateMax">Date max.</param>
        /// <param name="textFilter">Text filter.</param>
        /// <param name="showOnlyNotSend">If set to <c>true</c> show only not send.</param>
        public List<Insemination> GetInseminationsWithFilter(Farm farm, Animal animal, Bull bull, DateTime? dateMin, DateTime? dateMax, out string textFilter, bool showOnlyNotSend)
        {
            List<Insemination> data = new List<Insemination>();
            // The out parameter is set before the try, so it has a value even when the query fails
            // and the catch returns early.
            textFilter = "";
            try
            {
                // This is the only list query here that uses no transaction. The command is built
                // directly on the shared connection.
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // "WHERE 1=1" lets every optional filter append " AND ..." without tracking
                    // whether it is the first condition.
                    StringBuilder sql = new StringBuilder("SELECT * FROM Insemination WHERE 1=1 ");
                    List<SqliteParameter> parameters = new List<SqliteParameter>();
                    // Each non-null filter adds three things: an SQL condition, its parameter, and
                    // a German label fragment ending in ", " for the caller's display text. With a
                    // farm named A and a bull named B, textFilter becomes "Betrieb: A, Bulle: B, "
                    // before it is trimmed.
                    if (farm != null)
                    {
                        sql.Append(" AND farmNumber=@farmNumber ");
                        parameters.Add(new SqliteParameter("@farmNumber", farm.Number));
                        textFilter += "Betrieb: " + farm.Name + ", ";
                    }
                    if (animal != null)
                    {
                        sql.Append(" AND earNumber=@earNumber ");
                        parameters.Add(new SqliteParameter("@earNumber", animal.EarNumber));
                        textFilter += "Tier: " + animal.Name + " " + animal.EarNumber + ", ";
                    }
                    if (bull != null)
                    {
                        sql.Append(" AND bullNumber=@bullNumber ");
                        parameters.Add(new SqliteParameter("@bullNumber", bull.Number));
                        textFilter += "Bulle: " + bull.Name + ", ";
                    }
                    // The date range applies only when both bounds are given. A single bound is
                    // ignored, and the text says nothing about dates.
                    if ((dateMin != null) && (dateMax != null))
                    {
                        // The bounds are widened to whole days: the minimum drops to 00:00:00 of
                        // its day and the maximum rises to 23:59:59 of its day. A minimum of 14:20
                        // on the first day and a maximum of 08:00 on the last day therefore cover
                        // both days completely.
                        DateTime dateMinFix = new DateTime(((DateTime)dateMin).Year, ((DateTime)dateMin).Month, ((DateTime)dateMin).Day, 0, 0, 0);
                        DateTime dateMaxFix = new DateTime(((DateTime)dateMax).Year, ((DateTime)dateMax).Month, ((DateTime)dateMax).Day, 23, 59, 59);
                        sql.Append(" AND date BETWEEN @dateMin AND @dateMax");
                        parameters.Add(new SqliteParameter("@dateMin", dateMinFix));
                        parameters.Add(new SqliteParameter("@dateMax", dateMaxFix));
                        // ToString("d") formats the dates with the current culture's short date
                        // pattern, so the label depends on the device's locale.
                        textFilter += "Datum: " + dateMinFix.ToString("d") + " - " + dateMaxFix.ToString("d") + ", ";
                    }
                    if (showOnlyNotSend == true)
                    {
                        // This condition is written as a literal and not as a parameter, and it is
                        // combined with the other filters.
                        sql.Append(" AND send=0");
                    }
                    // Removes the trailing ", " left by the last fragment. For example, "Betrieb:
                    // A, Bulle: B, " becomes "Betrieb: A, Bulle: B". When no filter was set,
                    // textFilter stays "".
                    if (textFilter != "")
                    {
                        textFilter = textFilter.Remove(textFilter.Length - 2, 2);
                    }
                    // Adding the StringBuilder to ";" calls its ToString, which gives the finished
                    // statement.
                    command.CommandText = sql + ";";
                    if (parameters.Count != 0)
                    {
                        command.Parameters.AddRange(parameters.ToArray());
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Insemination row = TransformReaderToInsemination(reader);
                            if (row != null)
                            {
                                data.Add(row);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationsWithFilter(): " + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Gets the animals for tu.
        /// </summary>
        /// <returns>The animals for t.</returns>
        /// <param name="_currentFarm">Current farm.</param>
        /// <param name="currentDateMin">Current date minimum.</param>
        /// <param name="currentDateMax">Current date max.</param>
        /// <param name="processNumber">Process number.</param>
        public List<Animal> GetAnimalsForTU(Farm _currentFarm, DateTime? currentDateMin, DateTime? currentDateMax, string processNumber)
        {
            List<Animal> data = new List<Animal>();
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // This returns the rows of the farm dated within the range. It drops any ear
                    // number that has an insemination on that farm after dateMax, drops rows that
                    // belong to the given process itself, and drops ear numbers already present in
                    // Services for that process, ignoring empty ear numbers there. There is no
                    // DISTINCT, so an animal with two matching inseminations yields two Animal
                    // objects.
                    command.CommandText = "SELECT * FROM Insemination WHERE farmNumber = @farmNumber AND date BETWEEN @dateMin AND @dateMax AND earNumber NOT IN  (SELECT earNumber FROM Insemination WHERE farmNumber = @farmNumber AND date > @dateMax) AND processNumber <> @processNumber AND earNumber NOT IN (SELECT earNumber FROM Services WHERE processNumber = @processNumber AND earNumber <> '');";
                    // _currentFarm must not be null, because its Number is read directly. Its
                    // Number is also used in both the outer query and the first subquery.
                    command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value = _currentFarm.Number;
                    // The dates are bound as given, with no widening to whole days, unlike
                    // GetInseminationsWithFilter and AmountOfSendInseminationsInTimeIntervall.
                    command.Parameters.Add("@dateMin", System.Data.DbType.DateTime).Value = currentDateMin;
                    command.Parameters.Add("@dateMax", System.Data.DbType.DateTime).Value = currentDateMax;
                    command.Parameters.Add("@processNumber", System.Data.DbType.String).Value = processNumber;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The Animal objects are built straight from Insemination columns: ear
                            // number from column 6, barn number from column 10 and name from
                            // column 11, with no Insemination object in between.
                            string earNumber = reader.IsDBNull(6) ? string.Empty : reader.GetString(6);
                            Animal animal = new Animal(earNumber);
                            // The country code is found from the first three characters of the ear
                            // number within codeset group "KZ_LKZ". An ear number shorter than
                            // three characters, including the empty string used for NULL, makes
                            // Substring throw. The catch then ends the loop and returns only the
                            // animals collected so far.
                            animal.CountryCode = _codesetRep.GetCodesetWithGroupAndSpecialValue("KZ_LKZ", earNumber.Substring(0, 3));
                            animal.BarnNumber = reader.IsDBNull(10) ? string.Empty : reader.GetString(10);
                            animal.Name = reader.IsDBNull(11) ? string.Empty : reader.GetString(11);
                            // Every animal shares the same Farm instance that the caller passed
                            // in.
                            animal.Farm = _currentFarm;
                            data.Add(animal);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAnimalsForTU():" + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Gets the inseminations with process number.
        /// </summary>
        /// <returns>The inseminations with process number.</returns>
        /// <param name="process">Process.</param>
        public List<Insemination> GetInseminationsWithProcessNumber(Process process)
        {
            List<Insemination> data = new List<Insemination>();
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Rows are selected by process number together with date, so rows with the
                    // same process number on another date aren't returned. process must not be
                    // null.
                    command.CommandText = "SELECT * FROM Insemination WHERE processNumber=@processNumber AND date=@date;";
                    command.Parameters.Add("@processNumber", System.Data.DbType.String).Value = process.ProcessNumber;
                    // The date is bound as DbType.Date here, while GetInseminationsCountInProcess
                    // binds the same comparison as DbType.DateTime.
                    command.Parameters.Add("@date", System.Data.DbType.Date).Value = process.Date;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Insemination row = TransformReaderToInsemination(reader);
                            if (row != null)
                            {
                                data.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationsWithProcessNumber():" + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Gets the insemination with identifier.
        /// </summary>
        /// <returns>The insemination with identifier.</returns>
        /// <param name="inseminationId">Insemination identifier.</param>
        public Insemination GetInseminationWithId(int inseminationId)
        {
            // The result stays null both when no row has this id and when the query throws, so
            // callers can't tell the two cases apart.
            Insemination insemination = null;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Insemination WHERE id=@inseminationId;";
                    command.Parameters.Add("@inseminationId", System.Data.DbType.Int32).Value = inseminationId;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // The loop keeps the last row it reads. With id as the filter, at most one
                        // row is expected.
                        while (reader.Read())
                        {
                            insemination = TransformReaderToInsemination(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationWithId(): " + ex.Message);
            }
            return insemination;
        }

        /// <summary>
        /// Gets the last insemination with date and representative.
        /// </summary>
        /// <returns>The last insemination with date and representative.</returns>
        /// <param name="currentDate">Current date.</param>
        /// <param name="currentRepresentative">Current representative.</param>
        internal Insemination GetLastInseminationWithDateAndRepresentative(DateTime currentDate, User currentRepresentative)
        {
            Insemination insemination = null;
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Among the rows with exactly this date and this representative's personal
                        // number, ORDER BY id DESC LIMIT 1 picks the one inserted last. The date
                        // must match the stored value exactly; it isn't a range.
                        command.CommandText = "SELECT * FROM Insemination WHERE date=@date AND representative=@representative ORDER BY id DESC LIMIT 1;";
                        command.Parameters.Add("@date", System.Data.DbType.Date).Value = currentDate;
                        // currentRepresentative must not be null, because its PersonalNumber is
                        // read directly.
                        command.Parameters.Add("@representative", System.Data.DbType.String).Value = currentRepresentative.PersonalNumber;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insemination = TransformReaderToInsemination(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetLastInseminationWithDateAndRepresentative():" + ex.Message);
            }
            return insemination;
        }

        /// <summary>
        /// Gets the insemination with dataset.
        /// </summary>
        /// <returns>The insemination with dataset.</returns>
        /// <param name="dataset">Dataset.</param>
        public Insemination GetInseminationWithDataset(string dataset)
        {
            Insemination insemination = null;
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Nothing here limits the match to one row. If several rows share the
                        // dataset, the loop keeps the last one read, and without ORDER BY that row
                        // isn't defined.
                        command.CommandText = "SELECT * FROM Insemination WHERE dataset=@dataset;";
                        command.Parameters.Add("@dataset", System.Data.DbType.String).Value = dataset;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insemination = TransformReaderToInsemination(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationWithDataset():" + ex.Message);
            }
            return insemination;
        }

        /// <summary>
        /// Gets the last insemination with date.
        /// </summary>
        /// <returns>The last insemination with date.</returns>
        /// <param name="date">Date.</param>
        public Insemination GetLastInseminationWithDate(DateTime date)
        {
            Insemination insemination = null;
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // This is the newest row by id for an exact date match. The date is bound
                        // as DbType.DateTime, unlike the DbType.Date used by
                        // GetLastInseminationWithDateAndRepresentative.
                        command.CommandText = "SELECT * FROM Insemination WHERE date=@date ORDER BY id DESC LIMIT 1;";
                        command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = date;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                insemination = TransformReaderToInsemination(reader);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetLastInseminationWithDate():" + ex.Message);
            }
            return insemination;
        }

        /// <summary>
        /// Determines whether this instance is current insemination in the database the specified dataset inseminationId.
        /// </summary>
        /// <returns><c>true</c> if this instance is current insemination in the database the specified dataset inseminationId; otherwise, <c>false</c>.</returns>
        /// <param name="dataset">Dataset.</param>
        /// <param name="inseminationId">Insemination identifier.</param>
        public bool IsCurrentInseminationInTheDatabase(string dataset, ref int inseminationId)
        {
            bool result = false;
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Only the id column is fetched, and LIMIT 1 stops at the first row with
                        // this dataset.
                        command.CommandText = "SELECT id from Insemination WHERE dataset=@dataset LIMIT 1;";
                        command.Parameters.Add("@dataset", System.Data.DbType.String).Value = dataset;
                        // ExecuteScalar gives the id of the first matching row, or null when no
                        // row matches.
                        object count = command.ExecuteScalar();
                        int tmp = -1;
                        // Convert.ToString(null) gives an empty string. TryParse then fails and
                        // sets tmp to 0, replacing the -1 it started with, so "not found" comes
                        // out as 0.
                        int.TryParse(Convert.ToString(count), out tmp);
                        // Only a positive id counts as found.
                        result = (tmp > 0) ? true : false;
                        // The ref argument is written on every completed query, and becomes 0 when
                        // nothing matched. If an exception is thrown first, the caller's value is
                        // left unchanged.
                        inseminationId = tmp;
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::IsCurrentInseminationInTheDatabase(): " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Saves the new imported insemination.
        /// </summary>
        /// <returns><c>true</c>, if new imported insemination was saved, <c>false</c> otherwise.</returns>
        /// <param name="listOfInseminations">List of inseminations.</param>
        public bool SaveNewImportedInsemination(List<Insemination> listOfInseminations)
        {
            int start = -1;

            bool isBefore = false;

            bool success = true;
            try
            {
                // The delete and all the inserts share one transaction, so a rollback brings the
                // old rows back.
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand commandDelete = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Every existing row is removed before the import is written, so after a
                        // commit the table holds exactly the imported list.
                        commandDelete.CommandText = "DELETE FROM Insemination;";
                        int result = Convert.ToInt32(commandDelete.ExecuteScalar());
                    }

                    // check if database was filled previously
                    using (SqliteCommand commandCount = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The count is taken inside the same transaction, after the delete, and
                        // decides whether the inserts run.
                        commandCount.CommandText = "SELECT COUNT(id) FROM Insemination;";
                        start = Convert.ToInt32(commandCount.ExecuteScalar());
                        commandCount.Dispose();
                    }


                    // Inserts run only when the count is 0. With any other count the loop is
                    // skipped, success stays true, and the transaction commits.
                    if (start == 0)
                    {
                        isBefore = true;
                    }
                    else
                    {
                        isBefore = false;
                    }

                    if (isBefore)
                    {
                        // save all inseminations in SQLite database
                        using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // The command and its typed parameters are prepared once, and only the
                            // values change for each row, so the SQL text isn't rebuilt for every
                            // insemination.
                            command.CommandText = "INSERT INTO Insemination (processNumber, dataset, date, technicianNumber,  farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName, fee, portion, representationType, representative, paymentMethod,paidBy,container,embryoTransfer,chargeNumber,datasetStatus,timestamp,send) VALUES (@processNumber, @dataset, @date, @technicianNumber,  @farmNumber, @earNumber, @animalType, @counter, @bullNumber,@barnNumber, @animalName, @fee, @portion, @representationType, @representative, @paymentMethod, @paidBy, @container, @embryoTransfer, @chargeNumber, @datasetStatus,@timestamp,@send)";
                            command.Parameters.Add("@processNumber", System.Data.DbType.String);
                            command.Parameters.Add("@dataset", System.Data.DbType.String);
                            command.Parameters.Add("@date", System.Data.DbType.DateTime);
                            command.Parameters.Add("@technicianNumber", System.Data.DbType.String);
                            command.Parameters.Add("@farmNumber", System.Data.DbType.String);
                            command.Parameters.Add("@earNumber", System.Data.DbType.String);
                            command.Parameters.Add("@animalType", System.Data.DbType.Int32);
                            command.Parameters.Add("@counter", System.Data.DbType.Int32);
                            command.Parameters.Add("@bullNumber", System.Data.DbType.String);
                            command.Parameters.Add("@barnNumber", System.Data.DbType.String);
                            command.Parameters.Add("@animalName", System.Data.DbType.String);
                            command.Parameters.Add("@fee", System.Data.DbType.Decimal);
                            command.Parameters.Add("@portion", System.Data.DbType.Int32);
                            command.Parameters.Add("@representationType", System.Data.DbType.Int32);
                            command.Parameters.Add("@representative", System.Data.DbType.String);
                            command.Parameters.Add("@paymentMethod", System.Data.DbType.Int32);
                            command.Parameters.Add("@paidBy", System.Data.DbType.Int32);
                            command.Parameters.Add("@container", System.Data.DbType.String);
                            command.Parameters.Add("@embryoTransfer", System.Data.DbType.Int32);
                            command.Parameters.Add("@chargeNumber", System.Data.DbType.String);
                            command.Parameters.Add("@datasetStatus", System.Data.DbType.Int32);
                            command.Parameters.Add("@timestamp", System.Data.DbType.DateTime);
                            command.Parameters.Add("@send", System.Data.DbType.Int32);
                            foreach (Insemination insemination in listOfInseminations)
                            {
                                command.Parameters["@processNumber"].Value = insemination.ProcessNumber;
                                command.Parameters["@dataset"].Value = insemination.Dataset;
                                command.Parameters["@date"].Value = insemination.Date;
                                command.Parameters["@technicianNumber"].Value = insemination.TechnicianNumber;
                                command.Parameters["@farmNumber"].Value = insemination.FarmNumber;
                                command.Parameters["@earNumber"].Value = insemination.EarNumber;
                                // A null codeset is stored as id 0, and the row mapping later
                                // looks up id 0 for that column.
                                command.Parameters["@animalType"].Value = (insemination.AnimalType != null) ? insemination.AnimalType.Id : 0;
                                command.Parameters["@counter"].Value = insemination.Counter;
                                // Only bull number, barn number and animal name are turned from
                                // null into "". The other text fields pass through unchanged.
                                command.Parameters["@bullNumber"].Value = (insemination.BullNumber != null) ? insemination.BullNumber : "";
                                command.Parameters["@barnNumber"].Value = (insemination.BarnNumber != null) ? insemination.BarnNumber : "";
                                command.Parameters["@animalName"].Value = (insemination.AnimalName != null) ? insemination.AnimalName : "";
                                command.Parameters["@fee"].Value = insemination.Fee;
                                command.Parameters["@portion"].Value = (insemination.Portion != null) ? insemination.Portion.Id : 0;
                                command.Parameters["@representationType"].Value = (insemination.RepresentationType != null) ? insemination.RepresentationType.Id : 0;
                                command.Parameters["@representative"].Value = insemination.Representative;
                                command.Parameters["@paymentMethod"].Value = (insemination.PaymentMethod != null) ? insemination.PaymentMethod.Id : 0;
                                command.Parameters["@paidBy"].Value = (insemination.PaidBy != null) ? insemination.PaidBy.Id : 0;
                                // The container is written exactly as given here, whereas
                                // SaveNewInsemination and both update methods blank it when
                                // AllowedTechnicianType rejects PaidBy.
                                command.Parameters["@container"].Value = insemination.Container;
                                command.Parameters["@embryoTransfer"].Value = (insemination.EmbryoTransfer != null) ? insemination.EmbryoTransfer.Id : 0;
                                command.Parameters["@chargeNumber"].Value = insemination.ChargeNumber;
                                command.Parameters["@datasetStatus"].Value = (insemination.DatasetStatus != null) ? insemination.DatasetStatus.Id : 0;
                                command.Parameters["@timestamp"].Value = insemination.Timestamp;
                                // send is stored as 1 or 0 so that the send=0 queries can find the
                                // rows not yet transmitted.
                                command.Parameters["@send"].Value = (insemination.Send == true) ? 1 : 0;
                                int result = command.ExecuteNonQuery();
                                // The first insert that affects no row ends the loop, and the
                                // rollback then also undoes the delete. An empty list deletes
                                // every row, inserts nothing and still commits and returns true.
                                if (result <= 0)
                                {
                                    success = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (success)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                // The return comes after the using block, so by then the transaction has been
                // disposed, whether it was committed or rolled back.
                return success;
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::SaveNewImportedInsemination(): " + ex.Message);
                // When an exception is thrown, leaving the using block disposes the transaction
                // without a commit, and false is returned.
                return false;
            }
        }

        /// <summary>
        /// Saves the new insemination.
        /// </summary>
        /// <returns><c>true</c>, if new insemination was saved, <c>false</c> otherwise.</returns>
        /// <param name="insemination">Insemination.</param>
        public bool SaveNewInsemination(Insemination insemination)
        {
            // isTechnician becomes true when AllowedTechnicianType returns false for PaidBy, and
            // it then blanks the stored container.
            bool isTechnician = false;
            // insemination is read before the try, so a null argument throws to the caller instead
            // of being logged.
            if (!DataEntryHelper.AllowedTechnicianType(insemination.PaidBy))
            {
                isTechnician = true;
            }
            // Starting at -1 means that an exception, which leaves result unchanged, is reported
            // as false.
            int result = -1;
            try
            {
                // A single INSERT with no transaction. The id column isn't listed, so the database
                // assigns it.
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "INSERT INTO Insemination (processNumber, dataset, date, technicianNumber,  farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName, fee, portion, representationType, representative, paymentMethod,paidBy,container,embryoTransfer,chargeNumber,datasetStatus,timestamp,send) VALUES (@processNumber, @dataset, @date, @technicianNumber,  @farmNumber, @earNumber, @animalType, @counter, @bullNumber,@barnNumber, @animalName, @fee, @portion, @representationType, @representative, @paymentMethod, @paidBy, @container, @embryoTransfer, @chargeNumber, @datasetStatus,@timestamp,@send)";
                    command.Parameters.Add("@processNumber", System.Data.DbType.String).Value = insemination.ProcessNumber; ;
                    command.Parameters.Add("@dataset", System.Data.DbType.String).Value = insemination.Dataset;
                    // The time of day is dropped and the value is bound as DbType.Date. The batch
                    // methods bind the full DateTime instead, so rows written here and rows
                    // written there may store different forms of the date.
                    command.Parameters.Add("@date", System.Data.DbType.Date).Value = insemination.Date.Date;
                    command.Parameters.Add("@technicianNumber", System.Data.DbType.String).Value = insemination.TechnicianNumber;
                    command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value = insemination.FarmNumber;
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = insemination.EarNumber;
                    command.Parameters.Add("@animalType", System.Data.DbType.Int32).Value = (insemination.AnimalType != null) ? insemination.AnimalType.Id : 0;
                    command.Parameters.Add("@counter", System.Data.DbType.Int32).Value = insemination.Counter;
                    command.Parameters.Add("@bullNumber", System.Data.DbType.String).Value = (insemination.BullNumber != null) ? insemination.BullNumber : "";
                    command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = (insemination.BarnNumber != null) ? insemination.BarnNumber : "";
                    command.Parameters.Add("@animalName", System.Data.DbType.String).Value = (insemination.AnimalName != null) ? insemination.AnimalName : "";
                    command.Parameters.Add("@fee", System.Data.DbType.Decimal).Value = insemination.Fee;

                    command.Parameters.Add("@portion", System.Data.DbType.Int32).Value = (insemination.Portion != null) ? insemination.Portion.Id : 0;
                    command.Parameters.Add("@representationType", System.Data.DbType.Int32).Value = (insemination.RepresentationType != null) ? insemination.RepresentationType.Id : 0;
                    command.Parameters.Add("@representative", System.Data.DbType.String).Value = insemination.Representative;
                    command.Parameters.Add("@paymentMethod", System.Data.DbType.Int32).Value = (insemination.PaymentMethod != null) ? insemination.PaymentMethod.Id : 0;
                    command.Parameters.Add("@paidBy", System.Data.DbType.Int32).Value = (insemination.PaidBy != null) ? insemination.PaidBy.Id : 0;
                    command.Parameters.Add("@container", System.Data.DbType.String).Value = (isTechnician) ? "" : insemination.Container;
                    command.Parameters.Add("@embryoTransfer", System.Data.DbType.Int32).Value = (insemination.EmbryoTransfer != null) ? insemination.EmbryoTransfer.Id : 0;
                    command.Parameters.Add("@chargeNumber", System.Data.DbType.String).Value = insemination.ChargeNumber;
                    command.Parameters.Add("@datasetStatus", System.Data.DbType.Int32).Value = (insemination.DatasetStatus != null) ? insemination.DatasetStatus.Id : 0;
                    command.Parameters.Add("@timestamp", System.Data.DbType.DateTime).Value = insemination.Timestamp;
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = (insemination.Send == true) ? 1 : 0;
                    result = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // This catch logs the whole exception and not only its message, so the log holds
                // the stack trace as well.
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::SaveNewInsemination(): " + ex);
            }
            // Both "no row inserted" and "exception" end here with false, and the animals
            // repository isn't touched.
            if (result <= 0)
            {
                return false;
            }
            // The animal update runs only after the insert has succeeded. It isn't in a
            // transaction with the insert, so the inserted row stays even if this call fails.
            _animalsRep.UpdateAnimalInsemination(insemination.EarNumber, insemination.FarmNumber, insemination.Date);
            return true;
        }

        /// <summary>
        /// Updates the existing insemination.
        /// </summary>
        /// <returns><c>true</c>, if existing insemination was updated, <c>false</c> otherwise.</returns>
        /// <param name="inseminations">Inseminations.</param>
        public bool UpdateExisitingInsemination(List<Insemination> inseminations)
        {
            // Both statements list the same 23 columns, so one set of parameters serves the insert
            // and the update.
            string sqlInsert = "INSERT INTO Insemination (processNumber, dataset, date, technicianNumber,  farmNumber, earNumber, animalType, counter, bullNumber, barnNumber, animalName,fee, portion, representationType, representative, paymentMethod,paidBy,container,embryoTransfer,chargeNumber,datasetStatus,timestamp, send) VALUES (@processNumber, @dataset, @date, @technicianNumber,  @farmNumber, @earNumber, @animalType, @counter, @bullNumber, @barnNumber, @animalName,@fee, @portion, @representationType, @representative, @paymentMethod, @paidBy, @container, @embryoTransfer, @chargeNumber, @datasetStatus, @timestamp, @send)";

            // The UPDATE finds its target by process number, date and dataset, not by the id found
            // in the lookup. Every row sharing those three values is therefore changed.
            // processNumber, date and dataset aren't in the SET list, so they stay as they are.
            string sqlUpdate = "UPDATE Insemination SET technicianNumber=@technicianNumber,  farmNumber=@farmNumber, earNumber=@earNumber, animalType=@animalType, counter=@counter, bullNumber=@bullNumber, barnNumber=@barnNumber,animalName=@animalName, fee=@fee, portion=@portion, representationType=@representationType, representative=@representative, paymentMethod=@paymentMethod,paidBy=@paidBy,container=@container, embryoTransfer=@embryoTransfer,chargeNumber=@chargeNumber,datasetStatus=@datasetStatus, timestamp=@timestamp, send=@send WHERE processNumber = @processNumber AND date=@date AND dataset=@dataset;";
            bool success = true;
            try
            {
                // All lookups, updates and inserts for the list run in one transaction, so the
                // list is written completely or not at all.
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    // One command object is reused for each row. Its CommandText switches between
                    // the lookup, the update and the insert, while the parameter values persist
                    // from one statement to the next.
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.Parameters.Add("@id", System.Data.DbType.Int32);
                        command.Parameters.Add("@processNumber", System.Data.DbType.String);
                        command.Parameters.Add("@dataset", System.Data.DbType.String);
                        command.Parameters.Add("@date", System.Data.DbType.DateTime);
                        command.Parameters.Add("@technicianNumber", System.Data.DbType.String);
                        command.Parameters.Add("@farmNumber", System.Data.DbType.String);
                        command.Parameters.Add("@earNumber", System.Data.DbType.String);
                        command.Parameters.Add("@animalType", System.Data.DbType.Int32);
                        command.Parameters.Add("@counter", System.Data.DbType.Int32);
                        command.Parameters.Add("@bullNumber", System.Data.DbType.String);
                        command.Parameters.Add("@barnNumber", System.Data.DbType.String);
                        command.Parameters.Add("@animalName", System.Data.DbType.String);
                        command.Parameters.Add("@fee", System.Data.DbType.Decimal);
                        command.Parameters.Add("@portion", System.Data.DbType.Int32);
                        command.Parameters.Add("@representationType", System.Data.DbType.Int32);
                        command.Parameters.Add("@representative", System.Data.DbType.String);
                        command.Parameters.Add("@paymentMethod", System.Data.DbType.Int32);
                        command.Parameters.Add("@paidBy", System.Data.DbType.Int32);
                        command.Parameters.Add("@container", System.Data.DbType.String);
                        command.Parameters.Add("@embryoTransfer", System.Data.DbType.Int32);
                        command.Parameters.Add("@chargeNumber", System.Data.DbType.String);
                        command.Parameters.Add("@datasetStatus", System.Data.DbType.Int32);
                        command.Parameters.Add("@timestamp", System.Data.DbType.DateTime);
                        command.Parameters.Add("@send", System.Data.DbType.Int32);

                        // This flag is declared outside the loop and cleared at the end of each
                        // pass, so one row's paid-by decision doesn't carry over to the next row.
                        bool isTechnician = false;

                        foreach (Insemination insemination in inseminations)
                        {
                            if (!DataEntryHelper.AllowedTechnicianType(insemination.PaidBy))
                            {
                                isTechnician = true;
                            }
                            int inseminationId = -1;
                            // The existing row is looked up by dataset, farm, date, ear number and
                            // counter, which is a stricter key than the one the UPDATE uses.
                            command.CommandText = "SELECT id from Insemination WHERE dataset=@dataset AND farmNumber=@farmNumber AND date=@date AND earNumber=@earNumber AND counter=@counter LIMIT 1;";
                            command.Parameters["@dataset"].Value = insemination.Dataset;
                            command.Parameters["@farmNumber"].Value = insemination.FarmNumber;
                            command.Parameters["@date"].Value = insemination.Date;
                            command.Parameters["@earNumber"].Value = insemination.EarNumber;
                            command.Parameters["@counter"].Value = insemination.Counter;
                            // A null scalar, meaning no match, parses to 0, so the row goes to the
                            // insert branch.
                            int.TryParse(Convert.ToString(command.ExecuteScalar()), out inseminationId);
                            if (inseminationId > 0)
                            {
                                // The process is created if it doesn't exist before the row is
                                // written, in both branches, for the row's process number, farm
                                // and date.
                                _processRepo.CreateNewProcessIfNotExisiting(insemination.ProcessNumber, insemination.FarmNumber, insemination.Date);
                                command.CommandText = sqlUpdate;
                                command.Parameters["@id"].Value = inseminationId;
                                command.Parameters["@processNumber"].Value = insemination.ProcessNumber;
                                command.Parameters["@dataset"].Value = insemination.Dataset;
                                command.Parameters["@date"].Value = insemination.Date;
                                command.Parameters["@technicianNumber"].Value = insemination.TechnicianNumber;
                                command.Parameters["@farmNumber"].Value = insemination.FarmNumber;
                                command.Parameters["@earNumber"].Value = insemination.EarNumber;
                                command.Parameters["@animalType"].Value = (insemination.AnimalType != null) ? insemination.AnimalType.Id : 0;
                                command.Parameters["@counter"].Value = insemination.Counter;
                                command.Parameters["@bullNumber"].Value = (insemination.BullNumber != null) ? insemination.BullNumber : "";
                                command.Parameters["@barnNumber"].Value = (insemination.BarnNumber != null) ? insemination.BarnNumber : "";
                                command.Parameters["@animalName"].Value = (insemination.AnimalName != null) ? insemination.AnimalName : "";
                                command.Parameters["@fee"].Value = insemination.Fee;
                                command.Parameters["@portion"].Value = (insemination.Portion != null) ? insemination.Portion.Id : 0;
                                command.Parameters["@representationType"].Value = (insemination.RepresentationType != null) ? insemination.RepresentationType.Id : 0;
                                command.Parameters["@representative"].Value = insemination.Representative;
                                command.Parameters["@paymentMethod"].Value = (insemination.PaymentMethod != null) ? insemination.PaymentMethod.Id : 0;
                                command.Parameters["@paidBy"].Value = (insemination.PaidBy != null) ? insemination.PaidBy.Id : 0;
                                command.Parameters["@container"].Value = (isTechnician) ? "" : insemination.Container;
                                command.Parameters["@embryoTransfer"].Value = (insemination.EmbryoTransfer != null) ? insemination.EmbryoTransfer.Id : 0;
                                command.Parameters["@chargeNumber"].Value = insemination.ChargeNumber;
                                command.Parameters["@datasetStatus"].Value = (insemination.DatasetStatus != null) ? insemination.DatasetStatus.Id : 0;
                                command.Parameters["@timestamp"].Value = insemination.Timestamp;
                                command.Parameters["@send"].Value = (insemination.Send == true) ? 1 : 0;
                                int result2 = command.ExecuteNonQuery();
                                // Only a negative count fails an update. An update that touched
                                // zero rows still counts as success, unlike the single-row
                                // methods, which treat zero as failure.
                                if (result2 < 0)
                                {
                                    success = false;
                                    // The first failed update ends the loop, and the transaction
                                    // is then rolled back.
                                    break;
                                }

                            }
                            else
                            {
                                _processRepo.CreateNewProcessIfNotExisiting(insemination.ProcessNumber, insemination.FarmNumber, insemination.Date);
                                command.CommandText = sqlInsert;
                                command.Parameters["@processNumber"].Value = insemination.ProcessNumber;
                                command.Parameters["@dataset"].Value = insemination.Dataset;
                                command.Parameters["@date"].Value = insemination.Date;
                                command.Parameters["@technicianNumber"].Value = insemination.TechnicianNumber;
                                command.Parameters["@farmNumber"].Value = insemination.FarmNumber;
                                command.Parameters["@earNumber"].Value = insemination.EarNumber;
                                command.Parameters["@animalType"].Value = (insemination.AnimalType != null) ? insemination.AnimalType.Id : 0;
                                command.Parameters["@counter"].Value = insemination.Counter;
                                command.Parameters["@bullNumber"].Value = (insemination.BullNumber != null) ? insemination.BullNumber : "";
                                command.Parameters["@barnNumber"].Value = (insemination.BarnNumber != null) ? insemination.BarnNumber : "";
                                command.Parameters["@animalName"].Value = (insemination.AnimalName != null) ? insemination.AnimalName : "";
                                command.Parameters["@fee"].Value = insemination.Fee;
                                command.Parameters["@portion"].Value = (insemination.Portion != null) ? insemination.Portion.Id : 0;
                                command.Parameters["@representationType"].Value = (insemination.RepresentationType != null) ? insemination.RepresentationType.Id : 0;
                                command.Parameters["@representative"].Value = insemination.Representative;
                                command.Parameters["@paymentMethod"].Value = (insemination.PaymentMethod != null) ? insemination.PaymentMethod.Id : 0;
                                command.Parameters["@paidBy"].Value = (insemination.PaidBy != null) ? insemination.PaidBy.Id : 0;
                                command.Parameters["@container"].Value = (isTechnician) ? "" : insemination.Container;
                                command.Parameters["@embryoTransfer"].Value = (insemination.EmbryoTransfer != null) ? insemination.EmbryoTransfer.Id : 0;
                                command.Parameters["@chargeNumber"].Value = insemination.ChargeNumber;
                                command.Parameters["@datasetStatus"].Value = (insemination.DatasetStatus != null) ? insemination.DatasetStatus.Id : 0;
                                command.Parameters["@timestamp"].Value = insemination.Timestamp;
                                command.Parameters["@send"].Value = (insemination.Send == true) ? 1 : 0;
                                // A failed insert marks the batch as failed but doesn't stop the
                                // loop. The remaining rows are still processed and then rolled
                                // back together with it.
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    success = false;
                                }
                            }
                            // Clearing the flag here means the next row starts with its container
                            // kept.
                            isTechnician = false;
                        }
                        // Commit only when every statement succeeded; otherwise everything from
                        // this call is undone. Unlike the single-row methods, the batch never
                        // calls UpdateAnimalInsemination.
                        if (success)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::UpdateExisitingInsemination(): " + ex.Message);
                // An exception skips the commit. Disposing the transaction ends it and false is
                // returned.
                return false;
            }
        }

        /// <summary>
        /// Updates the existing insemination.
        /// </summary>
        /// <returns><c>true</c>, if existing insemination was updated, <c>false</c> otherwise.</returns>
        /// <param name="insemination">Insemination.</param>
        public bool UpdateExisitingInsemination(Insemination insemination)
        {
            bool isTechnician = false;

            // The same container rule applies as in SaveNewInsemination: when
            // AllowedTechnicianType rejects PaidBy, the container is stored as "".
            if (!DataEntryHelper.AllowedTechnicianType(insemination.PaidBy))
            {
                isTechnician = true;
            }

            int result = -1;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // The row is found by its id, and unlike the batch update the date can change.
                    // processNumber and dataset aren't in the SET list, so this method never
                    // changes them.
                    command.CommandText = "UPDATE Insemination SET date=@date, technicianNumber=@technicianNumber,  farmNumber=@farmNumber, earNumber=@earNumber, animalType=@animalType, counter=@counter, bullNumber=@bullNumber, barnNumber=@barnNumber,animalName=@animalName, fee=@fee, portion=@portion, representationType=@representationType, representative=@representative, paymentMethod=@paymentMethod,paidBy=@paidBy,container=@container, embryoTransfer=@embryoTransfer,chargeNumber=@chargeNumber,datasetStatus=@datasetStatus, timestamp=@timestamp, send=@send WHERE id=@id;";
                    command.Parameters.Add("@id", System.Data.DbType.Int32).Value = insemination.Id;
                    command.Parameters.Add("@processNumber", System.Data.DbType.String).Value = insemination.ProcessNumber; ;
                    command.Parameters.Add("@dataset", System.Data.DbType.String).Value = insemination.Dataset;
                    // The date is bound with its time of day, whereas SaveNewInsemination strips
                    // the time before storing.
                    command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = insemination.Date;
                    command.Parameters.Add("@technicianNumber", System.Data.DbType.String).Value = insemination.TechnicianNumber;
                    command.Parameters.Add("@farmNumber", System.Data.DbType.String).Value = insemination.FarmNumber;
                    command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = insemination.EarNumber;
                    command.Parameters.Add("@animalType", System.Data.DbType.Int32).Value = (insemination.AnimalType != null) ? insemination.AnimalType.Id : 0;
                    command.Parameters.Add("@counter", System.Data.DbType.Int32).Value = insemination.Counter;
                    command.Parameters.Add("@bullNumber", System.Data.DbType.String).Value = (insemination.BullNumber != null) ? insemination.BullNumber : "";
                    command.Parameters.Add("@barnNumber", System.Data.DbType.String).Value = (insemination.BarnNumber != null) ? insemination.BarnNumber : "";
                    command.Parameters.Add("@animalName", System.Data.DbType.String).Value = (insemination.AnimalName != null) ? insemination.AnimalName : "";
                    command.Parameters.Add("@fee", System.Data.DbType.Decimal).Value = insemination.Fee;
                    command.Parameters.Add("@portion", System.Data.DbType.Int32).Value = (insemination.Portion != null) ? insemination.Portion.Id : 0;
                    command.Parameters.Add("@representationType", System.Data.DbType.Int32).Value = (insemination.RepresentationType != null) ? insemination.RepresentationType.Id : 0;
                    command.Parameters.Add("@representative", System.Data.DbType.String).Value = insemination.Representative;
                    command.Parameters.Add("@paymentMethod", System.Data.DbType.Int32).Value = (insemination.PaymentMethod != null) ? insemination.PaymentMethod.Id : 0;
                    command.Parameters.Add("@paidBy", System.Data.DbType.Int32).Value = (insemination.PaidBy != null) ? insemination.PaidBy.Id : 0;
                    command.Parameters.Add("@container", System.Data.DbType.String).Value = (isTechnician) ? "" : insemination.Container;
                    command.Parameters.Add("@embryoTransfer", System.Data.DbType.Int32).Value = (insemination.EmbryoTransfer != null) ? insemination.EmbryoTransfer.Id : 0;
                    command.Parameters.Add("@chargeNumber", System.Data.DbType.String).Value = insemination.ChargeNumber;
                    command.Parameters.Add("@datasetStatus", System.Data.DbType.Int32).Value = (insemination.DatasetStatus != null) ? insemination.DatasetStatus.Id : 0;
                    command.Parameters.Add("@timestamp", System.Data.DbType.DateTime).Value = insemination.Timestamp;
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = (insemination.Send == true) ? 1 : 0;
                    // This is a single statement with no transaction.
                    result = command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::UpdateExisitingInsemination(): " + ex);
            }
            // An id that matches no row gives 0 affected rows and therefore false, the same as a
            // failure.
            if (result <= 0)
            {
                return false;
            }
            // After a successful update the animal record is refreshed with the possibly changed
            // ear number, farm number and date.
            _animalsRep.UpdateAnimalInsemination(insemination.EarNumber, insemination.FarmNumber, insemination.Date);
            return true;
        }

        /// <summary>
        /// Gets the last valid insemination for animal.
        /// </summary>
        /// <returns>The last valid insemination for animal.</returns>
        /// <param name="_currentAnimal">Current animal.</param>
        public Insemination GetLastValidInseminationForAnimal(Animal _currentAnimal)
        {
            Insemination insemination = null;
            // A null animal returns null without querying.
            if (_currentAnimal != null)
            {
                // The two "new" statuses are looked up by name before the query, so rows that are
                // canceled or deleted are never chosen.
                Codeset csIdUnknown = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_UNBEKANNT");
                Codeset csIdKnown = _codesetRep.GetCodesetWithName("KZ_STATUSBEWSATZ_NEU_BEKANNT");
                try
                {
                    using (_dbHelper.ConnectionCipher.BeginTransaction())
                    {
                        using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // This returns the most recent row by date among the new statuses.
                            // Unlike GetInseminationsWithEarNumber there is no counter tie-break,
                            // so when two rows share the latest date, which one is returned isn't
                            // defined.
                            command.CommandText = "SELECT * FROM Insemination WHERE earNumber=@earNumber AND (datasetStatus=@datasetStatus1 OR datasetStatus=@datasetStatus2) ORDER BY date DESC LIMIT 1";
                            command.Parameters.Add("@earNumber", System.Data.DbType.String).Value = _currentAnimal.EarNumber;
                            command.Parameters.Add("@datasetStatus1", System.Data.DbType.Int32).Value = csIdUnknown.Id;
                            command.Parameters.Add("@datasetStatus2", System.Data.DbType.Int32).Value = csIdKnown.Id;
                            using (SqliteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    insemination = TransformReaderToInsemination(reader);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetLastValidInseminationForAnimal():" + ex);
                }
            }
            return insemination;
        }

        /// <summary>
        /// Gets the not send inseminations.
        /// </summary>
        /// <returns>The not send inseminations.</returns>
        public List<Insemination> GetNotSendInseminationsForProcess()
        {
            List<Insemination> data = new List<Insemination>();
            try
            {
                using (_dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The same query and transaction handling as GetAllNotSendInseminations.
                        command.CommandText = "SELECT * FROM Insemination WHERE send=@send;";
                        command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Insemination row = TransformReaderToInsemination(reader);
                                if (row != null)
                                {
                                    data.Add(row);
                                }
                                else
                                {
                                    // This is the only difference from GetAllNotSendInseminations:
                                    // a row that maps to null makes the whole call return null
                                    // instead of skipping that row.
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationsForCurrentLactation():" + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Resets the status of inseminations to known.
        /// </summary>
        public void ResetStatusOfInseminationsToKnown()
        {
            // Works only on rows not yet sent, as returned by GetAllNotSendInseminations. If that
            // read fails, the list is empty or partial and fewer rows are reset.
            List<Insemination> listOfInseminations = GetAllNotSendInseminations();
            Codeset datasetStatus = null;
            foreach (Insemination insemination in listOfInseminations)
            {
                datasetStatus = insemination.DatasetStatus;
                // Unknown statuses become their known counterparts. Rows with any other status
                // keep their status but are still written back below.
                ResetStatusOfDataset(ref datasetStatus);
                insemination.DatasetStatus = datasetStatus;
                // Each row is written back by id in its own statement, with no surrounding
                // transaction, and the results are ignored. A failure partway through leaves
                // earlier rows updated. Each successful update also triggers
                // UpdateAnimalInsemination.
                UpdateExisitingInsemination(insemination);
            }
        }

        /// <summary>
        /// Resets the status for inseminations and services and movements in one transaction.
        /// </summary>
        /// <returns><c>true</c>, if status for inseminations and services and movements in one transaction was reset, <c>false</c> otherwise.</returns>
        public bool ResetStatusForInseminationsServiceAndsMovementsInOneTransaction()
        {
            // One flag per table. The transaction commits only when all four are set.
            bool isInseminationOk = false;

            bool isServiceOk = false;

            bool isMovementOk = false;

            bool isInventoryOk = false;

            try
            {
                // The four updates share one transaction, so the Insemination, Services, Movements
                // and Inventory tables are all marked or none of them is.
                using (SqliteTransaction transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Every row still at send=0 becomes send=1, meaning it is marked as
                        // transmitted.
                        command.CommandText = "UPDATE Insemination SET send = @sendNew WHERE send = @sendOld;";
                        command.Parameters.Add("@sendNew", System.Data.DbType.Int32).Value = 1;
                        command.Parameters.Add("@sendOld", System.Data.DbType.Int32).Value = 0;
                        // ">= 0" accepts zero affected rows, so a table with nothing left to send
                        // doesn't block the commit.
                        if (command.ExecuteNonQuery() >= 0)
                        {
                            isInseminationOk = true;
                        }
                    }

                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The same 0-to-1 send flip, applied to the Services table.
                        command.CommandText = "UPDATE Services SET send=@sendNew WHERE send=@sendOld;";
                        command.Parameters.Add("@sendNew", System.Data.DbType.Int32).Value = 1;
                        command.Parameters.Add("@sendOld", System.Data.DbType.Int32).Value = 0;
                        if (command.ExecuteNonQuery() >= 0)
                        {
                            isServiceOk = true;
                        }
                    }

                    using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                    {
                        // Movements has no WHERE clause: every row gets status 1, not only the
                        // rows not yet sent.
                        command.CommandText = "UPDATE Movements SET status=@status;";
                        command.Parameters.Add("status", System.Data.DbType.Int32).Value = 1;
                        // ExecuteScalar on an UPDATE returns no value, and Convert.ToInt32(null)
                        // gives 0, which passes the ">= 0" test. The flag is therefore set
                        // whenever the statement doesn't throw.
                        if (Convert.ToInt32(command.ExecuteScalar()) >= 0)
                        {
                            isMovementOk = true;
                        }
                    }

                    using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                    {
                        // The same 0-to-1 send flip, applied to the Inventory table.
                        command.CommandText = "UPDATE Inventory SET send = @sendNew WHERE send = @sendOld;";
                        command.Parameters.Add("@sendNew", System.Data.DbType.Int32).Value = 1;
                        command.Parameters.Add("@sendOld", System.Data.DbType.Int32).Value = 0;
                        if (command.ExecuteNonQuery() >= 0)
                        {
                            isInventoryOk = true;
                        }
                    }

                    // All four statements reached this point. Commit only when each reported a
                    // count of at least 0; otherwise roll back and return false.
                    if (isInseminationOk && isServiceOk && isMovementOk && isInventoryOk)
                    {
                        transaction.Commit();
                        return true;
                    }

                    transaction.Rollback();
                    return false;

                }
            }
            catch (Exception ex)
            {
                // An exception from any of the four statements skips both the commit and the
                // explicit rollback. The using block disposes the uncommitted transaction, and
                // false is returned.
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::ResetStatusForInseminationsServiceAndsMovementsInOneTransaction(): Transaction Rollback cause " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Resets the status of all not send insemination to send.
        /// </summary>
        public void ResetStatusOfAllNotSendInseminationToSend()
        {
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // The same update as the first step of
                    // ResetStatusForInseminationsServiceAndsMovementsInOneTransaction, but for
                    // this table only and outside any transaction. The affected count is ignored.
                    command.CommandText = "UPDATE Insemination SET send = @sendNew WHERE send = @sendOld;";
                    command.Parameters.Add("@sendNew", System.Data.DbType.Int32).Value = 1;
                    command.Parameters.Add("@sendOld", System.Data.DbType.Int32).Value = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::ResetStatusOfAllNotSendInseminationToSend():" + ex.Message);
            }
        }

        /// <summary>
        /// Gets the smallest dataset number of not send inseminations and services.
        /// </summary>
        /// <returns>The smallest dataset number of not send inseminations and services.</returns>
        public string GetSmallestDatasetNumberOfNotSendInseminationsAndServices()
        {
            // 0 stands for "no row found", since TryParse leaves 0 when it fails and the variables
            // start at 0.
            int tmpI = 0;
            int tmpS = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // dataset is read as text and cast to INTEGER only for sorting. Without the
                    // cast "10" would sort before "9"; with it, the numerically smallest unsent
                    // dataset comes first.
                    command.CommandText =
                            " SELECT Insemination.dataset as bb FROM Insemination WHERE Insemination.send=@send " +
                            " ORDER BY CAST(bb as INTEGER) ASC LIMIT 1";
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A dataset that isn't a valid integer parses to 0, so it is treated
                            // as if that table had no unsent row.
                            int.TryParse(reader.GetString(0), out tmpI);
                        }
                    }
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText =
                            " SELECT Services.dataset as bb FROM Services WHERE Services.send=@send " +
                            " ORDER BY CAST(bb as INTEGER) ASC LIMIT 1";
                    // The same lookup against the Services table, so the result covers both kinds
                    // of record.
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out tmpS);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAmountOfNotSendInseminations():" + ex.Message);
            }
            int result = 0;
            // A 0 on one side means that side is ignored, and if both are positive the smaller
            // wins. For example, tmpI 120 and tmpS 95 give "95"; tmpI 0 and tmpS 95 give "95";
            // both 0 give "0". A negative value on one side with a non-zero value on the other
            // matches no branch and gives "0".
            if (tmpI == 0)
            {
                result = tmpS;
            }
            else if (tmpS == 0)
            {
                result = tmpI;
            }
            else if ((tmpS > 0) && (tmpI > 0))
            {
                result = (tmpI > tmpS) ? tmpS : tmpI;
            }
            // The number is returned as a string, and "0" means neither table has an unsent row
            // with a numeric dataset.
            return result.ToString();
        }

        /// <summary>
        /// Amounts the not send inseminations.
        /// </summary>
        /// <returns>The not send inseminations.</returns>
        public int GetAmountOfNotSendInseminations()
        {
            int amountNotSend = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts the rows not yet transmitted. The result is 0 both when there are
                    // none and when the query fails.
                    command.CommandText = "SELECT COUNT(*) FROM Insemination WHERE send=@send;";
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                    amountNotSend = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAmountOfNotSendInseminations():" + ex.Message);
            }
            return amountNotSend;
        }

        /// <summary>
        /// Gets the latest dataset number of not send inseminations and services.
        /// </summary>
        /// <returns>The latest dataset number of not send inseminations and services.</returns>
        public string GetLatestDatasetNumberOfNotSendInseminationsAndServices()
        {
            int tmpI = 0;
            int tmpS = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Mirror of the smallest-number query: DESC with the INTEGER cast puts the
                    // numerically largest unsent dataset first.
                    command.CommandText =
                            " SELECT Insemination.dataset as bb FROM Insemination WHERE Insemination.send=@send " +
                            " ORDER BY CAST(bb as INTEGER) DESC LIMIT 1";
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out tmpI);
                        }
                    }
                }

                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText =
                            " SELECT Services.dataset as bb FROM Services WHERE Services.send=@send " +
                            " ORDER BY CAST(bb as INTEGER) DESC LIMIT 1";
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 0;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int.TryParse(reader.GetString(0), out tmpS);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAmountOfNotSendInseminations():" + ex.Message);
            }
            int result = 0;
            // Same rules for 0 as in GetSmallestDatasetNumberOfNotSendInseminationsAndServices,
            // but the larger value wins. For example, tmpI 120 and tmpS 95 give "120", and tmpI 0
            // and tmpS 95 give "95".
            if (tmpI == 0)
            {
                result = tmpS;
            }
            else if (tmpS == 0)
            {
                result = tmpI;
            }
            else if ((tmpS > 0) && (tmpI > 0))
            {
                result = (tmpI > tmpS) ? tmpI : tmpS;
            }

            return result.ToString();
        }

        /// <summary>
        /// Gets the inseminations count in process.
        /// </summary>
        /// <returns>The inseminations count in process.</returns>
        /// <param name="process">Process.</param>
        public int GetInseminationsCountInProcess(Process process)
        {
            int amountInsemination = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts the rows with the given date and process number. process must not be
                    // null.
                    command.CommandText = "SELECT COUNT(*) FROM Insemination WHERE date=@date AND  processNumber=@processNumber;";
                    command.Parameters.Add("@processNumber", System.Data.DbType.String).Value = process.ProcessNumber;
                    // The date is bound as DbType.DateTime here, whereas
                    // GetInseminationsWithProcessNumber binds the same comparison as DbType.Date.
                    command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = process.Date;
                    amountInsemination = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetInseminationsCountInProcess:" + ex.Message);
            }
            return amountInsemination;
        }

        /// <summary>
        /// Amounts the of send inseminations in time intervall.
        /// </summary>
        /// <returns>The of send inseminations in time intervall.</returns>
        /// <param name="dateMin">Date minimum.</param>
        /// <param name="dateMax">Date max.</param>
        public int AmountOfSendInseminationsInTimeIntervall(DateTime? dateMin, DateTime? dateMax)
        {
            int amountOfSend = 0;
            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Counts only the rows already sent (send=1) that fall between the two bounds.
                    command.CommandText = "SELECT COUNT(*) FROM Insemination WHERE send=@send AND date BETWEEN @dateMin AND @dateMax;";
                    command.Parameters.Add("@send", System.Data.DbType.Int32).Value = 1;
                    // Both bounds are required. Casting a null DateTime? throws
                    // InvalidOperationException, which is caught and logged, and 0 is returned. As
                    // in GetInseminationsWithFilter, the bounds are widened to 00:00:00 of the
                    // first day and 23:59:59 of the last day.
                    DateTime dateMinFix = new DateTime(((DateTime)dateMin).Year, ((DateTime)dateMin).Month, ((DateTime)dateMin).Day, 0, 0, 0);
                    DateTime dateMaxFix = new DateTime(((DateTime)dateMax).Year, ((DateTime)dateMax).Month, ((DateTime)dateMax).Day, 23, 59, 59);
                    command.Parameters.Add(new SqliteParameter("@dateMin", dateMinFix));
                    command.Parameters.Add(new SqliteParameter("@dateMax", dateMaxFix));
                    amountOfSend = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryInseminationsSqlite::GetAmountOfNotSendInseminations():" + ex.Message);
            }
            return amountOfSend;
        }
        #endregion - Interface Methods -
    }
}
