/*
 * Shows one movement's delivery order: a table of every movement stored under the same delivery
 * order number, plus the movement type, number and date. The caller must set CurrentMovement after
 * construction and before the view raises MyViewCreated. InitializeView, wired to that event in
 * the constructor, fills the view only when CurrentMovement is set. Leaving the screen is
 * signalled through ReturnToListOfMovements, which the overview presenter handles by recreating
 * its own view.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Database.RepositoriesSQLite;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.MVP.MovementDetails
{
    public class MovementDetailsPresenter : IMovementDetailsPresenter
    {
        #region VAR

        private MovementBase _currentMovement;
        private Codeset _currentMovementType;
        private IMovementDetailsView _movementDetailsView;
        private RepositoryMovementsSqlite _movementRep = new RepositoryMovementsSqlite();
        private IViewHelper _viewHelper;
        private List<TableHeaderColumn> headerForMovementsTable;
        private List<TableContentRow> rowsForMovementsTable;

        #endregion VAR

        #region CONSTRUCTORS

        public MovementDetailsPresenter(IMovementDetailsView movementDetailsView, IViewHelper viewHelper)
        {
            _movementDetailsView = movementDetailsView;
            _viewHelper = viewHelper;

            // Filling the view waits until the view reports that it has been created.
            _movementDetailsView.MyViewCreated += InitializeView; 
        }

        #endregion CONSTRUCTORS

        #region EVENTHANDLER

        /// <summary>
        /// Raised by OnBackToMovementSelection; the subscriber performs the navigation back.
        /// </summary>
        public event Action ReturnToListOfMovements;

        #endregion EVENTHANDLER

        #region PROPERTIES

        public MovementBase CurrentMovement
        {
            get { return _currentMovement; }
            set { _currentMovement = value; }
        }

        #endregion PROPERTIES

        #region HELPER

        /// <summary>
        /// This method creates the header for the Table View
        /// Number of column is it order number 
        /// </summary>
        private void PrepareHeadersForMovementsTable()
        {
            headerForMovementsTable = new List<TableHeaderColumn>();
            // Four columns with widths 15, 45, 15 and 25, adding up to 100. Their order must match
            // the value order in PrepareRowsForMovementsTable.
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPortion), 15, typeof(int), TextAlign.LEFT, false, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBull), 45, typeof(int), TextAlign.LEFT, false, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldBreed), 15, typeof(string), TextAlign.LEFT, false, 0));
            headerForMovementsTable.Add(new TableHeaderColumn(R.GetString(Resource.String.FieldPrice), 25, typeof(string), TextAlign.RIGHT, false, 0));
        }

        private void PrepareRowsForMovementsTable()
        {
            rowsForMovementsTable = new List<TableContentRow>();

            // Loads every movement sharing the current movement's delivery order number, so the
            // table lists the whole order rather than only the selected movement.
            var movements = _movementRep.GetMovementsByDeliveryOrder(_currentMovement.NumberOfDeliveryOrder);
            List<string> values = new List<string>();
            foreach (MovementOfAnyType movement in movements)
            {
                if (movement != null)
                {
                    // A new list is created for every row, so no two rows share one values list.
                    values = null;
                    values = new List<string>();
                    values.Add(movement.Portions.ToString());
                    values.Add(movement.Bull.Name);
                    values.Add(movement.Bull.Breed);
                    // C2 gives currency with two decimals and the current culture's symbol and
                    // separators, e.g. 12.5 shows as 12.50 or 12,50.
                    values.Add(movement.Bull.Price.ToString("C2")); //use the correct currency
                    // Rows are keyed by movement Id; null entries from the repository are skipped
                    // above.
                    rowsForMovementsTable.Add(new TableContentRow(movement.Id, values));
                }
            }
        }

        private void SetDefaultValues()
        {
            // Does nothing unless both the movement and the view exist, so the view stays empty if
            // CurrentMovement was never set.
            if (_currentMovement != null && _movementDetailsView != null)
            {
                PrepareHeadersForMovementsTable();
                PrepareRowsForMovementsTable();

                // The type is looked up with the movement's Id, and its Description fills the type
                // field.
                _currentMovementType = _movementRep.GetMovementTypeById(_currentMovement.Id);
                _movementDetailsView.ShowTableOfMovements(rowsForMovementsTable, headerForMovementsTable);
                _movementDetailsView.MovementType = _currentMovementType.Description;
                _movementDetailsView.Number = _currentMovement.NumberOfDeliveryOrder;
                _movementDetailsView.Date = _currentMovement.Date;
            }
        }

        #endregion HELPER

        #region LOGIC
        
        public object GUI
        {
            get { return _movementDetailsView; }
        }

        public void InitializeView()
        {
            // Values are pushed before onAttach, so the view already holds the table and fields
            // when the presenter is attached.
            SetDefaultValues();
            _movementDetailsView.onAttach(this);
        }

        public void OnBackToMovementSelection()
        {
            // Without a subscriber nothing happens and the screen stays as it is.
            if (ReturnToListOfMovements != null)
            {
                ReturnToListOfMovements();
            }
        }

        #endregion LOGIC
    }
}
