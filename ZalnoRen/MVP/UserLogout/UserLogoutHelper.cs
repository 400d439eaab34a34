/*
 * Looks up the process currently marked as running, caches it together with the farm whose number
 * it carries, and can stop it by its Id. Callers must call IsAnyProcessRunning first, because both
 * the cached values and StopRunningProcess depend on it.
 */
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Database.RepositoryInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using log4net;

namespace ZalnoRen.MVP.UserLogout
{
    public class UserLogoutHelper
    {

        private IRepositoryProcess _processRepository;
        private IRepositoryFarms _farmRepository;

        private Process _runningProcess;
        private Farm _currentFarm;

        public UserLogoutHelper(IRepositoryProcess processRepository, IRepositoryFarms farmRepository)
        {
            _processRepository = processRepository;
            _farmRepository = farmRepository;
        }

        public Process RunningProcess { get => _runningProcess; }
        public Farm CurrentFarm { get => _currentFarm; }

        public bool IsAnyProcessRunning()
        {
            // Fills the cached process through the out parameter; the farm is looked up only when
            // a process was found.
            _processRepository.GetRunningProcess(out _runningProcess);

            if(_runningProcess!=null)
            {
                _currentFarm = _farmRepository.GetFarmWithFarmNumber(_runningProcess.FarmNumber);
            }

            return RunningProcess != null;
        }

        public bool StopRunningProcess()
        {
            // Uses the process cached by IsAnyProcessRunning, so that call must have found one
            // before this runs.
            return _processRepository.StopRunningProcessWithId(RunningProcess.Id);
        }
    }
}
