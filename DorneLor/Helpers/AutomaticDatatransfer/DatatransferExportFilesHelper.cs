/*
 * Broadcast receiver that runs the daily automatic export and import of files. OnReceive loads the
 * start time, rest interval, retry limit and persisted retry counter. It starts a transfer on a
 * background thread only when the quiet time has passed, unsent inseminations or services exist
 * and no other process is active. A blocked or failed attempt raises the counter and re-arms this
 * receiver one interval later. Success, nothing to send, or a counter past the limit arm it for
 * the configured time today or tomorrow and reset the counter.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Helper;
using ZalnoRen.MVP.DataTransfer.AutomaticDatatransfer;
using ZalnoRen.MVP.MvpInterfaces;

namespace DorneLor.Helpers.AutomaticDatatransfer
{
    [BroadcastReceiver]
    public class DatatransferExportFilesHelper : BroadcastReceiver
    {
        SettingsHelper _settingsHelper = new SettingsHelper();
        log4net.ILog _logger = log4net.LogManager.GetLogger("BroadcastReceiver:DatatransferExportFilesHelper");
        ExportedFilesRepository _exportedFilesRep = new ExportedFilesRepository();

        /// <summary>
        /// Retry count for the current day. It is loaded from settings in GetDatatransferSettings
        /// and written back on every change, so it carries over between broadcasts.
        /// </summary>
        int _counter = 0;
        int _restIntervallInMinutes;
        int _limitForCounter;
        Context _context;
        DataTransferInBackground _dataTransferPresenter;
        /// <summary>
        /// Today's date at the configured DATATRANSFER_TIME. It stays DateTime.MinValue when no
        /// such setting is read.
        /// </summary>
        DateTime _timeToStart = DateTime.MinValue;
        Thread _currentImportThread = null;
        IViewHelper _viewHelper;

        public override void OnReceive(Context context, Intent intent)
        {
            _context = context;
            _viewHelper = new ViewHelperMock(_context);
            _dataTransferPresenter = new DataTransferInBackground(_context, _viewHelper);
            _logger.InfoFormat("OnReceive of BroadcastReceiver called");
            GetDatatransferSettings();

            var lastInteraction = ProveLastUserInteraction();
            var isThereAnyNotSendInseminationAndServices = _dataTransferPresenter.IsThereAnyNotSendInseminationAndServices();
            var isAnyProcessActive = _dataTransferPresenter.IsAnyProcessActive();

            _logger.InfoFormat("Es gibt Werte zum senden:" + isThereAnyNotSendInseminationAndServices);
            _logger.InfoFormat("RuheZeit wurde eingehalten:" + lastInteraction);
            _logger.InfoFormat("Ein Vorgang is aktiv:" + isAnyProcessActive);

            // The three branches cover every combination. Pending data with no active process goes
            // to the first or second branch depending on the quiet time; every other case falls to
            // the third.
            if ((lastInteraction) && (isThereAnyNotSendInseminationAndServices) && (!isAnyProcessActive))
            {
                StartDatatransfer();
            }
            else if ((!lastInteraction) && (isThereAnyNotSendInseminationAndServices) && (!isAnyProcessActive))
            {
                TryStartDatatransferLater();
            }
            else if ((!isThereAnyNotSendInseminationAndServices) || (isAnyProcessActive))
            {
                ResetTimerForNextDay();
            }
        }

        private void TryStartDatatransferLater()
        {
            if (_settingsHelper.IsAutomaticDatatransferActive())
            {
                // Example with limit 3: the counter goes 1, 2 and 3, and each time the receiver is
                // re-armed after the interval. At 4 the next-day alarm is set instead, which also
                // stores 0.
                _counter++;
                _logger.InfoFormat("new counter:" + _counter);
                Console.WriteLine("new counter:" + _counter);
                _settingsHelper.UpdateDatatransferCounter(_counter);

                if (_counter <= _limitForCounter)
                {
                    var timeToStart = DateTime.Now.AddMinutes(_restIntervallInMinutes);

                    var timer = new AlarmController<DatatransferExportFilesHelper>(_context);
                    timer.StartOneTime(timeToStart);
                    _logger.InfoFormat("Try again later at [" + timeToStart.ToString("dd.MM.yyyy HH:mm") + "]");
                    Console.WriteLine("Try again later at [" + timeToStart.ToString("dd.MM.yyyy HH:mm") + "]");
                }
                else
                {
                    ResetTimerForNextDay();
                }
            }
        }

        private void ResetTimerForNextDay()
        {
            if (_settingsHelper.IsAutomaticDatatransferActive())
            {
                // Example with start time 18:30: at 10:00 the alarm is set for 18:30 today, and at
                // 19:00 for 18:30 tomorrow. A MinValue start time is always earlier than now, so
                // it takes the first branch.
                var timeTotStart = DateTime.Now;

                if (_timeToStart < DateTime.Now)
                {
                    timeTotStart = _timeToStart.AddDays(1);
                    _logger.InfoFormat("try again tomorrow at [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
                    Console.WriteLine("try again tomorrow at [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
                }
                else
                {
                    timeTotStart = _timeToStart;
                    _logger.InfoFormat("try again today ar [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
                    Console.WriteLine("try again today ar [" + timeTotStart.ToString("dd.MM.yyyy HH:mm") + "]");
                }

                var timer = new AlarmController<DatatransferExportFilesHelper>(_context);
                timer.StartOneTime(timeTotStart);
                _logger.InfoFormat("Reset counter to 0.");
                // Because the reset happens here, both a success and an exceeded limit begin the
                // next run with a retry count of 0.
                _settingsHelper.UpdateDatatransferCounter(0);
            }
        }

        private void StartDatatransfer()
        {
            // The message is shown on the current activity's view helper. The guard below starts a
            // new thread only when none is stored or the last one has ended.
            DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStart(message: "Automatische Datenübetragung wird ausgeführt. Bitte haben Sie einen Moment Geduld...");
            if (_currentImportThread == null || !_currentImportThread.IsAlive)
            {
                var currentImportThread = new Thread(StartDatatransferInThread);
                currentImportThread.IsBackground = true;
                currentImportThread.Name = "ImportCSVData";
                currentImportThread.Start();
                Thread.MemoryBarrier();

                _currentImportThread = currentImportThread;
            }
        }

        private void StartDatatransferInThread()
        {
            _logger.InfoFormat("Starte Datenübertragung...");
            CallStartDataTransfer(
                successAction: delegate(bool restart)
                {
                    _dataTransferPresenter.CloseConnection();
                    _logger.InfoFormat("Die Automatische Datenübetragung wurde erfolgreich abgeschlossen!");
                    ResetTimerForNextDay();
                    DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStop();
                    if (restart)
                    {
                        _viewHelper.ApplicationRestart();
                    }
                },
                failedAction: delegate (string errMsg)
                {
                    _dataTransferPresenter.CloseConnection();
                    _logger.ErrorFormat(errMsg);
                    TryStartDatatransferLater();
                    DorneLor.UI.ActivityHolder.currentActivity.ViewHelper.ProgressBarStop();
                });
        }

        private void CallStartDataTransfer(Action<bool> successAction, Action<string> failedAction)
        {
            // The steps run strictly in this order: OnBackupDB, DetectNetwork,
            // DownloadConnectionProtocolFile, DownloadProtocolFile, ReceiveAndSendInBackground,
            // UploadErrorProtocolFile. Each waits for the previous success callback, and any
            // failure callback ends the chain in failedAction.
            _dataTransferPresenter.OnBackupDB();
            NetworkUtility.DetectNetwork(
                isConnected: delegate (NetworkUtility.ConnectionType isConnected)
                {
                    _dataTransferPresenter.DownloadConnectionProtocolFile(
                        onConnectionSuccessful: delegate
                        {
                            _dataTransferPresenter.DownloadProtocolFile(
                                onProtocolFileDownloaded: delegate
                                {
                                    _dataTransferPresenter.ReceiveAndSendInBackground(
                                        onFilesReceivedAndSended: delegate
                                        {
                                            // The bool passed to successAction comes from this
                                            // upload callback.
                                            _dataTransferPresenter.UploadErrorProtocolFile(
                                                onProtocolFileUploaded: successAction,
                                                failedAction: failedAction);
                                        },
                                        failedAction: failedAction);
                                },
                                failedAction: failedAction);
                        },
                        failedAction: failedAction);
                },
                failed: failedAction);
        }

        private void GetDatatransferSettings()
        {
            var settings = _settingsHelper.GetDatatransferSettings();
            foreach (var s in settings)
            {
                int hour = 0;
                int minute = 0;
                if (s.Description == "DATATRANSFER_TIME")
                {
                    // The value needs at least five characters, with the hour at positions 0-1 and
                    // the minute at 3-4; "18:30" gives 18 and 30. Shorter values make Substring
                    // throw, unparsable digits become 0, and an hour above 23 makes the DateTime
                    // constructor throw.
                    int.TryParse(s.Value.Substring(0, 2), out hour);
                    int.TryParse(s.Value.Substring(3, 2), out minute);

                    var timeToStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
                    _timeToStart = timeToStart;
                }
                else if (s.Description == "DATATRANSFER_INTERVAL")
                {
                    // Interval in minutes. For this entry and the limit, a missing or non-numeric
                    // value leaves 0; with a limit of 0, the first retry already exceeds it and
                    // goes to the next day.
                    int.TryParse(s.Value.ToString(), out minute);
                    _restIntervallInMinutes = minute;
                }
                else if (s.Description == "DATATRANSFER_LIMIT")
                {
                    int.TryParse(s.Value.ToString(), out minute);
                    _limitForCounter = minute;
                }
            }
            // The counter is read after the loop, so later retries continue from the persisted
            // value.
            _counter = _settingsHelper.GetDatatransferCounter();
            _logger.InfoFormat("old counter:" + _counter);
        }

        private bool ProveLastUserInteraction()
        {
            var lastInteraction = _settingsHelper.GetLastTouchAction();

            var timeUntilFirstTry = lastInteraction.AddMinutes(_restIntervallInMinutes);
            Console.WriteLine("prove the last User interaction time:" + lastInteraction.ToString("dd.MM.yyyy HH:mm"));
            Console.WriteLine("prove the last User interaction time:" + timeUntilFirstTry.ToString("dd.MM.yyyy HH:mm"));
            // True only when the last touch plus the interval is strictly before now, the same
            // rule as the database receiver, here without logging.
            if (timeUntilFirstTry < DateTime.Now)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
