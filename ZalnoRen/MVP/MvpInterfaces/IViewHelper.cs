/*
 * Platform helper handed to presenters, as IDataEntryInseminationPresenter.ViewHelper shows,
 * covering app identity, directory paths, data entry arguments, navigation and view switching,
 * dialogs, toasts, a progress bar, PDF display and app lifecycle. Dialog outcomes come back
 * through callbacks, MethodDelegate or Action for buttons and Action<int> for chosen values, not
 * through return values. SwitchView, ShowDialogLicencing, ShowBreedValuesView and
 * ShowDialogRecommendedCopulation return the view they open, and the first three also take
 * createPresenter.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using System;
using System.Collections.Generic;
using ZalnoRen.MVP.BreedValues;
using ZalnoRen.MVP.AnimalLactation;
using ZalnoRen.MVP.Licencing;

namespace ZalnoRen.MVP.MvpInterfaces
{
    /// <summary>
    /// Parameterless callback type used for dialog button handlers, the same shape as Action.
    /// </summary>
    public delegate void MethodDelegate();

    public interface IViewHelper
    {
        string AppCode { get; set; }

        string AppVersion { get; set; }

        bool ComingFromNavigation { get; set; }

        ViewDefinitions CurrentView { get; set; }

        /// <summary>
        /// Get-only, like NewHiddenDirectory and RegFileInNewHiddenDirectory, unlike the settable
        /// Directory... paths.
        /// </summary>
        string DatabaseInNewHiddenDirectory { get; }

        /// <summary>
        /// Same DataEntryArguments type that SaveDataEntryArguments takes and
        /// IDataEntryInseminationView.LoadDataFromOldBundle receives.
        /// </summary>
        DataEntryArguments DataEntryFields { get; set; }

        string DirectoryApp { get; set; }

        string DirectoryBackup { get; set; }

        string DirectoryDocuments { get; set; }

        string DirectoryExport { get; set; }

        string DirectoryImport { get; set; }

        string GetDeviceId { get; }

        string InternalAppDirectory { get; set; }

        string InternalDatasebaseDirectory { get; set; }

        string NewHiddenDirectory { get; }

        string PathToRegularTechFile { get; set; }

        string RegFileInNewHiddenDirectory { get; }

        bool UpdateAwailable { get; set; }

        void ApplicationExit();

        void ApplicationRestart();

        void CloseNavigation();

        void DatenUebertragungDeaktivieren();

        void EnableNavigation(bool enabled);

        void InitializeNavigation();

        void InitLogger();

        void ProgressBarStart(string message);

        void ProgressBarStop();

        /// <summary>
        /// Takes the work as an Action with no return value, so results have to flow back through
        /// captured state.
        /// </summary>
        void RunOnUiThread(Action action);

        void SaveDataEntryArguments(DataEntryArguments dataEntryArguments);

        void SetViewTitle(string title);

        void ShowConfirmationDialog(string title, string message, MethodDelegate OnOkPressed);

        /// <summary>
        /// Counts, numbers and the date arrive as preformatted strings; the Submit variant below
        /// adds an Action for the submit step.
        /// </summary>
        void ShowDialogExport(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd);

        void ShowDialogExportAndSubmit(string date, string inseminations, string services, string movements, string technician, string numberStart, string numberEnd, Action ExecuteOnSubmit);

        ILicencingView ShowDialogLicencing(bool createPresenter);

        void ShowDialogMessage(string titleOFMessage, string bodyOfMessage);

        void ShowDialogMessageMainUI(string meldungsTitel, string meldungsText);

        void ShowDialogProcessBill(string date, string farm, string fee, string tax, string sum);

        IViewRecommendedCopulation ShowDialogRecommendedCopulation(List<TableHeaderColumn> headers, List<TableContentRow> rows);

        /// <summary>
        /// The chosen position comes back as an int through action, while SelPositive is a separate
        /// parameterless handler.
        /// </summary>
        void ShowDialogSelection(string title, string[] items, int item, MethodDelegate SelPositive, Action<int> action);

        /// <summary>
        /// minValue and maxValue both default to 0, so a call without them passes 0 and 0;
        /// selectedValue receives the picked int and numberPickerCanceled takes no value.
        /// </summary>
        void ShowDialogWithNumberPicker(int defaultValue, string titleOfNumberPickerDialog, Action<int> selectedValue, Action numberPickerCanceled, int minValue = 0, int maxValue = 0);

        /// <summary>
        /// Both button texts are passed in, and each button has its own MethodDelegate handler.
        /// </summary>
        void ShowDialogYesNo(string title, string message, string positive, string negative, MethodDelegate SelPositive, MethodDelegate SelNegative);

        void ShowPDF(string file);

        void ShowToastMessage(string message);

        void ShowToastMessageMainUI(string message);

        void StartInstallation(string pathToApk);

        /// <summary>
        /// Returns the opened view as IFragmentView, which each screen view interface in these
        /// contracts extends.
        /// </summary>
        IFragmentView SwitchView(ViewDefinitions toView, bool createPresenter);

        bool IsSdkOlderThenLolipop { get; }

        IBreedValuesView ShowBreedValuesView(bool createPresenter, bool redBreedMode);
    }
}
