/*
 * Contract for inseminations. Import lists are saved or updated in bulk, and single inseminations
 * are saved or updated. Lookups go by dataset, by date for the last one, or by animal for its last
 * valid one. Unsent inseminations are counted, listed and bounded by their smallest and latest
 * dataset numbers, and sent ones are counted within a nullable date range.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;

namespace ZalnoRen.ImportCSV.inseminationDatasets
{
    public interface IRepositoryInseminations
    {
        bool SaveNewImportedInsemination(List<Insemination> listOfServices);
        /// <summary>
        /// Overloaded for a list here and for a single insemination at the second
        /// UpdateExisitingInsemination; both return a bool.
        /// </summary>
        bool UpdateExisitingInsemination(List<Insemination> listOfServices);
        Insemination GetInseminationWithDataset(string dataset);
        /// <summary>
        /// The bool is the answer, and the id goes back through the ref parameter, which the caller
        /// must assign before the call.
        /// </summary>
        bool IsCurrentInseminationInTheDatabase(string dataset, ref int inseminationId);
        bool SaveNewInsemination(Insemination insemination);
        bool UpdateExisitingInsemination(Insemination insemination);
        Insemination GetLastInseminationWithDate(System.DateTime date);
        Insemination GetLastValidInseminationForAnimal(Animal _currentAnimal);
        List<Insemination> GetNotSendInseminationsForProcess();
        void ResetStatusOfInseminationsToKnown();
        string GetSmallestDatasetNumberOfNotSendInseminationsAndServices();
        string GetLatestDatasetNumberOfNotSendInseminationsAndServices();
        /// <summary>
        /// Either date bound may be null, since both are nullable.
        /// </summary>
        int AmountOfSendInseminationsInTimeIntervall(System.DateTime? dateMin, System.DateTime? dateMax);
        int GetAmountOfNotSendInseminations();
        List<Insemination> GetAllNotSendInseminations();
    }
}
