/*
 * Password prompt that unlocks the advanced data transfer buttons of a FragmentDataTransfer.
 * Pressing OK compares the entry with the FTP password setting, which is read from the settings
 * repository at that moment. A match calls ShowAdvancedButtons; anything else asks the fragment to
 * show the password dialog again with the error flag set.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using log4net;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace DorneLor.UI
{
    /// <summary>
    /// Fragt das Passwort für die erweiterten Funktionen der Datenübertragung ab.
    /// </summary>
    public class DialogPassword : DialogFragment
    {
        #region Private fields

        private readonly FragmentDataTransfer _fragmentDataTransfer;
        private readonly bool _showError;
        private ILog _logger = LogManager.GetLogger("DialogPassword");

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogPassword"/> class.
        /// </summary>
        /// <param name="fragmentDataTransfer">Die Datenübertragung, deren erweiterte Funktionen freigegeben werden.</param>
        /// <param name="showError">true nach einem falschen Passwort.</param>
        public DialogPassword(FragmentDataTransfer fragmentDataTransfer, bool showError) : base()
        {
            _fragmentDataTransfer = fragmentDataTransfer;
            _showError = showError;
        }

        #endregion Constructor

        #region Dialog

        /// <inheritdoc />
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Inflated without a parent because the AlertDialog supplies its own container through
            // SetView.
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.DialogPassword, null);
            EditText editTextPassword = view.FindViewById<EditText>(Resource.Id.EditTextPassword);

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetView(view);
            builder.SetTitle(Resource.String.FieldPassword);
            // True when the dialog is shown again after a failed attempt; it only adds the
            // wrong-password message.
            if (_showError)
            {
                builder.SetMessage(Resource.String.WarningWrongPassword);
            }
            builder.SetPositiveButton("OK", (s, e) =>
            {
                // Die erweiterten Funktionen gibt das FTP-Passwort aus den Einstellungen frei
                Setting ftpPassword = new RepositorySettingsSqlite().GetSettingWithDescription(FTPSettings.FTP_PASSWORT.ToString());
                // A missing setting or an empty stored value never unlocks, so an empty entry
                // cannot match an unset password. The comparison is exact and case-sensitive.
                if (ftpPassword != null && ftpPassword.Value.Length > 0 && editTextPassword.Text == ftpPassword.Value)
                {
                    _fragmentDataTransfer.ShowAdvancedButtons();
                }
                else
                {
                    _logger.Info("Falsches Passwort für die erweiterten Funktionen");
                    _fragmentDataTransfer.ShowPasswordDialog(true);
                }
            });
            // Cancel neither unlocks nor reopens the prompt.
            builder.SetNegativeButton("Abbrechen", (s, e) => { });
            return builder.Create();
        }

        #endregion Dialog
    }
}
