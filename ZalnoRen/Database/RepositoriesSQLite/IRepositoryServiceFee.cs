using System.Collections.Generic;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Service fees are keyed by the codeset id of a service, not by a service row id.
    /// AddNewServiceFee returns void, so unlike the bulk create it reports no success flag.
    /// </summary>
    public interface IRepositoryServiceFee
    {

        /// <summary>
        /// Deletes all Entries in the ServiceFee table and saved the new ones
        /// </summary>
        /// <param name="listOfCodesets"></param>
        /// <returns></returns>
        bool CreateNewServiceFeesInDatabase(List<ServiceFee> listOfCodesets);

        /// <summary>
        /// Gets the ServiceFee for the given serviceId (Codesetid)
        /// </summary>
        /// <param name="codesetIdOfService"></param>
        /// <returns></returns>
        ServiceFee GetServiceFeeForServiceWithId(int codesetIdOfService);

        /// <summary>
        /// Adds a new service fee to the database or updates an exisiting
        /// </summary>
        /// <param name="service"></param>
        void AddNewServiceFee(ServiceFee service);
    }
}
