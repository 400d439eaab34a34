/*
 * Implements IViewHelper for code that runs without a screen, such as the two transfer receivers.
 * Messages, dialogs, toasts and progress calls are only written to the log. Members that need real
 * navigation or a user choice throw NotSupportedException. Storage paths are fixed from external
 * storage and the personal folder when the object is created, and RunOnUiThread runs the action
 * directly on the calling thread.
 */
using System;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using Android.Content;
using Android.OS;
using log4net;
using log4net.Core;
using System.Collections.Generic;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Domain;
using System.IO;

namespace DorneLor.Helpers
{
    public class ViewHelperMock : IViewHelper
    {
        Context _context;
        /// <summary>
        /// App folder on external storage; the Import, Export and Documents folders and the log
        /// file all sit under it.
        /// </summary>
        private string _directoryApp = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "NORSAVAN_PELLEVIK");
        /// <summary>
        /// Path.Combine with a single argument returns the personal folder path unchanged.
        /// </summary>
        private string _internalAppDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
        /// <summary>
        /// The encdb folder inside the personal folder, replaceable through
        /// InternalDatasebaseDirectory.
        /// </summary>
        private string _internalDatasebaseDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "encdb");
        /// <summary>
        /// The leading dot marks a hidden folder on external storage; the tech file and database
        /// paths below are built inside it.
        /// </summary>
        private string _newHiddenDirectory = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK");
        private string _newHiddenDirectoryTechFile = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK", "RegTech.xml");
        private string _newHiddenDirectoryDatabase = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, ".NORSAVAN_PELLEVIK", "norsavan.db");
        private string _directoryBackup = "";
        private string _directoryDocuments = "";
        private string _directoryExport = "";
        private string _directoryImport = "";
        private string _imeiNumberOfDevice = "";
        private ILog _logger = LogManager.GetLogger("ViewHelperMock");
        /// <summary>
        /// Log level passed to the logger setup in InitLogger.
        /// </summary>
        private readonly Level _logLevel = Level.All;

        public ViewHelperMock(Context context)
        {
            // The context is kept for ApplicationRestart, which starts an activity with it.
            _context = context;
            _directoryImport = Path.Combine(_directoryApp, "Import");
            _directoryExport = Path.Combine(_directoryApp, "Export");
            _directoryDocuments = Path.Combine(_directoryApp, "Documents");
            _directoryBackup = string.Empty;
        }

        public ViewDefinitions CurrentView 
        {
            // Both accessors throw, so any caller that reads or sets the current view fails with
            // this helper.
            get 
            { 
                throw new NotSupportedException();
            }
            set 
            { 
                throw new NotSupportedException();
            }
        }

        public string DirectoryApp 
        {
            get 
            {
                return _directoryApp;
            }
            // The setter ignores the value, so the getter always returns the path built at
            // construction. The same holds for the backup, documents, export and import
            // properties.
            set 
            {   
           
            }
        }
        public string DirectoryBackup 
        {
            get
            {
                return _directoryBackup;
            }
            set 
            {
               
            }
        }

        public string DirectoryDocuments 
        {
            get 
            {
                return _directoryDocuments;
            }
            set 
            {
               
            }
        }

        public string DirectoryExport 
        {
            get
            {
                return _directoryExport;
            }
            set 
            {

            }
        }

        public string DirectoryImport 
        {
            get 
            {
                return _directoryImport;
            }
            set 
            {

            }
        }

        public string GetDeviceId 
        {
            get
            {
                // Throws; no device id is available through this helper.
                throw new NotSupportedException();
            }
        }

        public void ApplicationExit()
        {
            _logger.InfoFormat("Start new intent to close Activity");
            // Kills the current process at once by its pid; no activity is finished first.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void ApplicationRestart()
        {
            // Built from the application context and started with NewTask. Android requires that
            // flag when an activity is started from a context that is not an activity, such as a
            // receiver's.
            Intent intent = new Intent(_context.ApplicationContext, typeof(DorneLor.UI.ActivityMain));
            intent.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }

        public void CloseNavigation()
        {
            throw new NotSupportedException();
        }

        public void EnableNavigation(bool enabled)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing, so unlike CloseNavigation and EnableNavigation it returns without
        /// throwing.
        /// </summary>
        public void InitializeNavigation()
        {
        }

        public void ProgressBarStart(string message)
        {
            // Only logs the message; no progress UI appears.
            _logger.InfoFormat("Start progressbar:" + message);
        }

        public void ProgressBarStop()
        {
            _logger.InfoFormat("STOP progressbar");
        }

        public void RunOnUiThread(Action action)
        {
            // Runs the action synchronously on the caller's thread without switching to the UI
            // thread, so its exceptions reach the caller directly.
            action();
        }

        public void SetViewTitle(string title)
        {
            throw new NotSupportedException();
        }

        public void ShowConfirmationDialog(string title, string message, MethodDelegate OnOkPressed)
        {
            // Only logs the message; OnOkPressed is never invoked.
            _logger.InfoFormat("Confirmcalled:" + message);
        }

        public void ShowDialogExport(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd)
        {
            _logger.InfoFormat("ShowExportDialog called");
        }

        public ZalnoRen.MVP.Licencing.ILicencingView ShowDialogLicencing(bool createPresenter)
        {
            // Throws; no licencing view can be returned.
            throw new NotSupportedException();
        }

        public void ShowDialogMessage(string titleOFMessage, string bodyOfMessage)
        {
            // The title is dropped and only the body goes to the log; the main-UI variant below
            // does the same.
            _logger.InfoFormat("Show Dialog:" + bodyOfMessage);
        }

        public void ShowDialogMessageMainUI(string meldungsTitel, string meldungsText)
        {
            _logger.InfoFormat("Show Dialog:" + meldungsText);
        }

        public void ShowDialogProcessBill(string date, string farm, string fee, string tax, string sum)
        {
            // Logs farm, fee, tax and sum; the date is not logged.
            _logger.InfoFormat("ShowDialogProcessBill:farm=" + farm + ";fee=" + fee + "tax=" + tax + "sum" + sum);
        }

        public void ShowDialogSelection(string title, string[] items, int item, MethodDelegate SelPositive, Action<int> action)
        {
            // Throws, like the other dialogs below that would return a user choice.
            throw new NotSupportedException();
        }

        public ZalnoRen.MVP.AnimalLactation.IViewRecommendedCopulation ShowDialogRecommendedCopulation(List<TableHeaderColumn> headers, List<TableContentRow> rows)
        {
            throw new NotSupportedException();
        }

        public void ShowDialogWithNumberPicker(int defaultValue, string titleOfNumberPickerDialog, Action<int> selectedValue, Action numberPickerCanceled, int minValue = 0, int maxValue = 0)
        {
            throw new NotSupportedException();
        }

        public void ShowDialogYesNo(string title, string message, string positive, string negative, MethodDelegate SelPositive, MethodDelegate SelNegative)
        {
            throw new NotSupportedException();
        }

        public void ShowPDF(string file)
        {
            // Throws; no PDF is opened.
            throw new NotSupportedException();
        }

        public void ShowToastMessage(string message)
        {
            // Toasts are only logged, from the worker and main-UI variants alike.
            _logger.InfoFormat("Show Toast message:" + message);
        }

        public void ShowToastMessageMainUI(string message)
        {
            _logger.InfoFormat("Show Toast message:" + message);
        }

        public IFragmentView SwitchView(ViewDefinitions toView, bool createPresenter)
        {
            // Throws, so no fragment view is ever returned.
            throw new NotSupportedException();
        }

        public void SaveDataEntryArguments(DataEntryArguments dataEntryArguments)
        {
            throw new NotSupportedException();
        }

        public string InternalAppDirectory 
        {
            get 
            {
                return _internalAppDirectory;
            }
            set 
            {
                // Unlike the public folder properties, this one and InternalDatasebaseDirectory
                // keep values assigned through their setters.
                _internalAppDirectory = value;
            }
        }

        public string PathToRegularTechFile 
        {
            get 
            {
                throw new NotSupportedException(); 
            }
            set 
            {
                throw new NotSupportedException(); 
            }
        }

        public DataEntryArguments DataEntryFields 
        {
            get 
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }

        public string InternalDatasebaseDirectory 
        { 
            get
            {
                return _internalDatasebaseDirectory;
            }
            set
            {
                _internalDatasebaseDirectory = value;
            }
        }

        public string NewHiddenDirectory 
        { 
            // Read-only paths into the hidden folder, fixed at construction.
            get 
            {
                return _newHiddenDirectory;
            }
        }

        public string DatabaseInNewHiddenDirectory
        { 
            get
            {
                return _newHiddenDirectoryDatabase;
            }
        }

        public string RegFileInNewHiddenDirectory
        {
            get
            {
                return _newHiddenDirectoryTechFile;
            }
        }

        public bool ComingFromNavigation 
        {
            // This flag and the version, code and update flags below throw on every get and set.
            get 
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }

        public string AppVersion 
        {
            get
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }

        public string AppCode 
        {
            get 
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }

        public bool UpdateAwailable 
        {
            get
            {
                throw new NotSupportedException();
            }
            set 
            {
                throw new NotSupportedException();
            }
        }

        public bool IsSdkOlderThenLolipop
        {
            get 
            {
                // Throws; the SDK check is not answered here.
                throw new NotSupportedException();
            }
        }

        public void InitLogger()
        {
            // Replaces the instance logger with "mainLogger" and initializes CLogger at Level.All,
            // writing to log.txt under the external app folder. Log calls made before this go to
            // the "ViewHelperMock" logger.
            _logger = LogManager.GetLogger("mainLogger");
            ZalnoRen.Helper.CLogger.Logger_Initialize(_logLevel, _directoryApp + "/log.txt");
        }

        public void DatenUebertragungDeaktivieren()
        {
            throw new NotSupportedException();
        }

        public void ShowDialogExportAndSubmit(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd, Action SelPositive)
        {
            // Only logs; SelPositive is never called, so no submit follows.
            _logger.InfoFormat("ShowDialogExportAndSubmit called");
        }

        /// <summary>
        /// Does nothing with the given path.
        /// </summary>
        public void StartInstallation(string pathToApk)
        {
        }

        public ZalnoRen.MVP.BreedValues.IBreedValuesView ShowBreedValuesView(bool createPresenter, bool redBreedMode)
        {
            // Throws; no breed values view can be returned.
            throw new NotSupportedException();
        }
    }
}
