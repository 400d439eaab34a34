using System.Collections.Generic;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Charges are looked up either by bull, user and farm together, or by int id.
    /// </summary>
    public interface IRepositoryCharge
    {
        /// <summary>
        ///     Returns all charges for the given bull, farm and user. Searching for prepaid bullstocks
        /// </summary>
        /// <param name="bull"></param>
        /// <param name="user"></param>
        /// <param name="farm"></param>
        /// <returns></returns>
        List<Charge> GetChargesWithFarmBullContainer(Bull bull, User user, Farm farm);

        /// <summary>
        ///     Returns a charge with the given is
        /// </summary>
        /// <param name="chargeId"></param>
        /// <returns></returns>
        Charge GetChargeWithID(int chargeId);

        /// <summary>
        /// Bulk save. The bool is the only success signal.
        /// </summary>
        bool SaveChargesIntoDB(List<Charge> listOfCharges);
    }
}
