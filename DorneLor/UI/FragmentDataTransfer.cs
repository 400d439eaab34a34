/*
 * Drives the data-transfer screen of a model-view-presenter pair. OnCreateView inflates the layout
 * once, looks up every widget, hides the advanced sections, starts a NetworkStatusMonitor and then
 * raises MyViewCreated. The presenter is handed in afterwards through onAttach, which hooks the
 * buttons, the status long-press, the FTP log checkbox and the network monitor to presenter calls.
 * onAttach must therefore come after OnCreateView, or the widget fields are still null. Three long
 * presses on the status text open a password dialog, and ShowAdvancedButtons reveals the hidden
 * sections and records advanced mode on the presenter.
 */
using System;
using ZalnoRen.MVP.DataTransfer;
using ZalnoRen.MVP.MvpInterfaces;
using Android.Views;
using Android.App;
using Android.Widget;
using DorneLor.Helpers;
using Android.Telephony;

namespace DorneLor.UI
{
    public class FragmentDataTransfer : Fragment, IDataTransferView, IView<IDataTransferPresenter>, IFragmentView
    {

        #region UIElements
        // containingLayouts
        private LinearLayout layoutImportFiles;
        private LinearLayout layoutBackupExportFiles;
        private LinearLayout layoutbackupDatabaseOnSDCard;
        private LinearLayout layoutFtpLog;
        /// <summary>
        /// Hidden in OnCreateView together with the import, backup-export and FTP log layouts; only
        /// ShowAdvancedButtons makes these four visible again.
        /// </summary>
        private LinearLayout linearLayoutSend;

        // Buttons
        private ImageButton imageButtonReceive;
        private ImageButton imageButtonSend;
        private ImageButton imageButtonSendAndReceive;
        private ImageButton imageButtonBackupDB;
        private ImageButton imageButtonBackupDBFTP;
        private ImageButton imageButtonBackupExportFiles;
        private ImageButton imageButtonImportFiles;
        private ImageButton imageButtonExportProtocolsOverview;
        private ImageButton imageButtonResendData;
        private ImageButton imageButtonSupport;

        private CheckBox checkBoxActivateFtpLog;

        // TextView
        private TextView textViewStatus;
        #endregion


        private View view;
        private IDataTransferPresenter presenter;
        /// <summary>
        /// Counts long presses on the status text; textViewStatus_LongClick resets it to 0 each
        /// time it reaches 3.
        /// </summary>
        private int count = 0;
        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }

        /// <summary>
        /// Created and started in OnCreateView and stopped in OnDetach, so OnDetach relies on
        /// OnCreateView having run; otherwise Stop is called on a null field.
        /// </summary>
        NetworkStatusMonitor networkStatusMonitor;
        private TelephonyManager telephonyManager;

        /// <summary>
        /// Raised at the end of OnCreateView, after every widget field is assigned, so a subscriber
        /// can attach the presenter at that point.
        /// </summary>
        public event Action MyViewCreated;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


        public override void OnDetach()
        {
            networkStatusMonitor.Stop();
            base.OnDetach();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The inflated view is kept in the field and reused on later OnCreateView calls, while
            // the lookups below run every time and point the fields at the same widgets.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.FragmentDataTransfer, container, false);
            }

            textViewStatus = view.FindViewById<TextView>(Resource.Id.textViewStatus);

            imageButtonSendAndReceive = view.FindViewById<ImageButton>(Resource.Id.imageButtonSendReceive);
            imageButtonSend = view.FindViewById<ImageButton>(Resource.Id.imageButtonSend);
            imageButtonReceive = view.FindViewById<ImageButton>(Resource.Id.imageButtonReceive);

            imageButtonResendData = view.FindViewById<ImageButton>(Resource.Id.imageButtonResendData);

            imageButtonBackupDB = view.FindViewById<ImageButton>(Resource.Id.imageButtonBackupDB);
            imageButtonBackupDBFTP = view.FindViewById<ImageButton>(Resource.Id.imageButtonBackupDBFTP);

            imageButtonBackupExportFiles = view.FindViewById<ImageButton>(Resource.Id.imageButtonBackupExportFiles);

            imageButtonImportFiles = view.FindViewById<ImageButton>(Resource.Id.imageButtonImportFiles);

            imageButtonExportProtocolsOverview = view.FindViewById<ImageButton>(Resource.Id.imageButtonExportProtocolOverview);

            imageButtonSupport = view.FindViewById<ImageButton>(Resource.Id.imageButtonSupport);



            layoutImportFiles = view.FindViewById<LinearLayout>(Resource.Id.layoutImportFiles);
            layoutBackupExportFiles = view.FindViewById<LinearLayout>(Resource.Id.layoutBackupExport);
            layoutbackupDatabaseOnSDCard = view.FindViewById<LinearLayout>(Resource.Id.layoutBackupDBFTP);
            layoutFtpLog = view.FindViewById<LinearLayout>(Resource.Id.layoutFtpLog);
            linearLayoutSend = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutSend);

            // The advanced sections start hidden; ShowAdvancedButtons reverses exactly these four
            // assignments.
            layoutBackupExportFiles.Visibility = ViewStates.Gone;
            layoutImportFiles.Visibility = ViewStates.Gone;
            layoutFtpLog.Visibility = ViewStates.Gone;
            linearLayoutSend.Visibility = ViewStates.Gone;

            checkBoxActivateFtpLog = view.FindViewById<CheckBox>(Resource.Id.checkBoxActivateFtpLog);
            // On first creation this runs before onAttach adds the CheckedChange handler, so the
            // reset sends nothing to the presenter.
            checkBoxActivateFtpLog.Checked = false;


            // A new monitor is made on each OnCreateView call; its NetworkStatusChanged only
            // reaches the presenter once onAttach subscribes to it.
            networkStatusMonitor = new NetworkStatusMonitor();
            networkStatusMonitor.Start();

            if (this.MyViewCreated != null)
                this.MyViewCreated();

            return view;
        }
        /// <summary>
        /// Reads and writes the status TextView directly, so it works only after OnCreateView has
        /// assigned textViewStatus.
        /// </summary>
        public String Status
        {
            get { return textViewStatus.Text; }
            set { textViewStatus.Text = value; }
        }


        /// <summary>
        /// Setting this to a different value raises CheckedChange, which after onAttach calls
        /// presenter.FtpLogOn with the new state.
        /// </summary>
        public bool TurnFtpLogOn
        {
            get { return checkBoxActivateFtpLog.Checked; }
            set { checkBoxActivateFtpLog.Checked = value; }
        }

        /// <summary>
        /// Sets the local backup buttons' Enabled to the passed flag (true leaves them enabled),
        /// and hides both SD-related layouts whatever the flag is.
        /// </summary>
        public void RemoveFunctionsWithSD(bool hide)
        {
            imageButtonBackupDB.Enabled = hide;
            imageButtonBackupExportFiles.Enabled = hide;
            layoutBackupExportFiles.Visibility = ViewStates.Gone;
            layoutbackupDatabaseOnSDCard.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The mode picks a button group: 0 is the transfer buttons plus local backups and resend,
        /// 1 is the transfer buttons plus FTP backup, support and resend, and 2 is the local
        /// backups only. Any other mode changes nothing; for example EnableViewElements(2, false)
        /// disables only BackupDB and BackupExportFiles.
        /// </summary>
        public void EnableViewElements(int mode, bool enable)
        {
            switch (mode)
            {
                case 0:
                    imageButtonSendAndReceive.Enabled = enable;
                    imageButtonSend.Enabled = enable;
                    imageButtonReceive.Enabled = enable;

                    imageButtonBackupDB.Enabled = enable;
                    imageButtonBackupExportFiles.Enabled = enable;

                    imageButtonResendData.Enabled = enable;
                    break;
                case 1:
                    imageButtonSendAndReceive.Enabled = enable;
                    imageButtonSend.Enabled = enable;
                    imageButtonReceive.Enabled = enable;
                    imageButtonBackupDBFTP.Enabled = enable;
                    imageButtonSupport.Enabled = enable;

                    imageButtonResendData.Enabled = enable;
                    break;
                case 2:
                    imageButtonBackupDB.Enabled = enable;
                    imageButtonBackupExportFiles.Enabled = enable;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Call once, after OnCreateView: every handler is added with +=, so a second call would
        /// add a second handler to each button.
        /// </summary>
        public void onAttach(IDataTransferPresenter presenter)
        {
            this.presenter = presenter;
            imageButtonSendAndReceive.Click += (s, e) =>
                {
                    presenter.OnSendAndReceive();
                };
            imageButtonSend.Click += (s, e) =>
                {
                    presenter.OnSend();
                };
            imageButtonReceive.Click += (s, e) =>
                {
                    presenter.OnReceive();
                };
            // Resend first asks for a date range; the presenter is called only when the dialog
            // reports a selection.
            imageButtonResendData.Click += (s, e) =>
                {
                    ShowDateFilterDialog();
                };
            imageButtonBackupDB.Click += (s, e) =>
                {
                    presenter.OnBackupDB(true);
                };
            imageButtonBackupExportFiles.Click += (s, e) =>
                {
                    presenter.OnBackupExportFiles();
                };
            imageButtonImportFiles.Click += (s, e) =>
                {
                    presenter.OnImportFiles();
                };
            imageButtonExportProtocolsOverview.Click += (s, e) =>
                {
                    presenter.OnShowExportProtocolOverview();
                };
            imageButtonBackupDBFTP.Click += (s, e) =>
                {
                    presenter.OnBackupDBFTP();
                };
            imageButtonSupport.Click += (s, e) =>
                {
                    presenter.OnSupport();
                };

            textViewStatus.LongClick += textViewStatus_LongClick;

            // The handler reads the monitor's State at the moment the event fires, not anything
            // from the event arguments.
            networkStatusMonitor.NetworkStatusChanged += (s, e) =>
                {
                    presenter.NetworkStatusChanged(networkStatusMonitor.State);
                };

            checkBoxActivateFtpLog.CheckedChange += (s, e) =>
                {
                    presenter.FtpLogOn(checkBoxActivateFtpLog.Checked);
                };

            // Restores the advanced layout when the presenter already reports advanced mode.
            if (presenter.AdvancedMode)
                this.ShowAdvancedButtons();
        }
        // fÃ¼r Nachsenden-Button
        private void ShowDateFilterDialog()
        {
            // A new dialog is built on each click. Cancelling only dismisses it, and a selection
            // passes its minimum and maximum dates to presenter.OnResendData.
            DialogDatePickerFilter datePicker = new DialogDatePickerFilter("Daten nachsenden");

            datePicker.DateFilterCanceled += () =>
                {
                    datePicker.Dismiss();
                };

            datePicker.DateFilterSelected += (dateMin, dateMax) =>
                {
                    presenter.OnResendData(dateMin, dateMax);
                };

            // The dialog is shown through the host Activity's FragmentManager, so the fragment
            // must be attached to an Activity at click time.
            var transaction = this.Activity.FragmentManager.BeginTransaction();
            datePicker.Show(transaction, "DialogDatePickerFilter");
        }

        /// <summary>
        /// Presses 1 and 2 only count. Press 3 opens the password dialog and resets count to 0, so
        /// press 6 opens it again.
        /// </summary>
        private void textViewStatus_LongClick(object sender, View.LongClickEventArgs e)
        {
            count++;
            if (count == 3)
            {
                this.ShowPasswordDialog();
                count = 0;
            }
        }

        /// <summary>
        /// Hands this fragment and the showError flag to the dialog; the long-press path leaves
        /// showError at its default of false.
        /// </summary>
        public void ShowPasswordDialog(bool showError = false)
        {
            DialogPassword passDialog = new DialogPassword(this, showError);
            var transaction = this.Activity.FragmentManager.BeginTransaction();
            passDialog.Show(transaction, "DialogPassword");
        }

        /// <summary>
        /// Sets presenter.AdvancedMode as well, so a presenter must already be attached when this
        /// runs.
        /// </summary>
        public void ShowAdvancedButtons()
        {
            layoutBackupExportFiles.Visibility = ViewStates.Visible;
            layoutImportFiles.Visibility = ViewStates.Visible;
            layoutFtpLog.Visibility = ViewStates.Visible;
            linearLayoutSend.Visibility = ViewStates.Visible;
            this.presenter.AdvancedMode = true;
        }

        private void presenter_CurrentFtpProcessComplete()
        {
            imageButtonSendAndReceive.Enabled = true;
            imageButtonSend.Enabled = true;
            imageButtonReceive.Enabled = true;

            imageButtonBackupDB.Enabled = true;
            imageButtonBackupExportFiles.Enabled = true;
            imageButtonBackupDBFTP.Enabled = true;
            imageButtonSupport.Enabled = true;
            imageButtonResendData.Enabled = true;
        }
    }
}
