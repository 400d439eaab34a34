/*
 * Displays a billing summary with date, farm, fee, tax and total, each passed in as a
 * ready-formatted string. The strings are stored by the constructor and copied into text views
 * when the dialog is built. Only an OK button exists, and it does nothing beyond the default
 * close.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace DorneLor.UI
{
    public class DialogProcessBill : DialogFragment
    {
        View view;
        TextView textViewDate;
        TextView textViewFarm;
        TextView textViewFee;
        TextView textViewTax;
        TextView textViewSum;


        string _date;
        string _farm;
        string _fee;
        string _tax;
        string _sum;




        /// <summary>
        /// No parsing or arithmetic happens here. The sum is displayed exactly as it is given, not
        /// computed from the fee and tax.
        /// </summary>
        public DialogProcessBill(string date, string farm, string fee, string tax, string sum) : base()
        {
            _date = date;
            _farm = farm;
            _fee = fee;
            _tax = tax;
            _sum = sum;
        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            LayoutInflater inflater = Activity.LayoutInflater;


            view = inflater.Inflate(Resource.Layout.DialogProcessBill, null);
            textViewDate = view.FindViewById<TextView>(Resource.Id.textViewDate);
            textViewFarm = view.FindViewById<TextView>(Resource.Id.textViewFarm);
            textViewFee = view.FindViewById<TextView>(Resource.Id.textViewFee);
            textViewTax = view.FindViewById<TextView>(Resource.Id.textViewTax);
            // The sum text goes into the view with the id textViewPrice.
            textViewSum = view.FindViewById<TextView>(Resource.Id.textViewPrice);

            textViewDate.Text = _date;
            textViewFarm.Text = _farm;
            textViewFee.Text = _fee;
            textViewTax.Text = _tax;
            textViewSum.Text = _sum;

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetView(view);

            builder.SetTitle(ZalnoRen.Resource.String.HeaderCashReference);
            // The handler is empty. The AlertDialog closes itself on button press, which is the
            // only effect.
            builder.SetPositiveButton(ZalnoRen.Resource.String.ButtonTextOK, (e, o) =>
            {
                
            });

            var dialog = builder.Create();

            return dialog;
        }
    }
}
