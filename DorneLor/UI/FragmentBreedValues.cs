/*
 * Displays a bull's breeding data in one of two layouts, chosen at construction. Text fields are
 * filled from a BreedValues record and a Bull, and a chart is fed a list of scored traits.
 * OnCreateView inflates the layout on its first call only, binds every widget, passes the layout
 * choice to the chart and raises MyViewCreated. The presenter is stored by onAttach and is called
 * back only from the options menu. ShowBreedValues must run after OnCreateView because it writes
 * into the bound widgets; most empty strings become a dash, and non-empty ones gain a label prefix
 * or a suffix.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZalnoRen.Domain;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.MvpInterfaces;



namespace DorneLor.UI
{
    /// <summary>
    /// Fragment for showing breed values of a bull
    /// 
    /// this fragment uses a prewritten view with texts (textviews)
    /// and other layout elemments which will be filled at run time 
    /// of this fragment
    /// </summary>
    public class FragmentBreedValues : Fragment, IBreedValuesView, IFragmentView
    {
        /// <summary>
        /// Raised at the end of each OnCreateView call, once every widget field is bound and the
        /// chart has its mode, so listeners can fill the view from here.
        /// </summary>
        public event Action MyViewCreated;

        /// <summary>
        /// Set only by the constructor; it picks which of the two layouts is inflated and is also
        /// handed to the chart in OnCreateView.
        /// </summary>
        private bool redBreedMode;
        /// <summary>
        /// Inflated view cached for the fragment's lifetime; later OnCreateView calls reuse it, so
        /// the layout choice is fixed by the first call.
        /// </summary>
        private View view;

        /// <summary>
        /// Set by onAttach and read only in OnOptionsItemSelected; until onAttach runs, selecting
        /// the search item would dereference null.
        /// </summary>
        private IBreedValuesPresenter presenterCallbacks;

        /// <summary>
        /// log4net logger named "BreedValuesFragment"; ShowBreedValues writes one info line to it
        /// per call.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger("BreedValuesFragment");

        /// <summary>
        /// Widget fields bound in OnCreateView. Each TextView ending in Sicherheit holds the value
        /// paired with the field of the same name without that suffix, and ShowBreedValues formats
        /// each pair together.
        /// </summary>
        private EditText _editTextName;
        private EditText _editTextNummer;
        private EditText _editTextGeburtsdatum;
        private EditText _editTextPrice;
        private EditText _editTextZuechter;
        private EditText _editTextBesitzer;
        private EditText _editTextAAaCode;
        private TextView _textViewVater;
        private TextView _textViewVaterVater;
        private TextView _textViewMutter;
        private TextView _textViewMutterVater;
        private TextView _textViewMutterMutter;
        private TextView _textViewMutterMutterVater;
        private TextView _textViewMutterMutterMutter;
        private TextView _textViewRZRobot;
        private TextView _textViewRZRobotSicherheit;
        private TextView _textViewRZM;
        private TextView _textViewRZMSicherheit;
        private TextView _textViewRZE;
        private TextView _textViewRZESicherheit;
        private TextView _textViewRZS;
        private TextView _textViewRZSSicherheit;
        private TextView _textViewRZN;
        private TextView _textViewRZNSicherheit;
        private TextView _textViewRZR;
        private TextView _textViewRZRSicherheit;
        private TextView _textViewRZG;
        private TextView _textViewRZGSicherheit;
        private TextView _textViewEigenschaft1;
        private TextView _textViewEigenschaft2;
        private TextView _textViewEigenschaft3;
        private TextView _textViewEigenschaft4;
        private TextView _textViewEigenschaft5;
        private TextView _textViewMilchKg;
        private TextView _textViewFettProz;
        private TextView _textViewFettKg;
        private TextView _textViewEiweissProz;
        private TextView _textViewEiweissKg;
        private TextView _textViewMilchtyp;
        private TextView _textViewKoerper;
        private TextView _textViewFundament;
        private TextView _textViewEuter;
        private TextView _textViewRZD;
        private TextView _textViewRZDSicherheit;
        private TextView _textViewRZKm;
        private TextView _textViewRZKmSicherheit;
        private TextView _textViewRZKd;
        private TextView _textViewRZKdSicherheit;
        private TextView _textViewMilchleistungTochter;
        private TextView _textViewMilchleistungBetrieb;
        private TextView _textViewExterieurTochter;
        private TextView _textViewExterieurBetrieb;

        private TextView _textViewRZGesund;
        private TextView _textViewRZGesundSicherheit;

        private TextView _textViewRZRepro;
        private TextView _textViewRZReproSicherheit;

        private TextView _textViewRZMetabol;
        private TextView _textViewRZMetabolSicherheit;

        private TextView _textViewRZKlauen;
        private TextView _textViewRZKlauenSicherheit;

        private TextView _textViewDDControl;
        private TextView _textViewDDControlSicherheit;

        private TextView _textViewRZEuterFit;
        private TextView _textViewRZEuterFitSicherheit;

        /// <summary>
        /// Chart widget that receives the trait list built at the end of ShowBreedValues, along
        /// with the layout flag.
        /// </summary>
        private WidgetBreedValuesChart _breedValuesChart;

        /// <summary>
        /// Only stores the layout flag; nothing is inflated until OnCreateView.
        /// </summary>
        public FragmentBreedValues(Boolean redBreedMode)
        {
            this.redBreedMode = redBreedMode;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this call Android does not invoke OnCreateOptionsMenu for this fragment, so
            // the search item would never appear.
            SetHasOptionsMenu(true);
        }

        /// <summary>
        /// On later calls the cached view is returned after rebinding; attachToRoot is false
        /// because the fragment's container attaches the returned view itself.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                // true selects the fragment_content_breedvaluesredbreed layout and false the
                // fragment_content_breedvalues layout. Both need every id looked up below, since
                // FindViewById returns null for a missing id and a later assignment through that
                // field would then throw.
                if (redBreedMode)
                {
                    view = inflater.Inflate(Resource.Layout.fragment_content_breedvaluesredbreed, container, false);
                }
                else
                {
                    view = inflater.Inflate(Resource.Layout.fragment_content_breedvalues, container, false);
                }
            }


            // Lookups run on every call, even when the cached view is reused, so the fields always
            // point at widgets of the current view.
            _editTextName = view.FindViewById<EditText>(Resource.Id.editTextName);
            _editTextNummer = view.FindViewById<EditText>(Resource.Id.editTextOfficialNumber);
            _editTextGeburtsdatum = view.FindViewById<EditText>(Resource.Id.editTextDateOfBirth);
            _editTextPrice = view.FindViewById<EditText>(Resource.Id.editTextPrice);
            _editTextZuechter = view.FindViewById<EditText>(Resource.Id.editTextBreeder);
            _editTextBesitzer = view.FindViewById<EditText>(Resource.Id.editTextOwner);
            _editTextAAaCode = view.FindViewById<EditText>(Resource.Id.editTextAAaCode);
            _textViewVater = view.FindViewById<TextView>(Resource.Id.textViewBulldetailFather);
            _textViewVaterVater = view.FindViewById<TextView>(Resource.Id.textViewBulldetailFatherFather);
            _textViewMutter = view.FindViewById<TextView>(Resource.Id.textViewBulldetailMother);
            _textViewMutterVater = view.FindViewById<TextView>(Resource.Id.textViewBulldetailMotherFather);
            _textViewMutterMutter = view.FindViewById<TextView>(Resource.Id.textViewBulldetailMotherMother);
            _textViewMutterMutterVater = view.FindViewById<TextView>(Resource.Id.textViewBulldetailMotherMotherFather);
            _textViewMutterMutterMutter = view.FindViewById<TextView>(Resource.Id.textViewBulldetailMotherMotherMother);
            _textViewRZRobot = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZRobot);
            _textViewRZRobotSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZRobotS);
            _textViewRZM = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZM);
            _textViewRZMSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZMS);
            _textViewRZE = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZE);
            _textViewRZESicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZES);
            _textViewRZS = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZS);
            _textViewRZSSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZSS);
            _textViewRZN = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZN);
            _textViewRZNSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZNS);
            _textViewRZR = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZR);
            _textViewRZRSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZRS);
            _textViewRZG = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZG);
            _textViewRZGesund = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZGesund);
            _textViewRZGesundSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZGesundS);
            _textViewRZRepro = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZRepro);
            _textViewRZReproSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZReproS);
            _textViewRZMetabol = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZMetabol);
            _textViewRZMetabolSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZMetabolS);
            _textViewRZKlauen = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKlauen);
            _textViewRZKlauenSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKlauenS);
            _textViewDDControl = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_DDControl);
            _textViewDDControlSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_DDControlS);
            _textViewRZEuterFit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZEuterFit);
            _textViewRZEuterFitSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZEuterFitS);
            _textViewRZGSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZGS);
            _textViewEigenschaft1 = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Eigenschaft1);
            _textViewEigenschaft2 = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Eigenschaft2);
            _textViewEigenschaft3 = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Eigenschaft3);
            _textViewEigenschaft4 = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Eigenschaft4);
            _textViewEigenschaft5 = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Eigenschaft5);
            _textViewMilchKg = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_MilchKg);
            _textViewFettProz = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_FettProz);
            _textViewFettKg = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_FettKg);
            _textViewEiweissProz = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_EiweissProz);
            _textViewEiweissKg = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_EiweissKg);
            _textViewMilchtyp = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Milchtyp);
            _textViewKoerper = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Korper);
            _textViewFundament = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Fundament);
            _textViewEuter = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_Euter);
            _textViewRZD = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZD);
            _textViewRZDSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZDS);
            _textViewRZKm = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKm);
            _textViewRZKmSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKmS);
            _textViewRZKd = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKd);
            _textViewRZKdSicherheit = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_RZKdS);
            _textViewMilchleistungTochter = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_MilchleistungTochter);
            _textViewMilchleistungBetrieb = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_MilchleistungBetrieb);
            _textViewExterieurTochter = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_ExterieurTochter);
            _textViewExterieurBetrieb = view.FindViewById<TextView>(Resource.Id.textViewBreedValues_ExterieurBetrieb);
            _breedValuesChart = view.FindViewById<WidgetBreedValuesChart>(Resource.Id.breedValuesChart_Charachteristics);



            // The chart gets the same layout flag as the inflate step; this line throws if the
            // chosen layout lacks the chart id.
            _breedValuesChart.RedBreedMode = redBreedMode;


            // Raised after all bindings, so a listener that calls ShowBreedValues straight away
            // finds every field set.
            MyViewCreated?.Invoke();


            return view;
        }

        /// <summary>
        /// Adds the items from breedvalues_menu to the options menu; this runs only because
        /// OnCreate enabled the options menu.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Layout.breedvalues_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Every item, known or not, is reported as handled by returning true. Only the search item
        /// has an action, which asks the presenter to go back to bull selection.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.breedValuesMenu_search:
                    presenterCallbacks.OnBackToBullSelection();
                    break;
            }
            return true;
        }



        /// <summary>
        /// Only stores the presenter and subscribes to no widget events, so it does not depend on
        /// OnCreateView having run.
        /// </summary>
        public void onAttach(IBreedValuesPresenter presenter)
        {
            presenterCallbacks = presenter;
        }

        /// <summary>
        /// Fills every bound widget from card and bull, then rebuilds the chart. Name, number and
        /// price come from bull, and everything else comes from card. Requires OnCreateView to have
        /// run, or the null widget fields throw.
        /// </summary>
        public void ShowBreedValues(BreedValues card, Bull bull)
        {
            // The message carries no bull details, only a marker that the method ran.
            logger.InfoFormat("ShowBreedValues");

            _editTextName.Text = bull.Name;
            _editTextNummer.Text = bull.Number;
            _editTextGeburtsdatum.Text = card.Geburtsdatum;
            // Formats the price as currency with two decimals using the current thread culture, so
            // the symbol and separators follow that culture.
            _editTextPrice.Text = bull.Price.ToString("C2");
            _editTextZuechter.Text = card.Zuechter;
            _editTextBesitzer.Text = card.Besitzer;
            _editTextAAaCode.Text = card.AAaCode;
            // The Vater and Mutter fields are copied as given, with no dash substitution for empty
            // values.
            _textViewVater.Text = card.Vater;
            _textViewVaterVater.Text = card.VaterVater;
            _textViewMutter.Text = card.Mutter;
            _textViewMutterVater.Text = card.MutterVater;
            _textViewMutterMutter.Text = card.MutterMutter;
            _textViewMutterMutterVater.Text = card.MutterMutterVater;
            _textViewMutterMutterMutter.Text = card.MutterMutterMutter;
            // Pattern for the indices below: an empty string shows "-", and otherwise the value
            // gets a label prefix while its paired Sicherheit value gets the suffix " % Si.". For
            // example, RZM "125" with Sicherheit "99" shows "RZM 125" and "99 % Si.". Only "" is
            // caught, so null falls to the else branch and shows just "RZM ". RZRobot itself is
            // shown without a prefix.
            _textViewRZRobot.Text = card.RZRobot == "" ? "-" : card.RZRobot;
            _textViewRZRobotSicherheit.Text = card.RZRobotSicherheit == "" ? "-" : card.RZRobotSicherheit + " % Si.";
            _textViewRZM.Text = card.RZM == "" ? "-" : "RZM " + card.RZM;
            _textViewRZMSicherheit.Text = card.RZMSicherheit == "" ? "-" : card.RZMSicherheit + " % Si.";
            _textViewRZE.Text = card.RZE == "" ? "-" : "RZE " + card.RZE;
            _textViewRZESicherheit.Text = card.RZESicherheit == "" ? "-" : card.RZESicherheit + " % Si.";
            _textViewRZS.Text = card.RZS == "" ? "-" : "RZS " + card.RZS;
            _textViewRZSSicherheit.Text = card.RZSSicherheit == "" ? "-" : card.RZSSicherheit + " % Si.";
            _textViewRZN.Text = card.RZN == "" ? "-" : "RZN " + card.RZN;
            _textViewRZNSicherheit.Text = card.RZNSicherheit == "" ? "-" : card.RZNSicherheit + " % Si.";
            _textViewRZR.Text = card.RZR == "" ? "-" : "RZR " + card.RZR;
            _textViewRZRSicherheit.Text = card.RZRSicherheit == "" ? "-" : card.RZRSicherheit + " % Si.";
            _textViewRZG.Text = card.RZG == "" ? "-" : "RZG " + card.RZG;
            _textViewRZGSicherheit.Text = card.RZGSicherheit == "" ? "-" : card.RZGSicherheit + " % Si.";
            _textViewRZGesund.Text = card.RZGesund == "" ? "-" : "RZGesund " + card.RZGesund;
            _textViewRZGesundSicherheit.Text = card.RZGesundSicherheit == "" ? "-" : card.RZGesundSicherheit + " % Si.";
            _textViewRZRepro.Text = card.RzRepro == "" ? "-" : "RZRepro " + card.RzRepro;
            _textViewRZReproSicherheit.Text = card.RzReproSicherheit == "" ? "-" : card.RzReproSicherheit + " % Si.";
            _textViewRZMetabol.Text = card.RZGesund == "" ? "-" : "RZMetabol " + card.RZGesund;
            _textViewRZMetabolSicherheit.Text = card.RZGesundSicherheit == "" ? "-" : card.RZGesundSicherheit + " % Si.";
            _textViewRZMetabol.Text = card.RZMetabol == "" ? "-" : "RZMetabol " + card.RZMetabol;
            _textViewRZMetabolSicherheit.Text = card.RZMetabolSicherheit == "" ? "-" : card.RZMetabolSicherheit + " % Si.";
            _textViewRZKlauen.Text = card.RZKlauen == "" ? "-" : "RZKlauen " + card.RZKlauen;
            _textViewRZKlauenSicherheit.Text = card.RZKlauenSicherheit == "" ? "-" : card.RZKlauenSicherheit + " % Si.";
            _textViewDDControl.Text = card.DDControl == "" ? "-" : "DDControl " + card.DDControl;
            _textViewDDControlSicherheit.Text = card.DDControlSicherheit == "" ? "-" : card.DDControlSicherheit + " % Si.";
            _textViewRZEuterFit.Text = card.RZEuterFit == "" ? "-" : "RZEuterFit " + card.RZEuterFit;
            _textViewRZEuterFitSicherheit.Text = card.RZEuterFitSicherheit == "" ? "-" : card.RZEuterFitSicherheit + " % Si.";
            // Text is assigned first, and visibility is then derived from the same five values.
            _textViewEigenschaft1.Text = card.Eigenschaft1;
            _textViewEigenschaft2.Text = card.Eigenschaft2;
            _textViewEigenschaft3.Text = card.Eigenschaft3;
            _textViewEigenschaft4.Text = card.Eigenschaft4;
            _textViewEigenschaft5.Text = card.Eigenschaft5;
            // An empty trait line is set to Gone, so it also takes no layout space. A non-empty
            // one is made Visible again, which matters when the view is refilled for another bull.
            _textViewEigenschaft1.Visibility = card.Eigenschaft1 == "" ? ViewStates.Gone : ViewStates.Visible;
            _textViewEigenschaft2.Visibility = card.Eigenschaft2 == "" ? ViewStates.Gone : ViewStates.Visible;
            _textViewEigenschaft3.Visibility = card.Eigenschaft3 == "" ? ViewStates.Gone : ViewStates.Visible;
            _textViewEigenschaft4.Visibility = card.Eigenschaft4 == "" ? ViewStates.Gone : ViewStates.Visible;
            _textViewEigenschaft5.Visibility = card.Eigenschaft5 == "" ? ViewStates.Gone : ViewStates.Visible;
            // MilchleistungTochter and MilchleistungBetrieb, like the Exterieur pair below, get
            // the suffixes "Tö." and "Betr." instead of a label prefix, with "-" for empty values.
            _textViewMilchleistungTochter.Text = card.MilchleistungTochter == "" ? "-" : card.MilchleistungTochter + " Tö.";
            _textViewMilchleistungBetrieb.Text = card.MilchleistungBetrieb == "" ? "-" : card.MilchleistungBetrieb + " Betr.";
            // These five values, and the Milchtyp to Euter texts further down, are copied
            // verbatim, so an empty string leaves the field blank rather than showing "-".
            _textViewMilchKg.Text = card.MilchKg;
            _textViewFettProz.Text = card.FettProz;
            _textViewFettKg.Text = card.FettKg;
            _textViewEiweissProz.Text = card.EiweissProz;
            _textViewEiweissKg.Text = card.EiweissKg;
            _textViewExterieurTochter.Text = card.ExterieurTochter == "" ? "-" : card.ExterieurTochter + " Tö.";
            _textViewExterieurBetrieb.Text = card.ExterieurBetrieb == "" ? "-" : card.ExterieurBetrieb + " Betr.";
            _textViewMilchtyp.Text = card.MilchTyp;
            _textViewKoerper.Text = card.Koerper;
            _textViewFundament.Text = card.Fundament;
            _textViewEuter.Text = card.Euter;
            // RZD, RZKm and RZKd have no empty check: an empty value shows "RZD " and " % Si."
            // rather than "-".
            _textViewRZD.Text = "RZD " + card.RZD;
            _textViewRZDSicherheit.Text = card.RZDSicherheit + " % Si.";
            _textViewRZKm.Text = "RZKm " + card.RZKm;
            _textViewRZKmSicherheit.Text = card.RZKmSicherheit + " % Si.";
            _textViewRZKd.Text = "RZKd " + card.RZKd;
            _textViewRZKdSicherheit.Text = card.RZKdSicherheit + " % Si.";

            // Builds the chart input. Each of the 18 entries pairs an integer score from card with
            // an array holding a label followed by two opposite descriptive words. They are added
            // in a fixed order, and that is the order of the list the chart receives.
            List<KeyValuePair<int, string[]>> listOfMDValues = new List<KeyValuePair<int, string[]>>();

            // Array order is label first, then the two words in the order given; for example,
            // Größe is followed by klein and then groß.
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Groesse, new string[] { "Größe", "klein", "groß" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Milchcharakter, new string[] { "Milchcharakter", "wenig", "viel" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Koerpertiefe, new string[] { "Körpertiefe", "wenig", "viel" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Staerke, new string[] { "Stärke", "schwach", "stark" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Beckenneigung, new string[] { "Beckenneigung", "ansteigend", "abfallend" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Beckenbreite, new string[] { "Beckenbreite", "schmal", "breit" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Hinterbeinwinklung, new string[] { "Hi.beinwinkel", "steil", "gewink." }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Klauenwinkel, new string[] { "Klauenwinkel", "flach", "steil" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Sprunggelenk, new string[] { "Sprunggelenk", "derb", "trocken" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Hinterbeinstellung, new string[] { "Hi.beinstellung", "n. außen", "parallel" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Bewegung, new string[] { "Bewegung", "schlecht", "gut" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Hintereuterhoehe, new string[] { "Hintereuterhöhe", "tief", "hoch" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Zentralband, new string[] { "Zentralband", "schwach", "stark" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.StrichplazierungVorne, new string[] { "Strichplatz vo.", "außen", "innen" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.StrichplazierungHinten, new string[] { "Strichplatz hi.", "außen", "innen" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.VordereuterAufhaengung, new string[] { "Vordereuterauf.", "lose", "fest" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Eutertiefe, new string[] { "Eutertiefe", "tief", "hoch" }));
            listOfMDValues.Add(new KeyValuePair<int, string[]>(card.Strichlaenge, new string[] { "Strichlänge", "kurz", "lang" }));

            // Values is assigned before Initialize so the chart is initialized with the new list;
            // each ShowBreedValues call replaces the previous list with a freshly built one.
            _breedValuesChart.Values = listOfMDValues;
            _breedValuesChart.Initialize();

        }
    }
}
