/*
 * Builds the insemination data-entry screen as a retained Android fragment that implements
 * IDataEntryInseminationView and hands all business decisions to an
 * IDataEntryInseminationPresenter. OnCreateView inflates the layout and looks up every control.
 * onAttach, which must run after that, stores the presenter and wires text and click events so
 * that typed or picked values reach presenter methods such as searches, checks and dialogs. The
 * presenter writes results back through the typed properties and the Enable/Hide/Show methods,
 * which turn text fields into ints, dates or currency. The options menu, the role-dependent
 * enabling and the process button's icon complete the loop between view and presenter.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Text;
using ZalnoRen.MVP.DataEntry.DataEntryInsemination;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using Java.Util;
using Android.Views.InputMethods;
using Android.Content;
using Android.Support.V4.Content;
using System.Text.RegularExpressions;

namespace DorneLor.UI
{
    /// <summary>
    /// Passive view: every property reads or writes a widget directly and keeps no separate copy,
    /// so the widgets themselves hold the form state.
    /// </summary>
    public class FragmentDataEntryInsemination : Fragment, IDataEntryInseminationView
    {
        /// <summary>
        /// Inflated layout, kept across OnCreateView calls so the same widget tree and its entered
        /// values are reused when the fragment view is rebuilt.
        /// </summary>
        private View view;
        /// <summary>
        /// Set in onAttach; until then lifecycle callbacks and menu handlers check it for null
        /// before using it.
        /// </summary>
        private IDataEntryInseminationPresenter _dataEntryInseminationPresenterCallbacks;
        private EditText editTextFarmRegion, editTextFarmNumber, editTextDate,
            editTextAnimalType, editTextAnimalNumber1, editTextAnimalNumber2,
            editTextEmbryoTransfer, editTextLactation, editTextBullNumber,
            editTextChargeNumber, editTextPortion, editTextPaidBy, editTextPrice,
            editTextPaymentMethod, editTextRepresentationType, editTextRepresentativeNumber,
            editTextContainerNumber, editTextDatasetNumber;
        private ImageButton imageButtonSelectAnimal, imageButtonSelectFarm, imageButtonProcess,
            imageButtonSelectBull, imageButtonSelectCharge, imageButtonSelectRepresentative,
            imageButtonSelectContainer;
        private TextView textViewFarmName, textViewAnimalName, textViewAnimalType, textViewEmbryoTransfer,
            textViewLactation, textViewBullName, textViewPortion, textViewPaidBy, 
            textViewRepresentationType, textViewRepresentativeName;

        private LinearLayout linearLayoutContainer, linearLayoutDatasetNumber;
        /// <summary>
        /// Starting date handed to the date picker dialog when the date field is clicked.
        /// </summary>
        private DateTime datePickerValue = DateTime.Now;
        /// <summary>
        /// Filled in OnCreateOptionsMenu; they stay null until the menu has been inflated with
        /// visible items, so role and mode methods that touch them depend on that having run.
        /// </summary>
        private IMenuItem menuItemModeInsemination, menuItemModeService, menuItemCancel, menuItemsRegisterEvents;

        /// <summary>
        /// Last requested focus target; onAttach re-applies it, so a rebuilt view restores focus to
        /// the same field, defaulting to the second animal number.
        /// </summary>
        private UIControlsFocusable focusedControl = UIControlsFocusable.FocusOnAnimalNumber2;


        public FragmentDataEntryInsemination()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this, Android would not call OnCreateOptionsMenu or OnOptionsItemSelected
            // for this fragment.
            this.SetHasOptionsMenu(true);
        }

        public override void OnResume()
        {
            // Lets the presenter re-check the date each time the screen comes back to the
            // foreground; skipped before onAttach has supplied a presenter.
            if (_dataEntryInseminationPresenterCallbacks != null)
            {
                _dataEntryInseminationPresenterCallbacks.CheckDateTime();
            }
            base.OnResume();
        }

        public override void OnDestroy()
        {
            // Removes the named handler added in onAttach; the lambda handlers have no name and
            // are not removed here.
            if (imageButtonProcess != null)
            {
                imageButtonProcess.Click -= CallChangeProcesStatus;
            }

            if (_dataEntryInseminationPresenterCallbacks != null)
            {
                _dataEntryInseminationPresenterCallbacks.RunningProcessChanged -= CallProcessChanged;

                // Only a new, unsaved entry has its current arguments saved by the presenter when
                // the fragment is destroyed.
                if (_dataEntryInseminationPresenterCallbacks.ViewMode == ViewMode.AddNew)
                {
                    _dataEntryInseminationPresenterCallbacks.SaveDataEntryArguments();
                }
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Raised at the end of OnCreateOptionsMenu, after the menu item fields are assigned, so a
        /// subscriber can safely run code that shows or hides those items.
        /// </summary>
        public event Action MyViewCreated;

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menuCowDataEntry, menu);

            // Menu lookup is skipped when the inflated menu shows nothing; in that case the menu
            // item fields keep their previous value, which is null the first time.
            if (menu.HasVisibleItems)
            {
                menuItemModeInsemination = menu.FindItem(Resource.Id.modeInseminationBESAMUNG);
                menuItemModeService = menu.FindItem(Resource.Id.modeInseminationBEDIENUNG);
                menuItemCancel = menu.FindItem(Resource.Id.menu_item_cancel);

                // Both insemination and service mode items start hidden; EnableTechnicianRoleView
                // modes 2 and 4 make them visible again.
                menuItemModeInsemination.SetVisible(false);
                menuItemModeService.SetVisible(false);
            }
            MyViewCreated?.Invoke();

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is reported as handled by returning true. Save calls OnSave with both
            // flags false, cancel resets the form, and the service item switches modes. Any other
            // id falls through to the default case and does nothing.
            base.OnOptionsItemSelected(item);
            switch (item.ItemId)
            {
                case Resource.Id.action_save:
                    _dataEntryInseminationPresenterCallbacks?.OnSave(false, false);
                    break;
                case Resource.Id.menu_item_cancel:
                    _dataEntryInseminationPresenterCallbacks?.OnReset();
                    break;
                case Resource.Id.modeInseminationBEDIENUNG:
                    _dataEntryInseminationPresenterCallbacks?.SwitchToService();
                    break;
                default:
                    break;
            }
            return true;
        }

        #region Fragment-View

        /// <summary>
        /// Called on each view creation. The layout is inflated only once, but every widget field
        /// is looked up again so the references always point into the cached view.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Find view from Resources
            if (view == null)
            {
                // attachToRoot is false because the fragment manager adds the returned view to the
                // container itself.
                view = inflater.Inflate(Resource.Layout.FragmentTabF, container, false);
            }

            #region Find view elements

            textViewFarmName = view.FindViewById<TextView>(Resource.Id.textview_farmName);
            textViewEmbryoTransfer = view.FindViewById<TextView>(Resource.Id.textview_embryoTransfer);
            textViewLactation = view.FindViewById<TextView>(Resource.Id.textview_lactation);
            textViewAnimalType = view.FindViewById<TextView>(Resource.Id.textview_animalType);
            textViewAnimalName = view.FindViewById<TextView>(Resource.Id.textview_animalName);
            textViewBullName = view.FindViewById<TextView>(Resource.Id.textview_bullName);
            textViewPortion = view.FindViewById<TextView>(Resource.Id.textview_portion);
            textViewPaidBy = view.FindViewById<TextView>(Resource.Id.textview_paidBy);
            textViewRepresentationType = view.FindViewById<TextView>(Resource.Id.textview_representationType);
            textViewRepresentativeName = view.FindViewById<TextView>(Resource.Id.textview_RepresentativeName);

            editTextFarmNumber = view.FindViewById<EditText>(Resource.Id.edittext_FarmNumber);
            editTextFarmRegion = view.FindViewById<EditText>(Resource.Id.edittext_FarmRegion);
            editTextDate = view.FindViewById<EditText>(Resource.Id.edittext_date);
            editTextEmbryoTransfer = view.FindViewById<EditText>(Resource.Id.edittext_embryoTransfer);
            editTextLactation = view.FindViewById<EditText>(Resource.Id.edittext_lactation);
            editTextAnimalType = view.FindViewById<EditText>(Resource.Id.edittext_animalType);
            editTextAnimalNumber1 = view.FindViewById<EditText>(Resource.Id.edittext_AnimalNumber1);
            editTextAnimalNumber2 = view.FindViewById<EditText>(Resource.Id.edittext_AnimalNumber2);
            editTextBullNumber = view.FindViewById<EditText>(Resource.Id.edittext_bullNumber);
            editTextChargeNumber = view.FindViewById<EditText>(Resource.Id.edittext_chargeNumber);
            editTextPortion = view.FindViewById<EditText>(Resource.Id.edittext_portion);
            editTextPaidBy = view.FindViewById<EditText>(Resource.Id.edittext_PaidBy);
            editTextPrice = view.FindViewById<EditText>(Resource.Id.edittext_PriceValue);
            editTextPaymentMethod = view.FindViewById<EditText>(Resource.Id.edittext_PaymentMethod);
            editTextRepresentationType = view.FindViewById<EditText>(Resource.Id.edittext_representationType);
            editTextRepresentativeNumber = view.FindViewById<EditText>(Resource.Id.edittext_representativeNumber);
            editTextContainerNumber = view.FindViewById<EditText>(Resource.Id.edittext_containerNumber);
            editTextDatasetNumber = view.FindViewById<EditText>(Resource.Id.edittext_datasetNumber);

            imageButtonSelectFarm = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectFarm);
            imageButtonProcess = view.FindViewById<ImageButton>(Resource.Id.imageButton_process);
            imageButtonSelectAnimal = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectAnimal);
            imageButtonSelectBull = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectBull);
            imageButtonSelectCharge = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectCharge);
            imageButtonSelectRepresentative = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectRepresentative);
            imageButtonSelectContainer = view.FindViewById<ImageButton>(Resource.Id.imageButton_selectContainer);

            linearLayoutContainer = view.FindViewById<LinearLayout>(Resource.Id.linearLayout_container);
            linearLayoutDatasetNumber = view.FindViewById<LinearLayout>(Resource.Id.linearLayout_datasetNumber);
            // The dataset number row starts hidden; ShowDatasetNumber is the only method here that
            // shows it.
            linearLayoutDatasetNumber.Visibility = ViewStates.Gone;

            #endregion

            // Keeps this fragment instance, and so the cached view and its fields, alive across
            // configuration changes such as rotation.
            RetainInstance = true;

            return view;
        }
        /// <summary>
        /// Depth-first walk that sets Enabled on the view and, if it is a ViewGroup, on every
        /// descendant. Disabling a layout therefore disables all the fields inside it.
        /// </summary>
        void EnableViewWithChildren(View v, bool enabled)
        {
            v.Enabled = enabled;
            if (v is ViewGroup)
            {
                var vgroup = (ViewGroup)v;
                for (int i = 0; i < vgroup.ChildCount; i++)
                {
                    View child = vgroup.GetChildAt(i);
                    EnableViewWithChildren(child, enabled);
                }
            }
        }

        #endregion

        #region View-Methods

        /// <summary>
        /// Binds the view to its presenter and subscribes to all widget events. It uses widget
        /// fields, so OnCreateView must have run first. It ends by restoring the stored focus.
        /// </summary>
        public void onAttach(IDataEntryInseminationPresenter presenter)
        {
            _dataEntryInseminationPresenterCallbacks = presenter;

            // Finde Farm-Button
            this.imageButtonSelectFarm.Click += (s, e) =>
            {
                presenter.OnSearchFarm();
            };
            // Finde Farm mit der Hoftypnummer
            this.editTextFarmRegion.AfterTextChanged += (s, e) =>
            {

                // A region code counts as complete at exactly 2 characters. Focus then jumps to
                // the farm number with the cursor at its end. The lookup runs only if a
                // 6-character farm number is already there, e.g. region "12" with farm "345678".
                if (editTextFarmRegion.Text.Length == 2)
                {
                    editTextFarmNumber.SetSelection(editTextFarmNumber.Text.Length);
                    editTextFarmNumber.RequestFocus();
                    // Hat Hoftypnummer + Betriebsnummer als Parameter??
                    if (editTextFarmNumber.Text.Length == 6)
                    {
                        presenter.SearchFarmByNumberAndRegion();
                    }
                }

                // Runs on every edit of the region, including when it is shorter or longer than 2
                // characters.
                presenter.OnRegionOfFarmChanged();
            };
            // Finde Farm mit der Betriebsnummer
            this.editTextFarmNumber.AfterTextChanged += (s, e) =>
            {

                // Gives the mirror trigger from the farm-number side: a 6-character number with a
                // 2-character region starts the same search, so the order in which the fields are
                // filled does not matter.
                if (editTextFarmNumber.Text.Length == 6 & editTextFarmRegion.Text.Length == 2)
                {
                    presenter.SearchFarmByNumberAndRegion();
                }
            };
            // Datum anzeigen
            this.editTextDate.Click += (s, e) =>
            {
                // The dialog caps the selectable date at today. The chosen date goes only to the
                // presenter, which is expected to write it back through the Date property.
                FragmentDialogSelectDate dialogDate = new FragmentDialogSelectDate(datePickerValue, true, false);
                dialogDate.MaxDate = DateTime.Now;
                dialogDate.RaiseDateSelected += delegate (DateTime date)
                {
                    presenter.OnDateSelected(date);
                };

                // The dialog is shown through the host activity's fragment manager under a fixed
                // tag.
                FragmentTransaction fragmentTransaction = this.Activity.FragmentManager.BeginTransaction();
                dialogDate.Show(fragmentTransaction, "DialogDatePickerFilter");
            };
            // Bestätigen
            _dataEntryInseminationPresenterCallbacks.RunningProcessChanged -= CallProcessChanged;
            // Removing before adding leaves exactly one subscription for each of these named
            // handlers, even when onAttach runs more than once.
            _dataEntryInseminationPresenterCallbacks.RunningProcessChanged += CallProcessChanged;
            imageButtonProcess.Click -= CallChangeProcesStatus;
            imageButtonProcess.Click += CallChangeProcesStatus;
            // Finde Animal    
            this.imageButtonSelectAnimal.Click += (s, e) =>
            {
                presenter.OnSearchAnimal();
            };
            // Exactly 5 characters in the second animal field triggers a search by that short
            // number, but only if the first animal field is still empty.
            this.editTextAnimalNumber2.AfterTextChanged += (s, e) =>
            {
                if (editTextAnimalNumber2.Text.Length == 5) // Besamung: bei 5ZN Zahlen schon ermöglichen
                {
                    // Prüfe ob Animal nach 10stelliger Ohrmarke schon gesucht wurde:
                    if (string.IsNullOrEmpty(editTextAnimalNumber1.Text))
                    {
                        presenter.SearchAnimalByFivePositionsEarNumber();
                    }
                }
                else
                {
                    // Any other length (4, 6, empty…) clears the shown animal name and the first
                    // animal number, so a stale full-number match is not kept for an edited short
                    // number.
                    textViewAnimalName.Text = string.Empty;
                    editTextAnimalNumber1.Text = string.Empty; // Neue 5ZN gefunden, und 10ZN textfield leeren!
                }
            };
            this.textViewLactation.Click += (s, e) =>
            {
                presenter.ShowAnimalLactation();
            };
            // EmbryoTransfer
            textViewEmbryoTransfer.Click += (s, e) =>
            {
                presenter.ShowDialogEmbryoTransfer(this.EmbryoTransfer);
            };
            // Embryoscreen: Wenn Erstbesamung auf JA, dann Laktation disablen, sonst aktivieren
            this.editTextEmbryoTransfer.TextChanged += (s, e) =>
            {
                // EmbryoTransfer returns -1 for an empty field, so clearing the field does not
                // reach the presenter check. The same rule holds for AnimalType and PaidBy below.
                if (this.EmbryoTransfer != -1) //Bei Serivce kommt kein Wert.
                {
                    presenter.CheckEmbryoTransfer(this.EmbryoTransfer);
                }
            };
            //AnimalType
            textViewAnimalType.Click += (s, e) =>
            {
                presenter.ShowDialogAnimalType(this.AnimalType);
            };
            // Check Charge is necessary?
            this.editTextAnimalType.TextChanged += (s, e) =>
            {
                if (this.AnimalType != -1) //Bei Serivce kommt kein Wert.
                {
                    presenter.CheckAnimalType(this.AnimalType);
                }
            };
            // Finde Bull   
            this.imageButtonSelectBull.Click += (s, e) =>
            {
                presenter.OnSearchBull();
            };
            this.editTextBullNumber.AfterTextChanged += (s, e) =>
            {
                // A bull number of exactly 6 or 8 characters is looked up. Any other length, e.g.
                // 7, disables the charge picker button until a valid length is reached.
                if (editTextBullNumber.Text.Length == 6 || editTextBullNumber.Text.Length == 8) // Auch NAAB-Nr mit 6-stelligen Zahlen!
                {
                    presenter.SearchBullByNumber();
                }
                else
                {
                    EnableSelectCharge(false);
                }
            };
            // Finde Charge
            this.imageButtonSelectCharge.Click += (s, e) =>
            {
                presenter.OnSearchCharge();
            };
            this.editTextChargeNumber.AfterTextChanged += (s, e) =>
            {
                // Sanitises the charge in three passes: umlauts, length, then allowed characters.
                // Assigning Text inside AfterTextChanged raises the event again with the corrected
                // text, so each pass corrects one problem and the re-raised event handles the
                // rest.
                string charge = (s as EditText).Text;
                // Only the first umlaut found is removed per event. For "AB-ä1" the match is at
                // index 3, the text becomes "AB-1" and the cursor is placed at 3. Further umlauts
                // are removed by the re-raised event.
                Match m = Regex.Match(charge, @"ä|ö|ü|ß|Ä|Ö|Ü");
                if (m.Success)
                {
                    this.ShowDialogMessage("Warnung", "Bei der Chargeneingabe sind keine Umlaute erlaubt!");
                    string modifiedCharge = charge.Remove(m.Index, m.Length);
                    editTextChargeNumber.Text = modifiedCharge;
                    editTextChargeNumber.SetSelection(m.Index);

                    return;
                }

                //not more than 15 positions
                if (charge.Length > 15)
                {
                    // Longer input is cut to its first 15 characters and the cursor moves to the
                    // end; e.g. a 17-character paste keeps characters 0–14.
                    this.ShowDialogMessage("Warnung", "Charge darf maximal 15-Stellen lang sein!");
                    string modifiedCharge = charge.Substring(0, 15);
                    editTextChargeNumber.Text = modifiedCharge;
                    editTextChargeNumber.SetSelection(modifiedCharge.Length);

                    return;
                }

                //checks correct chars
                if (charge.Length > 0)
                {
                    // Allowed characters are ASCII letters, digits and _ - , . / +. Anything else,
                    // e.g. "#" in "12#4", is stripped, giving "124", and the user is warned.
                    bool valid = Regex.IsMatch(charge, "^[a-zA-Z0-9_\\-,./+]*$", RegexOptions.IgnoreCase);
                    if (!valid)
                    {
                        int length = charge.Length;
                        if (length >= 1)
                        {
                            this.ShowDialogMessage("Warnung", "Es sind keine Sonderzeichen erlaubt!");
                            string modifiedCharge = Regex.Replace(charge, "[^a-zA-Z0-9_\\-,./+]", string.Empty);
                            editTextChargeNumber.Text = modifiedCharge;
                            editTextChargeNumber.SetSelection(modifiedCharge.Length);
                        }
                    }
                }
                // Reached for text that passed the checks and after the special-character cleanup.
                // The umlaut and length branches return before this call and leave the lookup to
                // the re-raised event.
                presenter.SearchChargeByNumber();
            };
            // Portion
            textViewPortion.Click += (s, e) =>
            {
                presenter.ShowDialogPortion(this.Portion);
            };
            // Unlike the handlers above, this one forwards -1 for an empty portion field to the
            // presenter as well. RepresentationType below behaves the same way.
            this.editTextPortion.TextChanged += (s, e) =>
            {
                presenter.CheckPortion(this.Portion);
            };
            // PaidBy
            textViewPaidBy.Click += (s, e) =>
            {
                presenter.ShowDialogPaidBy(this.PaidBy);
            };
            // Checks the PaidBy-Field: If user deletes last char, then the field is empty.
            // When empty, then set "0".
            this.editTextPaidBy.TextChanged += (s, e) =>
            {
                // Clearing the field writes "0". That assignment raises TextChanged again, and the
                // nested call stops refilling because "0" is not empty.
                if (editTextPaidBy.Text == String.Empty)
                {
                    editTextPaidBy.Text = "0";
                }

                if (this.PaidBy != -1) //Bei Serivce kommt kein Wert.
                {
                    presenter.CheckPaidBy(this.PaidBy);
                }
            };
            // RepresentationType
            textViewRepresentationType.Click += (s, e) =>
            {
                presenter.ShowDialogRepresentationType(this.RepresentationType);
            };
            // Forwards the parsed representation type on every edit, -1 when empty.
            this.editTextRepresentationType.TextChanged += (s, e) =>
            {
                presenter.CheckRepresentationType(this.RepresentationType);
            };
            // Finde Representative
            imageButtonSelectRepresentative.Click += (s, e) =>
            {
                presenter.OnSearchRepresentative();
            };
            // Representative and container numbers are sent to the presenter on every edit, with
            // no length gate.
            this.editTextRepresentativeNumber.AfterTextChanged += (s, e) =>
            {
                presenter.SearchRepresentativeByNumber();
            };
            //Suche Container
            imageButtonSelectContainer.Click += (s, e) =>
            {
                presenter.OnSearchContainer();
            };
            this.editTextContainerNumber.AfterTextChanged += (s, e) =>
            {
                presenter.SearchContainerByNumber();
            };
            // Re-applies the last focus target, which also opens the soft keyboard through
            // SetControlFocus.
            SetControlFocus(focusedControl);

        }

        /// <summary>
        /// Process button click: the presenter decides the new state and reports it back through
        /// RunningProcessChanged.
        /// </summary>
        private void CallChangeProcesStatus(object sender, EventArgs e)
        {
            _dataEntryInseminationPresenterCallbacks.OnProcessChanged();
        }

        /// <summary>
        /// Turns the presenter's process state into the button icon: Inactiv shows the Save
        /// drawable and Active shows the Start drawable. Any other value leaves the icon as it is.
        /// </summary>
        private void CallProcessChanged(ProcessRunning state)
        {
            if (state == ProcessRunning.Inactiv)
            {
                imageButtonProcess.SetImageDrawable(ContextCompat.GetDrawable(Android.App.Application.Context, Resource.Drawable.Save));
            }
            else if (state == ProcessRunning.Active)
            {
                imageButtonProcess.SetImageDrawable(ContextCompat.GetDrawable(Android.App.Application.Context, Resource.Drawable.Start));
            }
        }

        /// <summary>
        /// Shows a modal message built from the host activity, with a single OK button that cancels
        /// the dialog.
        /// </summary>
        public void ShowDialogMessage(string title, string message)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.Activity);
            AlertDialog dialog = builder.Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetButton("OK", delegate (object e, DialogClickEventArgs o) { dialog.Cancel(); });
            dialog.Show();
        }

        /// <summary>
        /// Only changes whether the lactation label reacts to taps. Its click handler from onAttach
        /// stays subscribed.
        /// </summary>
        public void SetLactationClickable(bool clickable)
        {
            textViewLactation.Clickable = clickable;
        }

        /// <summary>
        /// Sends the request to the role-specific variant. A role other than Technician, EBBMember
        /// or Veterinarian changes nothing.
        /// </summary>
        public void EnableViewElements(int mode, bool enable, UserRole userRole)
        {
            if (UserRole.Technician == userRole)
            {
                EnableTechnicianRoleView(mode, enable, userRole);
            }
            else if (UserRole.EBBMember == userRole)
            {
                EnableEbbRoleView(mode, enable, userRole);
            }
            else if (UserRole.Veterinarian == userRole)
            {
                EnableVeterinaryRoleView(mode, enable, userRole);
            }
        }

        /// <summary>
        /// Applies the technician behaviour first, then hides the paid-by field and label, the
        /// payment and representation tables and the container row. It also hides the service menu
        /// item.
        /// </summary>
        private void EnableEbbRoleView(int mode, bool enable, UserRole userRole)
        {
            EnableTechnicianRoleView(mode, enable, userRole);

            // Felder im Tab Datenerfassung ausblenden
            var portionViewForHide = view.FindViewById<EditText>(Resource.Id.edittext_PaidBy);
            HideViewWithChildren(portionViewForHide, true);
            var TextViewPortionForHide = view.FindViewById<TextView>(Resource.Id.textview_paidBy);
            HideViewWithChildren(TextViewPortionForHide, true);

            var portionTableForHide = view.FindViewById<TableLayout>(Resource.Id.tableLayoutPaymentMethod);
            HideViewWithChildren(portionTableForHide, true);

            var representationTypeForHide = view.FindViewById<TableLayout>(Resource.Id.tableLayoutRepresentationType);
            HideViewWithChildren(representationTypeForHide, true);

            var containerForHide = view.FindViewById<LinearLayout>(Resource.Id.linearLayout_container);
            HideViewWithChildren(containerForHide, true);

            // Service-Menüpunkt ausblenden.
            menuItemModeService.SetVisible(false);
        }

        /// <summary>
        /// Same recursive walk as EnableViewWithChildren, but for visibility. Gone removes the
        /// views from layout and does not just make them invisible.
        /// </summary>
        private void HideViewWithChildren(View v, bool hide)
        {

            v.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
            if (v is ViewGroup)
            {
                var vgroup = (ViewGroup)v;
                for (int i = 0; i < vgroup.ChildCount; i++)
                {
                    View child = vgroup.GetChildAt(i);
                    HideViewWithChildren(child, hide);
                }
            }
        }

        /// <summary>
        /// Same as technician, except that the service menu item is always hidden afterwards.
        /// </summary>
        private void EnableVeterinaryRoleView(int mode, bool enable, UserRole userRole)
        {
            EnableTechnicianRoleView(mode, enable, userRole);

            // Service-Menüpunkt ausblenden.
            menuItemModeService.SetVisible(false);
        }

        /// <summary>
        /// mode picks what changes. 0 sets the data-entry groups, 1 sets the header frame and date,
        /// 2 and 3 are combined states, and 4 toggles the service menu item. Other mode values do
        /// nothing.
        /// </summary>
        private void EnableTechnicianRoleView(int mode, bool enable, UserRole userRole)
        {
            switch (mode)
            {

                case 0: // Datenerfassung im Tab

                    EnableViewWithChildren(view.FindViewById<TableLayout>(Resource.Id.tableLayoutAnimalType), enable);
                    EnableViewWithChildren(view.FindViewById<TableLayout>(Resource.Id.tableLayoutBullCharge), enable);
                    EnableViewWithChildren(view.FindViewById<TableLayout>(Resource.Id.tableLayoutPaymentMethod), enable);
                    EnableViewWithChildren(view.FindViewById<TableLayout>(Resource.Id.tableLayoutRepresentationType), enable);
                    EnableViewWithChildren(view.FindViewById<LinearLayout>(Resource.Id.linearLayout_container), enable);

                    // These four fields stay read-only even when enable is true, because the
                    // presenter fills them.
                    editTextAnimalNumber1.Enabled = false;
                    editTextLactation.Enabled = false;
                    editTextPrice.Enabled = false;
                    editTextPaymentMethod.Enabled = false;

                    break;
                case 1: // Daten im Tab
                    EnableViewWithChildren(view.FindViewById<LinearLayout>(Resource.Id.linear_layout_first_frame), enable);
                    editTextDate.Enabled = enable;
                    // The process button is re-enabled whatever enable is set to.
                    imageButtonProcess.Enabled = true;
                    break;
                case 2:
                    // Goes back through EnableViewElements, so role-specific extras run again; for
                    // EBB the fields hidden in EnableEbbRoleView are hidden again. Modes 0 and 1
                    // do not recurse, so this ends.
                    EnableViewElements(0, true, userRole);
                    EnableViewElements(1, false, userRole);
                    imageButtonProcess.Visibility = ViewStates.Gone;
                    menuItemModeInsemination.SetVisible(enable);
                    break;

                // Locks both sections, hides the process button and shows or hides the cancel item
                // according to enable.
                case 3:
                    EnableViewElements(0, false, userRole);
                    EnableViewElements(1, false, userRole);
                    imageButtonProcess.Visibility = ViewStates.Gone;
                    menuItemCancel.SetVisible(enable);
                    break;
                case 4:
                    menuItemModeService.SetVisible(enable);
                    break;
            }
        }

        /// <summary>
        /// Remembers the target even when the widget is missing, so onAttach can apply it later.
        /// Enum values without a case here leave focus unchanged.
        /// </summary>
        public void SetControlFocus(UIControlsFocusable control)
        {
            focusedControl = control;

            View view = null;

            switch (control)
            {
                case UIControlsFocusable.FocusOnAnimalNumber1:
                    view = editTextAnimalNumber1; break;
                case UIControlsFocusable.FocusOnAnimalNumber2:
                    view = editTextAnimalNumber2; break;
                case UIControlsFocusable.FocusOnEmbryoTransfer:
                    view = editTextEmbryoTransfer; break;
                case UIControlsFocusable.FocusOnAnimalType:
                    view = editTextAnimalType; break;
                case UIControlsFocusable.FocusOnBullNumber:
                    view = editTextBullNumber; break;
                case UIControlsFocusable.FocusOnCharge:
                    view = editTextChargeNumber; break;
                case UIControlsFocusable.FocusOnPortion:
                    view = editTextPortion; break;
                case UIControlsFocusable.FocusOnPaidBy:
                    view = editTextPaidBy; break;
                case UIControlsFocusable.FocusOnRepresentationType:
                    view = editTextRepresentationType; break;
                case UIControlsFocusable.FocusOnRepresentativeNumber:
                    view = editTextRepresentativeNumber; break;
                case UIControlsFocusable.FocusOnContainer:
                    view = editTextContainerNumber; break;
            }
            if (view != null)
            {
                view.RequestFocus();
                InputMethodManager inputMethodManager = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                // Implicit flag: the keyboard is requested as a side effect of focusing rather
                // than by an explicit user action.
                inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);

            }
        }

        /// <summary>
        /// The representative number field and its picker button are always switched together, as
        /// are the pairs in the next three methods.
        /// </summary>
        public void EnableRepresentative(bool enable)
        {
            imageButtonSelectRepresentative.Enabled = enable;
            editTextRepresentativeNumber.Enabled = enable;
        }

        public void EnableRepresentativeType(bool enable)
        {
            editTextRepresentationType.Enabled = enable;
            textViewRepresentationType.Enabled = enable;
        }

        public void EnableContainer(bool enable)
        {
            editTextContainerNumber.Enabled = enable;
            imageButtonSelectContainer.Enabled = enable;
        }

        /// <summary>
        /// Gone rather than Invisible, so the container row frees its space in the layout.
        /// </summary>
        public void HideContainer(bool hidden)
        {
            if (hidden)
            {
                linearLayoutContainer.Visibility = ViewStates.Gone;
            }
            else
            {
                linearLayoutContainer.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Only the picker button is affected; the charge text field stays editable.
        /// </summary>
        public void EnableSelectCharge(bool enable)
        {
            imageButtonSelectCharge.Enabled = enable;
        }

        /// <summary>
        /// Text-backed properties below pass strings straight through to their widgets.
        /// </summary>
        public string FarmName
        {
            set
            {
                this.textViewFarmName.Text = value;
            }
            get
            {
                return this.textViewFarmName.Text;
            }
        }

        public string FarmNumber
        {
            set
            {
                this.editTextFarmNumber.Text = value;
            }
            get
            {
                return this.editTextFarmNumber.Text;
            }
        }

        public string FarmRegion
        {
            set
            {
                this.editTextFarmRegion.Text = value;
            }
            get
            {
                return this.editTextFarmRegion.Text;
            }
        }

        public DateTime Date
        {
            set
            {
                // DateTime.MinValue means no date and clears the field. Other values are shown as
                // day.month.two-digit-year, e.g. "dd.MM.yy". There is no getter; the presenter
                // keeps the real date.
                this.editTextDate.Text = (DateTime.MinValue.Equals(value)) ? string.Empty : value.ToString("dd.MM.yy");
            }
        }

        /// <summary>
        /// Codes travel as text: any negative value clears the field, and an empty field reads back
        /// as -1. Int32.Parse throws FormatException if the field holds non-numeric text.
        /// </summary>
        public int EmbryoTransfer
        {
            set
            {
                this.editTextEmbryoTransfer.Text = (value > -1) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextEmbryoTransfer.Text != "") ? Int32.Parse(this.editTextEmbryoTransfer.Text) : -1;
            }
        }

        /// <summary>
        /// Zero is the empty marker here, not -1: 0 or less clears the field, and an empty field
        /// reads back as 0.
        /// </summary>
        public int Lactation
        {
            set
            {
                this.editTextLactation.Text = (value > 0) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextLactation.Text != "") ? Int32.Parse(this.editTextLactation.Text) : 0;
            }
        }

        public int AnimalType
        {
            set
            {
                this.editTextAnimalType.Text = (value > -1) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextAnimalType.Text != "") ? Int32.Parse(this.editTextAnimalType.Text) : -1;
            }
        }

        public string AnimalName
        {
            set
            {
                this.textViewAnimalName.Text = value;
            }
            get
            {
                return this.textViewAnimalName.Text;
            }
        }

        public string AnimalNumber1
        {
            set
            {
                this.editTextAnimalNumber1.Text = value;
            }
            get
            {
                return this.editTextAnimalNumber1.Text;
            }
        }

        public string AnimalNumber2
        {
            set
            {
                this.editTextAnimalNumber2.Text = value;
            }
            get
            {
                return this.editTextAnimalNumber2.Text;
            }
        }

        public string BullName
        {
            set
            {
                this.textViewBullName.Text = value;
            }
            get
            {
                return this.textViewBullName.Text;
            }
        }

        public string BullNumber
        {
            set
            {
                this.editTextBullNumber.Text = value;
            }
            get
            {
                return this.editTextBullNumber.Text;
            }
        }

        public string ChargeNumber
        {
            set
            {
                this.editTextChargeNumber.Text = value;
            }
            get
            {
                return this.editTextChargeNumber.Text;
            }
        }

        public int Portion
        {
            set
            {
                this.editTextPortion.Text = (value > -1) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextPortion.Text != "") ? Int32.Parse(this.editTextPortion.Text) : -1;
            }
        }

        public int PaidBy
        {
            set
            {
                this.editTextPaidBy.Text = (value > -1) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextPaidBy.Text != "") ? Int32.Parse(this.editTextPaidBy.Text) : -1;
            }
        }

        /// <summary>
        /// Write-only. Negative prices clear the field. Other values use the "C2" currency format
        /// of the current culture, with two decimals.
        /// </summary>
        public decimal Price
        {
            set
            {
                this.editTextPrice.Text = (value < 0m) ? string.Empty : value.ToString("C2");
            }
        }

        public string PaymentMethod
        {
            set
            {
                this.editTextPaymentMethod.Text = value;
            }
            get
            {
                return this.editTextPaymentMethod.Text;
            }
        }

        public int RepresentationType
        {
            set
            {
                this.editTextRepresentationType.Text = (value > -1) ? value.ToString() : string.Empty;
            }
            get
            {
                return (this.editTextRepresentationType.Text != "") ? Int32.Parse(this.editTextRepresentationType.Text) : -1;
            }
        }

        public string RepresentativeName
        {
            set
            {
                this.textViewRepresentativeName.Text = value;
            }
            get
            {
                return this.textViewRepresentativeName.Text;
            }
        }

        public string RepresentativeNumber
        {
            set
            {
                this.editTextRepresentativeNumber.Text = value;
            }
            get
            {
                return this.editTextRepresentativeNumber.Text;
            }
        }

        public string ContainerNumber
        {
            set
            {
                this.editTextContainerNumber.Text = value;
            }
            get
            {
                return this.editTextContainerNumber.Text;
            }
        }

        public string DatasetNumber
        {
            set
            {
                this.editTextDatasetNumber.Text = value;
            }
            get
            {
                return this.editTextDatasetNumber.Text;
            }
        }

        /// <summary>
        /// Setter accepts a role and discards it; role-dependent behaviour is driven by
        /// EnableViewElements instead.
        /// </summary>
        public UserRole currentUserRole { set { } }
        #endregion

        /// <summary>
        /// Refills the form from saved entry arguments. A null argument leaves every field as it
        /// is. Null parts become empty text, except Charge, which is assigned directly.
        /// </summary>
        public void LoadDataFromOldBundle(DataEntryArguments dataEntryArguments)
        {
            if (dataEntryArguments != null)
            {
                editTextAnimalNumber1.Text = dataEntryArguments.Animal != null ? dataEntryArguments.Animal.SevenPositionsEarNumber : "";
                editTextAnimalNumber2.Text = dataEntryArguments.Animal != null ? dataEntryArguments.Animal.FivePositionsEarNumber : "";
                textViewAnimalName.Enabled = true;
                textViewAnimalName.Text = dataEntryArguments.Animal != null ? dataEntryArguments.Animal.Name : "";
                editTextEmbryoTransfer.Text = dataEntryArguments.EmbryoTransferCodeset != null ? dataEntryArguments.EmbryoTransferCodeset.Value : "";
                // Matches the Lactation property: a zero counter shows as an empty field.
                editTextLactation.Text = dataEntryArguments.LactationCounter != 0 ? dataEntryArguments.LactationCounter.ToString() : "";
                editTextAnimalType.Text = dataEntryArguments.AnimalTypeCodeset != null ? dataEntryArguments.AnimalTypeCodeset.Value : "";
                editTextBullNumber.Text = dataEntryArguments.Bull != null ? dataEntryArguments.Bull.Number : "";
                textViewBullName.Text = dataEntryArguments.Bull != null ? dataEntryArguments.Bull.Name : "";
                editTextChargeNumber.Text = dataEntryArguments.Charge;
                editTextPortion.Text = dataEntryArguments.PortionCodeset != null ? dataEntryArguments.PortionCodeset.Value : "";
                editTextPaidBy.Text = dataEntryArguments.PaidByCodeset != null ? dataEntryArguments.PaidByCodeset.Value : "";
                // Writes the price with plain ToString(), not the "C2" format used by the Price
                // property.
                editTextPrice.Text = dataEntryArguments.FinalPrice.ToString();
                editTextRepresentationType.Text = dataEntryArguments.RepresentativeTypeCodeset != null ? dataEntryArguments.RepresentativeTypeCodeset.Value : "";
                editTextRepresentativeNumber.Text = dataEntryArguments.Representative != null ? dataEntryArguments.Representative.PersonalNumber : "";
                textViewRepresentativeName.Text = dataEntryArguments.Representative != null ? dataEntryArguments.Representative.Name : "";
                editTextContainerNumber.Text = dataEntryArguments.Container != null ? dataEntryArguments.Container.PersonalNumber : "";
            }
        }

        /// <summary>
        /// Shows the dataset number row only while enable is true and collapses it otherwise.
        /// </summary>
        public void ShowDatasetNumber(bool enable)
        {
            if (enable)
            {
                linearLayoutDatasetNumber.Visibility = ViewStates.Visible;
            }
            else
            {
                linearLayoutDatasetNumber.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// Disables the process button when deactivate is true. The icon follows procressActive:
        /// true shows Save and false shows Start.
        /// </summary>
        public void DeactivateProcessForEBB(bool deactivate, bool procressActive)
        {
            imageButtonProcess.Enabled = !deactivate;

            if (procressActive)
            {
                imageButtonProcess.SetImageDrawable(ContextCompat.GetDrawable(Android.App.Application.Context, Resource.Drawable.Save));
            }
            else
            {
                imageButtonProcess.SetImageDrawable(ContextCompat.GetDrawable(Android.App.Application.Context, Resource.Drawable.Start));
            }
        }
    }
}
