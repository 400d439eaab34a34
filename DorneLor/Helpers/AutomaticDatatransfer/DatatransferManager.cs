/*
 * Arms the two automatic-transfer alarms when constructed: one for the database backup receiver
 * and one for the file export receiver. The start time is parsed first. Both receivers are then
 * scheduled only if automatic transfer is active in settings, and after that each receiver re-arms
 * itself.
 */
using System;
using Android.Content;
using ZalnoRen.Helper;
using log4net;

namespace DorneLor.Helpers.AutomaticDatatransfer
{
    public class DatatransferManager
    {
        SettingsHelper _settingsHelper = new SettingsHelper();

        DateTime _timeToStart = DateTime.MinValue;
        log4net.ILog _logger = LogManager.GetLogger("DatatransferManager");

        Context _context;
        bool _automaticDatatransferActive;

        AlarmController<DatatransferDatabaseHelper> _databaseTransfer;
        /// <summary>
        /// The controllers are exposed so callers can stop or re-arm them; both stay null when
        /// automatic transfer is off.
        /// </summary>
        public AlarmController<DatatransferDatabaseHelper> DatabaseTransfer { get => _databaseTransfer; set => _databaseTransfer = value; }
        AlarmController<DatatransferExportFilesHelper> _fileTransfer;
        public AlarmController<DatatransferExportFilesHelper> FileTransfer { get => _fileTransfer; set => _fileTransfer = value; }

        public DatatransferManager(Context context)
        {
            _context = context;
            GetStartTime();
            StartScheduledDatatransfer();
        }

        private void StartScheduledDatatransfer()
        {
            _automaticDatatransferActive = _settingsHelper.IsAutomaticDatatransferActive();
            if (_automaticDatatransferActive)
            {
                DatabaseTransfer = new AlarmController<DatatransferDatabaseHelper>(_context);
                DateTime timeTotStartDB = DateTime.MinValue;
                // On the first of the month the backup runs three minutes from now. On any other
                // day it waits until 00:00 on the first of the next month, and month 12 rolls into
                // month 1 of the next year.
                if (DateTime.Now.Day != 1)
                {
                    if (DateTime.Now.Month == 12)
                    {
                        timeTotStartDB = new DateTime(DateTime.Now.AddYears(1).Year, DateTime.Now.AddMonths(1).Month, 1);
                    }
                    else
                    {
                        timeTotStartDB = new DateTime(DateTime.Now.Year, DateTime.Now.AddMonths(1).Month, 1);
                    }
                }
                else
                {
                    timeTotStartDB = DateTime.Now.AddMinutes(3);
                }
                DatabaseTransfer.StartOneTime(timeTotStartDB);
                _logger.InfoFormat("Backup Database: Time to start:" + timeTotStartDB.ToString("dd.MM.yyyy HH:mm"));
                Console.WriteLine("Backup Database: Time to start:" + timeTotStartDB.ToString("dd.MM.yyyy HH:mm"));

                FileTransfer = new AlarmController<DatatransferExportFilesHelper>(_context);
                var timeFile = _timeToStart;
                // Example with start time 07:00: a manager built at 06:00 fires today, and one
                // built at 08:00 fires tomorrow at 07:00.
                if (timeFile < DateTime.Now)
                {
                    timeFile = timeFile.AddDays(1);
                }
                FileTransfer.StartOneTime(timeFile);
                _logger.InfoFormat("Export/Import of Files: Time to start:" + timeFile.ToString("dd.MM.yyyy HH:mm"));
                Console.WriteLine("Export/Import of Files: Time to start:" + timeFile.ToString("dd.MM.yyyy HH:mm"));
            }
        }

        /// <summary>
        /// Expects the setting value to have at least five characters, with the hour at positions
        /// 0-1 and the minute at 3-4. Calling it again later only updates the stored time and does
        /// not reschedule.
        /// </summary>
        public void GetStartTime()
        {
            int hour = 0;
            int minute = 0;
            var startTimeString = _settingsHelper.DatatransferStartTime();
            int.TryParse(startTimeString.Value.Substring(0, 2), out hour);
            int.TryParse(startTimeString.Value.Substring(3, 2), out minute);

            var timeToStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0);
            _timeToStart = timeToStart;
        }
    }
}
