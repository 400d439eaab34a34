/*
 * Shows a read-only style summary before an export, with date, technician, counts and a number
 * range, all passed in as preformatted strings. The constructor stores the strings, and
 * OnCreateDialog copies them into the inflated layout's fields. Confirming raises OnSubmit. The
 * event carries no arguments, so subscribers do not receive the text in the fields, even if the
 * user edits it.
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
    public class DialogExport : DialogFragment
    {
        View view;
        EditText editTextDate;
        EditText editTextTechnician;
        EditText editTextInseminations;
        EditText editTextServices;
        EditText editTextMovements;
        EditText editTextNumberStart;
        EditText editTextNumberEnd;

        string _date;
        string _inseminations;
        string _movements;
        string _technician;
        string _numberStart;
        string _numberEnd;
        string _services;

        /// <summary>
        /// Der Submit-Event, wenn der Anwender den OK-Knopf drückt.
        /// </summary>
        public event Action OnSubmit;


        /// <summary>
        /// The values are only stored here. The view does not exist until OnCreateDialog inflates
        /// it, so the text fields are filled there.
        /// </summary>
        public DialogExport(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd) : base()
        {
            _date = date;
            _inseminations = inseminations;
            _services = services;
            _movements = movements;
            _technician = technician;
            _numberStart = numberStart;
            _numberEnd = numberEnd;


        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            LayoutInflater inflater = Activity.LayoutInflater;


            view = inflater.Inflate(Resource.Layout.DialogExportfilter, null);

            editTextDate = view.FindViewById<EditText>(Resource.Id.editTextDate);
            editTextTechnician = view.FindViewById<EditText>(Resource.Id.editTextTechnician);
            editTextInseminations = view.FindViewById<EditText>(Resource.Id.editTextInseminations);
            editTextMovements = view.FindViewById<EditText>(Resource.Id.editTextMovements);
            editTextNumberStart = view.FindViewById<EditText>(Resource.Id.editTextNumberStart);
            editTextNumberEnd = view.FindViewById<EditText>(Resource.Id.editTextNumberEnd);
            // The services field is looked up last but filled in the same order as the others
            // below. The order of these lookups does not matter.
            editTextServices = view.FindViewById<EditText>(Resource.Id.editTextServices);


            editTextDate.Text = _date;
            editTextInseminations.Text = _inseminations;
            editTextServices.Text = _services;
            editTextMovements.Text = _movements;
            editTextTechnician.Text = _technician;
            editTextNumberStart.Text = _numberStart;
            editTextNumberEnd.Text = _numberEnd;

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetView(view);

            builder.SetTitle(ZalnoRen.Resource.String.HeaderExportSummary);
            // An AlertDialog button closes the dialog by default, so the handler only has to raise
            // the event.
            builder.SetPositiveButton(ZalnoRen.Resource.String.ButtonTextOK, (e, o) =>
            {
                OnSubmit?.Invoke();
            });

            var dialog = builder.Create();

            return dialog;
        }
    }
}
