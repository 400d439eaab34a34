/*
 * Stores and reads process rows in the encrypted SQLite table Processes, always through the shared
 * connection of SQLiteDbHelper.DBHelper, and builds a flat export table from unsent inseminations
 * and services. Every query hands its rows to TransformReaderToProcess, which reads the columns by
 * position (id, processNumber, farmNumber, date, status), so each SELECT must return them first
 * and in that order. A status of true marks a process as running: StartProcessWithId and
 * StopRunningProcessWithId set it, GetRunningProcess reads it back, and GetAllProcesses lists the
 * rest. Most methods catch exceptions, log them through the helper's Logger and return null,
 * false, 0 or an empty list, while UpdateProcessWithId and CreateNewProcessIfNotExisiting let
 * command errors reach the caller. The two bulk writers run inside one transaction and commit only
 * when every statement reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Text;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using Mono.Data.Sqlcipher;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    public class RepositoryProcessSqlite : IRepositoryProcess
    {
        /// <summary>
        /// Shared helper singleton; every command in this class is created on its ConnectionCipher,
        /// so all methods run on that one connection and log through its Logger.
        /// </summary>
        private SQLiteDbHelper _dbHelper;

        private RepositoryCodesetsSqlite _codesetRep;

        /// <summary>
        /// Takes the existing helper singleton instead of opening a connection of its own.
        /// </summary>
        public RepositoryProcessSqlite()
        {
            _dbHelper = SQLiteDbHelper.DBHelper;
            _codesetRep = new RepositoryCodesetsSqlite();
        }

        /// <summary>
        /// Process to get all processes from table Processes that are not running anymore.
        /// </summary>
        /// <returns> List of Processes</returns>
        private List<Process> GetAllProcesses()
        {
            // Collects every row whose status is false, that is, each process not marked as
            // running. Rows that map to null are skipped, and if the query throws, the rows read
            // before the failure are still returned.
            List<Process> processes = new List<Process>();
            Process newProcess = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT * FROM Processes WHERE Processes.status=@status;");
                    // The status column is compared against a boolean false here; running
                    // processes are excluded.
                    statementSelection.Parameters.Add("@status", DbType.Boolean).Value = false;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            newProcess = TransformReaderToProcess(reader);
                            if (newProcess != null)
                                processes.Add(newProcess);
                        }

                        //Close handle
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessWithNumber(): " + exc);
            }

            return processes;
        }

        /// <summary>
        /// Creates a new process. If the process is create successfully we update the processnumber for the Settings.
        /// </summary>
        /// <param name="newProcess">Process that should be create.</param>
        /// <param name="currentSequnceNumber">The sequence number to update.</param>
        /// <returns>true: process was create, false: an error occurred or a process with that number already exsist</returns>
        public bool CreateNewProcess(ref Process newProcess, string currentSequnceNumber)
        {
            // The sequence number is handed to SettingsHelper only after the insert succeeded, so
            // a failed insert never reaches UpdateSequencenumberOfProcess and the method returns
            // false.
            if (CreateNewProcess(ref newProcess) == true)
            {
                SettingsHelper sh = new SettingsHelper();
                sh.UpdateSequencenumberOfProcess(currentSequnceNumber);
                return true;
            }
            return false;
        }

        public bool CreateNewProcess(ref Process newProcess)
        {
            // Stays -1 until the id returned by the insert parses; this value alone decides the
            // return value at the end.
            int newProcessId = -1;

            try
            {
                using (SqliteCommand statementInsertion = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // The INSERT and SELECT last_insert_rowid() run as one command, so
                    // ExecuteScalar yields the rowid the insert just assigned. That value is
                    // written into newProcess.Id, which is why the process is passed by ref.
                    statementInsertion.CommandText = String.Format("INSERT INTO Processes (processNumber,farmNumber,date,status) VALUES (@processNumber, @farmNumber, @date, @status);SELECT last_insert_rowid();");

                    statementInsertion.Parameters.Add("@processNumber", DbType.String).Value = newProcess.ProcessNumber;
                    statementInsertion.Parameters.Add("@farmNumber", DbType.String).Value = newProcess.FarmNumber;
                    // Only the calendar part of Date is stored, so a time of 14:30 is cut back to
                    // midnight of that day; GetProcessWithNumberAndDate binds Date.Date the same
                    // way when it searches.
                    statementInsertion.Parameters.Add("@date", DbType.Date).Value = newProcess.Date.Date;
                    statementInsertion.Parameters.Add("@status", DbType.Boolean).Value = newProcess.Status;

                    object result = statementInsertion.ExecuteScalar();
                    // A null scalar or a value that does not parse as Int32 leaves the process id
                    // untouched and newProcessId at -1, so the method reports false.
                    if (result != null && Int32.TryParse(result.ToString(), out newProcessId))
                        newProcess.Id = newProcessId;
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged here, and control falls through to the -1
                // check, which returns false.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::CreateNewProcess(): " + exc.Message);
            }

            // Any id of zero or more counts as success.
            if (newProcessId >= 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns a process from database with the given procesNumber and Date.
        /// </summary>
        /// <param name="number">Number of process.</param>
        /// <param name="date">Date of process.</param>
        /// <returns>The process requested by processNumber and Date or a null if an error occured.</returns>
        public Process GetProcessWithNumber(string number, DateTime date)
        {
            // Stays null when no row matches or the query throws; callers such as
            // UpdateProcessesInTheDatabase read null as "does not exist yet".
            Process process = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Matches number and date together. The date is bound as passed, without the
                    // Date.Date truncation that CreateNewProcess applies when storing.
                    statementSelection.CommandText = String.Format("SELECT * FROM Processes WHERE Processes.processNumber=@processNumber AND date=@date;");
                    statementSelection.Parameters.Add("@processNumber", DbType.String).Value = number;
                    statementSelection.Parameters.Add("@date", DbType.Date).Value = date;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        // If several rows share number and date, each read overwrites the
                        // previous, so the last row read is returned; a row with a non-positive id
                        // overwrites it with null.
                        while (reader.Read())
                        {
                            process = TransformReaderToProcess(reader);
                        }

                        //Close handle
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessWithNumber(): " + exc);
            }

            return process;
        }

        /// <summary>
        /// Reades collection of processes from the database with the filter items farmNumber and date(min, max).
        /// </summary>
        /// <param name="farm">Farm to select all processes.</param>
        /// <param name="dateMin">Earliest date of process.</param>
        /// <param name="dateMax">Latest date of process.</param>
        /// <param name="showOnlyNotSend">Only processes with not sent inseminations.</param>
        /// <returns>List of Processes that matching to the filteritems or empty list.</returns>
        public List<Process> GetProcessesWithFilterEBB_Tierarzt(Farm farm, DateTime? dateMin, DateTime? dateMax, bool showOnlyNotSend)
        {
            // Builds the SQL text step by step in a StringBuilder while collecting the matching
            // parameters in listOfParams, then wraps everything in an outer SELECT DISTINCT so a
            // process joined to several inseminations is returned once.
            List<Process> listOfProcesses = new List<Process>();

            try
            {
                using (SqliteCommand statementSelection = new SqliteCommand(_dbHelper.ConnectionCipher))
								{
								StringBuilder sb = null;
								
								//Prepare needed lists and builders
                List<SqliteParameter> listOfParams = new List<SqliteParameter>();
                //filter items
                if (showOnlyNotSend)
                {
                    // With showOnlyNotSend the inner JOIN keeps only processes that have at least
                    // one insemination with send = 0 on the same process number and date. The
                    // trailing WHERE 1=1 lets every later filter start with AND no matter which
                    // filters are active.
                    sb = new StringBuilder("SELECT DISTINCT id, processNumber, farmNumber, date, status from (SELECT * FROM Processes as p JOIN (Select processNumber, date from Insemination Where send = @send) as i on i.processNumber = p.processNumber and i.date = p.date WHERE 1=1");
                    listOfParams.Add(new SqliteParameter("@send", DbType.Int32) { Value = 0 });
                }
                else
                {
                    // Without the flag a LEFT JOIN keeps every process whether or not it has
                    // inseminations; the join can only repeat process rows, which DISTINCT
                    // collapses again.
                    sb = new StringBuilder("SELECT DISTINCT id, processNumber, farmNumber, date, status from (SELECT * FROM Processes as p LEFT JOIN (Select processNumber, date from Insemination) as i on i.processNumber = p.processNumber and i.date = p.date WHERE 1=1 ");

                }
                //filter by farmnumber
                if (farm != null)
                {
                    // Applied only when a farm is given; with a null farm the processes of all
                    // farms are returned.
                    sb.Append(" AND p.farmNumber=@farmNumber ");
                    listOfParams.Add(new SqliteParameter("@farmNumber", farm.Number));
                }
                //filter by date
                if (dateMin.HasValue && dateMax.HasValue)
                {
                    //min(from) and max(to) of date
                    DateTime min = new DateTime(dateMin.Value.Year, dateMin.Value.Month, dateMin.Value.Day, 0, 0, 0);
                    // Applied only when both dates are given; if either is missing no date filter
                    // is added at all. The bounds are widened to whole days, so a dateMin at 14:30
                    // becomes 00:00:00 of that day and a dateMax at 08:15 becomes 23:59:59 of its
                    // day, and BETWEEN then includes both end days.
                    DateTime max = new DateTime(dateMax.Value.Year, dateMax.Value.Month, dateMax.Value.Day, 23, 59, 59);

                    sb.Append(" AND p.date BETWEEN @dateMin AND @dateMax");
                    listOfParams.Add(new SqliteParameter("@dateMin", min));
                    listOfParams.Add(new SqliteParameter("@dateMax", max));
                }
                // The appended closing parenthesis ends the subquery opened in the starting text,
                // so every branch above must leave exactly that one parenthesis open.
                statementSelection.CommandText = String.Format(sb.ToString() + ");");

                // Parameters are attached only when at least one was collected; a query without
                // flag, farm or dates runs with none.
                if (listOfParams.Count != 0)
                    statementSelection.Parameters.AddRange(listOfParams.ToArray());

                // Each joined row is mapped to a Process; rows that map to null are skipped
                // instead of being added.
                using (SqliteDataReader reader = statementSelection.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Process newProcess = TransformReaderToProcess(reader);
                        if (newProcess != null)
                        {
                            listOfProcesses.Add(newProcess);
                        }
                    }

                    //Close handle
                    reader.Close();
                }
							}
            }
            catch (SqliteException exc)
            {
                // Only SqliteException is caught here, so any other exception propagates to the
                // caller; on a caught error the rows read so far are returned.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessesWithFilter(): " + exc.Message);
            }

            return listOfProcesses;
        }

        /// <summary>
        /// Returns a process from database with the given id.
        /// </summary>
        /// <param name="id">Number of process.</param>
        /// <returns>The process requested by id or a null if an error occured.</returns>
        public Process GetProcessWithId(int id)
        {
            // Null when no row has this id, when the stored id is not positive, or when the query
            // throws.
            Process process = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT * FROM Processes WHERE id=@id;");

                    statementSelection.Parameters.Add("@id", DbType.Int32).Value = id;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            process = TransformReaderToProcess(reader);
                        }

                        //Close handle
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessWithId(): " + exc);
            }

            return process;
        }

        /// <summary>
        /// Reades collection of processes from the database with the filter items farmNumber and date(min, max).
        /// </summary>
        /// <param name="farm">Farm to select all processes.</param>
        /// <param name="dateMin">Earliest date of process.</param>
        /// <param name="dateMax">Latest date of process.</param>
        /// <param name="showOnlyNotSend">Only processes with not sent inseminations and services.</param>
        /// <returns>List of Processes that matching to the filteritems or empty list.</returns>
        public List<Process> GetProcessesWithFilter(Farm farm, DateTime? dateMin, DateTime? dateMax, bool showOnlyNotSend)
        {
            // Built the same way as GetProcessesWithFilterEBB_Tierarzt, but the Services table is
            // considered as well as Insemination.
            List<Process> listOfProcesses = new List<Process>();

            try
            {
                using (SqliteCommand statementSelection = new SqliteCommand(_dbHelper.ConnectionCipher))
								{
								StringBuilder sb = null;
								
								//Prepare needed lists and builders
                List<SqliteParameter> listOfParams = new List<SqliteParameter>();
                //filter items
                if (showOnlyNotSend)
                {
                    // With showOnlyNotSend both tables are LEFT JOINed on their unsent rows, and
                    // the WHERE keeps a process when an unsent insemination or an unsent service
                    // matches its number and date. The single @send parameter supplies the value
                    // for both subqueries, and because a condition already follows WHERE, the
                    // later AND filters append correctly.
                    sb = new StringBuilder("SELECT DISTINCT id, processNumber, farmNumber, date, status from (SELECT * FROM Processes as p LEFT JOIN (Select processNumber, date from Insemination Where send = @send) as i on i.processNumber = p.processNumber and i.date = p.date LEFT JOIN (Select processNumber, date from Services Where send = @send) as s on s.processNumber = p.processNumber and s.date = p.date WHERE (i.processNumber IS NOT NULL OR s.processNumber IS NOT NULL) ");
                    listOfParams.Add(new SqliteParameter("@send", DbType.Int32) { Value = 0 });
                }
                else
                {
                    // Without the flag every process is kept. A process with 2 inseminations and 3
                    // services produces 6 joined rows here, which the outer DISTINCT reduces to
                    // one.
                    sb = new StringBuilder("SELECT DISTINCT id, processNumber, farmNumber, date, status from (SELECT * FROM Processes as p LEFT JOIN (Select processNumber, date from Insemination) as i on i.processNumber = p.processNumber and i.date = p.date LEFT JOIN (Select processNumber, date from Services) as s on s.processNumber = p.processNumber and s.date = p.date WHERE 1=1 ");
                }
                //filter by farmnumber
                if (farm != null)
                {
                    sb.Append(" AND p.farmNumber=@farmNumber ");
                    listOfParams.Add(new SqliteParameter("@farmNumber", farm.Number));
                }
                //filter by date
                if (dateMin.HasValue && dateMax.HasValue)
                {
                    //min(from) and max(to) of date
                    DateTime min = new DateTime(dateMin.Value.Year, dateMin.Value.Month, dateMin.Value.Day, 0, 0, 0);
                    DateTime max = new DateTime(dateMax.Value.Year, dateMax.Value.Month, dateMax.Value.Day, 23, 59, 59);

                    sb.Append(" AND p.date BETWEEN @dateMin AND @dateMax");
                    listOfParams.Add(new SqliteParameter("@dateMin", min));
                    listOfParams.Add(new SqliteParameter("@dateMax", max));
                }
							// Closes the subquery opened in the starting text, as in the EBB
							// variant.
							statementSelection.CommandText = String.Format(sb.ToString() + ");");

                if (listOfParams.Count != 0)
                    statementSelection.Parameters.AddRange(listOfParams.ToArray());

                using (SqliteDataReader reader = statementSelection.ExecuteReader())
                {
                    while (reader.Read())
                    {
							Process newProcess = TransformReaderToProcess(reader);
							if (newProcess != null)
                        {
								listOfProcesses.Add(newProcess);
                        }
                    }

                    //Close handle
                    reader.Close();
                }
					}
            }
            catch (SqliteException exc)
            {
                // As in the EBB variant, only SqliteException is caught; other exceptions
                // propagate.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessesWithFilter(): " + exc.Message);
            }

            return listOfProcesses;
        }
			
		/// <summary>
		/// Transforms reader element to process object.
		/// </summary>
		/// <param name="reader">Reader element.</param>
		/// <returns>Process.</returns>
		private Process TransformReaderToProcess(SqliteDataReader reader)
		{
			// Returns null for any row whose id is missing or not positive; list callers skip such
			// rows and single-row callers report them as not found.
			Process newProcess = null;
			
			// Columns are read by ordinal, so the query must deliver id, processNumber,
			// farmNumber, date and status as columns 0 to 4; a NULL id becomes -1.
			int processId = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);                    
			string processNumber = reader.IsDBNull(1) ? String.Empty : reader.GetString(1);
			string farmNum = reader.IsDBNull(2) ? String.Empty : reader.GetString(2);
			// A NULL date becomes DateTime.MinValue, and a NULL status becomes false because the
			// short-circuit keeps GetBoolean from being called on it.
			DateTime date = reader.IsDBNull(3) ? DateTime.MinValue : reader.GetDateTime(3);
			bool status = !reader.IsDBNull(4) && reader.GetBoolean(4);
			
			// Both a NULL id (mapped to -1) and an id of 0 fail this test.
			if (processId > 0)
			{
				newProcess = new Process(processId, processNumber, farmNum, date, status);
			}
					
			return newProcess;
		}

        /// <summary>
        /// Checks if there exists a process that is marked as running.
        /// </summary>
        /// <param name="result">Object process that store the running process(null if not).</param>
        /// <returns>Ture: result != null <--> one process is set to running</returns>
        public bool GetRunningProcess(out Process result)
        {
            // An out parameter must be assigned on every path, including the catch, so it is set
            // to null before the query runs.
            result = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT * from Processes WHERE Processes.status=@status;");

                    statementSelection.Parameters.Add("@status", DbType.Boolean).Value = true;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        // Should more than one row be marked running, each read overwrites the
                        // previous one and the last row read is returned.
                        while (reader.Read())
                        {
                            result = TransformReaderToProcess(reader); ;
                        }

                        //Close handle
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetRunningProcess(): " + exc.Message);
            }

            // True exactly when a running row with a positive id was found; a query error is
            // logged and gives false.
            if (result != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Saves newly loaded processes from the server in the database.
        /// </summary>
        /// <param name="listOfProcesses">Processes to save.</param>
        /// <returns>true | false</returns>
        public bool SaveNewProcessesIntoDatabase(List<Process> listOfProcesses)
        {
            // result receives the row count taken right after the delete; tableIsEmpty and
            // updateCorrect then decide whether inserts run and whether the transaction commits.
            int result = -1;
            bool tableIsEmpty = false;
            bool updateCorrect = true;
            try
            {
                // The delete, the count and the inserts share one transaction, so when an insert
                // fails and Rollback runs, the deleted rows are restored as well.
                using (SqliteTransaction dbTransaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand emptyTable = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // Removes every existing process row before the new list is written; the
                        // value returned by ExecuteScalar is not used.
                        emptyTable.CommandText = String.Format("DELETE FROM Processes;");
                        int result1 = Convert.ToInt32(emptyTable.ExecuteScalar());
                    }
                    //for checking if the table has entries
                    using (SqliteCommand count = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The count taken right after the delete gates the inserts: only when it
                        // is 0 are the new rows written.
                        count.CommandText = String.Format("SELECT COUNT(id) FROM Processes;");
                        result = Convert.ToInt32(count.ExecuteScalar());
                    }

                    // When the count is not 0 nothing is inserted, yet updateCorrect stays true,
                    // so the transaction still commits and the method returns true.
                    if (result == 0)
                    {
                        tableIsEmpty = true;
                    }
                    else
                        tableIsEmpty = false;
                    //update only if there are no entries
                    if (tableIsEmpty == true)
                    {
                        //update
                        using (SqliteCommand dbCommand = _dbHelper.ConnectionCipher.CreateCommand())
                        {
                            // One insert command is prepared with four parameters and reused for
                            // each process; only the parameter values change per iteration.
                            dbCommand.CommandText = String.Format("INSERT INTO Processes(processNumber,farmNumber,date,status)  VALUES (@processNumber, @farmNumber, @date, @status);");

                            dbCommand.Parameters.Add("@farmNumber", DbType.String);
                            dbCommand.Parameters.Add("@date", DbType.Date);
                            dbCommand.Parameters.Add("@processNumber", DbType.String);
                            dbCommand.Parameters.Add("@status", DbType.Boolean);

                            foreach (Process process in listOfProcesses)
                            {
                                dbCommand.Parameters["@farmNumber"].Value = process.FarmNumber;
                                // As in CreateNewProcess, only the calendar part of the date is
                                // stored.
                                dbCommand.Parameters["@date"].Value = process.Date.Date;
                                dbCommand.Parameters["@processNumber"].Value = process.ProcessNumber;
                                dbCommand.Parameters["@status"].Value = process.Status;

                                // An insert that reports no affected row stops the loop and marks
                                // the batch for rollback. An empty list inserts nothing, so the
                                // commit leaves the table empty and true is returned.
                                if (dbCommand.ExecuteNonQuery() <= 0)
                                {
                                    updateCorrect = false;
                                    break;
                                }
                            }
                        }
                    }
                    //check if the update was correct if not then do a rollback
                    if (updateCorrect == true)
                        dbTransaction.Commit();
                    else
                        dbTransaction.Rollback();
                }
                // Mirrors the commit decision: true after Commit, false after Rollback.
                if (updateCorrect == true)
                    return true;
                else
                    return false;
            }
            catch (Exception exc)
            {
                // Any exception, including one thrown by Commit, is logged in full and gives
                // false; the transaction is disposed without being committed.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::SaveNewProcessesIntoDatabase(): " + exc);
                return false;
            }
        }

        /// <summary>
        /// Sets process with the given process id to running.
        /// </summary>
        /// <param name="processId">The process id of the process to set running.</param>
        /// <returns>true: update was successfull, false:The process could not be setted as running.</returns>
        public bool StartProcessWithId(int processId)
        {
            // Only the row with this id changes; the status of other rows is left as it is.
            return ChangeStatusOfSelectedProcess(true, processId);
        }

        /// <summary>
        /// Sets process with the given process id to not running.
        /// </summary>
        /// <param name="processId">The process id of the process not running.</param>
        /// <returns>true: update was successfull, false:The process could not be setted as not running.</returns>
        public bool StopRunningProcessWithId(int processId)
        {
            // Same update with false, which marks the process as not running again.
            return ChangeStatusOfSelectedProcess(false, processId);
        }

        /// <summary>
        /// Updates or insert new processes in the database this if the process already exit only the status is updated.
        /// </summary>
        /// <param name="listOfProcesses">The list of new or updated Processes.</param>
        /// <returns>True if the update was scucessfull else false.</returns>
        public bool UpdateProcessesInTheDatabase(List<Process> listOfProcesses)
        {
            // Becomes false at the first failed statement; this flag then drives both the commit
            // decision and the return value.
            bool update = true;
            try
            {
                // All updates and inserts for the list run in one transaction, so a failure part
                // way through undoes the earlier rows.
                using (SqliteTransaction dbTransaction = _dbHelper.ConnectionCipher.BeginTransaction())
                {
                    using (SqliteCommand dbCommand = _dbHelper.ConnectionCipher.CreateCommand())
                    {
                        // The four parameters are added once; the UPDATE and the INSERT text below
                        // use the same names, so per process only CommandText and the values
                        // change.
                        dbCommand.Parameters.Add("@farmNumber", DbType.String);
                        // The date is bound as DateTime with its time part, and the values below
                        // are not truncated with Date.Date as CreateNewProcess does.
                        dbCommand.Parameters.Add("@date", DbType.DateTime);
                        dbCommand.Parameters.Add("@processNumber", DbType.String);
                        dbCommand.Parameters.Add("@status", DbType.Boolean);

                        foreach (Process process in listOfProcesses)
                        {
                            //If the process already exist update less run throug the table
                            if (GetProcessWithNumber(process.ProcessNumber, process.Date) != null)
                            {
                                // Existence is decided by GetProcessWithNumber on number and date,
                                // which runs its own query on the same connection. For an existing
                                // row only farmNumber and status are rewritten; number and date
                                // are just the match keys.
                                dbCommand.CommandText = String.Format("UPDATE Processes SET farmNumber=@farmNumber,status=@status WHERE processNumber=@processNumber AND date=@date;");

                                dbCommand.Parameters["@farmNumber"].Value = process.FarmNumber;
                                dbCommand.Parameters["@date"].Value = process.Date;
                                dbCommand.Parameters["@processNumber"].Value = process.ProcessNumber;
                                dbCommand.Parameters["@status"].Value = process.Status;

                                // Only a negative count is treated as failure, so an UPDATE that
                                // matches zero rows does not stop the loop.
                                if (dbCommand.ExecuteNonQuery() < 0)
                                {
                                    update = false;
                                    break;
                                }
                            }
                            else //Its a new process insert new rows
                            {
                                // A process not found by number and date is inserted with all four
                                // values.
                                dbCommand.CommandText = String.Format("INSERT INTO Processes(processNumber,farmNumber,date,status)  VALUES (@processNumber, @farmNumber, @date, @status);");

                                dbCommand.Parameters["@farmNumber"].Value = process.FarmNumber;
                                dbCommand.Parameters["@date"].Value = process.Date;
                                dbCommand.Parameters["@processNumber"].Value = process.ProcessNumber;
                                dbCommand.Parameters["@status"].Value = process.Status;

                                // Same failure rule as the update branch: only a negative
                                // affected-row count triggers the rollback.
                                if (dbCommand.ExecuteNonQuery() < 0)
                                {
                                    update = false;
                                    break;
                                }
                            }
                        }
                        //check if the update was correct if not then do a rollback
                        if (update == true)
                            dbTransaction.Commit();
                        else
                            dbTransaction.Rollback();
                    }
                }
                // Returns false after a rollback and true after a commit.
                return update;
            }
            catch (Exception exc)
            {
                // An exception anywhere in the loop or in Commit is logged in full and gives
                // false, with the transaction disposed uncommitted.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::UpdateProcessesInTheDatabase(): " + exc);
                return false;
            }
        }

        /// <summary>
        /// Sets the given process with (processId) to (startProcess).
        /// </summary>
        /// <param name="startProcess">First param</param>
        /// <param name="processId">Second param</param>
        /// <returns>
        ///     <tt><b>true</b></tt>: 
        ///         the update was successful.
        ///         <para>    
        ///             <tt><b>false</b></tt> otherwise
        ///         </para>
        /// </returns>
        private bool ChangeStatusOfSelectedProcess(bool startProcess, int processId)
        {
            // Remains -1 if the command throws, so the check at the end yields false.
            int result = -1;

            try
            {
                using (SqliteCommand dbCoammand = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    // Changes only the status column of the row with the given id.
                    dbCoammand.CommandText = String.Format("UPDATE Processes SET status=@status WHERE id=@id;");

                    dbCoammand.Parameters.Add("@id", DbType.Int32).Value = processId;
                    dbCoammand.Parameters.Add("@status", DbType.Boolean).Value = startProcess;

                    result = dbCoammand.ExecuteNonQuery();
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::ChangeStatusOfSelecedProcess(): " + exc.Message);
            }
            // True only when at least one row matched; an unknown id updates 0 rows and gives
            // false.
            if (result > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Get the process with the highest id, to have thelast process from the given farm and date
        /// </summary>
        /// <param name="currentDate"></param>
        /// <param name="farmNumber"></param>
        /// <returns></returns>
        public Process GetProcessWithNumberAndDate(DateTime currentDate, String farmNumber)
        {
            // Selects by farm number and date; ORDER BY id DESC with LIMIT 1 returns the row with
            // the highest id, or null when none matches or the query throws.
            Process process = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT * FROM Processes WHERE Processes.farmNumber=@farmNumber AND Processes.date=@processDate ORDER by id DESC LIMIT 1;");
                    statementSelection.Parameters.Add("@farmNumber", DbType.String).Value = farmNumber;
                    // The time part is removed before binding, matching how CreateNewProcess
                    // stores the date.
                    statementSelection.Parameters.Add("@processDate", DbType.DateTime).Value = currentDate.Date;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            process = TransformReaderToProcess(reader);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcessWithNumberAndDate(): " + exc);
            }

            return process;
        }

        /// <summary>
        /// Counts all processes in the database.
        /// </summary>
        /// <returns>The amount of processes in the database.</returns>
        public Int32 GetProcessesCount()
        {
            // Stays 0 on failure as well, so a caller sees the same value for an error as for an
            // empty table.
            int processesCount = 0;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT COUNT(*) FROM Processes");
                    // COUNT(*) counts every row, running or not.
                    processesCount = Convert.ToInt32(statementSelection.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                _dbHelper.Logger.ErrorFormat(R.GetString(Resource.String.ExceptionIn) + "RepositoryProcessSqlite::GetProcessesCount(): " + e.Message);
            }

            return processesCount;
        }

        /// <summary>
        /// Creates the DataTable for the XMLData
        /// </summary>
        /// <returns>XMLData in datatable row or null if some columns are empty</returns>
        public DataTable GetAllProcessesWithInseminationsAndServices(out bool fileIsReadyForExport)
        {
            // Starts true and is set to false on each path that returns null; a non-null result
            // always comes with true.
            fileIsReadyForExport = true;
            //Repositories
            RepositoryInseminationsSqlite repInsemination = new RepositoryInseminationsSqlite();
            RepositoryServicesSqlite repService = new RepositoryServicesSqlite();
            DataTable dtXMLData = new DataTable();

            //Prepare datatable-----------------------------
            dtXMLData = new DataTable("ServicesInseminations");
            // Insemination and service rows share one schema. Columns with AllowDBNull false must
            // receive a value before Rows.Add, which is why fields that do not apply to a row kind
            // are filled with empty strings rather than left unset.
            dtXMLData.Columns.Add("dataset", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("inseminationDate", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("technician", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("farmNumber", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("IOrS", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("AnimalType", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("Earnumber", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("InseminationCounter", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("bullNumber", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("barnnumber", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("animalName", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("fee", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("status", typeof(System.String)).AllowDBNull = true;
            dtXMLData.Columns.Add("portion", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("representationType", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("representative", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("paymentMethod", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("paidBy", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("container", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("embryoTransfer", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("charge", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("timeStamp", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("ServiceBasePrice", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("ServiceNumberAmount", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("Amount", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("ServiceNumber", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("TimeUnit", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("PreviosServiceValue", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("reason", typeof(System.String)).AllowDBNull = false;
            dtXMLData.Columns.Add("processNumber", typeof(System.String)).AllowDBNull = false;

            // Measures the time from here to the end of the export; the elapsed milliseconds are
            // written to the console.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            //------------------------------------------------
            DataRow row = null;

            //Insemination---------------------------------
            List<Insemination> listOfInseminations = repInsemination.GetNotSendInseminationsForProcess();
            // A null list, unlike an empty one, aborts the export with null and
            // fileIsReadyForExport false.
            if (listOfInseminations == null)
            {
                fileIsReadyForExport = false;
                return null;
            }
            foreach (Insemination insem in listOfInseminations)
            {
                row = dtXMLData.NewRow();
                row["dataset"] = insem.Dataset;
                // Dates are written as day.month.year text; the timestamp below uses the same
                // order with 24-hour time.
                row["inseminationDate"] = insem.Date.ToString("dd.MM.yyyy");
                row["technician"] = insem.TechnicianNumber;
                row["farmNumber"] = insem.FarmNumber;
                // IOrS tells the row kinds apart: B for an insemination, D for the service rows
                // built below.
                row["IOrS"] = "B";
                // Codeset-backed properties contribute their Value; a missing one gives an empty
                // string at this point.
                row["AnimalType"] = insem.AnimalType != null ? insem.AnimalType.Value : "";
                row["Earnumber"] = insem.EarNumber;
                row["InseminationCounter"] = insem.Counter.ToString();
                row["bullNumber"] = insem.BullNumber;
                row["barnnumber"] = insem.BarnNumber;
                row["animalName"] = insem.AnimalName;
                // Invariant culture with two decimals, so a fee of 12.5 becomes 12.50 on any
                // device locale.
                row["fee"] = insem.Fee.ToString("0.00", CultureInfo.InvariantCulture);
                row["status"] = insem.DatasetStatus != null ? insem.DatasetStatus.Value : "";
                row["portion"] = insem.Portion != null ? insem.Portion.Value : "";
                row["representationType"] = insem.RepresentationType != null ? insem.RepresentationType.Value : "";
                row["representative"] = insem.Representative != null ? insem.Representative : "";
                row["paymentMethod"] = insem.PaymentMethod != null ? insem.PaymentMethod.Value : "";
                row["paidBy"] = insem.PaidBy != null ? insem.PaidBy.Value : "";
                row["container"] = insem.Container != null ? insem.Container : "";
                row["embryoTransfer"] = insem.EmbryoTransfer != null ? insem.EmbryoTransfer.Value : "";
                row["charge"] = insem.ChargeNumber;
                row["timeStamp"] = insem.Timestamp.ToString("dd.MM.yyyy HH:mm:ss");
                // Service-only columns stay empty on insemination rows.
                row["ServiceBasePrice"] = "";
                row["ServiceNumberAmount"] = "";
                row["Amount"] = "";
                row["ServiceNumber"] = "";
                row["TimeUnit"] = "";
                row["PreviosServiceValue"] = "";
                row["reason"] = "";
                row["processNumber"] = insem.ProcessNumber;
                // The row has already been filled but is only added after this check; a missing
                // AnimalType, PaidBy or PaymentMethod discards everything built so far and returns
                // null.
                if (insem.AnimalType == null || insem.PaidBy == null || insem.PaymentMethod == null)
                {
                    fileIsReadyForExport = false;
                    return null;
                }
                dtXMLData.Rows.Add(row);    
            }
            //---------------------------------------------

            //Services-------------------------------------
            List<Service> listOfServices = repService.GetNotSendServicesForProcess();
            // Same abort rule as for inseminations: a null list ends the export with null.
            if (listOfServices == null)
            {
                fileIsReadyForExport = false;
                return null;
            }
            foreach (Service serv in listOfServices)
            {
                row = dtXMLData.NewRow();
                row["dataset"] = serv.Dataset;
                row["inseminationDate"] = serv.Date.ToString("dd.MM.yyyy");
                row["technician"] = serv.TechnicianNumber;
                row["farmNumber"] = serv.FarmNumber;
                row["IOrS"] = "D";
                // Insemination-only columns stay empty on service rows.
                row["AnimalType"] = "";
                row["Earnumber"] = serv.EarNumber;
                row["InseminationCounter"] = "";
                row["bullNumber"] = "";
                row["barnnumber"] = "";
                row["animalName"] = "";
                row["fee"] = serv.Fee.ToString("0.00", CultureInfo.InvariantCulture);
                row["status"] = serv.DatasetStatus != null ? serv.DatasetStatus.Value : "";
                row["portion"] = "";
                row["representationType"] = serv.RepresentationType != null ? serv.RepresentationType.Value : "";
                row["representative"] = serv.Representative != null ? serv.Representative : "";
                row["paymentMethod"] = serv.PaymentMethod != null ? serv.PaymentMethod.Value : "";
                row["paidBy"] = "";
                row["container"] = "";
                row["embryoTransfer"] = "";
                row["charge"] = "";
                row["timeStamp"] = serv.Timestamp.ToString("dd.MM.yyyy HH:mm:ss");
                // The order number codesets of a service fill the price, service and time-unit
                // columns; missing ones become empty strings.
                row["ServiceBasePrice"] = serv.OrderNumberBasePrice != null ? serv.OrderNumberBasePrice.Value : "";
                row["ServiceNumberAmount"] = serv.OrderNumberService != null ? serv.OrderNumberService.Value : "";
                row["Amount"] = serv.Amount;
                row["ServiceNumber"] = serv.OrderNumberTimeUnit != null ? serv.OrderNumberTimeUnit.Value : "";
                row["TimeUnit"] = serv.TimeUnit;
                row["PreviosServiceValue"] = serv.SpecialValue.ToString();
                row["reason"] = serv.Reason != null ? serv.Reason.Value : "";
                row["processNumber"] = serv.ProcessNumber;
                // A missing OrderNumberService or PaymentMethod discards the whole export,
                // including the insemination rows already added.
                if (serv.OrderNumberService == null || serv.PaymentMethod == null)
                {
                    fileIsReadyForExport = false;
                    return null;
                }
                dtXMLData.Rows.Add(row);
            }
            //--------------------------------------

            dtXMLData.DefaultView.Sort = "processNumber, inseminationDate ASC";
            // The view sort set just above orders rows by processNumber and then by the
            // inseminationDate text; ToTable copies them in that order into a new table, which is
            // the one returned.
            dtXMLData = dtXMLData.DefaultView.ToTable();

            // Writes every cell of every row to the console as name:value pairs, one line per row.
            foreach (DataRow dr in dtXMLData.Rows)
            {
                foreach (DataColumn dc in dtXMLData.Columns)
                {
                    Console.Write(dc.ColumnName + ":" + dr[dc].ToString());
                }
                Console.WriteLine("");
            }

            sw.Stop();
            Console.WriteLine("GetAllProcessesWithInseminationsAndServices() -> " + sw.ElapsedMilliseconds + "ms");

            // When nothing is unsent, this is an empty table with fileIsReadyForExport still true.
            return dtXMLData;
        }

        /// <summary>
        /// Updates process given by Id.
        /// </summary>
        /// <param name="process">The process to update.</param>
        /// <returns>true if update was successfull; false otherwise.</returns>
        public bool UpdateProcessWithId(Process process)
        {
            // No try/catch here: a failing command throws to the caller instead of returning
            // false.
            int result = -1;
            using (SqliteCommand dbCommand = _dbHelper.ConnectionCipher.CreateCommand())
            {
                // Only farmNumber and date change; processNumber and status keep their stored
                // values.
                dbCommand.CommandText = String.Format("UPDATE Processes SET farmNumber=@farmNumber, date=@date WHERE id=@id;");

                dbCommand.Parameters.Add("@id", DbType.Int32).Value = process.Id;
                dbCommand.Parameters.Add("@farmNumber", DbType.String).Value = process.FarmNumber;
                // The date is bound with its time part, not truncated with Date.Date.
                dbCommand.Parameters.Add("@date", DbType.DateTime).Value = process.Date;

                result = dbCommand.ExecuteNonQuery();
            }

            // True when at least one row has the given id; an unknown id gives false.
            if (result > 0)
                return true;
            else
                return false;
        }

        public bool CreateNewProcessIfNotExisiting(String processNumber, String farmNumber, DateTime date)
        {
            // Stays -1 when a matching process already exists, so that case returns false; a
            // completed insert reports 1 affected row and returns true.
            int result = -1;
            // A process counts as existing only when number, farm and date all match; any insert
            // error propagates to the caller.
            if (GetProcesses(processNumber, farmNumber, date) == null)
            {
                using (SqliteCommand dbCommand = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    dbCommand.CommandText = String.Format("INSERT INTO Processes(processNumber,farmNumber,date,status)  VALUES (@processNumber, @farmNumber, @date, @status);");

                    dbCommand.Parameters.Add("@farmNumber", DbType.String).Value = farmNumber;
                    dbCommand.Parameters.Add("@date", DbType.DateTime).Value = date;
                    dbCommand.Parameters.Add("@processNumber", DbType.String).Value = processNumber;
                    // Status 0 is bound as an integer, so the new process starts as not running.
                    dbCommand.Parameters.Add("@status", DbType.Int32).Value = 0;

                    result = dbCommand.ExecuteNonQuery();
                }
            }
            
            // Any non-negative count is success, so only the skipped insert for an existing
            // process returns false.
            if (result >= 0)
                return true;
            else
                return false;
        }

        private object GetProcesses(String processNumber, String farmNumber, DateTime date)
        {
            // Typed as object; CreateNewProcessIfNotExisiting only compares the result with null.
            Process process = null;

            try
            {
                using (SqliteCommand statementSelection = _dbHelper.ConnectionCipher.CreateCommand())
                {
                    statementSelection.CommandText = String.Format("SELECT * FROM Processes WHERE processNumber=@processNumber AND date=@date AND farmNumber=@farmNumber;");

                    statementSelection.Parameters.Add("@farmNumber", DbType.String).Value = farmNumber;
                    statementSelection.Parameters.Add("@processNumber", DbType.String).Value = processNumber;
                    // The date is bound as given, without Date.Date truncation.
                    statementSelection.Parameters.Add("@date", DbType.Date).Value = date;

                    using (SqliteDataReader reader = statementSelection.ExecuteReader())
                    {
                        // If several rows match, the last one read is kept.
                        while (reader.Read())
                        {
                            process = TransformReaderToProcess(reader);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // On an error the exception is logged and null is returned, which
                // CreateNewProcessIfNotExisiting reads as "not existing" and then attempts the
                // insert.
                _dbHelper.Logger.ErrorFormat("RepositoryProcessSqlite::GetProcesses(): " + exc);
            }

            return process;
        }

    }
}
