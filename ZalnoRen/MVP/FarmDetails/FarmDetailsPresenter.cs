/*
 * Shows the fields of a single farm in a details view and signals when the user wants to return to
 * the farm list. The constructor hooks InitializeView to the view's MyViewCreated event, so
 * CurrentFarm has to be assigned before the view raises it. InitializeView first copies the farm's
 * values into the view and then attaches the presenter. OnBackToFarmSelection raises
 * ReturnToListOfFarms, which FarmsOverviewPresenter handles by switching back to the overview.
 */
using System;
using ZalnoRen.Domain;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.FarmDetails
{
	public class FarmDetailsPresenter : IFarmDetailsPresenter
    {
	    private Farm _currentFarm;
        private IFarmDetailsView _farmDetailsView;
        private IViewHelper _viewHelper;

        public FarmDetailsPresenter(IFarmDetailsView farmDetailsView, IViewHelper viewHelper)
	    {
            _farmDetailsView = farmDetailsView;
	        _viewHelper = viewHelper;
            // Filling the view is deferred until the view reports it has been created.
            _farmDetailsView.MyViewCreated += InitializeView;		   
        }

        public event Action ReturnToListOfFarms;

		#region IViewPresenter implementation

		/// <summary>
		/// Must be set before MyViewCreated fires; if it is still null then, SetDefaultValues
		/// leaves every field of the view unset.
		/// </summary>
		public Farm CurrentFarm { get { return _currentFarm; } set { _currentFarm = value; } }
		

        private void SetDefaultValues()
        {
            if (_currentFarm != null && _farmDetailsView != null)
            {
                _farmDetailsView.Name = _currentFarm.Name;			
				_farmDetailsView.Number = _currentFarm.Number;
				_farmDetailsView.District = _currentFarm.District;
				_farmDetailsView.Street = _currentFarm.Street;
				_farmDetailsView.Zip = _currentFarm.Zip;
				_farmDetailsView.City = _currentFarm.City;
                // Optional references become an empty string when they are null, so the view never
                // receives null for these fields.
                _farmDetailsView.MethodOfPayment = _currentFarm.PaymentMethod != null ? _currentFarm.PaymentMethod.Description : "";
                _farmDetailsView.RegularTechnicianNumber = _currentFarm.RegularTechnician != null ? _currentFarm.RegularTechnician.PersonalNumber : "";
                _farmDetailsView.UsesEvaluatedBulls = _currentFarm.UseTestBulls != null ? _currentFarm.UseTestBulls.Description : "";
                _farmDetailsView.IsMemberOfMlp = _currentFarm.IsMemberOfMlp != null ? _currentFarm.IsMemberOfMlp.Description : "";
                // PaidBy is shown through SpecialValue, unlike the neighbouring lookups, which
                // show Description.
                _farmDetailsView.PaidBy = _currentFarm.PaidBy != null ? _currentFarm.PaidBy.SpecialValue : "";
				_farmDetailsView.FixedLinePhonenumber = _currentFarm.FixedLinePhonenumber;
				_farmDetailsView.MobilePhonenumber = _currentFarm.MobilePhonenumber;
                // Shows "gelöscht" only when the status name equals that exact constant; any other
                // status shows an empty string.
                _farmDetailsView.FarmStatus = _currentFarm.Status.Name == ("KZ_BETRIEBSSTATUS_GELOESCHT") ? "gelöscht" : string.Empty;
            }
        }

        #endregion


        #region IPresenter

        public object GUI => _farmDetailsView;

	    public void InitializeView()
	    {
	        // Values are written before onAttach, so the view already holds the farm data when it
	        // gets the presenter.
	        SetDefaultValues();
	        _farmDetailsView.onAttach(this);	       		    	      
	    }
        #endregion

        public void OnBackToFarmSelection()
        {
            // With no subscriber, pressing back does nothing.
            if (ReturnToListOfFarms != null)
            {
                ReturnToListOfFarms();
            }
        }
	}
}
