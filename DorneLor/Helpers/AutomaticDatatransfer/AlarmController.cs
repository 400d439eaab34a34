/*
 * Schedules and cancels AlarmManager alarms that broadcast to receiver type T. All of them go
 * through one PendingIntent built in the constructor, so each new Start call replaces the alarm
 * set before it and Stop cancels it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace DorneLor.Helpers.AutomaticDatatransfer
{
    public class AlarmController<T> where T : BroadcastReceiver
    {
        Context m_Context;
        /// <summary>
        /// Request code 0 and no flags mean every controller for the same T builds an equal
        /// PendingIntent, so one controller can cancel or replace another's alarm.
        /// </summary>
        PendingIntent m_Source;

        public AlarmController() : this(Application.Context) { }

        public AlarmController(Context context)
        {
            m_Context = context;
            RegisterNotification();
        }

        public void StartOneTime(DateTime executionTime)
        {
            // A wall-clock target ten minutes ahead adds 600000 ms to elapsed realtime. A target
            // in the past gives a negative offset, so the alarm is due at once.
            long fromExecutionTimeUntilNow = (long)executionTime.Subtract(DateTime.Now).TotalMilliseconds;
            long triggerTime = SystemClock.ElapsedRealtime() + fromExecutionTimeUntilNow;

            AlarmManager manager = (AlarmManager)m_Context.GetSystemService(Context.AlarmService);
            // ElapsedRealtime does not wake the device. StartRepeating uses the wakeup type, with
            // its interval in milliseconds.
            manager.Set(AlarmType.ElapsedRealtime, triggerTime, m_Source);
        }

        public void StartRepeating(DateTime executionTime, long interval)
        {
            long fromExecutionTimeUntilNow = (long)executionTime.Subtract(DateTime.Now).TotalMilliseconds;
            long triggerTime = SystemClock.ElapsedRealtime() + fromExecutionTimeUntilNow;

            AlarmManager manager = (AlarmManager)m_Context.GetSystemService(Context.AlarmService);
            manager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, triggerTime, interval, m_Source);
        }

        public void Stop()
        {
            AlarmManager manager = (AlarmManager)m_Context.GetSystemService(Context.AlarmService);
            manager.Cancel(m_Source);
        }

        private void RegisterNotification()
        {
            Intent intent = new Intent(m_Context, typeof(T));
            m_Source = PendingIntent.GetBroadcast(m_Context, 0, intent, 0);
        }
    }
}
