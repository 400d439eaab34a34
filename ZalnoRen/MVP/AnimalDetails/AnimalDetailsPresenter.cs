/*
 * Drives the screen that shows, creates or edits a single animal record. The constructor only
 * hooks InitializeView to the view's MyViewCreated event, so CurrentAnimal must be assigned before
 * the view is created. SetDefaultValues copies the animal into the view, fills the country code
 * list and enables elements according to the view mode. The On…Changed handlers copy single view
 * fields back into _currentAnimal. OnSaveAnimal validates the fields, writes the record through
 * the SQLite repository and raises AnimalDetailsAction with the saved animal.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using Android.Content;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.AnimalDetails
{
    public class AnimalDetailsPresenter : IAnimalDetailsPresenter
    {
        #region private declarations

        private IAnimalDetailsView _animalDetailsView;

        private Animal _currentAnimal;
        private IViewHelper _viewHelper;

        #endregion private declarations

        private RepositoryAnimalsSqlite _animalsRep = new RepositoryAnimalsSqlite();
        private RepositoryCodesetsSqlite _codesetRep = new RepositoryCodesetsSqlite();

        /// <summary>
        /// Set to true only in SetDefaultValues, when the five-position field is shown blank. In
        /// CREATE mode it decides which element group is enabled and whether the title is set.
        /// </summary>
        private bool _enableFiveNumberField;
        /// <summary>
        /// This default is always replaced by the value passed to the constructor.
        /// </summary>
        private ViewMode _viewMode = ViewMode.READ;
        /// <summary>
        /// When true, the five-position ear number field is shown blank and marked editable, even
        /// if the animal already has a number.
        /// </summary>
        private bool _allowCreateEarnumber;

        /// <summary>
        /// Raised only after a successful insert or update, with the animal that was written.
        /// </summary>
        public event Action<Animal> AnimalDetailsAction;

        public event Action AnimalDetailsCanceled;

        public Animal CurrentAnimal
        {
            get { return _currentAnimal; }
            set { _currentAnimal = value; }
        }

        public AnimalDetailsPresenter(IAnimalDetailsView animalDetailsView, IViewHelper viewHelper, ViewMode viewMode, bool allowCreateEarnumber)
        {
            _allowCreateEarnumber = allowCreateEarnumber;
            _animalDetailsView = animalDetailsView;
            _viewHelper = viewHelper;
            _viewMode = viewMode;

            _animalDetailsView.MyViewCreated += InitializeView;
        }

        #region private methods

        /// <summary>
        /// Each list entry pairs the codeset id with a one-element array holding its value. The
        /// preselected index points to the last entry whose value equals the animal's country code,
        /// and stays 0 when none match. For example, with codesets A, B and C and an animal coded
        /// B, index 1 is selected.
        /// </summary>
        private void GetCountryCodes()
        {
            var codesetList = _codesetRep.GetCodesetsWithGroup("KZ_LKZ");
            List<KeyValuePair<int, string[]>> viewDataCountryCodesetDictionary = new List<KeyValuePair<int, string[]>>();
            int selectedItem = 0;
            foreach (var cs in codesetList)
            {
                viewDataCountryCodesetDictionary.Add(new KeyValuePair<int, string[]>(cs.Id, new String[] { cs.Value }));
                if (_currentAnimal.CountryCode.Value == cs.Value)
                {
                    selectedItem = viewDataCountryCodesetDictionary.Count - 1;
                }
            }
            _animalDetailsView.ShowCountryCodes(viewDataCountryCodesetDictionary, selectedItem);
        }

        private void SetDefaultValues()
        {
            if (_currentAnimal != null && _animalDetailsView != null)
            {
                _animalDetailsView.CountryCode = _currentAnimal.CountryCode.ShortDescription;
                // An all-zero seven-position number is shown as "00" rather than seven zeros.
                _animalDetailsView.EarNumberSeven = _currentAnimal.SevenPositionsEarNumber == "0000000" ? "00" : _currentAnimal.SevenPositionsEarNumber;
                //if FivePositionsEarNumber == "99999" no fivePositionsEarNumber still available
                if (_currentAnimal.FivePositionsEarNumber == "99999" || _allowCreateEarnumber)
                {
                    _animalDetailsView.EarNumberFive = "";
                    // This flag is never set back to false within a presenter, so it keeps its
                    // value for the presenter's lifetime.
                    _enableFiveNumberField = true;
                }
                else
                {
                    _animalDetailsView.EarNumberFive = _currentAnimal.FivePositionsEarNumber;
                }

                _animalDetailsView.Name = _currentAnimal.Name;
                _animalDetailsView.BarnNumber = _currentAnimal.BarnNumber;
                // CREATE mode always starts with an empty birthdate. Otherwise DateTime.MinValue
                // is shown as empty and any other date uses the short date pattern of the current
                // culture.
                _animalDetailsView.Birthdate = _viewMode == ViewMode.CREATE ? "" : ((_currentAnimal.DateOfBirth.GetValueOrDefault(DateTime.Now) != DateTime.MinValue) ? _currentAnimal.DateOfBirth.GetValueOrDefault(DateTime.Now).ToString("d") : "");
                _animalDetailsView.FatherBIC = _currentAnimal.BicNumberOfFather;
                _animalDetailsView.FatherNumber = _currentAnimal.NumberOfFather;
                _animalDetailsView.FatherName = _currentAnimal.NameOfFather;
            }
            GetCountryCodes();
            // All elements are disabled first, so the mode-specific call below decides which ones
            // end up editable. The numeric group arguments are passed to the view unchanged.
            _animalDetailsView.EnableViewElements(0, false);
            switch (_viewMode)
            {
                case ViewMode.CREATE:
                    // With the five-position field open, only group 4 is enabled and the title is
                    // left unchanged. Otherwise the title is set from the farm name and number,
                    // for example a name followed by "(123)".
                    if (_enableFiveNumberField)
                    {
                        _animalDetailsView.EnableViewElements(4, true);
                    }
                    else
                    {
                        _viewHelper.SetViewTitle("Tier hinzufügen " + CurrentAnimal.Farm.Name + "(" + CurrentAnimal.Farm.Number + ")");
                        _animalDetailsView.EnableViewElements(1, true);
                    }
                    break;

                case ViewMode.READ:
                    // READ mode only sets a title and enables nothing, so every field stays
                    // disabled.
                    _viewHelper.SetViewTitle("Tier anzeigen " + _currentAnimal.Farm.Name + "(" + _currentAnimal.Farm.Number + ")");
                    break;

                case ViewMode.UPDATE:
                    _animalDetailsView.EnableViewElements(3, true);
                    _viewHelper.SetViewTitle("Tier bearbeiten " + _currentAnimal.Farm.Name + "(" + _currentAnimal.Farm.Number + ")");
                    break;
            }
        }

        /// <summary>
        /// Fields are checked in a fixed order, and the first failure shows one error dialog and
        /// returns false. In UPDATE mode only the name length and barn number rules apply. For
        /// example, a seven-position value of "123456" fails in CREATE mode but passes in UPDATE
        /// mode.
        /// </summary>
        private bool DataAreValid()
        {
            //ear number seven
            Regex reg = new Regex("^\\d{7}$");
            bool match = reg.IsMatch(_animalDetailsView.EarNumberSeven);
            if (match == false && _viewMode != ViewMode.UPDATE)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageAnimalEarNumberMustSevenFigure));
                return false;
            }
            //ear number five
            reg = new Regex("^\\d{5}$");
            match = reg.IsMatch(_animalDetailsView.EarNumberFive);
            if (match == false && _viewMode != ViewMode.UPDATE)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageAnimalEarNumber2FivePositions));
                return false;
            }
            //birthday*
            DateTime date = DateTime.Now;
            // An empty birthdate is accepted. Otherwise the text must parse and must not fall on a
            // later day than today. Days truncates toward zero, so a time later today gives 0 and
            // still passes, while tomorrow gives -1 and fails.
            if (string.IsNullOrWhiteSpace(_animalDetailsView.Birthdate) == false && _viewMode != ViewMode.UPDATE)
            {
                if (DateTime.TryParse(_animalDetailsView.Birthdate, out date) == false || DateTime.Now.Date.Subtract(date).Days < 0)
                {
                    _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageDateNotBeInFuture));
                    return false;
                }
            }
            //Tiername*
            if (_animalDetailsView.Name.Length > 10)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageAnimalNameToLong));
                return false;
            }
            //barnNumber
            reg = new Regex("^\\d{0,4}$");
            match = reg.IsMatch(_animalDetailsView.BarnNumber);
            if (match == false)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageWrongBarnNumber));
                return false;
            }
            //bic father
            reg = new Regex("^\\d{0,2}$");
            match = reg.IsMatch(_animalDetailsView.FatherBIC);
            if (match == false && _viewMode != ViewMode.UPDATE)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageWrongFatherBIC));
                return false;
            }
            //number father
            reg = new Regex("^\\d{0,8}$");
            match = reg.IsMatch(_animalDetailsView.FatherNumber);
            if (match == false && _viewMode != ViewMode.UPDATE)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageWrongFatherNumber));
                return false;
            }
            //name father
            if (_animalDetailsView.FatherName.Length > 10 && _viewMode != ViewMode.UPDATE)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageFatherNameToLong));
                return false;
            }
            return true;
        }

        #endregion private methods

        #region IMvp stuff

        public object GUI { get { return _animalDetailsView; } }

        #endregion IMvp stuff

        /// <summary>
        /// The view is filled before the presenter is attached to it.
        /// </summary>
        public void InitializeView()
        {
            SetDefaultValues();
            _animalDetailsView.onAttach(this);
        }

        public void OnRaiseCanceledEvent()
        {
            if (AnimalDetailsCanceled != null)
                AnimalDetailsCanceled();
        }

        public void OnRaiseActionEvent(Animal animal)
        {
            if (AnimalDetailsAction != null)
                AnimalDetailsAction(animal);
        }

        /// <summary>
        /// These handlers keep _currentAnimal in step with the view, and the save step writes
        /// _currentAnimal. The seven- and five-position ear numbers are not copied here; they are
        /// read from the view at save time.
        /// </summary>
        public void OnBarnNumberChanged()
        {
            if (_animalDetailsView != null)
            {
                _currentAnimal.BarnNumber = _animalDetailsView.BarnNumber;
            }
        }

        public void OnBirthdateChanged()
        {
            if (_animalDetailsView != null)
            {
                // DateTime.Parse uses the current culture, matching the "d" format used when the
                // date was written to the view.
                _currentAnimal.DateOfBirth = DateTime.Parse(_animalDetailsView.Birthdate);
            }
        }

        /// <summary>
        /// This replaces the whole country code object. Its SpecialValue is the prefix of the ear
        /// number built on save.
        /// </summary>
        public void OnCountryCodeSelected(int codesetId)
        {
            _currentAnimal.CountryCode = _codesetRep.GetCodesetWithId(codesetId);
        }

        public void OnFatherBICChanged()
        {
            if (_animalDetailsView != null)
            {
                _currentAnimal.BicNumberOfFather = _animalDetailsView.FatherBIC;
            }
        }

        public void OnFatherNameChanged()
        {
            if (_animalDetailsView != null)
            {
                _currentAnimal.NameOfFather = _animalDetailsView.FatherName;
            }
        }

        public void OnFatherNumberChanged()
        {
            if (_animalDetailsView != null)
            {
                _currentAnimal.NumberOfFather = _animalDetailsView.FatherNumber;
            }
        }

        public void OnNameChanged()
        {
            if (_animalDetailsView != null)
            {
                _currentAnimal.Name = _animalDetailsView.Name;
            }
        }

        /// <summary>
        /// READ mode does nothing. CREATE mode inserts a new record, and UPDATE mode counts the
        /// save as a success only when at least one row changed; with zero rows no message is shown
        /// and no event is raised.
        /// </summary>
        public void OnSaveAnimal()
        {
            if (_viewMode == ViewMode.CREATE)
            {
                if (DataAreValid())
                {
                    // The ear number is the country code's SpecialValue followed by the seven and
                    // five digits as typed. For example, 1234567 and 12345 are appended after the
                    // prefix as 123456712345.
                    _currentAnimal.EarNumber = string.Format("{0}{1}{2}", _currentAnimal.CountryCode.SpecialValue, _animalDetailsView.EarNumberSeven, _animalDetailsView.EarNumberFive);
                    if (_animalsRep.SaveNewAnimal(_currentAnimal))
                    {
                        // Navigation is reinitialized only when the view helper reports an SDK
                        // that is not older than Lollipop.
                        if (!_viewHelper.IsSdkOlderThenLolipop)
                        {
                            _viewHelper.InitializeNavigation();
                        }
                        OnRaiseActionEvent(_currentAnimal);
                    }
                    else
                    {
                        _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderError), R.GetString(Resource.String.MessageErrorInsertAnimalInDatabase));
                    }
                }
            }
            else if (_viewMode == ViewMode.UPDATE)
            {
                if (DataAreValid())
                {
                    if (_animalsRep.UpdateAnimal(_currentAnimal) > 0)
                    {
                        _viewHelper.ShowToastMessage(R.GetString(Resource.String.MessageAnimalUpdated));
                        OnRaiseActionEvent(_currentAnimal);
                    }
                }
            }
        }

        /// <summary>
        /// A future date is replaced by today's date after a warning. Only the view text is set
        /// here, not _currentAnimal.
        /// </summary>
        public void OnSelectBirthdate(DateTime dateTime)
        {
            if (dateTime > DateTime.Now)
            {
                _viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageDateNotBeInFuture));
                _animalDetailsView.Birthdate = DateTime.Now.ToString("d");
            }
            else
            {
                _animalDetailsView.Birthdate = dateTime.ToString("d");
            }
        }
    }
}
