/*
 * Reads and writes rows of the Services table through the shared encrypted connection from
 * SQLiteDbHelper.DBHelper. Every query passes through GetServices or GetCount, which append a
 * caller-supplied condition after WHERE and bind named parameters; GetServices turns each row into
 * a Service by column position and resolves codeset columns through RepositoryCodesetsSqlite.
 * Every write passes through WriteServices, which runs WriteService for each item inside one
 * transaction built from the _columns list. Status and visitor-fee filters look up codeset ids by
 * name on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Mono.Data.Sqlcipher;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Sqlite database repository implementation for services (table Services)
    /// </summary>
    public class RepositoryServicesSqlite : IRepositoryServices
    {
        #region - Attributes -

        /// <summary>
        /// Column order here defines both the INSERT placeholders and the UPDATE assignments; id is
        /// left out so that inserts let the database assign it. TransformReaderToService reads
        /// SELECT * by position and expects id at 0 followed by these columns, in this order, at 1
        /// to 20.
        /// </summary>
        private const string _columns = "processNumber, dataset, date, technicianNumber, farmNumber, paymentMethod, earNumber, fee, orderNumberBasePrice, orderNumberService, orderNumberTimeUnit, amount, timeUnit, reason, datasetStatus, timestamp, specialValue, send, representative, representationType";
        private readonly SQLiteDbHelper _dbHelper;
        private readonly RepositoryCodesetsSqlite _codesetRep;

        #endregion - Attributes -

        #region - Constructor -

        public RepositoryServicesSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
            _codesetRep = new RepositoryCodesetsSqlite();
        }

        #endregion - Constructor -

        #region - Own Methods -

        /// <summary>
        /// Transforms the reader (SELECT * FROM Services) to a service.
        /// </summary>
        private Service TransformReaderToService(SqliteDataReader reader)
        {
            // Resolves a codeset column to its Codeset with a separate repository lookup for each
            // non-null codeset column, so one row can cost up to seven lookups; a NULL column
            // gives null.
            Codeset Code(int ordinal) => reader.IsDBNull(ordinal) ? null : _codesetRep.GetCodesetWithId(reader.GetInt32(ordinal));

            // The arguments follow the Service constructor's order, not the column order, which is
            // why the ordinals jump around. A NULL column falls back to -1 for the id, empty text,
            // DateTime.MinValue, zero or false.
            var service = new Service(
                reader.IsDBNull(0) ? -1 : reader.GetInt32(0),
                reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3),
                reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
                reader.IsDBNull(7) ? string.Empty : reader.GetString(7),
                Code(9), Code(10), Code(11),
                reader.IsDBNull(13) ? 0 : reader.GetInt32(13),
                Code(14), Code(15),
                reader.IsDBNull(8) ? decimal.Zero : reader.GetDecimal(8),
                Code(6),
                reader.IsDBNull(16) ? DateTime.MinValue : reader.GetDateTime(16),
                reader.IsDBNull(12) ? 0 : reader.GetInt32(12),
                !reader.IsDBNull(18) && reader.GetBoolean(18));
            // These three are set after construction; a NULL specialValue becomes -1, not 0.
            service.SpecialValue = reader.IsDBNull(17) ? -1 : reader.GetInt32(17);
            service.Representative = reader.IsDBNull(19) ? string.Empty : reader.GetString(19);
            service.RepresentationType = Code(20);
            return service;
        }

        /// <summary>
        /// Services matching the condition (SQL after WHERE).
        /// </summary>
        private List<Service> GetServices(string condition, params SqliteParameter[] parameters)
        {
            var services = new List<Service>();
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // condition is inserted verbatim after WHERE, so callers may also append ORDER
                    // BY and LIMIT; the parameter names used in it must match the names of the
                    // SqliteParameters passed.
                    command.CommandText = "SELECT * FROM Services WHERE " + condition + ";";
                    command.Parameters.AddRange(parameters);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            services.Add(TransformReaderToService(reader));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                // Only SqliteException is caught; the returned list then holds whatever rows were
                // read before the error, often none. Other exception types reach the caller.
                _dbHelper.Logger.ErrorFormat("RepositoryServicesSqlite::GetServices(): " + e.Message);
            }
            return services;
        }

        private int GetCount(string condition, params SqliteParameter[] parameters)
        {
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM Services WHERE " + condition + ";";
                    command.Parameters.AddRange(parameters);
                    // COUNT(*) always yields one row, so ExecuteScalar returns a number; on a
                    // database error 0 is returned, so callers see 0 both for no matches and for a
                    // failed query.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryServicesSqlite::GetCount(): " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Inserts (id &lt; 0) or updates (by id) the service.
        /// </summary>
        private bool WriteService(Service service, bool insert)
        {
            using (var command = _dbHelper.ConnectionCipher.CreateCommand())
            {
                // Insert or update is chosen by the flag, not by the service's Id. The column list
                // yields INSERT INTO Services (processNumber, dataset, …) VALUES (@processNumber,
                // @dataset, …) for an insert and UPDATE Services SET processNumber=@processNumber,
                // dataset=@dataset, … WHERE id=@id for an update.
                command.CommandText = insert
                    ? "INSERT INTO Services (" + _columns + ") VALUES (@" + _columns.Replace(", ", ", @") + ");"
                    : "UPDATE Services SET " + string.Join(", ", Array.ConvertAll(_columns.Split(", "), c => c + "=@" + c)) + " WHERE id=@id;";
                // @id is bound for both statements, but the INSERT text does not reference it.
                command.Parameters.Add("@id", DbType.Int32).Value = service.Id;
                command.Parameters.Add("@processNumber", DbType.String).Value = service.ProcessNumber;
                command.Parameters.Add("@dataset", DbType.String).Value = service.Dataset;
                command.Parameters.Add("@date", DbType.DateTime).Value = service.Date;
                command.Parameters.Add("@technicianNumber", DbType.String).Value = service.TechnicianNumber;
                command.Parameters.Add("@farmNumber", DbType.String).Value = service.FarmNumber;
                // Codeset columns store the codeset's Id; the null-conditional gives a null
                // parameter value when the codeset is null.
                command.Parameters.Add("@paymentMethod", DbType.Int32).Value = service.PaymentMethod?.Id;
                command.Parameters.Add("@earNumber", DbType.String).Value = service.EarNumber;
                command.Parameters.Add("@fee", DbType.Decimal).Value = service.Fee;
                command.Parameters.Add("@orderNumberBasePrice", DbType.Int32).Value = service.OrderNumberBasePrice?.Id;
                command.Parameters.Add("@orderNumberService", DbType.Int32).Value = service.OrderNumberService?.Id;
                command.Parameters.Add("@orderNumberTimeUnit", DbType.Int32).Value = service.OrderNumberTimeUnit?.Id;
                command.Parameters.Add("@amount", DbType.Int32).Value = service.Amount;
                command.Parameters.Add("@timeUnit", DbType.Int32).Value = service.TimeUnit;
                command.Parameters.Add("@reason", DbType.Int32).Value = service.Reason?.Id;
                command.Parameters.Add("@datasetStatus", DbType.Int32).Value = service.DatasetStatus?.Id;
                command.Parameters.Add("@timestamp", DbType.DateTime).Value = service.Timestamp;
                command.Parameters.Add("@specialValue", DbType.Int32).Value = service.SpecialValue;
                command.Parameters.Add("@send", DbType.Boolean).Value = service.Send;
                command.Parameters.Add("@representative", DbType.String).Value = service.Representative;
                command.Parameters.Add("@representationType", DbType.Int32).Value = service.RepresentationType?.Id;
                // Success means at least one row changed, so updating an id that no longer exists
                // returns false.
                return command.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Writes all services in one transaction.
        /// </summary>
        private bool WriteServices(List<Service> services, bool insert)
        {
            try
            {
                // All rows commit together: the first write that changes no row rolls everything
                // back and returns false. An empty list commits nothing and returns true.
                using (var transaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    foreach (var service in services)
                    {
                        if (!WriteService(service, insert))
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    transaction.Commit();
                    return true;
                }
            }
            catch (SqliteException e)
            {
                // A SqliteException thrown mid-loop leaves the transaction uncommitted, so it is
                // rolled back when disposed, and the result is false.
                _dbHelper.Logger.ErrorFormat("RepositoryServicesSqlite::WriteServices(): " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Together with ProcessDate this matches a process by its number and exact stored date, as
        /// every per-process query below does.
        /// </summary>
        private SqliteParameter ProcessNumber(Process process) => new SqliteParameter("@processNumber", process.ProcessNumber);

        private SqliteParameter ProcessDate(Process process) => new SqliteParameter("@date", DbType.DateTime) { Value = process.Date };

        /// <summary>
        /// Looks up the status codeset by its enum name on each call; the parameter value is that
        /// codeset's id.
        /// </summary>
        private SqliteParameter ValidStatus(string name, DatasetStatus_KZ_STATUSBEWSATZ status) => new SqliteParameter(name, DbType.Int32) { Value = _codesetRep.GetCodesetWithName(status.ToString())?.Id };

        /// <summary>
        /// The two new-dataset statuses, known and unknown, that count as valid in the per-animal
        /// queries.
        /// </summary>
        private SqliteParameter[] ValidStatuses() => new[] { ValidStatus("@statusKnown", DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_NEU_BEKANNT), ValidStatus("@statusUnknown", DatasetStatus_KZ_STATUSBEWSATZ.KZ_STATUSBEWSATZ_NEU_UNBEKANNT) };

        /// <summary>
        /// Gets the service with the id.
        /// </summary>
        public Service GetServiceWithId(int serviceId)
        {
            var services = GetServices("id=@id", new SqliteParameter("@id", serviceId));
            // Returns the first match, or null when no row has the id.
            return services.Count > 0 ? services[0] : null;
        }

        /// <summary>
        /// Gets the services of the process (process number and date).
        /// </summary>
        public List<Service> GetServicesWithProcessNumber(Process process)
        {
            return GetServices("processNumber=@processNumber AND date=@date", ProcessNumber(process), ProcessDate(process));
        }

        /// <summary>
        /// Gets all services that were not sent yet.
        /// </summary>
        public List<Service> GetNotSendServicesForProcess()
        {
            return GetServices("send=0");
        }

        /// <summary>
        /// Returns the amount of services that were not sent yet.
        /// </summary>
        public int GetAmountOfNotSendServices()
        {
            return GetCount("send=0");
        }

        /// <summary>
        /// Gets the services of farm, animal and date range; textFilter describes the filter.
        /// </summary>
        public List<Service> GetServicesWithFilter(Farm farm, Animal animal, DateTime? dateMin, DateTime? dateMax, out string textFilter, bool showOnlyNotSend)
        {
            // Starting from 1=1 lets every active filter append an AND clause the same way; with
            // no filters at all, every service is returned.
            var sql = new StringBuilder("1=1");
            var parameters = new List<SqliteParameter>();
            textFilter = "";
            if (farm != null)
            {
                sql.Append(" AND farmNumber=@farmNumber");
                parameters.Add(new SqliteParameter("@farmNumber", farm.Number));
                // Each part of textFilter ends with ", " and the last separator is removed below,
                // so farm plus animal reads "Betrieb: …, Tier: …".
                textFilter += "Betrieb: " + farm.Name + ", ";
            }
            if (animal != null)
            {
                sql.Append(" AND earNumber=@earNumber");
                parameters.Add(new SqliteParameter("@earNumber", animal.EarNumber));
                textFilter += "Tier: " + animal.Name + " " + animal.EarNumber + ", ";
            }
            // The date range applies only when both ends are given; a single bound is ignored.
            if (dateMin != null && dateMax != null)
            {
                var dateMinFix = ((DateTime)dateMin).Date;
                // Widens the range to whole days: a maximum of 08:00 on some day becomes 23:59:59
                // on that day, and the minimum drops to midnight.
                var dateMaxFix = ((DateTime)dateMax).Date.AddDays(1).AddSeconds(-1);
                sql.Append(" AND date BETWEEN @dateMin AND @dateMax");
                parameters.Add(new SqliteParameter("@dateMin", dateMinFix));
                parameters.Add(new SqliteParameter("@dateMax", dateMaxFix));
                // Dates are shown in the current culture's short date format.
                textFilter += "Datum: " + dateMinFix.ToString("d") + " - " + dateMaxFix.ToString("d") + ", ";
            }
            if (showOnlyNotSend)
            {
                sql.Append(" AND send=0");
            }
            if (textFilter != "")
            {
                // Drops the trailing ", " left by the last filter part.
                textFilter = textFilter.Remove(textFilter.Length - 2, 2);
            }
            return GetServices(sql.ToString(), parameters.ToArray());
        }

        #endregion - Own Methods -

        #region - Interface Methods -

        public bool SaveNewImportedServices(List<Service> listOfServices)
        {
            return WriteServices(listOfServices, true);
        }

        public bool UpdateListOfExisitingServices(List<Service> listOfServices)
        {
            return WriteServices(listOfServices, false);
        }

        /// <summary>
        /// serviceId is changed only when a match exists; with several rows for the dataset number,
        /// the first returned row wins.
        /// </summary>
        public bool IsCurrentServiceInTheDatabase(string datasetNumber, ref int serviceId)
        {
            var services = GetServices("dataset=@dataset", new SqliteParameter("@dataset", datasetNumber));
            if (services.Count == 0)
            {
                return false;
            }
            serviceId = services[0].Id;
            return true;
        }

        public bool SaveNewService(Service service)
        {
            return WriteServices(new List<Service> { service }, true);
        }

        public bool UpdateExisitingService(Service service)
        {
            return WriteServices(new List<Service> { service }, false);
        }

        /// <summary>
        /// The visitor fee (service KZ_DL_BETRIEBSBESUCH) of the process, or null.
        /// </summary>
        public Service GetVisitorServiceFee(Process process)
        {
            var visitorFee = new SqliteParameter("@orderNumberService", DbType.Int32) { Value = _codesetRep.GetCodesetWithName("KZ_DL_BETRIEBSBESUCH")?.Id };
            // When the process has several visitor fees, the newest by id wins.
            var services = GetServices("processNumber=@processNumber AND date=@date AND orderNumberService=@orderNumberService ORDER BY id DESC", ProcessNumber(process), ProcessDate(process), visitorFee);
            return services.Count > 0 ? services[0] : null;
        }

        /// <summary>
        /// The amount of services of the process without its visitor fee.
        /// </summary>
        public int GetServicesCountInProcess(Process process)
        {
            var visitorFee = new SqliteParameter("@orderNumberService", DbType.Int32) { Value = _codesetRep.GetCodesetWithName("KZ_DL_BETRIEBSBESUCH")?.Id };
            // IFNULL keeps services without orderNumberService in the count: in SQL, NULL<>x is
            // not true, so such rows would otherwise drop out. With IFNULL such a row compares -1
            // with the visitor fee's codeset id and is counted.
            return GetCount("processNumber=@processNumber AND date=@date AND IFNULL(orderNumberService, -1)<>IFNULL(@orderNumberService, -2)", ProcessNumber(process), ProcessDate(process), visitorFee);
        }

        public Service GetLastServiceForAnimal(Animal animal)
        {
            var parameters = new List<SqliteParameter>(ValidStatuses()) { new SqliteParameter("@earNumber", animal.EarNumber) };
            // Only new-known or new-unknown datasets count; the newest date wins, and on the same
            // date the higher id breaks the tie.
            var services = GetServices("earNumber=@earNumber AND (datasetStatus=@statusKnown OR datasetStatus=@statusUnknown) ORDER BY date DESC, id DESC LIMIT 1", parameters.ToArray());
            return services.Count > 0 ? services[0] : null;
        }

        public bool ProcessHasOnlyCanceledVisitorFee(Process process)
        {
            var services = GetServicesWithProcessNumber(process);
            var visitorFee = GetVisitorServiceFee(process);
            // The process's single service must then be the visitor fee itself, since
            // GetVisitorServiceFee searches the same process number and date; its status name must
            // start with KZ_STATUSBEWSATZ_GELOESCHT, compared ordinally.
            return services.Count == 1 && visitorFee != null && visitorFee.DatasetStatus != null
                   && visitorFee.DatasetStatus.Name.StartsWith("KZ_STATUSBEWSATZ_GELOESCHT", StringComparison.Ordinal);
        }

        public int AmountOfSendServicesInTimeIntervall(DateTime? dateMin, DateTime? dateMax)
        {
            // Both bounds are required, since casting a null DateTime? throws
            // InvalidOperationException. The range covers whole days, from midnight of dateMin to
            // 23:59:59 of dateMax.
            return GetCount("send=1 AND date BETWEEN @dateMin AND @dateMax",
                new SqliteParameter("@dateMin", ((DateTime)dateMin).Date),
                new SqliteParameter("@dateMax", ((DateTime)dateMax).Date.AddDays(1).AddSeconds(-1)));
        }

        public Service GetPenaltimateServiceForAnimal(Animal currentAnimal, int id)
        {
            // Fetches the two latest matching services and returns the older one, or null when
            // fewer than two exist.
            var services = GetServicesOfType(currentAnimal, id, 2);
            return services.Count > 1 ? services[1] : null;
        }

        public Service GetLastServiceForAnimal(Animal animal, int serviceId)
        {
            // serviceId is passed as the service type, the codeset id matched against
            // orderNumberService, not a service row id.
            var services = GetServicesOfType(animal, serviceId, 1);
            return services.Count > 0 ? services[0] : null;
        }

        /// <summary>
        /// The latest valid services of the animal with the service type (codeset id of orderNumberService).
        /// </summary>
        private List<Service> GetServicesOfType(Animal animal, int serviceTypeId, int count)
        {
            var parameters = new List<SqliteParameter>(ValidStatuses())
            {
                new SqliteParameter("@earNumber", animal.EarNumber),
                new SqliteParameter("@orderNumberService", serviceTypeId)
            };
            // count only caps the result through LIMIT; for equal dates the higher id is treated
            // as the later service.
            return GetServices("earNumber=@earNumber AND orderNumberService=@orderNumberService AND (datasetStatus=@statusKnown OR datasetStatus=@statusUnknown) ORDER BY date DESC, id DESC LIMIT " + count, parameters.ToArray());
        }

        #endregion - Interface Methods -
    }
}
