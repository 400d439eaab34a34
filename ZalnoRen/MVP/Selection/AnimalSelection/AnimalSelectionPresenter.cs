/*
 * Shows one farm's animals in a four-column table, reports the user's choice through events and
 * lets the user delete, edit or create animals. The view's MyViewCreated event triggers
 * InitializeView, which attaches this presenter and then loads the sorting, title and table. Rows
 * are built on a background thread and shown on the UI thread. Editing and creating switch to the
 * animal details screen. Saving or cancelling there calls ReturnToView, which recreates this view
 * and resubscribes InitializeView, so the table is rebuilt with the kept sorting and row position.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.AnimalDetails;
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.Selection.AnimalSelection;

namespace ZalnoRen.MVP.Selection.AnimalSelection
{
    public class AnimalSelectionPresenter : IAnimalSelection, IPresenter
    {
		#region attribute

		private RepositoryAnimalsSqlite _animalRep = new RepositoryAnimalsSqlite();
		private IAnimalDetailsView _animalDetailsView;
		private AnimalDetailsPresenter _animalDetailsPresenter;
		private IAnimalSelectionView _animalSelectionView;
		private IViewHelper _viewHelper;
		private SettingsHelper _settingsHelper = new SettingsHelper();
		/// <summary>
		/// Row position restored after each reload; set to -1 after a delete.
		/// </summary>
		private int currentSelectedPosition = -1;

		private List<TableHeaderColumn> _headerForAnimalsTable;
		private List<TableContentRow> _rowsForAnimalsTable;
		private Farm _currentFarm;
		private TableSortingMode _currentSortingType;
		private IRepositoryCodesets _codesetRep = new RepositoryCodesetsPoolSqlite ();
		#endregion attribute

		#region constructor
		public AnimalSelectionPresenter(IAnimalSelectionView animalSelectionView, IViewHelper viewHelper, Farm farmToFilterAnimals)
        {
            _animalSelectionView = animalSelectionView;
            _viewHelper = viewHelper;
			_currentFarm = farmToFilterAnimals;
            _animalSelectionView.MyViewCreated += this.InitializeView;
        }

		#endregion constructor

		#region implement IAnimalSelection

		public event Action<int> AnimalSelectedAction;
		public event Action<Farm> CreateAnimalAction;
		public event Action AnimalSelectionCanceled;
		#endregion implement IAnimalSelection

		#region private methods
		/// <summary>
		/// Rows are rebuilt from scratch on each call, and a farm with no animals leaves an empty
		/// list. Each row holds the name, the barn number, the country code value and
		/// seven-position ear number joined by a space, and the five-position number, keyed by
		/// animal Id.
		/// </summary>
		private void GetListOfAnimals()
		{
			_rowsForAnimalsTable = new List<TableContentRow>();
			List<Animal> animals = null;
			animals = _animalRep.GetAnimalsForCurrentFarm (_currentFarm);
			if (animals.Count > 0) {
				List<string> row = new List<string> ();

				for (int i = 0; i < animals.Count; i++) {
					row = null;
					row = new List<string> ();
					row.Add (animals [i].Name);
					row.Add (animals [i].BarnNumber);
					row.Add (animals [i].CountryCode.Value + " " + animals [i].SevenPositionsEarNumber);
					row.Add (animals [i].FivePositionsEarNumber);
					_rowsForAnimalsTable.Add (new TableContentRow (animals [i].Id, row));
				}
			}
		}
		private void PrepareHeadersOfAnimalsTable()
		{
			_headerForAnimalsTable = null;
			// Column widths 25 + 17 + 38 + 20 add up to 100.
			_headerForAnimalsTable = new List<TableHeaderColumn>() {
				new TableHeaderColumn(R.GetString(Resource.String.FieldName), 25, typeof(string), TextAlign.LEFT, true),
				new TableHeaderColumn(R.GetString(Resource.String.FieldBarnNumber), 17, typeof(int), TextAlign.LEFT, true),
				new TableHeaderColumn(R.GetString(Resource.String.FieldEarNumber), 38, typeof(int), TextAlign.LEFT, true),
				new TableHeaderColumn(R.GetString(Resource.String.FieldNumber), 20, typeof(int), TextAlign.LEFT, true)
			};
			if (_currentSortingType != null)
			{
				// A saved column index beyond the four columns leaves no column marked.
				if (_headerForAnimalsTable.Count > _currentSortingType.NumberOfColumn)
				{
					_headerForAnimalsTable[_currentSortingType.NumberOfColumn].IsSelectedSortColumn = true;
					_headerForAnimalsTable[_currentSortingType.NumberOfColumn].IsSortAscending = _currentSortingType.AcsColumn;
				}
			}
		}

        private void SetDefaultValues()
        {
            if (_currentFarm == null)
            {
                _viewHelper.SetViewTitle("");
            }
            else
            {
				string title = R.GetString(Resource.String.FieldAnimalSelection) + " " + _currentFarm.Name + "(" + _currentFarm.Number + ")";
                _viewHelper.SetViewTitle(title);
            }

			// Sorting is read from settings only on the first load; later reloads keep the mode
			// the user changed, including its filter text.
			if (_currentSortingType == null)
			{
				TableSortingMode tableSortingType = _settingsHelper.GetListSortingTypeForViewDefinition(ViewDefinitions.AnimalSelection);

				if (tableSortingType != null)
				{
					_currentSortingType = tableSortingType;
				}
				else
				{
					_currentSortingType = new TableSortingMode(ViewDefinitions.AnimalSelection, 0, true);
				}
			}
			// The background thread fills both table fields. The UI callback skips the view when
			// it has been dropped in the meantime, as OnEditAnimal does when switching to details.
			_viewHelper.ProgressBarStart (R.GetString (Resource.String.MessagePreparingData));
			Thread th = new Thread (() => {
				this.PrepareHeadersOfAnimalsTable();
				this.GetListOfAnimals();
				_viewHelper.RunOnUiThread(() => { 
					_viewHelper.ProgressBarStop ();
					if(_animalSelectionView != null)
					{
						_animalSelectionView.ShowTableOfAnimals(_rowsForAnimalsTable, _headerForAnimalsTable, _currentSortingType);
						_animalSelectionView.AnimalCount = _rowsForAnimalsTable.Count.ToString();
						_animalSelectionView.RestoreSelection(this.currentSelectedPosition);
					}
				});
			});
			th.Start ();
        }

        /// <summary>
        /// Drops the details references and recreates the selection view; the new view's creation
        /// event reloads the table.
        /// </summary>
        private void ReturnToView()
        {
            _animalSelectionView = null;
            _animalDetailsView = null;
            _animalDetailsPresenter = null;
            _animalSelectionView = (IAnimalSelectionView)_viewHelper.SwitchView(ViewDefinitions.AnimalSelection, false);
            _animalSelectionView.MyViewCreated += this.InitializeView;
        }
		#endregion private methods

		#region implementation IPresenter
		#region properties
		
		public object GUI { get { return _animalSelectionView; } }
		#endregion properties

		#region methods
		public void InitializeView()
		{
			// Here the view is attached before the data load begins.
			_animalSelectionView.onAttach(this);
			SetDefaultValues ();
		}
		#endregion methods
		#endregion implementation IPresenter

		#region implementation IAnimalSelection

		public void CancelSelection()
		{
		    // With no subscriber, cancelling does nothing.
		    if (AnimalSelectionCanceled != null)
			{
				AnimalSelectionCanceled();
			}
		}
		public void OnAnimalSelected(int animalID)
		{
			// Ids of zero or less are ignored.
			if (animalID > 0)
			{
				if (AnimalSelectedAction != null)
				{
					AnimalSelectedAction(animalID);
  				}
			}
		}
		public void OnDeleteAnimal (int animalId)
		{
			if (animalId > 0) 
			{
				// After confirmation the animal is deleted and navigation is reinitialized unless
				// IsSdkOlderThenLolipop is true. The selection is then cleared and the table
				// reloaded; declining does nothing.
				_viewHelper.ShowDialogYesNo (R.GetString (Resource.String.HeaderWarning), R.GetString (Resource.String.MessageAnimalDelete),
					"Ja", "Nein", 
					delegate { 
						_animalRep.DeleteAnimalWithId (animalId);
						if (!_viewHelper.IsSdkOlderThenLolipop)
						{
							_viewHelper.InitializeNavigation ();
						}
						this.OnSaveSelection(-1);
						this.SetDefaultValues ();
					}, 
					delegate { 
						// nothing 
					});
			}
		}
		public void OnEditAnimal(int animalId)
		{
			Animal animal = null;
			// Ids of zero or less, and unknown ids, do nothing.
			if (animalId > 0)
			{
				animal = _animalRep.GetAnimalWithId(animalId);
			}
			if (animal != null) {
				_animalSelectionView = null;
				_animalDetailsView = null;
				_animalDetailsPresenter = null;
				_animalDetailsView = (IAnimalDetailsView)_viewHelper.SwitchView(ViewDefinitions.AnimalDetails, false);
				// Details open in UPDATE mode; saving or cancelling there returns here.
				_animalDetailsPresenter = new AnimalDetailsPresenter(_animalDetailsView, _viewHelper, ViewMode.UPDATE, true);
				_animalDetailsPresenter.CurrentAnimal = animal;
				_animalDetailsPresenter.AnimalDetailsAction += (Animal a) => { this.ReturnToView(); };
				_animalDetailsPresenter.AnimalDetailsCanceled += () => { this.ReturnToView(); };
			}
		}

		/// <summary>
		/// Saves the current selection.
		/// </summary>
		/// <param name="position">Position.</param>
		public void OnSaveSelection (int position)
		{
			currentSelectedPosition = position;
		}

		public void OnTableSortingModeChanged(TableSortingMode sortingType)
		{
			_currentSortingType = sortingType;
			_settingsHelper.SaveListSortingType(_currentSortingType);
		}

		public void SaveFilterText(string filterText)
		{
			// The filter text is kept on the current sorting mode, which is passed with the table
			// on the next reload; nothing is stored before a sorting mode exists.
			if (_currentSortingType != null)
				_currentSortingType.FilterText = filterText;

		}

		public void OnCreateNewAnimal()
		{
			// The ear number is the SpecialValue of the codeset with group "KZ_LKZ" and value "DE"
			// followed by twelve zeros, and the new animal belongs to the current farm.
			Codeset country = _codesetRep.GetCodesetWithGroupAndValue ("KZ_LKZ", "DE");
			string earnumber = country.SpecialValue + "000000000000";
			AnimalDetails.AnimalDetailsPresenter animalDetailsPresenter = new AnimalDetailsPresenter ((IAnimalDetailsView)_viewHelper.SwitchView (ViewDefinitions.AnimalDetails, false), _viewHelper, ViewMode.CREATE, true);
			animalDetailsPresenter.CurrentAnimal = new Animal (_currentFarm, earnumber, country, String.Empty, String.Empty,"10", String.Empty, String.Empty, null, null);
			animalDetailsPresenter.CurrentAnimal.BicNumberOfFather = "10";
			// Either outcome of the details screen recreates the selection view.
			animalDetailsPresenter.AnimalDetailsAction += (Animal animal) => {
				this.ReturnToView ();
			};
			animalDetailsPresenter.AnimalDetailsCanceled += () => {
				this.ReturnToView ();
			};
		}
		#endregion implementation IAnimalSelection
    }
}
