/*
 * Loads the breed values of the bull in SelectedBull and passes them, with the bull, to the view
 * when the view raises MyViewCreated. If no bull is set, or the repository returns null for it,
 * the presenter raises ReturnToListOfBulls so that its owner can switch back to the bull list. The
 * owner must assign SelectedBull after construction and before the view raises its creation event,
 * because that is the only point where it is read.
 */
using System;
using log4net;

using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.MVP.BreedValues
{
    public class BreedValuesPresenter : IBreedValuesPresenter
    {
        IBreedValuesView _breedValuesView;

        RepositoryBreedValuesSqlite _breedRep = new RepositoryBreedValuesSqlite();
        IViewHelper _viewHelper;
        public Bull SelectedBull;
        
        ILog _logger = LogManager.GetLogger("BreedValuesPresenter");
        public BreedValuesPresenter(IBreedValuesView _breedValuesView, IViewHelper _viewHelper)
        {
            this._breedValuesView = _breedValuesView;
            this._viewHelper = _viewHelper;
            // Initialization is driven by the view: nothing is loaded in the constructor, only
            // when MyViewCreated fires.
            this._breedValuesView.MyViewCreated += InitializeView;
        }

        #region IPresenter Implementation

        public void OnBackToBullSelection()
        {
            ReturnToListOfBulls?.Invoke();
        }
        #endregion

        #region Events
        public event Action ReturnToListOfBulls;
        #endregion

        #region IPresenter Members
        public void InitializeView()
        {
            SetDefaultValues();
            // onAttach runs after SetDefaultValues, so the view is attached even when a return to
            // the bull list was already requested.
            _breedValuesView.onAttach(this);
        }
        private void SetDefaultValues()
        {
            if (SelectedBull != null)
            {
                Domain.BreedValues values = _breedRep.GetBreedValues(SelectedBull);
                _logger.InfoFormat("Zuchtwerte wurden gefunden:{0}", values);
                if (values != null)
                {
                    _breedValuesView.ShowBreedValues(values, SelectedBull);
                }
                else
                {
                    OnBackToBullSelection();
                }
            }
            else
            {
                OnBackToBullSelection();
            }            
        }

        public object GUI
        {
            get { return _breedValuesView; }
        }
        #endregion
    }
}
