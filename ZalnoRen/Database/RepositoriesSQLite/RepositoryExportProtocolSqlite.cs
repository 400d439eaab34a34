/*
 * Stores and reads export protocols in the ExportProtocol table and deletes those whose timestamp
 * is older than thirty days. Both reading methods pass each reader row to
 * TransformReaderToExportProtocol, which builds an ExportProtocol using column ordinals. It looks
 * these ordinals up by name on first use and caches them in instance fields, so later queries on
 * the same instance reuse them. All commands run on the ConnectionCipher of the shared
 * SQLiteDbHelper.DBHelper. The caught errors are logged and turned into false, null or a partial
 * list.
 */
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryExportProtocolSqlite : IRepositoryExportProtocol
    {
        private SQLiteDbHelper _dbHelper;
        /// <summary>
        /// Cached column ordinals of the ExportProtocol result set; -1 means not yet resolved. They
        /// stay correct only while every query on this instance returns the same columns in the
        /// same order, as both SELECT * queries here do.
        /// </summary>
        private int _ex_id = -1;
        private int _ex_smallestD = -1;
        private int _ex_biggestD = -1;
        private int _ex_amountInsem = -1;
        private int _ex_amountServ = -1;
        private int _ex_amountMovem = -1;
        private int _ex_timestamp = -1;
        private int _ex_technician = -1;

        public RepositoryExportProtocolSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
        }

        private ExportProtocol TransformReaderToExportProtocol(SqliteDataReader reader)
        {
            ExportProtocol exportProt = null;

            // If any ordinal is still unresolved, all eight are looked up by column name from the
            // current reader and kept for later rows and calls.
            if (_ex_id < 0 || _ex_smallestD < 0 || _ex_biggestD < 0 || _ex_amountInsem < 0 || _ex_amountServ < 0 || _ex_amountMovem < 0 || _ex_timestamp < 0 || _ex_technician < 0)
            {
                _ex_id = reader.GetOrdinal("id");
                _ex_smallestD = reader.GetOrdinal("smallestDataset");
                _ex_biggestD = reader.GetOrdinal("biggestDataset");
                _ex_amountInsem = reader.GetOrdinal("amountOfInseminations");
                _ex_amountServ = reader.GetOrdinal("amountOfServices");
                _ex_amountMovem = reader.GetOrdinal("amountOfMovements");
                _ex_timestamp = reader.GetOrdinal("timestamp");
                _ex_technician = reader.GetOrdinal("technician");
            }

            // Null values become sentinels: -1 for the id and the three counts, empty strings for
            // text, and DateTime.MinValue for the timestamp.
            var id = reader.IsDBNull(_ex_id) ? -1 : reader.GetInt32(_ex_id);
            var smallestD = reader.IsDBNull(_ex_smallestD) ? string.Empty : reader.GetString(_ex_smallestD);
            var biggestD = reader.IsDBNull(_ex_biggestD) ? string.Empty : reader.GetString(_ex_biggestD);
            var amountInsem = reader.IsDBNull(_ex_amountInsem) ? -1 : reader.GetInt32(_ex_amountInsem);
            var amountServ = reader.IsDBNull(_ex_amountServ) ? -1 : reader.GetInt32(_ex_amountServ);
            var amountMovem = reader.IsDBNull(_ex_amountMovem) ? -1 : reader.GetInt32(_ex_amountMovem);
            var timestamp = reader.IsDBNull(_ex_timestamp) ? DateTime.MinValue : reader.GetDateTime(_ex_timestamp);
            var technician = reader.IsDBNull(_ex_technician) ? string.Empty : reader.GetString(_ex_technician);

            // A row whose id is null, 0 or negative yields null instead of a protocol. For
            // example, a null id becomes -1 and fails this check.
            if (id > 0)
            {
                exportProt = new ExportProtocol(id, smallestD, biggestD, amountInsem, amountServ, amountMovem, timestamp, technician);
            }

            return exportProt;
        }

        public bool SaveExportProtocol(ExportProtocol protocol)
        {
            var success = -1;
            try
            {
                using (var command = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    command.Parameters.Clear();
                    command.CommandText = "INSERT INTO ExportProtocol (smallestDataset, biggestDataset, amountOfInseminations, amountOfServices," +
                        " amountOfMovements, timestamp, technician) " +
                        "VALUES (@smallestDataset, @biggestDataset, @amountOfInseminations, @amountOfServices, @amountOfMovements, @timestamp, @technician)";
                    command.Parameters.Add("@smallestDataset", DbType.String).Value = protocol.SmallestDataset;
                    command.Parameters.Add("@biggestDataset", DbType.String).Value = protocol.BiggestDataset;
                    command.Parameters.Add("@amountOfInseminations", DbType.Int32).Value = protocol.AmountOfInseminations;
                    command.Parameters.Add("@amountOfServices", DbType.Int32).Value = protocol.AmountOfServices;
                    command.Parameters.Add("@amountOfMovements", DbType.Int32).Value = protocol.AmountOfMovements;
                    // The timestamp is bound as DbType.DateTime. DeleteOldExportProtocols compares
                    // this stored value against a date string.
                    command.Parameters.Add("@timestamp", DbType.DateTime).Value = protocol.TimeStamp;
                    command.Parameters.Add("@technician", DbType.String).Value = protocol.PersonalNumberOfTechnician;
                    success = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Only the method name is logged here, not the exception message.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportProtocolSqlite::SaveExportProtocol();");
            }
            // Unlike the DataEntryLog inserts, success here needs at least one affected row. Zero
            // rows, or an exception that leaves success at -1, returns false.
            if (success <= 0)
            {
                return false;
            }
            return true;
        }

        public List<ExportProtocol> GetAllExportProtocols()
        {
            var allProtocols = new List<ExportProtocol>();
            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM ExportProtocol;";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Null results from TransformReaderToExportProtocol are added as well,
                            // so the list can contain null entries for rows with an id of 0 or
                            // less.
                            allProtocols.Add(TransformReaderToExportProtocol(reader));
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                // Only SqliteException is caught, and protocols read before the error are still
                // returned.
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryExportProtocolSqlite::GetAllExportProtocols: " + e.Message);
            }
            return allProtocols;
        }

        public bool DeleteOldExportProtocols()
        {
            int successful = -1;
            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    // SQLite's date('now','-30 days') gives the UTC calendar date thirty days back
                    // as YYYY-MM-DD text. Rows whose timestamp compares below it are deleted.
                    command.CommandText = "DELETE FROM ExportProtocol WHERE timestamp < date('now','-30 days');";
                    successful = Convert.ToInt32(command.ExecuteNonQuery());
                }
                
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryExportProtocolSqlite::DeleteAllExportProtocols(): " + e.Message);
            }
            // Deleting zero rows still returns true. False comes only from a caught
            // SqliteException.
            if (successful >= 0)
            {
                return true;
            }
            return false;
        }

        public ExportProtocol GetExportProtocolWithId(int protocolId)
        {
            ExportProtocol exportProt = null;
            try
            {
                using (var command = new SqliteCommand(_dbHelper.ConnectionCipher))
                {
                    command.CommandText = "SELECT * FROM ExportProtocol WHERE id=@id;";
                    command.Parameters.Add("@id", DbType.Int32).Value = protocolId;
                    using (var reader = command.ExecuteReader())
                    {
                        // If several rows matched, the last one read wins. With no match, or a row
                        // whose id is 0 or less, the method returns null.
                        while (reader.Read())
                        {
                            exportProt = TransformReaderToExportProtocol(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "::RepositoryExportProtocolSqlite::GetAllExportProtocols: " + e.Message);
            }
            return exportProt;
        }
    }
}
