/*
 * Shows a dialog for choosing a date range, where each of two image buttons opens a
 * FragmentDialogSelectDate for the start or end date and writes the picked value into the matching
 * text field. The start and end values live in two nullable fields that the button handlers read
 * and update. The OK button passes both values to DateFilterSelected, and the Cancel button raises
 * DateFilterCanceled after closing the dialog. A picked date is kept only when it keeps the start
 * on or before the end. A rejected pick sets an error on the text field and leaves the stored
 * value as it was.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ZalnoRen;

namespace DorneLor.UI
{
    internal class DialogDatePickerFilter : DialogFragment
    {
        private DatePicker _datePicker;
        private View _dialogView;
        private ImageButton _imageButtonSelectDateMin;
        private ImageButton _imageButtonSelectDateMax;
        private EditText _editTextDateMin;
        private EditText _editTextDateMax;

        public event Action<DateTime, DateTime> DateFilterSelected;

        public event Action DateFilterCanceled;

        private string _dialogTitle = "";

        /// <summary>
        /// Both bounds start as the current moment, and the shown code only ever assigns them
        /// non-null values, so the later .Value reads have something to return.
        /// </summary>
        private DateTime? _dateMinValue = DateTime.Now;
        private DateTime? _dateMaxValue = DateTime.Now;


        public DialogDatePickerFilter(string dialogTitle) : base()
        {
            _dialogTitle = dialogTitle;
        }

        /// <summary>
        /// Takes an initial range so that reopening the filter can start from the previous choice.
        /// The two dates are not checked against each other here.
        /// </summary>
        public DialogDatePickerFilter(string dialogTitle, DateTime minDate, DateTime maxDate) : base()
        {
            _dialogTitle = dialogTitle;
            _dateMinValue = minDate;
            _dateMaxValue = maxDate;
        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var inflater = (LayoutInflater)this.Activity.GetSystemService(Context.LayoutInflaterService);
            _dialogView = inflater.Inflate(Resource.Layout.DialogDateFilter, null);

            _imageButtonSelectDateMin = _dialogView.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMin);
            _imageButtonSelectDateMax = _dialogView.FindViewById<ImageButton>(Resource.Id.imageButtonSelectDateMax);

            _editTextDateMin = _dialogView.FindViewById<EditText>(Resource.Id.editTextDateMin);
            _editTextDateMax = _dialogView.FindViewById<EditText>(Resource.Id.editTextDateMax);

            // Each click builds a new picker dialog seeded with the current start date. Its
            // callback runs later, when the user confirms a date in that child dialog.
            _imageButtonSelectDateMin.Click += delegate
            {
                var dt = _dateMinValue ?? DateTime.Now;
                FragmentDialogSelectDate myDialog = new FragmentDialogSelectDate(dt, isFilterWithoutTime: true, isTodayAvailable: false);

                myDialog.MaxDate = _dateMaxValue ?? DateTime.Now;
                myDialog.MaxDate = DateTime.Now;

                myDialog.RaiseDateSelected += delegate (DateTime dateselected)
                {
                    // A start date after the stored end date is rejected. For example, with the
                    // end on the 10th, picking the 12th shows the error and keeps the old start,
                    // while picking the 10th itself is accepted.
                    if (_dateMaxValue.Value < dateselected)
                    {
                        _editTextDateMin.Error = "Das Enddatum darf nicht vor dem Startdatum liegen.";
                    }
                    else
                    {
                        _dateMinValue = dateselected;
                        _editTextDateMin.Error = null;
                        // The format gives two-digit day, month and year joined by dots, with no
                        // time part.
                        _editTextDateMin.Text = _dateMinValue.Value.ToString("dd.MM.yy");

                    }

                };
                var transaction = this.Activity.FragmentManager.BeginTransaction();
                myDialog.Show(transaction, "DialogDatePickerFilter");
            };

            _imageButtonSelectDateMax.Click += delegate
            {
                var dt = _dateMaxValue ?? DateTime.Now;
                FragmentDialogSelectDate myDialog = new FragmentDialogSelectDate(dt, isFilterWithoutTime: true, isTodayAvailable: true);


                // The end picker cannot go below the chosen start date, so most invalid ends
                // cannot be picked at all.
                if (_dateMinValue != null)
                {
                    var min = _dateMinValue ?? DateTime.Now;
                    myDialog.MinDate = min;
                }
                else
                {
                    myDialog.MinDate = DateTime.MinValue;
                }
                myDialog.MaxDate = DateTime.Now;


                myDialog.RaiseDateSelected += delegate (DateTime dateselected)
                {
                    // The comparison is strict, so an end date equal to the start is accepted.
                    if (dateselected < _dateMinValue.Value)
                    {
                        _editTextDateMax.Error = "Das Enddatum darf nicht vor dem Startdatum liegen.";
                    }
                    else
                    {
                        _dateMaxValue = dateselected;
                        _editTextDateMax.Error = null;
                        _editTextDateMax.Text = _dateMaxValue.Value.ToString("dd.MM.yy");
                    }
                };

                var transaction = this.Activity.FragmentManager.BeginTransaction();
                myDialog.Show(transaction, "DialogDatePickerFilter");


            };



            AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
            builder.SetView(_dialogView);
            builder.SetTitle(_dialogTitle);            
            // The listener hands the stored bounds, not the text field contents, to subscribers
            // and then closes the dialog.
            builder.SetPositiveButton(Resources.GetString(Resource.String.button_ok_content_description), (e, o) =>
            {
                DateFilterSelected?.Invoke(_dateMinValue.Value, _dateMaxValue.Value);
                Dismiss();
            });

            // Unlike OK, this closes the dialog first and raises the event afterwards.
            builder.SetNegativeButton(Resources.GetString(Resource.String.button_cancel_content_description), (e, o) =>
            {
                Dismiss();
                DateFilterCanceled?.Invoke();
            });


            return builder.Create();
           
        }
       
    }
}
