/*
 * Asks the user for a whole number with a NumberPicker limited to a range, which defaults to 0
 * through 100. The chosen value goes to NumberPickerValueSelected on OK, and NumberPickerCanceled
 * fires on Cancel. The picker is configured from constructor values when the dialog is built, and
 * a focus handler hides the soft keyboard.
 */
using System;
using Android.Content;
using Android.App;
using Android.Views;
using Android.Widget;
using ZalnoRen;

namespace DorneLor.UI
{
    public class DialogWithNumberPicker : DialogFragment
    {
        private NumberPicker _numberPickerView;
        private View _dialogView;

        private int _numberPickerDefaultValue;
        /// <summary>
        /// ValueChanged keeps this field in step with the picker, and the OK handler reads the
        /// picker again before raising the event.
        /// </summary>
        private int _numberPickerSelectedValue;

        private int _numberPickerMinValue;
        /// <summary>
        /// With the two-argument constructor the range is 0 through 100, because the minimum keeps
        /// its default of zero.
        /// </summary>
        private int _numberPickerMaxValue = 100;

        public event Action<int> NumberPickerValueSelected;

        public event Action NumberPickerCanceled;

        private string _titleOfDialog = "";


        public DialogWithNumberPicker(int deafultValue, string titleOfDialog) : base()
        {
            _numberPickerDefaultValue = deafultValue;
            _titleOfDialog = titleOfDialog;
        }

        public DialogWithNumberPicker(int deafultValue, string titleOfDialog, int minValue, int maxValue) :base()
        {
            _numberPickerDefaultValue = deafultValue;
            _titleOfDialog = titleOfDialog;
            _numberPickerMinValue = minValue;
            _numberPickerMaxValue = maxValue;

        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            var inflater = (LayoutInflater)this.Activity.GetSystemService(Context.LayoutInflaterService);
            _dialogView = inflater.Inflate(Resource.Layout.DialogNumberPicker, null);


            _numberPickerView = _dialogView.FindViewById<NumberPicker>(Resource.Id.numberPicker);
            _numberPickerView.MinValue = _numberPickerMinValue;
            _numberPickerView.MaxValue = _numberPickerMaxValue;
            _numberPickerView.Value = _numberPickerDefaultValue;
            // With wrapping off, scrolling past the maximum does not jump back to the minimum.
            _numberPickerView.WrapSelectorWheel = false;
            // When focus moves, the keyboard opened for typing into the picker is hidden, but only
            // if some view in the activity still has focus to supply a window token.
            _numberPickerView.FocusChange += delegate
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                var currentFocus = this.Activity.CurrentFocus;
                if (currentFocus != null)
                {
                    imm.HideSoftInputFromWindow(currentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
                }
            };
            _numberPickerView.ValueChanged += delegate
            {
                _numberPickerSelectedValue = _numberPickerView.Value;
            };

            AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
            builder.SetView(_dialogView);
            builder.SetTitle(_titleOfDialog);
            builder.SetPositiveButton(Resources.GetString(Resource.String.button_ok_content_description), (s, e) =>
            {
                // The value is read and the event raised only when someone subscribes. The dialog
                // closes either way.
                if (NumberPickerValueSelected != null)
                {
                    // Clearing focus makes the picker commit a number typed into its text field,
                    // so the Value read next includes that edit.
                    _numberPickerView.ClearFocus();

                    _numberPickerSelectedValue = _numberPickerView.Value;
                    NumberPickerValueSelected(_numberPickerSelectedValue);
                }
                Dismiss();
            });

            // Cancel closes the dialog before raising its event, which is the reverse of the order
            // used by OK.
            builder.SetNegativeButton(Resources.GetString(Resource.String.button_cancel_content_description), (s, e) =>
            {
                Dismiss();
                if (NumberPickerCanceled != null)
                {
                    NumberPickerCanceled();
                }
            });
            return builder.Create();
        }
       
    }
}
