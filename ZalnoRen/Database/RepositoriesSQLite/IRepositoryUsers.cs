using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Contract for users. The single-user lookups return a User reference, so check it for null
    /// before use. DeleteAllUsers returns void, while both import methods return bool. Only the
    /// imports report success.
    /// </summary>
    public interface IRepositoryUsers
    {
        /// <summary>
        ///     Returns a User with the Given Id or null in incase of an error or no hit
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        User GetUserWithId(int userID);


        /// <summary>
        ///     Returns a User with the Given PersonalNumber or null in incase of an error or no hit
        /// </summary>
        /// <param name="personalNumber"></param>
        /// <returns></returns>
        User GetUserWithPersonalNumber(string personalNumber);


        /// <summary>
        ///     Returns the actual Technician who has been selected on the Login Screen
        /// </summary>
        /// <returns>Technician or null in Case of an Error</returns>
        User GetUserFromCurrentSession();


        /// <summary>
        ///     Deletes all Users from the User Table
        /// </summary>
        void DeleteAllUsers();

        /// <summary>
        ///     Creates new Users from the ImportFile
        /// </summary>
        /// <returns></returns>
        bool CreateNewUsersFromImportFile(List<User> listOfUsersToImport);

        /// <summary>
        ///     Save added or updated Users  into the Database
        /// </summary>
        /// <param name="listOfUsersToImport"></param>
        /// <returns></returns>
        bool UpdateUsersFromImportFile(List<User> listOfUsersToImport);
    }
}
