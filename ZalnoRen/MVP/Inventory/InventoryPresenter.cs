/*
 * Records an inventory entry stamped with the presenter's date. When the view reports it has been
 * created, the date is shown and the presenter is attached. OnSave asks for confirmation, naming
 * the year, only when an inventory already exists, and otherwise saves at once. Both paths save
 * the dataset of the last insemination, the regular technician and the employee number from the
 * settings, and show a toast only on success.
 */
using System;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using Environment = System.Environment;

namespace ZalnoRen.MVP.Inventory
{
	public class InventoryPresenter : IInventoryPresenter
    {
	    private IInventoryView _inventoryView;
        private IViewHelper _viewHelper;

		private RepositoryInventorySqlite _inventoryRep = new RepositoryInventorySqlite();
		private SettingsHelper _settingsHelper = new SettingsHelper();


        /// <summary>
        /// Captured when the presenter is created; the same value is shown in the view and saved,
        /// whatever the time of saving.
        /// </summary>
        private DateTime date = DateTime.Now;


        public InventoryPresenter(IInventoryView inventoryView, IViewHelper viewHelper)
	    {
	        _inventoryView = inventoryView;
	        _viewHelper = viewHelper;
            _inventoryView.MyViewCreated += InitializeView;		   
        }


      

        #region IInventoryPresenter implementation

        private void SetDefaultValues()
        {
            _inventoryView.Date = date;
        }
      
        #endregion

       
        
      

        #region IPresenter

        public object GUI => _inventoryView;

	    public void InitializeView()
	    {
	        SetDefaultValues();
	        _inventoryView.onAttach(this);	       		    	      
	    }
        #endregion

        public void OnSave()
        {
           
			// An existing inventory needs a yes before saving again; no does nothing.
			if (_inventoryRep.CheckForExistingInventory())
			{
                _viewHelper.ShowDialogYesNo(R.GetString(Resource.String.HeaderWarning), string.Format(R.GetString(Resource.String.QuestionInventoryExists), date.Year), R.GetString(Resource.String.ButtonTextYes), R.GetString(Resource.String.ButtonTextNo), () =>
					
            {
					//save inventory
					string currentDataset = _settingsHelper.GetDatasetOfLastInsemination();
					// A failed save shows nothing here; only a successful one shows a toast.
					if(_inventoryRep.SaveInventory(currentDataset,date,_settingsHelper.GetRegularTechnician(),_settingsHelper.GetCurrentNumberOfEmployee()))
					{
						_viewHelper.ShowToastMessage(R.GetString(Resource.String.InventoryEntrySaved));					
					}
            }, () => { });
				
			}else
			{
				//save inventory
				string currentDataset = _settingsHelper.GetDatasetOfLastInsemination();
				if(_inventoryRep.SaveInventory(currentDataset,date,_settingsHelper.GetRegularTechnician(),_settingsHelper.GetCurrentNumberOfEmployee()))
				{
					_viewHelper.ShowToastMessage(R.GetString(Resource.String.InventoryEntrySaved));					
				}				
			}
        }
	}
}
