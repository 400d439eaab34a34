/*
 * Exposes one event carrying an int, named for a selected row.
 */
using System;

namespace ZalnoRen.MVP.AnimalLactation
{
    public interface IViewRecommendedCopulation
    {
        event Action<int> RaiseSelectedRow;
    }
}
