using System.Data;

using ZalnoRen.Domain;

namespace ZalnoRen.Database.RepositoryInterfaces {
	/// <summary>
	/// Contract for storing and reading the breed values imported from the breeding association's
	/// file. All lookups are made per bull.
	/// </summary>
	public interface IRepositoryBreedValues {
		/// <summary>
		/// Importiere die Zuchtwerte von der Datei des Zuchtverbandes in die lokale Datenhaltung
		/// </summary>
		/// <param name="breedValues">Zuchtwerte</param>
		/// <returns>true wenn erfolgreich gespeichert</returns>
		bool SaveImportedBreedValues (DataTable breedValues);

		/// <summary>
		/// Prüfe ob für den Bullen die Zuchtwerte vorhanden sind
		/// </summary>
		/// <param name="bull">Bulle</param>
		/// <returns>true wenn vorhanden</returns>
		bool HasBreedValues (Bull bull);

		/// <summary>
		/// Hole die Zuchtwerte von der Datei des Zuchtverbandes in die lokale Datenhaltung
		/// </summary>
		/// <param name="bull">Bulle</param>
		/// <returns>Die Zuchtwerte</returns>
		BreedValues GetBreedValues (Bull bull);
	}
}
