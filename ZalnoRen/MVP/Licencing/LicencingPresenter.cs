/*
 * Decides at startup whether the app is licensed and, if not, runs the licence entry dialog. The
 * constructor reads License.xml from the app directory and derives a letter code from the device
 * id. It accepts the stored key only if the stored serial equals that letter code and the native
 * check passes, and then switches to the user login view. Otherwise it shows the licencing dialog
 * with the formatted letter code, and OnSave checks the typed key the same way, writing it to
 * License.xml on success. _licenseLetterCode is shared state: RequireLicenseLetterCode must fill
 * it before any key check or save.
 */
using System.IO;
using System.Text;
using System.Xml;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using log4net;

namespace ZalnoRen.MVP.Licencing
{
    public class LicensingPresenter : ILicencingPresenter
    {
        #region VAR

        /// <summary>
        /// Replaced by the view returned from ShowDialogLicencing whenever the dialog is shown, so
        /// the view passed to the constructor is only kept when a valid stored key was found.
        /// </summary>
        private ILicencingView _licencingView;
        private SettingsHelper _settingsHelper = new SettingsHelper();
        private IViewHelper _viewHelper;
        /// <summary>
        /// Holds the result of IsApplicationRegistered: true means a valid stored key was found and
        /// the dialog is skipped.
        /// </summary>
        private bool requireLicenseKey = false;
        /// <summary>
        /// Letter code the native library derives from the device id. It stays unchanged when the
        /// device id is empty and becomes empty when the native call fails. It is written into
        /// License.xml as the serial and passed to every key check.
        /// </summary>
        private string _licenseLetterCode = "";
        private string _appDirectory = "";
        /// <summary>
        /// Full path of License.xml in the app directory, shared by the reader and the writer.
        /// </summary>
        private string _licenseKeyFile = "";

        //Internal!!!
        private static string _peltatorAppCode = "449";

        private ILog _logger = LogManager.GetLogger("LicenseManager");

        #endregion VAR

        #region CONSTRUCTORS

        /// <summary>
        /// Runs the whole licence check and navigation synchronously, so constructing the presenter
        /// either switches to the login view or opens the licencing dialog.
        /// </summary>
        public LicensingPresenter(ILicencingView licencingView, IViewHelper viewHelper)
        {
            _licencingView = licencingView;
            _viewHelper = viewHelper;

            _appDirectory = _viewHelper.DirectoryApp;
            _licenseKeyFile = Path.Combine(_appDirectory, "License.xml");
            // Must run after _appDirectory and _licenseKeyFile are set, because the check reads
            // the file at that path.
            ProveIfLicenseExisiting();
        }

        #endregion CONSTRUCTORS

        #region EVENTHANDLER
        #endregion EVENTHANDLER

        #region HELPER

        private void ProveIfLicenseExisiting()
        {
            //On the main device excute the Licence check
            requireLicenseKey = IsApplicationRegistered();
            // Navigation depends on requireLicenseKey, so the check has to finish first.
            ShowDialog();
        }

        private void ShowDialog()
        {
            //If the device has no licence yet
            if (!requireLicenseKey)
            {
                //Get the LicenseLetter Code
                RequireLicenseLetterCode();
                //Show the Dialog
                _licencingView = _viewHelper.ShowDialogLicencing(false);
                // Attaching the presenter and showing the serial wait until the dialog raises
                // MyViewCreated. If ShowDialogLicencing returns null, nothing is wired and no
                // serial is shown.
                if (_licencingView != null)
                {
                  _licencingView.MyViewCreated += () =>
                    {
                      InitializeView();
                      // Shows the letter code in groups of three, e.g. ABCDEF becomes ABC-DEF.
                      _licencingView.Serial = LicenseManager.FormatLicenseLetterCode(_licenseLetterCode);
                    };
                }
            }
            else
            {
                // A valid stored key skips the dialog and goes straight to the login view.
                _viewHelper.SwitchView(ViewDefinitions.UserLogin, true);
            }
        }

        private void RequireLicenseLetterCode()
        {
            // An empty device id leaves _licenseLetterCode as it was, which on first use is the
            // empty string.
            string deviceId = _viewHelper.GetDeviceId;
            if (deviceId.Length > 0)
            {
                // The wrapper resets the out field to empty before the native call and fills it
                // only on success, so a failure shows up here as an empty letter code rather than
                // through the ignored boolean.
                LicenseManager.PeltatorLicGetLetterCode(deviceId, _peltatorAppCode, out _licenseLetterCode);
            }
        }

        /// <summary>
        /// Returns true only when the native verifier's result for the current letter code equals
        /// the digit sum of the key, and saves the key as a side effect. It also runs for the
        /// stored key at startup, so each successful startup check rewrites License.xml.
        /// </summary>
        public bool CheckIfAwailable(string licenseNumberKey)
        {
            bool result = false;
            int checksum = 0;

            foreach (char ch in licenseNumberKey.ToCharArray())
            {
                // Adds each character's offset from '0': key 1234567890 gives 1+2+...+9+0 = 45.
                // Non-digits are not rejected; 'A' adds 17, and characters below '0' subtract.
                checksum += (ch - '0');
            }
            //Check the License
            if (LicenseManager.PeltatorLicVerifyKeyExW(_licenseLetterCode, licenseNumberKey) == checksum)
            {
                result = true;
                //Save the Key
                SaveKeyToXmlSettings(licenseNumberKey);

            }
            return result;
        }

        /// <summary>
        /// Writes a license root with serial and key children, the shape IsApplicationRegistered
        /// reads back. Nothing is written if the app directory is missing, although
        /// CheckIfAwailable still returns true.
        /// </summary>
        private void SaveKeyToXmlSettings(string licenseNumberKey)
        {
            //Save XmlFile
            if (Directory.Exists(_appDirectory))
            {
                if (File.Exists(_licenseKeyFile))
                {
                    File.Delete(_licenseKeyFile);
                }

                //create readable xml file
                XmlDocument doc = new XmlDocument();
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><license>";
                strXml = strXml + "<serial>" + _licenseLetterCode + "</serial>";
                strXml = strXml + "<key>" + licenseNumberKey + "</key>";
                strXml += "</license>";
                doc.LoadXml(strXml.Trim());
                using (XmlTextWriter writer = new XmlTextWriter(_licenseKeyFile, Encoding.UTF8))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    doc.Save(writer);
                }

                //Save the document once more, overwriting the file
                using (FileStream fs = new FileStream(_licenseKeyFile, FileMode.Create, FileAccess.Write))
                {
                    doc.Save(fs);
                }
            }
        }

        /// <summary>
        /// Returns false when the directory or file is missing, when either stored value is empty,
        /// when the stored serial differs from the current letter code, or when the native check
        /// fails. Any exception, such as a missing key or serial element making InnerText throw, is
        /// logged and also yields false.
        /// </summary>
        private bool IsApplicationRegistered()
        {
            string licenseNumberKey = "";
            string serialNumberFile = "";
            bool result = false;

            try
            {
                if (Directory.Exists(_appDirectory))
                {
                    if (File.Exists(_licenseKeyFile))
                    {
                        //Load an plain xmlfile
                        XmlDocument doc = new XmlDocument();
                        // Stops the document from resolving external resources while loading the
                        // file.
                        doc.XmlResolver = null;
                        doc.Load(_licenseKeyFile);

                        // The absolute path can only match the root element, so the loop reads at
                        // most one key and one serial.
                        var nodeList = doc.DocumentElement.SelectNodes("/license");
                        foreach (XmlNode cnode in nodeList)
                        {
                            licenseNumberKey = cnode.SelectSingleNode("key").InnerText;
                            serialNumberFile = cnode.SelectSingleNode("serial").InnerText;
                        }
                    }

                    // Computed even when no file exists, so the letter code is ready for the
                    // comparison below and for ShowDialog afterwards.
                    RequireLicenseLetterCode();

                    // A stored serial that differs from the letter code computed now is refused
                    // without calling the verifier.
                    if (licenseNumberKey.Length > 0 && serialNumberFile.Length > 0)
                    {
                        //Only accept the stored key if the serial number has not changed
                        if (_licenseLetterCode == serialNumberFile)
                        {
                            //Check the stored licence key
                            result = CheckIfAwailable(licenseNumberKey);
                        }
                        else
                            return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // After logging, the method returns the still-false result, so ShowDialog opens
                // the dialog.
                _logger.ErrorFormat("Exception in IsApplicationRgistered ex:" + ex.ToString());
            }
            return result;
        }

        #endregion HELPER

        #region LOGIC

        public object GUI
        {
            get { return _licencingView; }
        }

        public void InitializeView()
        {
            // Called from the MyViewCreated handlers after a dialog view has been swapped into
            // _licencingView.
            _licencingView.onAttach(this);
        }

        public void OnSave()
        {

            string inputCode = _licencingView.Code;

            // On success CheckIfAwailable has already saved the key before navigation.
            if (CheckIfAwailable(inputCode))
            {
                _viewHelper.RunOnUiThread(() =>
                {
                    _viewHelper.SwitchView(ViewDefinitions.UserLogin, true);
                });
            }
            else
            {
                // A wrong key opens a new dialog instance, re-attaches the presenter once it is
                // created and shows the wrong-code error there.
                _viewHelper.RunOnUiThread(() =>
                {
                  _licencingView = _viewHelper.ShowDialogLicencing(false);
                  _licencingView.MyViewCreated += () =>
                    {
                      InitializeView();
                      _licencingView.Serial = LicenseManager.FormatLicenseLetterCode(_licenseLetterCode);
                      _licencingView.SetErrorText(R.GetString(Resource.String.LicencingErrorCodeWrong));
                    };
                });
            }
        }

        public void OnCancel()
        {
            _viewHelper.ApplicationExit();
        }

        public void OnCheckCode()
        {
            // Codes shorter than ten characters show the too-short error; anything longer only
            // clears the error text without verifying the key.
            if (_licencingView.Code.Length < 10)
            {
                _licencingView.SetErrorText(R.GetString(Resource.String.LicencingErrorCodeTooShort));
                return;
            }
            _licencingView.SetErrorText(string.Empty);
        }
        #endregion LOGIC

    }
}
