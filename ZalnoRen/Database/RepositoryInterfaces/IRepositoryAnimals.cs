using System.Collections.Generic;
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// Contract for animal rows. An animal can be found by int id, by ear number plus farm number,
    /// or by ear number alone. UpdateAnimalInsemination identifies the animal by ear and farm
    /// number rather than by id. UpdateAnimal returns int, whereas the other write methods return
    /// bool.
    /// </summary>
    public interface IRepositoryAnimals
    {
        /// <summary>
        /// Saves a new single animal to the database
        /// </summary>
        /// <param name="animal"></param>
        /// <returns></returns>
        bool SaveNewAnimal(Animal animal);

        /// <summary>
        /// Returns the animals for the given farm
        /// </summary>
        /// <param name="farm"></param>
        /// <returns></returns>
        List<Animal> GetAnimalsForCurrentFarm(Farm farm);

        /// <summary>
        /// Gets all animals
        /// </summary>
        /// <returns></returns>
        List<Animal> GetAllAnimals();

        /// <summary>
        /// Returns the Animal with the Given ID
        /// </summary>
        /// <param name="animalId"></param>
        /// <returns></returns>
        Animal GetAnimalWithId(int animalId);

        /// <summary>
        /// Delete all Animals from the Database
        /// </summary>
        /// <returns></returns>
        bool DeleteAllAnimals();

        /// <summary>
        /// Creates new Animal Entries from the Import File
        /// </summary>
        /// <param name="listOfAnimalsToImport"></param>
        /// <returns></returns>
        bool CreateNewAnimalsInDatabase(List<Animal> listOfAnimalsToImport);

        /// <summary>
        /// Saves an imported Animal list in the Database and deletes all other entries
        /// </summary>
        /// <param name="listOfAnimalsToImport"></param>
        /// <returns></returns>
        bool UpdateAnimalsInDatabase(List<Animal> listOfAnimalsToImport);

        /// <summary>
        /// Updates in the Database a single animal 
        /// </summary>
        /// <param name="animal"></param>
        /// <returns></returns>
        int UpdateAnimal(Animal animal);


        /// <summary>
        /// Update an Animal Entry in the Database
        /// </summary>
        /// <param name="earNumber"></param>
        /// <param name="farmNumber"></param>
        /// <param name="dateOfInsemination"></param>
        /// <returns></returns>
        bool UpdateAnimalInsemination(string earNumber, string farmNumber, System.DateTime dateOfInsemination);


        /// <summary>
        /// Returns the Animal for the given Ear and Farm Number
        /// </summary>
        /// <param name="earNumber"></param>
        /// <param name="farmNumber"></param>
        /// <returns></returns>
        Animal GetAnimalWithEarnumberAndFarmnumber(string earNumber, string farmNumber);

        /// <summary>
        /// An ear number alone returns a list, so it can match several animals. Add the farm number
        /// through GetAnimalWithEarnumberAndFarmnumber to get a single Animal.
        /// </summary>
        List<Animal> GetAnimalWithEarnumber(string earNumber);


        /// <summary>
        /// Save a  new Animal from Insemination
        /// </summary>
        /// <param name="animal"></param>
        /// <param name="farm"></param>
        /// <returns></returns>
        bool SaveNewAnimalsFormInsemination(Animal animal,Farm farm);

        /// <summary>
        /// Deletes the Given Animal from the Database
        /// </summary>
        /// <param name="animal"></param>
        /// <returns></returns>
        bool DeleteAnimal(Animal animal);
    }
}
