using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace DorneLor.UI
{
    /// <summary>
    /// Dialog zur Auswahl eines Datums, begrenzt durch MinDate und MaxDate.
    /// </summary>
    public class FragmentDialogSelectDate : DialogFragment
    {
        #region Private fields

        /// <summary>
        /// DatePicker.MinDate and MaxDate take milliseconds since this UTC epoch.
        /// </summary>
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly DateTime _date;
        private readonly bool _isFilterWithoutTime;
        private readonly bool _isTodayAvailable;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentDialogSelectDate"/> class.
        /// </summary>
        /// <param name="date">Das vorgewählte Datum.</param>
        /// <param name="isFilterWithoutTime">true: das gewählte Datum ohne Uhrzeit, sonst mit der Uhrzeit des vorgewählten Datums.</param>
        /// <param name="isTodayAvailable">true: zusätzliche Schaltfläche "Heute".</param>
        public FragmentDialogSelectDate(DateTime date, bool isFilterWithoutTime, bool isTodayAvailable) : base()
        {
            _date = date;
            _isFilterWithoutTime = isFilterWithoutTime;
            _isTodayAvailable = isTodayAvailable;
        }

        #endregion Constructor

        #region Properties and events

        /// <summary>
        /// Frühestes wählbares Datum.
        /// </summary>
        public DateTime MinDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Spätestes wählbares Datum.
        /// </summary>
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;

        /// <summary>
        /// Tritt ein, wenn ein Datum gewählt wurde.
        /// </summary>
        public event Action<DateTime> RaiseDateSelected;

        #endregion Properties and events

        #region Dialog

        /// <inheritdoc />
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var datePicker = new DatePicker(Activity);
            // DateTime.MinValue means no lower bound, so the picker keeps its own default.
            if (MinDate > DateTime.MinValue)
            {
                // Uses local midnight of MinDate, so the whole first day stays selectable.
                datePicker.MinDate = (long)(MinDate.Date.ToUniversalTime() - _epoch).TotalMilliseconds;
            }
            // This check also keeps AddDays(1) below from overflowing at DateTime.MaxValue.
            if (MaxDate < DateTime.MaxValue)
            {
                // Uses the last millisecond of the MaxDate day. A MaxDate at 15:00 becomes
                // 23:59:59.999 the same day, so that day stays selectable.
                datePicker.MaxDate = (long)(MaxDate.Date.AddDays(1).AddMilliseconds(-1).ToUniversalTime() - _epoch).TotalMilliseconds;
            }
            datePicker.DateTime = _date;

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetView(datePicker);
            builder.SetPositiveButton("OK", (s, e) =>
            {
                DateTime selected = datePicker.DateTime.Date;
                // Unless _isFilterWithoutTime is set, the picked day takes the time of _date. For
                // example, 08:30 stays 08:30 on the new day.
                RaiseDateSelected?.Invoke(_isFilterWithoutTime ? selected : selected + _date.TimeOfDay);
            });
            if (_isTodayAvailable)
            {
                // Raises today at midnight whatever _isFilterWithoutTime is, without checking
                // MinDate or MaxDate.
                builder.SetNeutralButton("Heute", (s, e) => RaiseDateSelected?.Invoke(DateTime.Today));
            }
            // Cancel raises no event.
            builder.SetNegativeButton("Abbrechen", (s, e) => { });
            return builder.Create();
        }

        #endregion Dialog
    }
}
