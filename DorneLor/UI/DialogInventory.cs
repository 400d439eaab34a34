/*
 * Serves as the view half of an inventory presenter pair. It builds a dialog with date and time
 * fields, and the OK button forwards to the presenter's OnSave. The presenter must be attached
 * through onAttach before OK is pressed. MyViewCreated fires once the fields exist, so the
 * presenter can push a date into them then.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using ZalnoRen.MVP;
using ZalnoRen.MVP.Inventory;

namespace DorneLor.UI
{
    public class DialogInventory : DialogFragment, IInventoryView
    {
        View view;
        EditText editTextDate;
        EditText editTextTime;

        /// <summary>
        /// This field is set only through onAttach, and OnSave is called on it without a null
        /// check.
        /// </summary>
        IInventoryPresenter presenter;

        public event Action MyViewCreated;

        public DialogInventory() : base()
        {
        }

        // Build your Alert dialog within the OnCreateDialog method.
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            LayoutInflater inflater = Activity.LayoutInflater;


            view = inflater.Inflate(Resource.Layout.DialogInventory, null);

            editTextDate = view.FindViewById<EditText>(Resource.Id.editTextDate);
            editTextTime = view.FindViewById<EditText>(Resource.Id.editTextTime);

           

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            
            builder.SetView(view);
            builder.SetTitle(ZalnoRen.Resource.String.TitleInventory);
            builder.SetPositiveButton(ZalnoRen.Resource.String.ButtonTextOK, (s, e) =>
            {
                presenter.OnSave();
            });
            builder.SetNegativeButton(ZalnoRen.Resource.String.ButtonTextCancel, (s, e) =>
            {
                return;
            });
           
            var dialog = builder.Create();

            // The event is raised after the fields are looked up, so handlers may set Date safely.
            // Setting Date before this point would hit unassigned text fields.
            MyViewCreated?.Invoke();

            return dialog;
        }
        

        /// <summary>
        /// This property is write-only and splits one value across two fields. The date uses the
        /// culture's short date pattern, and the time uses the short time form followed by the
        /// suffix " Uhr".
        /// </summary>
        public DateTime Date
        {
            set
            {
                editTextDate.Text = value.ToString("d");
                editTextTime.Text = value.ToShortTimeString() + " Uhr";
                
            }
        }

        public void onAttach(IInventoryPresenter presenter)
        {
            this.presenter = presenter;
        }
    }
}
