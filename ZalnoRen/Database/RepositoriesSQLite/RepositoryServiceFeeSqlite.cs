using System;
using System.Collections.Generic;
using System.Data;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{

    /// <summary>
    /// In database, not every Service Fee is stored (instance of class ServiceFee), 
    /// just the serviceFeeID (int), service codesetID (int), amount (fee) (decimal), date from (validFrom) (DateTime) and date to (validTo) (DateTime).
    /// Service property (Service class instance) is got later thanks replace serviceFeeId from ServiceFees table with ServiceFee class instance from codesets.
    /// When a Service instance is created (from codesets), it is also assigned a Serivce Fee object (ServiceFee class instance with necessary data).
    /// I created Service Fees list for Services (codesets for Services also create Service object which doesn't have Service Fee instance yet) data from the 
    /// ServiceFees table and then set the Service Fee to the appropriated Service (the service that have the same codesetId as the servicesFee).
    /// </summary>
    public class RepositoryServiceFeeSqlite: IRepositoryServiceFee
    {
        private SQLiteDbHelper _dbHelper;

        

        /// <summary>
        /// Each row read makes a codeset lookup through this repository to attach the Service.
        /// </summary>
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();

        public RepositoryServiceFeeSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        /// <summary>
        /// Create ServiceFee class instance from SqliteDataReader (database)
        /// Use with caution, readers need to be closed manually (using {} or dispose())
        /// </summary>
        /// <param name="reader">Data from database</param>
        /// <returns>ServiceFee Class Instance (with set Service property, if not found - null) </returns>
        private ServiceFee TransformReaderToServiceFee(SqliteDataReader reader)
        {
            ServiceFee serviceFee = null;

            // NULL columns get sentinel values: -1 for ids, zero amount, and MinValue and MaxValue
            // for the dates. A missing date bound therefore means the fee is open on that side.
            int serviceFeeId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
            int serviceCodesetId = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
            decimal amount = reader.IsDBNull(2) ? decimal.Zero : reader.GetDecimal(2);
            DateTime validFromDate = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);
            DateTime validToDate = reader.IsDBNull(4) ? DateTime.MaxValue : reader.GetDateTime(4);

            Codeset service = _codesetRep.GetCodesetWithId(serviceCodesetId);

            // Only a positive id produces a fee. A NULL or non-positive id gives null, so callers
            // that add the result to a list can receive null entries.
            if (serviceFeeId > 0)
            {
                serviceFee = new ServiceFee(serviceFeeId, service, amount, validFromDate, validToDate);
            }

            return serviceFee;
        }

        /// <summary>
        /// Create new Service Fee data in database.
        /// First delete all older Service Fee data (To create new list of Service Fee).
        /// </summary>
        /// <param name="listOfServicesFees">List of new Service Fees from backend</param>
        /// <returns>Sucess if new Service Fees data were stored in database</returns>
        public bool CreateNewServiceFeesInDatabase(List<ServiceFee> listOfServicesFees)
        {
            int result = -1;
            bool success = true;

            try
            {
                // The DELETE and every INSERT share one transaction, so a failure anywhere rolls
                // back to the old fee list instead of leaving the table emptied or half-filled. An
                // exception leaves the using block without Commit, so disposing the transaction
                // drops the pending changes.
                using (SqliteTransaction tr = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        command.Parameters.Clear();

                        command.CommandText = "DELETE FROM ServiceFees;";
                        result = command.ExecuteNonQuery();
                        command.Dispose();
                    }

                    // ExecuteNonQuery returns the number of deleted rows, so an already empty
                    // table gives 0 and still counts as success.
                    if (result >= 0)
                    {
                        foreach (ServiceFee serviceFee in listOfServicesFees)
                        {
                            using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                            {
                                command.Parameters.Clear();

                                // The serviceFeeId column is left out, so stored ids come from the
                                // table itself, not from the ServiceFee objects passed in.
                                command.CommandText = "INSERT INTO ServiceFees (amount,serviceCodesetId,validFromDate,validUntilDate) VALUES(@amount,@serviceCodesetId,@validFromDate,@validUntilDate);";
                                command.Parameters.Add("@amount", System.Data.DbType.Decimal).Value = serviceFee.Amount;
                                
                                // Service must be set on every fee. A null Service throws here,
                                // and the catch below turns that into a false result.
                                command.Parameters.Add("@serviceCodesetId", System.Data.DbType.Int32).Value = serviceFee.Service.Id;
                                command.Parameters.Add("@validFromDate", System.Data.DbType.DateTime).Value = serviceFee.ValidFrom;
                                command.Parameters.Add("@validUntilDate", System.Data.DbType.DateTime).Value = serviceFee.ValidTo;

                                // A failed insert does not stop the loop. The remaining rows still
                                // run, but success stays false and the whole batch is rolled back.
                                if (command.ExecuteNonQuery() < 0)
                                {
                                    success = false;
                                }
                                command.Dispose();
                            }
                        }
                    }
                    else
                    {
                        success = false;
                    }


                    if (success)
                    {
                        tr.Commit();
                    }
                    else
                    {
                        tr.Rollback();
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryServiceFeeSqlite::CreateNewServiceFeesInDatabase: " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Get all service fees. 
        /// Remove any fee that has not given right dates (validFromDate <= DateTime.Now <= validUntilDate)
        /// </summary>
        /// <returns>all possible Service Fees in database (not empty list)</returns>
        public List<ServiceFee> GetAllServiceFees()
        {
            List<ServiceFee> listOfServiceFee = new List<ServiceFee>();

            // Only SqliteException is caught here, and any other exception reaches the caller. On
            // error, the fees read before the failure are still returned.
            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // A NULL bound counts as open, matching the MinValue and MaxValue defaults in
                    // TransformReaderToServiceFee. Both bounds are inclusive.
                    command.CommandText = "SELECT * FROM ServiceFees WHERE (validFromDate ISNULL OR validFromDate <= @date) AND (validUntilDate ISNULL OR validUntilDate >= @date);";
                    command.Parameters.Add("@date", System.Data.DbType.Date).Value = DateTime.Now;

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            listOfServiceFee.Add(TransformReaderToServiceFee(reader));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryServiceFeeSqlite::GetAllServiceFees(): " + e.Message);
            }

            return listOfServiceFee;
        }

        /// <summary>
        /// Get service fee for service with the given codeset (codesetIdOfService).
        /// Remove service fee that has not given right dates (validFromDate <= DateTime.Now <= validUntilDate)
        /// </summary>
        /// <param name="codesetIdOfService">The service codeset id of service fee</param>
        /// <returns>service fee for given service id (not null), otherwise null</returns>
        public ServiceFee GetServiceFeeForServiceWithId(int codesetIdOfService)
        {
            ServiceFee serviceFee = null;

            // Only SqliteException is caught. If nothing matches or the query fails, the method
            // returns null.
            try
            {
                using (SqliteCommand command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM ServiceFees WHERE serviceCodesetId=@serviceCodesetId AND (validFromDate ISNULL OR validFromDate <= @date) AND (validUntilDate ISNULL OR validUntilDate >= @date);";
                    
                    command.Parameters.Add("@serviceCodesetId", System.Data.DbType.Int32).Value = codesetIdOfService;
                    command.Parameters.Add("@date", System.Data.DbType.Date).Value = DateTime.Now;

                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        // If several rows match the same codeset, the last row read overwrites the
                        // earlier ones.
                        while (reader.Read())
                        {
                            serviceFee = TransformReaderToServiceFee(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn)  + "RepositoryServiceFeeSqlite::GetServiceFeeForServiceWithId(): " + e);
            }

            return serviceFee;
        }

        /// <summary>
        /// Get count of services fees (sum from ServiceFees table)
        /// Remove any fee that has not given right dates (validFromDate <= DateTime.Now <= validUntilDate)
        /// </summary>
        /// <returns>Number of all service fees in database.</returns>
        public int GetServiceFeesCount()
        {
            int serviceFeesCount = 0;

            try
            {
                using (SqliteCommand command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM ServiceFees WHERE (validFromDate ISNULL OR validFromDate <= @date) AND (validUntilDate ISNULL OR validUntilDate >= @date);";
                    command.Parameters.Add("@date", System.Data.DbType.Date).Value = DateTime.Now;

                    // COUNT(*) always yields one row, so ExecuteScalar returns a number and never
                    // null. Convert narrows it to int.
                    serviceFeesCount = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryServiceFeesSqlite::GetServiceFeesCount(): " + e.Message);
            }

            return serviceFeesCount;
        }

        public void AddNewServiceFee(ServiceFee service)
        {
           
        }
    }
}
