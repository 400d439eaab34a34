/*
 * Provides the view for licence entry under a presenter. It shows an info text, a serial field
 * that the presenter fills, and a code field the user types into. Every change to the code text
 * calls the presenter's OnCheckCode, which can report back through SetErrorText. OK and Cancel go
 * to the presenter's OnSave and OnCancel. The dialog cannot be dismissed by back press or an
 * outside tap.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using ZalnoRen.MVP;
using ZalnoRen.MVP.Licencing;
using Android.Text;

namespace DorneLor.UI
{
    public class DialogLicencing : DialogFragment, ILicencingView
    {
        View view;
        TextView textViewInfo;
        EditText editTextSerial;
        EditText editTextCode;

        ILicencingPresenter presenter;

        public event Action MyViewCreated;

        public DialogLicencing() : base()
        {
        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            LayoutInflater inflater = Activity.LayoutInflater;

            view = inflater.Inflate(Resource.Layout.DialogLicencing, null);

            textViewInfo = view.FindViewById<TextView>(Resource.Id.textViewLicencingInfo);
            editTextSerial = view.FindViewById<EditText>(Resource.Id.editTextSerial);
            editTextCode = view.FindViewById<EditText>(Resource.Id.editTextCode);

            textViewInfo.Text = GetString(ZalnoRen.Resource.String.LicencingInfo);
            // Focus goes to the code field because it is the one the user has to type into.
            editTextCode.RequestFocus();
          
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetView(view);
            builder.SetTitle(ZalnoRen.Resource.String.TitleLicencing);
            builder.SetPositiveButton(ZalnoRen.Resource.String.ButtonTextOK, (s, e) =>
            {
                presenter.OnSave();                
            });
            builder.SetNegativeButton(ZalnoRen.Resource.String.ButtonTextCancel, (s, e) =>
            {
                presenter.OnCancel();
            });
           
            // Setting Cancelable on the fragment stops back-button and outside-tap dismissal, so
            // the dialog closes only through OK or Cancel and the presenter always hears about it.
            Cancelable = false;
            var dialog = builder.Create();

            MyViewCreated?.Invoke();

            return dialog;
        }


        public string Serial
        {
            set
            {
                editTextSerial.Text = value;
            }
        }

        public string Code
        {
            get
            {
                return editTextCode.Text;
            }
        }

        /// <summary>
        /// An empty string clears the field's error marker, and any other text is shown as the
        /// error on the code field.
        /// </summary>
        public void SetErrorText(string error)
        {
            if (error != string.Empty)
            {
                editTextCode.Error = error;
            }
            else
            {
                editTextCode.Error = null;                
            }
        }

        /// <summary>
        /// This method touches editTextCode, so it has to run after OnCreateDialog, for example
        /// from a MyViewCreated handler. Calling it twice would add a second AfterTextChanged
        /// handler, and OnCheckCode would then run twice per edit.
        /// </summary>
        public void onAttach(ILicencingPresenter presenter)
        {
            this.presenter = presenter;
            (editTextCode as TextView).AfterTextChanged += delegate
            {
                presenter.OnCheckCode();
            };

        }
    }
}
