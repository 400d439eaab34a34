/*
 * Contract for processes: find the running one, look one up by number and date or by date and farm
 * number, create, start, stop and update processes, and save or update lists of them in bulk.
 */
using ZalnoRen.Domain;
using System;
using System.Collections.Generic;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    public interface IRepositoryProcess
    {
        /// <summary>
        /// The out parameter must be assigned by every implementation; the bool result reports the
        /// outcome alongside it.
        /// </summary>
        bool GetRunningProcess(out Process process);
        Process GetProcessWithNumber(string number, DateTime date);
        /// <summary>
        /// newProcess is passed by ref, so the implementation can replace the caller's reference;
        /// this overload also takes the current sequence number as a string.
        /// </summary>
        bool CreateNewProcess(ref Process newProcess, string currentSequnceNumber);
        bool CreateNewProcess(ref Process newProcess);
        bool StartProcessWithId(int processId);
        bool StopRunningProcessWithId(int processId);
        bool UpdateProcessesInTheDatabase(List<Process> listOfProcesses);
        bool SaveNewProcessesIntoDatabase(List<Process> listOfProcesses);
        Process GetProcessWithNumberAndDate(DateTime currentDate, string farmNumber);
        bool UpdateProcessWithId(Process _currentProcess);
        bool CreateNewProcessIfNotExisiting(string processNumber, string farmNumber, DateTime date);
    }
}
