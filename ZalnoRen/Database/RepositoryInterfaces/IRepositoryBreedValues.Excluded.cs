using System.Data;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Imports take an untyped DataTable, so callers and the implementation must agree on its
    /// columns. Reads are keyed by Bull.
    /// </summary>
    public interface IRepositoryBreedValues
    {
        /// <summary>
        ///     Saves Imported Breed Values into the Database
        /// </summary>
        /// <param name="breedValues"></param>
        /// <returns></returns>
        bool SaveImportedBreedValues(DataTable breedValues);

        /// <summary>
        ///     Returns the BreedValues for the given bull
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        BreedValues GetBreedValues(Bull bull);

        /// <summary>
        /// Checks * returns if the bull has breeding values
        /// </summary>
        /// <param name="bull"></param>
        /// <returns></returns>
        bool HasBreedValues(Bull bull);
    }
}
