/*
 * Binds the animals-overview layout's widgets to fields and passes user input on to an
 * IAnimalsOverviewPresenter. It also exposes the farm and animal fields as string properties that
 * the presenter reads and writes. OnCreateView looks up all widgets and then raises MyViewCreated.
 * onAttach must come after that, because it subscribes to events on those widgets and would
 * otherwise dereference null fields. Typing a two-character region and a six-character farm number
 * starts a farm search without any button press, while table content and button enablement are
 * pushed in from outside.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.MVP.AnimalsOverview;
using ZalnoRen.MVP.MvpInterfaces;


namespace DorneLor.UI
{
    public class FragmentAnimalsOverview : Fragment, IAnimalsOverviewView, IFragmentView
    {

        /// <summary>
        /// Raised at the end of every OnCreateView call, after all widget fields are assigned, so
        /// subscribers can use the widgets and call onAttach from here.
        /// </summary>
        public event Action MyViewCreated;
        private WidgetTableView tableView;

        private TextView textViewFarmName;
        private TextView textViewAnimalName;

        private EditText editTextFarmRegion;
        private EditText editTextFarmNumber;
        private EditText editTextAnimalBarnNumber;
        private EditText editTextAnimalBirthdate;
        private EditText editTextAnimalFather;

        private ImageButton imageButtonSelectFarm;
        private ImageButton imageButtonSelectAnimal;
        private ImageButton imageButtonRecommendedCopulation;
        /// <summary>
        /// Root view kept across OnCreateView calls; it is inflated only the first time and reused
        /// afterwards, while the widget lookups are repeated on every call.
        /// </summary>
        private View view;

        /// <summary>
        /// Stored by onAttach, but the event handlers there call the presenter parameter they
        /// captured rather than reading this field.
        /// </summary>
        private IAnimalsOverviewPresenter _animalsOverviewPresenterCallbacks;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.fragment_content_animalsoverview, container, false);
            }

            tableView = view.FindViewById<WidgetTableView>(Resource.Id.tableViewInseminationsTable);
            textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmNameValue);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextRegion);
            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextNumber);
            editTextAnimalBarnNumber = view.FindViewById<EditText>(Resource.Id.editTextEarTag);
            editTextAnimalBirthdate = view.FindViewById<EditText>(Resource.Id.editTextBirthdate);
            textViewAnimalName = view.FindViewById<TextView>(Resource.Id.textViewNameValue);
            editTextAnimalFather = view.FindViewById<EditText>(Resource.Id.editTextFather);

            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectFarm);
            imageButtonSelectAnimal = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectAnimal);
            imageButtonRecommendedCopulation = view.FindViewById<ImageButton>(Resource.Id.imageButtonRecommendedCopulation);

            tableView.TableHeaderTextColor = Resource.Color.myPrimaryDarkColor;


            MyViewCreated?.Invoke();

            return view;
        }


        /// <summary>
        /// Delegates entirely to the table widget: the caller decides rows, headers and sorting
        /// mode, and the last Initialize argument is left null.
        /// </summary>
        public void ShowTableOfInseminations(List<TableContentRow> listOfRows, List<TableHeaderColumn> listOfHeaders, TableSortingMode sortingType)
        {
            tableView.Initialize(listOfHeaders, listOfRows, sortingType, null);
        }

        public void onAttach(IAnimalsOverviewPresenter presenter)
        {
            _animalsOverviewPresenterCallbacks = presenter;

            imageButtonRecommendedCopulation.Click += delegate
            {
                presenter.OnShowRecommendedCopulation();
            };

            imageButtonSelectFarm.Click += delegate
            {
                presenter.OnSearchFarm();
            };

            editTextFarmRegion.AfterTextChanged += delegate
            {
                presenter.OnRegionOfFarmChanged();

                // Auto-advance: once the region reaches exactly two characters, the caret goes to
                // the end of the farm number and focus moves there. For example, region "AB" with
                // number "123456" already filled starts the search at once.
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
                    editTextFarmNumber.RequestFocus();
                    if (editTextFarmNumber.Text.Length == 6)
                    {
                        presenter.SearchFarmByNumberAndRegion();
                    }
                }
            };

            // Mirrors the region check, so whichever field is completed last starts the search; a
            // number of 5 or 7 characters never triggers it.
            editTextFarmNumber.AfterTextChanged += delegate
            {

                if (editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2)
                {
                    presenter.SearchFarmByNumberAndRegion();
                }
            };

            imageButtonSelectAnimal.Click += delegate
            {
                presenter.OnSearchAnimal();
            };

            // Row and header clicks are subscribed with empty handlers, so they have no effect in
            // this view.
            tableView.OnRowClick += delegate (int position)
            {
                // do nothing here
            };
            tableView.OnHeaderClick += (column, asc, type) =>
            {
                // do nothing here
            };
        }


        public String FarmNumber
        {
            get { return editTextFarmNumber.Text; }
            set { editTextFarmNumber.Text = value; }
        }

        public String FarmRegion
        {
            get { return editTextFarmRegion.Text; }
            set { editTextFarmRegion.Text = value; }
        }

        /// <summary>
        /// Write-only: the farm name is shown in a TextView and never read back, and the same holds
        /// for the birthdate, father and animal name setters below.
        /// </summary>
        public String FarmName
        {
            set { textViewFarmName.Text = value; }
        }

        public String AnimalBarnNumber
        {
            get { return editTextAnimalBarnNumber.Text; }
            set { editTextAnimalBarnNumber.Text = value; }
        }

        public String AnimalBirthdate
        {
            set { editTextAnimalBirthdate.Text = value; }
        }

        public String AnimalFather
        {
            set { editTextAnimalFather.Text = value; }
        }

        public String AnimalName
        {

            set { textViewAnimalName.Text = value; }
        }

        /// <summary>
        /// mode selects which buttons change. With 0, farm selection is set to the opposite of
        /// enable, while animal selection and recommended copulation follow enable, so true locks
        /// the farm and unlocks both animal steps. Modes 1 and 2 toggle a single button, and any
        /// other mode changes nothing.
        /// </summary>
        public void EnableViewElements(int mode, bool enable)
        {
            switch (mode)
            {
                case 0:
                    imageButtonSelectFarm.Enabled = !enable;
                    imageButtonSelectAnimal.Enabled = enable;
                    imageButtonRecommendedCopulation.Enabled = enable;
                    break;
                case 1:
                    imageButtonSelectAnimal.Enabled = enable;
                    break;
                case 2:
                    imageButtonRecommendedCopulation.Enabled = enable;
                    break;
            }
        }

    }
}
