/*
 * Movement details contract: read-write type and number, a non-nullable Date, and a movements
 * table shown from rows and headers without a sort mode.
 */
using ZalnoRen.MVP.MvpInterfaces;
using ZalnoRen.MVP.MovementsOverview;
using System.Collections.Generic;
using System;
using ZalnoRen.Domain;

namespace ZalnoRen.MVP.MovementDetails
{
    public interface IMovementDetailsView : IView<IMovementDetailsPresenter>, IFragmentView
    {
        string MovementType { get; set; }

        string Number { get; set; }

        DateTime Date { get; set; }

        void ShowTableOfMovements(List<TableContentRow> rowsForMovementsTable, List<TableHeaderColumn> headerForMovementsTable);
    }
}
