using System;
using System.Collections.Generic;
using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoriesSQLite
{
    /// <summary>
    /// Contract for stored services. IsCurrentServiceInTheDatabase passes serviceId by ref, so the
    /// caller must assign it before the call and read the database id from it afterwards.
    /// AmountOfSendServicesInTimeIntervall takes nullable bounds, so either bound may be passed as
    /// null. GetLastServiceForAnimal has two overloads, and the one taking a serviceId is a
    /// separate lookup. GetPenaltimateServiceForAnimal likewise takes an extra id. The bulk save
    /// and update methods return bool as their only success signal.
    /// </summary>
    public interface IRepositoryServices
    {
        /// <summary>
        ///     Saves new ImportedServices and ServiceFee into the Database
        /// </summary>
        /// <param name="listOfServices"></param>
        /// <returns></returns>
        bool SaveNewImportedServices(List<Service> listOfServices);

        /// <summary>
        /// Updates an exisiting ImportedService in the Database
        /// </summary>
        /// <param name="listOfServices"></param>
        /// <returns></returns>
        bool UpdateListOfExisitingServices(List<Service> listOfServices);

        /// <summary>
        /// Returns True if the entry is already in the database or false if not. Also writes the database id int the ref
        /// </summary>
        /// <param name="datasetNumber"></param>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        bool IsCurrentServiceInTheDatabase(string datasetNumber, ref int serviceId);

        /// <summary>
        ///     Saves a new Current Service into the Database
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        bool SaveNewService(Service service);

        /// <summary>
        ///     Updates an Exisitng Current Service into the Database
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        bool UpdateExisitingService(Service service);


        /// <summary>
        ///     Gets the Visitor Service Fee for the given Process
        /// </summary>
        /// <param name="process"></param>
        /// <returns>Service or null in an Error or not hit</returns>
        Service GetVisitorServiceFee(Process process);


        /// <summary>
        ///     Returns the amount of services in the given process
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        int GetServicesCountInProcess(Process process);


        /// <summary>
        ///     Gets the last executed Service for the given Animal
        /// </summary>
        /// <param name="animal"></param>
        /// <returns></returns>
        Service GetLastServiceForAnimal(Animal animal);

        /// <summary>
        /// Checks if the process has only one visitor fee and this fee has been canceled. This is used to retrieve the complete cow list in the CowSelectionList
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        bool ProcessHasOnlyCanceledVisitorFee(Process process);

        /// <summary>
        /// Returns the amount of services in a certain intervall
        /// </summary>
        /// <param name="dateMin"></param>
        /// <param name="dateMax"></param>
        /// <returns></returns>
        int AmountOfSendServicesInTimeIntervall(DateTime? dateMin, DateTime? dateMax);


        /// <summary>
        /// Returns the Penaltimate Service for the Given Animal
        /// </summary>
        /// <param name="currentAnimal"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Service GetPenaltimateServiceForAnimal(Animal currentAnimal, int id);

        /// <summary>
        /// Returns the Service for the Given Animal
        /// </summary>
        /// <param name="animal"></param>
        /// <param name="serviceId"></param>
        /// <returns></returns>

        Service GetLastServiceForAnimal(Animal animal, int serviceId);
    }
}
