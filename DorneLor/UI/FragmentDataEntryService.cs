/*
 * Android fragment that shows a service data-entry form and acts as the passive view of a
 * presenter, passing user input to it and showing the data it pushes back. OnCreateView inflates
 * the layout once and caches every control. onAttach then hands over the presenter and wires the
 * control events to its callbacks, so it has to run after the controls exist. The presenter drives
 * the form back through the public properties, the spinner fill methods, SwitchServicePanels and
 * EnableViewElements. The options-menu items are looked up in OnCreateOptionsMenu, which then
 * raises MyViewCreated.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.App;
using Android.Widget;
using ZalnoRen.MVP.DataEntry.DataEntryService;
using ZalnoRen.Domain.Enums;
using DorneLor.Data;
using ZalnoRen.Domain;
using Android.Views;
using Android.Text;
using DorneLor.Domain.Entities;

namespace DorneLor.UI
{
    /// <summary>
    /// Implements IDataEntryServiceView. Most properties read and write control text directly, so
    /// they only work once OnCreateView has assigned the controls.
    /// </summary>
    public class FragmentDataEntryService : Fragment, IDataEntryServiceView
    {

        #region Felder
        /// <summary>
        /// Root view, inflated once and reused by later OnCreateView calls. EnableViewElements also
        /// searches it for layouts by id.
        /// </summary>
        private View view;
        /// <summary>
        /// Set only in onAttach. OnResume checks it for null, but the menu and control handlers
        /// call it directly.
        /// </summary>
        private IDataEntryServicePresenter _dataEntryServicePresenterCallbacks;

        private ImageButton imageButtonSelectAnimal;
        private ImageButton imageButtonShowAnimalInspection;
        private ImageButton imageButtonSelectFarm;
        private ImageButton imageButtonProcess;

        private TextView textViewFarmName;
        private TextView textViewAnimalName;
        private TextView textViewTime;

        private EditText editTextFarmRegion;
        private EditText editTextFarmNumber;
        private EditText editTextDate;
        private EditText editTextAnimalNumber1;
        private EditText editTextAnimalNumber2;
        private EditText editTextAmount;
        private EditText editTextTime;
        private EditText editTextLastService;
        private EditText editTextLastDate;
        private EditText editTextLastReason;
        private EditText editTextDatasetNumber;

        private Spinner spinnerService;
        private Spinner spinnerReason;

        private CheckBox checkBoxAnimalInspectionPositive;
        private CheckBox checkBoxAnimalInspectionNegative;
        private CheckBox checkBoxAnimalInspectionUnsafe;

        private TableLayout tableLayoutAmountTime;
        private TableLayout tableLayoutAnimalInspection;

        private LinearLayout linearLayoutReason;
        private LinearLayout linearLayoutDatasetNumber;

        /// <summary>
        /// Assigned in OnCreateOptionsMenu, and only when the inflated menu has visible items.
        /// EnableViewElements calls SetVisible on them, so it relies on the menu having been
        /// created first.
        /// </summary>
        private IMenuItem menuItemModeService;
        private IMenuItem menuItemModeInsemination;
        private IMenuItem menuItemCancel;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Tritt auf, nachdem die View mit ihren Methoden erzeugt wurde.
        /// </summary>
        public event Action MyViewCreated;

        // Innerer Wert für den Datepicker
        private DateTime datePickerValue = DateTime.Now;

        public string FarmName
        {
            get { return textViewFarmName.Text; }
            set { textViewFarmName.Text = value; }
        }

        public string FarmNumber
        {
            get { return editTextFarmNumber.Text; }
            set { editTextFarmNumber.Text = value; }
        }

        public string FarmRegion
        {
            get { return editTextFarmRegion.Text; }
            set { editTextFarmRegion.Text = value; }
        }

        public DateTime Date
        {
            // Write-only. DateTime.MinValue clears the field; any other value is shown as
            // two-digit day, month and year separated by dots.
            set { editTextDate.Text = value.Equals(DateTime.MinValue) ? string.Empty : value.ToString("dd.MM.yy"); }
        }

        public string AnimalName
        {
            get { return textViewAnimalName.Text; }
            set { textViewAnimalName.Text = value; }
        }

        public string AnimalNumber1
        {
            get { return editTextAnimalNumber1.Text; }
            set { editTextAnimalNumber1.Text = value; }
        }

        public string AnimalNumber2
        {
            get { return editTextAnimalNumber2.Text; }
            set { editTextAnimalNumber2.Text = value; }
        }

        public int Amount
        {
            // Empty text reads as 0. Any other text goes through int.Parse, so text that is not an
            // integer makes the getter throw.
            get { return editTextAmount.Text.Equals(string.Empty) ? 0 : int.Parse(editTextAmount.Text); }
            // Writing 0 empties the field, so the hint stays visible. This mirrors the getter,
            // where empty text reads back as 0.
            set { editTextAmount.Text = value.Equals(0) ? string.Empty : value.ToString(); }
        }

        public int Time
        {
            // Same empty-to-zero mapping as Amount, applied to the time field.
            get { return editTextTime.Text.Equals(string.Empty) ? 0 : int.Parse(editTextTime.Text); }
            set { editTextTime.Text = value.Equals(0) ? string.Empty : value.ToString(); }
        }

        public string LastService
        {
            get { return editTextLastService.Text; }
            // The setter adds the prefix "Letzte " to the value. The getter returns the text with
            // that prefix, so writing a read value back would add it a second time.
            set { editTextLastService.Text = "Letzte " + value; }
        }

        public DateTime LastDate
        {
            // Unlike Date, this uses a four-digit year. DateTime.MinValue still clears the field.
            set { editTextLastDate.Text = value.Equals(DateTime.MinValue) ? string.Empty : value.ToString("dd.MM.yyyy"); }
        }

        public string LastReason
        {
            get { return editTextLastReason.Text; }
            set { editTextLastReason.Text = value; }
        }

        public string DatasetNumber
        {
            get { return editTextDatasetNumber.Text; }
            set { editTextDatasetNumber.Text = value; }
        }

        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without this call Android does not call OnCreateOptionsMenu or OnOptionsItemSelected
            // for this fragment.
            SetHasOptionsMenu(true);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.Menu_FragmentDataEntryService, menu);

            // The menu item fields are looked up only when the menu has visible items. Otherwise
            // they keep their earlier values, which may be null.
            if(menu.HasVisibleItems)
            {
                menuItemModeInsemination = menu.FindItem(Resource.Id.menuImageButtonModeInsemination);
                menuItemModeService = menu.FindItem(Resource.Id.menuImageButtonModeService);
                menuItemCancel = menu.FindItem(Resource.Id.menuImageButtonResetToInsemination);
                // The service-mode item starts hidden. Only the insemination-mode and cancel items
                // are shown or hidden later by EnableViewElements.
                menuItemModeService.SetVisible(false);
            }
            
            // Raised after the menu items are assigned, so subscribers that go on to call
            // EnableViewElements find them set.
            MyViewCreated?.Invoke();
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base result is ignored. The method returns true for every item, including ids it
            // does not handle.
            base.OnOptionsItemSelected(item);

            int id = item.ItemId;
            if (id == Resource.Id.menuImageButtonSave)
            {
                // Save passes false to the presenter.
                _dataEntryServicePresenterCallbacks.OnSave(false);
            }
            else if (id == Resource.Id.menuImageButtonResetToInsemination)
            {
                _dataEntryServicePresenterCallbacks.OnReset();
            }
            else if (id == Resource.Id.menuImageButtonModeInsemination)
            {
                _dataEntryServicePresenterCallbacks.SwitchToInsemination();
            }


            return true;
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // The layout is inflated only once, and later calls reuse the cached view. The
            // FindViewById lookups below still run on every call and rebind the same controls.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.LayoutDataEntryService, container, false);
            }

            // Textviews für Namen Farm und Tier
            textViewFarmName = view.FindViewById<TextView>(Resource.Id.textViewFarmNameValue);
            textViewAnimalName = view.FindViewById<TextView>(Resource.Id.textViewAnimalNameValue);
            textViewTime = view.FindViewById<TextView>(Resource.Id.textViewTime);
            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.editTextFarmNumber);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.editTextFarmRegion);
            editTextDate = view.FindViewById<EditText>(Resource.Id.editTextDate);
            editTextAnimalNumber1 = view.FindViewById<EditText>(Resource.Id.editTextAnimalNumber1);
            editTextAnimalNumber2 = view.FindViewById<EditText>(Resource.Id.editTextAnimalNumber2);
            editTextAmount = view.FindViewById<EditText>(Resource.Id.editTextAmount);
            editTextTime = view.FindViewById<EditText>(Resource.Id.editTextTime);
            editTextLastService = view.FindViewById<EditText>(Resource.Id.editTextLastService);
            editTextLastDate = view.FindViewById<EditText>(Resource.Id.editTextLastDate);
            editTextLastReason = view.FindViewById<EditText>(Resource.Id.editTextLastReason);
            editTextDatasetNumber = view.FindViewById<EditText>(Resource.Id.editTextDatasetNumber);

            // ImageButtons
            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButtonSelectFarm);
            imageButtonProcess = view.FindViewById<ImageButton>(Resource.Id.imageButtonProcessState);
            imageButtonSelectAnimal = view.FindViewById<ImageButton>(Resource.Id.imagebuttonSelectAnimal);
            imageButtonShowAnimalInspection = view.FindViewById<ImageButton>(Resource.Id.imagebuttonShowAnimalInspection);

            //Spinner
            spinnerService = view.FindViewById<Spinner>(Resource.Id.spinnerService);
            spinnerReason = view.FindViewById<Spinner>(Resource.Id.spinnerReason);

            // Checkboxen
            checkBoxAnimalInspectionPositive = view.FindViewById<CheckBox>(Resource.Id.checkBoxAnimalInspectionPositive);
            checkBoxAnimalInspectionNegative = view.FindViewById<CheckBox>(Resource.Id.checkBoxAnimalInspectionNegative);
            checkBoxAnimalInspectionUnsafe = view.FindViewById<CheckBox>(Resource.Id.checkBoxAnimalInspectionUnsafe);

            //Tablelayout
            tableLayoutAmountTime = view.FindViewById<TableLayout>(Resource.Id.tableLayoutAmountTime);
            tableLayoutAnimalInspection = view.FindViewById<TableLayout>(Resource.Id.tableLayoutAnimalTracing);

            //Layout des Labels und Spinners für den Grund Besamung
            linearLayoutReason = view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutReason);

            // Layout für Datensatznummer
            linearLayoutDatasetNumber = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutDatasetNumber);
            // The dataset-number row starts hidden. ShowDatasetNumber is the only method here that
            // shows it again.
            linearLayoutDatasetNumber.Visibility = ViewStates.Gone;

            // Schlüssel der Checkboxen für den Spinner
            checkBoxAnimalInspectionPositive.Tag = 0;
            checkBoxAnimalInspectionNegative.Tag = 1;
            checkBoxAnimalInspectionUnsafe.Tag = 2;


            return view;
        }


        #region Den ganzen View inkl. der Child-Views durchlaufen
        /// <summary>
        /// Enables or disables all controls.
        /// </summary>
        private void EnableViewWithChildren(View v, bool enabled)
        {
            // Recurses depth-first. It sets Enabled on the view itself and then on every
            // descendant, whatever state each had before.
            v.Enabled = enabled;

            // Plain views end the recursion here. Only a ViewGroup has children to visit.
            if (v is ViewGroup)
            {
                ViewGroup group = (ViewGroup)v;

                for (int i = 0; i < group.ChildCount; i++)
                {
                    View child = group.GetChildAt(i);
                    EnableViewWithChildren(child, enabled);
                }
            }
        }
        #endregion


        #region Events
        /// <summary>
        /// Flag, ob gerade eine Überprüfung der Checkboxen läuft.
        /// </summary>
        private bool _checking;


        /// <summary>
        /// Wenn eine Checkbox angeklickt wurde, setze das Flag '_checking' auf 'true',
        /// stelle die anderen Checkboxen auf 'unchecked', 
        /// bei der aktuellen auf 'checked', setze das Spinnerelement auf den entprechenden
        /// Schlüssel und verändere das Flag wieder auf false.
        /// </summary>
        private void CheckBoxAnimalInspection_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Suppose Negative is checked and the user checks Unsafe. All three boxes are cleared,
            // Unsafe is set again, and spinnerService moves to position 2. If the user unchecks
            // the active box, it is set back to checked, so one box always stays selected.
            if (!_checking)
            {
                // Flag für das Überprüfen setzen
                _checking = true;


                // Sender konvertieren
                CheckBox chkBx = (CheckBox)sender;

                // Wenn die Checkbox gecheckt ist
                if (e.IsChecked)
                {
                    // Die anderen Checkboxen zurücksetzen
                    checkBoxAnimalInspectionPositive.Checked = false;
                    checkBoxAnimalInspectionNegative.Checked = false;
                    checkBoxAnimalInspectionUnsafe.Checked = false;
                }

                // Und je nachdem die Aktuelle auf 'gecheckt' zu setzen
                chkBx.Checked = true;

                // Den Schlüssel für den Spinner in Abhängigkeit von der gecheckten Checkbox setzen
                spinnerService.SetSelection((int)chkBx.Tag, false);


                // Flag für das Überprüfen zurücksetzen
                _checking = false;
            }
        }
        #endregion


        #region Setzen der Handler in Bindung mit dem Presenter
        public override void OnResume()
        {
            // The date/time check runs on every resume once a presenter is attached. Before
            // onAttach the null-conditional skips it.
            _dataEntryServicePresenterCallbacks?.CheckDateTime();
            base.OnResume();
        }


        /// <summary>
        /// Binde die Controller für dieses Fragment.
        /// </summary>
        public void onAttach(IDataEntryServicePresenter presenter)
        {
            // Each call adds new anonymous handlers to the controls, so calling this twice would
            // deliver every event twice. It must run after OnCreateView has assigned the controls.
            _dataEntryServicePresenterCallbacks = presenter;

            #region Start Bereich Farmauswahl
            // Selektiere eine Farm
            imageButtonSelectFarm.Click += delegate
            {
                presenter.OnSearchFarm();
            };

            editTextFarmRegion.AfterTextChanged += delegate
             {
                 // Once two region characters are typed, the focus moves to the farm number with
                 // the cursor at its end. If the number already has six characters, the lookup
                 // starts right away.
                 if (editTextFarmRegion.Text.Length == 2)
                 {
                     editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
                     editTextFarmNumber.RequestFocus();

                     if (editTextFarmNumber.Text.Length == 6)
                     {
                         presenter.SearchFarmByNumberAndRegion();
                     }
                 }

                 // Called on every region edit, including edits that do not reach two characters.
                 presenter.OnRegionOfFarmChanged();
             };

            editTextFarmNumber.AfterTextChanged += delegate
            {
                // The lookup needs six number characters and two region characters. The
                // non-short-circuit & evaluates both lengths, which gives the same result here as
                // &&.
                if (editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2)
                {
                    presenter.SearchFarmByNumberAndRegion();
                }
            };
            #endregion

            #region Start Bereich Dienstleistungsdaten
            // Mit dem Datepicker das Datum auswählen
            editTextDate.Click += delegate
            {
                // The dialog opens on datePickerValue and uses it as MaxDate, so no later date can
                // be picked. The picked date goes only to the presenter, which then sets Date.
                FragmentDialogSelectDate fragDialogSelectDate = new FragmentDialogSelectDate(this.datePickerValue, true, false);
                fragDialogSelectDate.MaxDate = this.datePickerValue;

                // Das ausgewählte Datum übergeben
                fragDialogSelectDate.RaiseDateSelected += delegate(DateTime selectedDate)
                {
                    presenter.OnDateSelected(selectedDate);
                };
                FragmentTransaction fragTransaction = Activity.FragmentManager.BeginTransaction();
                // Each click creates a new dialog and shows it through the activity's fragment
                // manager under a fixed tag.
                fragDialogSelectDate.Show(fragTransaction, "DialogDatePickerFilter");
            };
            #endregion

            #region Start Bereich Animaldatenauswahl
            // Toggles the process button icon with the running state. A state other than Enabled
            // or Disabled leaves the icon unchanged.
            this._dataEntryServicePresenterCallbacks.RunningProcessChanged += delegate (ProcessRunning state)
            {
                if (state == ProcessRunning.Enabled)
                {
                    // The drawable is resolved through the application context, not the activity.
                    this.imageButtonProcess.SetImageDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icons8_check_mark_50));
                }
                else if (state == ProcessRunning.Disabled)
                {
                    this.imageButtonProcess.SetImageDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icons8_cancel_50));
                }
            };

            imageButtonProcess.Click += delegate
            {
                presenter.OnProcessChanged();
            };

            // Selektiere ein Tier
            imageButtonSelectAnimal.Click += delegate
            {
                presenter.OnSearchAnimal();
            };

            // Die Tiernummer kann nur von rechts nach links eingegeben werden, d. h.
            // Position 10, 9, 8, 7 und 6.
            editTextAnimalNumber2.AfterTextChanged += delegate
            {
                // A lookup by the five-digit number starts only when all five digits are present
                // and the first number part is still empty. This avoids a new search after a found
                // animal has filled part 1.
                if (editTextAnimalNumber2.Text.Length == 5)
                {
                    if (string.IsNullOrEmpty(editTextAnimalNumber1.Text))
                    {
                        presenter.SearchAnimalByFivePositionsEarNumber();
                    }
                }
                else
                {
                    // Die Controls für die Tiernummer leeren
                    textViewAnimalName.Text = string.Empty;
                    editTextAnimalNumber1.Text = string.Empty;
                }
            };
            #endregion

            #region Start Bereich Tierkontrolle
            // Tierkontrolle anzeigen
            imageButtonShowAnimalInspection.Click += delegate
            {
                presenter.OnShowAnimalsInspection();
            };
            #endregion

            #region Start Dienstleistung
            spinnerService.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
            {
                // The presenter gets the key stored in the selected item view's Tag, not the
                // position. The cast expects that Tag to hold an int.
                presenter.OnServiceSelected((int)e.View.Tag);
            };
            #endregion

            #region Start Grund Leihbesamung
            spinnerReason.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
            {
                // As with the service spinner, the key comes from the selected item view's Tag.
                presenter.OnReasonSelected((int)e.View.Tag);
            };
            #endregion

            #region Start Bereich Zusatzinformationen
            editTextAmount.AfterTextChanged += delegate
            {
                // Called on every text change. The presenter is expected to read Amount, which
                // parses the current text.
                presenter.OnAmountSelected();
            };

            editTextTime.AfterTextChanged += delegate
            {
                presenter.OnTimeSelected();
            };

            // These are subscribed last. From here on, setting a checkbox in code (for example in
            // SwitchServicePanels) also runs the exclusive-check handler and moves spinnerService.
            checkBoxAnimalInspectionPositive.CheckedChange += CheckBoxAnimalInspection_CheckedChange;
            checkBoxAnimalInspectionNegative.CheckedChange += CheckBoxAnimalInspection_CheckedChange;
            checkBoxAnimalInspectionUnsafe.CheckedChange += CheckBoxAnimalInspection_CheckedChange;
            #endregion
        }
        #endregion


        #region Service
        /// <summary>
        /// Spinner mit Inhalten aus einer Schlüsselaufstellung füllen.
        /// </summary>
        public void ShowServices(List<KeyValuePair<int, string[]>> listServices, int position)
        {
            // A new adapter replaces the previous list on each call. The position is applied after
            // the adapter is set, because SetSelection needs the items to exist.
            spinnerService.Adapter = new AdapterSpinnerKeyValueList(Activity, listServices);
            spinnerService.SetSelection(position);
        }
        #endregion


        #region Reason
        /// <summary>
        /// Spinner mit Inhalten aus einer Schlüsselaufstellung füllen.
        /// </summary>
        public void ShowReasons(List<KeyValuePair<int, string[]>> listReasons, int position)
        {
            // Same replace-then-select order as ShowServices, for the reason spinner.
            spinnerReason.Adapter = new AdapterSpinnerKeyValueList(Activity, listReasons);
            spinnerReason.SetSelection(position);
        }
        #endregion


        #region Methods for ENABE private UI elements in respect to selected service type

        public void SwitchServicePanels(string name, bool isProcessRunning)
        {

            // Standard kein Layout für Mengenangaben & Animalinspection sichtbar
            this.tableLayoutAmountTime.Visibility = ViewStates.Gone;
            this.tableLayoutAnimalInspection.Visibility = ViewStates.Gone;

            // Standard kein Layout für Grund Leihbesamunng sichtbar
            this.linearLayoutReason.Visibility = ViewStates.Gone;


            // Standard Zeitvorgabe sichtbar
            this.editTextTime.Visibility = ViewStates.Visible;
            this.textViewTime.Visibility = ViewStates.Visible;
            this.editTextTime.Enabled = true;

            // Standard Animalsuche aktiv
            this.imageButtonSelectAnimal.Enabled = true;
            this.editTextAnimalNumber2.Enabled = true;

            switch(name)
            {
                case "KZ_DL_TUTRAGEND":
                    // LinearLayout sichtbar machen und 'trächtig' ankreuzen
                    this.tableLayoutAnimalInspection.Visibility = ViewStates.Visible;
                    // Checking the box runs the exclusive-check handler, which clears the other
                    // two boxes and selects spinnerService position 0.
                    this.checkBoxAnimalInspectionPositive.Checked = true;
                    // Knopf für Animalsuche aktivieren 
                    this.imageButtonSelectAnimal.Enabled = true;
                    this.editTextAnimalNumber2.Enabled = true;
                    break;

                case "KZ_DL_TUNICHTTRAGEND":
                    this.tableLayoutAnimalInspection.Visibility = ViewStates.Visible;
                    this.checkBoxAnimalInspectionNegative.Checked = true;
                    // Knopf für Animalsuche aktivieren 
                    this.imageButtonSelectAnimal.Enabled = true;
                    this.editTextAnimalNumber2.Enabled = true;
                    break;

                case "KZ_DL_TUUNSICHER":
                    this.tableLayoutAnimalInspection.Visibility = ViewStates.Visible;
                    this.checkBoxAnimalInspectionUnsafe.Checked = true;
                    // Knopf für Animalsuche aktivieren 
                    this.imageButtonSelectAnimal.Enabled = true;
                    this.editTextAnimalNumber2.Enabled = true;
                    break;

                case "KZ_DL_TUGESAMT":
                case "KZ_DL_RUGESAMT":
                case "KZ_DL_TIERENICHTANGEBUNDEN":
                    // Shows the amount row with the time field hidden. Invisible keeps its space
                    // in the layout, whereas Gone would collapse it.
                    this.tableLayoutAmountTime.Visibility = ViewStates.Visible;
                    this.editTextTime.Enabled = false;
                    this.editTextTime.Visibility = ViewStates.Invisible;
                    this.textViewTime.Visibility = ViewStates.Invisible;

                    // These totals do not refer to one animal, so any entered animal is cleared
                    // and animal search is disabled. The cleared part 2 also fires its change
                    // handler, which clears part 1 and the name again.
                    this.editTextAnimalNumber1.Text = string.Empty;
                    this.editTextAnimalNumber2.Text = string.Empty;
                    this.textViewAnimalName.Text = string.Empty;
                    this.imageButtonSelectAnimal.Enabled = false;
                    this.editTextAnimalNumber2.Enabled = false;

                    break;

                case "KZ_DL_FRANZAHL":
                case "KZ_DL_USANZAHL":
                    // Like the total cases, but the time field keeps its baseline visible and
                    // enabled state.
                    this.tableLayoutAmountTime.Visibility = ViewStates.Visible;

                    this.editTextAnimalNumber1.Text = string.Empty;
                    this.editTextAnimalNumber2.Text = string.Empty;
                    this.textViewAnimalName.Text = string.Empty;
                    this.imageButtonSelectAnimal.Enabled = false;
                    this.editTextAnimalNumber2.Enabled = false;
                    break;

                case "KZ_DL_RU":
                    // Only this name shows the reason spinner. Every other case keeps it hidden by
                    // the baseline.
                    this.linearLayoutReason.Visibility = ViewStates.Visible;
                    break;

                default:
                    break;
            }
        }
        #endregion


        #region Methods for ENABLE UI elements in respect to selected service flag
        /// <summary>
        /// Setzt die Serviceelemente auf enabled / disabled
        /// </summary>
        public void EnableViewElements(int mode, bool enable)
        {
            // The int is cast to ModeStateFragment. A value outside the handled cases does
            // nothing.
            switch ((ModeStateFragment)mode)
            {
                // Modus: Question for service
                case ModeStateFragment.Question_for_Service:
                    // Each call looks the layouts up again by id on the cached view.
                    this.EnableViewWithChildren(this.view.FindViewById<TableLayout>(Resource.Id.tableLayoutFarmNumber), enable);
                    this.EnableViewWithChildren(this.view.FindViewById<LinearLayout>(Resource.Id.linearLayoutAnimalHeader), enable);
                    this.EnableViewWithChildren(this.view.FindViewById<TableLayout>(Resource.Id.tableLayoutAmountTime), enable);
                    this.EnableViewWithChildren(this.view.FindViewById<TableLayout>(Resource.Id.tableLayoutAnimalTracing), enable);
                    this.EnableViewWithChildren(this.view.FindViewById<LinearLayout>(Resource.Id.LinearLayoutReason), enable);

                    // These are applied after the subtree toggle, so these fields end up disabled
                    // even when enable is true.
                    this.editTextAnimalNumber1.Enabled = false;
                    this.editTextLastService.Enabled = false;
                    this.editTextLastDate.Enabled = false;
                    this.editTextLastReason.Enabled = false;

                    this.menuItemModeInsemination.SetVisible(enable);
                    break;
                case ModeStateFragment.Process_Running:
                    // The whole service-data block follows enable. The process button is then
                    // enabled again, so it stays clickable whatever enable is.
                    this.EnableViewWithChildren(this.view.FindViewById<LinearLayout>(Resource.Id.linearLayoutServiceData), enable);
                    this.editTextDate.Enabled = enable;
                    this.imageButtonProcess.Enabled = true;

                    // The insemination-mode item is shown when the process is disabled and hidden
                    // when it is enabled.
                    this.menuItemModeInsemination.SetVisible(!enable);
                    break;
                case ModeStateFragment.Question_for_Insemination:
                    // With enable true, the two nested calls set the item visible, visible, and
                    // then this case sets it to enable. So the final visibility always equals
                    // enable.
                    this.EnableViewElements((int)ModeStateFragment.Question_for_Service, true);
                    this.EnableViewElements((int)ModeStateFragment.Process_Running, false);

                    this.imageButtonProcess.Visibility = ViewStates.Gone;
                    this.menuItemModeInsemination.SetVisible(enable);
                    this.imageButtonShowAnimalInspection.Enabled = enable;
                    break;
                case ModeStateFragment.Reset_from_Insemination:
                    // Here the nested calls leave the item hidden, then visible, before this case
                    // sets both the insemination and cancel items to enable. Form fields stay
                    // disabled in every case.
                    this.EnableViewElements((int)ModeStateFragment.Question_for_Service, false);
                    this.EnableViewElements((int)ModeStateFragment.Process_Running, false);

                    this.imageButtonProcess.Visibility = ViewStates.Gone;
                    this.menuItemModeInsemination.SetVisible(enable);
                    this.menuItemCancel.SetVisible(enable);
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Methods to adapt UI elements for Ausähsling
        public void ShowDatasetNumber(bool enable)
        {
            // Gone removes the row from the layout, so hiding it also frees its space.
            this.linearLayoutDatasetNumber.Visibility = enable ? ViewStates.Visible : ViewStates.Gone;
        }
        #endregion
    }
}
