/*
 * Broadcast receiver that runs the automatic database backup when its alarm fires. OnReceive reads
 * the rest interval from settings and checks that enough time has passed since the last touch. If
 * so, a background thread backs up the database and uploads it over FTP after a network and
 * connection check; otherwise the same receiver is re-armed one interval later. A successful
 * backup arms the next run for the first day of the following month, and a failed one retries
 * after the interval.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using ZalnoRen.Helper;
using ZalnoRen.MVP.DataTransfer.AutomaticDatatransfer;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.Helpers.AutomaticDatatransfer
{
    [BroadcastReceiver]
    public class DatatransferDatabaseHelper : BroadcastReceiver
    {
        SettingsHelper _settingsHelper = new SettingsHelper();
        log4net.ILog _logger = log4net.LogManager.GetLogger("BroadcastReceiver:DatatransferDatabaseHelper");

        /// <summary>
        /// Minutes taken from the DATATRANSFER_INTERVAL setting. The value serves both as the quiet
        /// time required after the last touch and as the retry delay.
        /// </summary>
        int _restIntervalInMinutes;
        Context _context;
        DataTransferInBackground _dataTransferPresenter;
        Thread _currentDBhread = null;
        IViewHelper _viewHelper;

        /// <summary>
        /// The presenter and the mock view helper are rebuilt on every broadcast. Settings must be
        /// read before ProveLastUserInteraction, because that check depends on the interval.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            _context = context;
            _viewHelper = new ViewHelperMock(_context);
            _dataTransferPresenter = new DataTransferInBackground(_context, _viewHelper);
            _logger.InfoFormat("OnReceive of BroadcastReceiver for Database called");
            GetDatatransferSettings();

            var lastInteraction = ProveLastUserInteraction();
            if (lastInteraction)
            {
                StartDatatransfer();
            }
            else if (!lastInteraction)
            {
                TryStartDatatransferLater();
            }
        }

        private void TryStartDatatransferLater()
        {
            // Nothing is scheduled when automatic transfer is switched off, so the chain of alarms
            // stops here.
            if (_settingsHelper.IsAutomaticDatatransferActive())
            {
                var timeTotStart = DateTime.Now.AddMinutes(_restIntervalInMinutes);

                var timer = new AlarmController<DatatransferDatabaseHelper>(_context);
                timer.StartOneTime(timeTotStart);
                _logger.InfoFormat("Try again later at [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
            }
        }

        private void ResetTimerForNextMonth()
        {
            _logger.InfoFormat("Reset Time for next month:");

            if (_settingsHelper.IsAutomaticDatatransferActive())
            {
                var timeTotStart = DateTime.MinValue;
                // The target is the first of the next month at 00:00. In month 12 the year is
                // advanced and AddMonths(1).Month gives 1; in month 3 the result is the first of
                // month 4 in the same year.
                if (DateTime.Now.Month == 12)
                {
                    timeTotStart = new DateTime(DateTime.Now.AddYears(1).Year, DateTime.Now.AddMonths(1).Month, 1);
                }
                else
                {
                    timeTotStart = new DateTime(DateTime.Now.Year, DateTime.Now.AddMonths(1).Month, 1);
                }

                _logger.InfoFormat("Make an new Backup in one Month, at [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
                var timer = new AlarmController<DatatransferDatabaseHelper>(_context);
                timer.StartOneTime(timeTotStart);
            }
        }

        private void StartDatatransfer()
        {
            // The progress message goes to the current activity's view helper, not to the mock
            // built in OnReceive.
            DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStart("Automatische Datenbanksicherung wird ausgeführt. Bitte haben Sie einen Moment Geduld...");
            // A new thread starts only when none is stored or the stored one has finished. A
            // second call while a backup runs just shows the progress message again.
            if (_currentDBhread == null || !_currentDBhread.IsAlive)
            {
                var currentDBhread = new Thread(StartBackupOfDatabase);
                currentDBhread.IsBackground = true;
                currentDBhread.Name = "ImportCSVData";
                currentDBhread.Start();
                Thread.MemoryBarrier();

                _currentDBhread = currentDBhread;
            }
        }

        private void StartBackupOfDatabase()
        {
            // Both outcomes close the presenter connection and stop the progress bar. Success arms
            // the monthly alarm; failure arms the retry after the rest interval.
            CallStartDatabaseBackup(
                successAction: delegate
                {
                    _dataTransferPresenter.CloseConnection();
                    _logger.InfoFormat("Datebank wurde erfolgreich gesichert");
                    ResetTimerForNextMonth();
                    DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStop();
                },
                failedAction: delegate (string errMsg)
                {
                    _dataTransferPresenter.CloseConnection();
                    _logger.ErrorFormat(errMsg);
                    TryStartDatatransferLater();
                    DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStop();
                });
        }

        private void CallStartDatabaseBackup(Action successAction, Action<string> failedAction)
        {
            // The backup step runs before the network check, so it is done even when the upload
            // later fails for lack of a connection.
            _dataTransferPresenter.OnBackupDB();
            _logger.Debug("Datenbank auf die SD-Karte sichern");
            // Each stage runs only after the previous one reports success, and any stage that
            // passes an error goes straight to failedAction. The detected connection type is not
            // used.
            NetworkUtility.DetectNetwork(
                isConnected: delegate (NetworkUtility.ConnectionType isConnected)
                {
                    _dataTransferPresenter.DownloadConnectionProtocolFile(
                        onConnectionSuccessful: delegate
                        {
                            _dataTransferPresenter.BackupDatabaseToFTP(successAction, failedAction);
                        }, failedAction);
                }, failedAction);
        }

        private void GetDatatransferSettings()
        {
            var settings = _settingsHelper.GetDatatransferSettings();
            foreach (var s in settings)
            {
                int hour = 0;
                if (s.Description == "DATATRANSFER_INTERVAL")
                {
                    // TryParse leaves 0 for a non-numeric value, and without a matching entry the
                    // interval also stays 0.
                    int.TryParse(s.Value.ToString(), out hour);
                    _restIntervalInMinutes = hour;
                }
            }
        }

        private bool ProveLastUserInteraction()
        {
            var lastInteraction = _settingsHelper.GetLastTouchAction();

            // Example: a last touch at 14:00 with an interval of 30 gives 14:30, so the check is
            // false at 14:20 and true at 14:31. With an interval of 0, any touch strictly before
            // now passes.
            var timeUntilFirstTry = lastInteraction.AddMinutes(_restIntervalInMinutes);
            Console.WriteLine("prove the last User interaction time:" + lastInteraction.ToString("dd.MM.yyyy HH:mm"));
            Console.WriteLine("prove the last User interaction time:" + timeUntilFirstTry.ToString("dd.MM.yyyy HH:mm"));

            _logger.InfoFormat("prove the last User interaction time:" + lastInteraction.ToString("dd.MM.yyyy HH:mm"));
            _logger.InfoFormat("prove the last User interaction time:" + timeUntilFirstTry.ToString("dd.MM.yyyy HH:mm"));
            if (timeUntilFirstTry < DateTime.Now)
            {
                _logger.InfoFormat("Last touch-interaction was:" + lastInteraction.ToString("dd.MM.yyyy HH:mm:ss") + ", now:" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + ", VALID delay");
                return true;
            }
            else
            {
                _logger.InfoFormat("Last touch-interaction was:" + lastInteraction.ToString("dd.MM.yyyy HH:mm:ss") + ", now:" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + ", INVALID delay");
                return false;
            }
        }
    }
}
