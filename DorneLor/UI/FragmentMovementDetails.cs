/*
 * Shows one movement's type, number and date, plus a table of its entries, with a back item in the
 * action bar. The MovementType, Number and Date properties read and write the widgets directly, so
 * they work only after OnCreateView has found them. onAttach stores the presenter, which receives
 * the back action.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using DorneLor.Helpers;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.FarmsOverview;
using ZalnoRen.MVP.MovementDetails;
using System;
using System.Collections.Generic;

namespace DorneLor.UI
{
    class FragmentMovementDetails : Fragment, IMovementDetailsView
    {
        private View view;

        private TextView textViewMovementType;
        private EditText editTextNumber;
        private EditText editTextDate;
        private WidgetTableView tableView;

        /// <summary>
        /// Null until onAttach runs. The back item calls it.
        /// </summary>
        private IMovementDetailsPresenter presenterCallBacks;

        public event Action MyViewCreated;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflation happens only once; the widgets are looked up again on every call.
            if (view == null) view = inflater.Inflate(Resource.Layout.FragmentMovementDetails, container, false);

            textViewMovementType = view.FindViewById<TextView>(Resource.Id.movementDetails_movementType);
            editTextNumber = view.FindViewById<EditText>(Resource.Id.movementDetails_editText_movementNumber);
            editTextDate = view.FindViewById<EditText>(Resource.Id.movementDetails_editText_movementDate);
            tableView = view.FindViewById<WidgetTableView>(Resource.Id.movementDetails_tableView);

            tableView.TableHeaderTextColor = Resource.Color.colorTableHeaderFontFarmsOverview; //Farben in Ordner Values 
            
            // Raised after all four widgets are assigned, so subscribers can use the properties.
            MyViewCreated?.Invoke();

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The only menu item here is back.
            inflater.Inflate(Resource.Menu.actionbar_back, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            // The back item goes to the presenter. Other ids are ignored, but every item is still
            // reported as handled.
            switch (item.ItemId)
            {
                case Resource.Id.menu_back: presenterCallBacks.OnBackToMovementSelection(); break;
            }
            return true;
        }

        #region Implementation: IMovementDetailsView

        public string MovementType
        {
            get { return textViewMovementType.Text; }
            set { textViewMovementType.Text = value; }
        }

        public string Number
        {
            get { return editTextNumber.Text; }
            set { editTextNumber.Text = value; }
        }

        public DateTime Date
        {
            // DateTime.Parse uses the current culture and throws FormatException on text that is
            // not a date, such as "".
            get { return DateTime.Parse(editTextDate.Text); }
            // "d" is the current culture's short date pattern, so text written here parses back
            // under the same culture.
            set { editTextDate.Text = value.ToString("d"); }
        }
        
        public void onAttach(IMovementDetailsPresenter presenter)
        {
            presenterCallBacks = presenter;
        }

        public void ShowTableOfMovements(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders)
        {
            // Always sorted by column 0 ascending. No header or row events are hooked here, so the
            // order stays fixed.
            tableView.Initialize(listOfHeaders, listOfRows, new TableSortingMode(ViewDefinitions.MovementDetails, 0, true));           
        }

        #endregion

    }
}
