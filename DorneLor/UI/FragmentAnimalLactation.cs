/*
 * Shows one animal's summary fields above a table of inseminations and routes the save and cancel
 * menu items to the presenter. OnCreateView inflates the layout once, looks up the table and
 * fields, sets the table header color and raises MyViewCreated. onAttach needs those widgets: it
 * stores the presenter, wires the recommended-copulation button and row clicks, and hides the soft
 * keyboard. Only a clicked row whose tag converts to 0 opens counter selection. The presenter
 * fills the fields through mostly write-only properties.
 */
using System;
using System.Collections.Generic;


using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.AnimalLactation;
using ZalnoRen.MVP.MvpInterfaces;
using Android.Views.InputMethods;

namespace DorneLor.UI
{
	public class FragmentAnimalLactation : Fragment, IAnimalLactationView
	{
        public event Action MyViewCreated;

        /// <summary>
        /// Table of inseminations; its content is replaced on every ShowTableOfInseminations call.
        /// </summary>
        private WidgetTableView tableView                          = null;

        private EditText editTextAnimal                         = null;
        private EditText editTextAnimalBarnNumber               = null;
        private EditText editTextAnimalBirthdate                = null;
        private EditText editTextAnimalFather                   = null;
        private ImageButton imageButtonRecommendedCopulation    = null;
        
        private View view                                       = null;

        /// <summary>
        /// Set in onAttach and used by the menu handler, so the presenter must be attached before a
        /// menu item is chosen.
        /// </summary>
        private IAnimalLactationPresenter _animalLactationPresenterCallbacks = null;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Required for OnCreateOptionsMenu and OnOptionsItemSelected to be called for this
            // fragment.
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.save_options, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflate once and reuse, so repeated OnCreateView calls return the same view.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.animallaktation, container, false);
            }

            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableView);

            editTextAnimal                  = view.FindViewById<EditText>(Resource.Id.editTextAnimal);
            editTextAnimalBarnNumber        = view.FindViewById<EditText>(Resource.Id.editTextAnimalBarnNumber);
            editTextAnimalBirthdate         = view.FindViewById<EditText>(Resource.Id.editTextAnimalBirthdate);
            editTextAnimalFather            = view.FindViewById<EditText>(Resource.Id.editTextAnimalFather);
            imageButtonRecommendedCopulation= view.FindViewById<ImageButton>(Resource.Id.imageButtonRecommendedCopulation);

            // Passes a color resource id, not a resolved color value.
            tableView.TableHeaderTextColor = Resource.Color.textColorPrimaryInverse;

            MyViewCreated?.Invoke();

            return view;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled, whatever the base call returns.
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case (Resource.Id.action_save):
                    // Save confirms the lactation choice through the presenter.
                    _animalLactationPresenterCallbacks.OnLactationSelected();
                    break;

                case (Resource.Id.action_cancel):
                    _animalLactationPresenterCallbacks.CancelSelection();
                    break;
            }

            return true;
        }


		public void ShowTableOfInseminations(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
		{
            // Replaces headers, rows and sorting in one call.
            tableView.Initialize(listOfHeaders, listOfRows, sortingType);
		}

		public void onAttach(IAnimalLactationPresenter presenter)
        {
            _animalLactationPresenterCallbacks = presenter;

            imageButtonRecommendedCopulation.Click += (s, e) =>
            {
                presenter.OnShowRecommendedCopulation();
            };

            tableView.OnRowClick += (position) =>
            {
                // Convert.ToInt32 turns a null tag into 0, so untagged rows also open counter
                // selection; a row tagged 3 does nothing.
                var tag = tableView.TableContentRows[position].Tag;
                if (Convert.ToInt32(tag) == 0)
                {
                    presenter.OnShowCounterSelection();
                }
            };

            // Header clicks are subscribed but cause no action here.
            tableView.OnHeaderClick += (column, asc, type) =>
            {

            };

            // Runs once while attaching, so a keyboard left open by an earlier screen is closed.
            CloseKeyboard();
        }

        private void CloseKeyboard()
        {
            InputMethodManager inputMethodManager = (InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            // With nothing focused there is no window token to hide the keyboard from, so the call
            // is skipped.
            if (Activity.CurrentFocus != null)
            {
                inputMethodManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
            }
        }

        public string Animal
        {
            set
            {
                editTextAnimal.Text = value;
            }
        }

        /// <summary>
        /// The only property the presenter can also read back.
        /// </summary>
        public string AnimalBarnNumber
        {
            get
            {
                return editTextAnimalBarnNumber.Text;
            }
            set
            {
                editTextAnimalBarnNumber.Text = value;
            }
        }

        public string AnimalBirthdate
        {
            set
            {
                editTextAnimalBirthdate.Text = value;
            }
        }

        public string AnimalFather
        {
            set
            {
                editTextAnimalFather.Text = value;
            }
        }
    }
}
