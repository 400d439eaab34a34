/*
 * Records one export run: the smallest and biggest dataset identifiers as strings, counts of
 * inseminations, services and movements, a timestamp and the technician's personal number. The
 * constructors differ only in whether Id is set.
 */
using System;

namespace ZalnoRen.Domain
{
    public class ExportProtocol
    {
        /// <summary>
        /// The parameter amountOfSrvices is stored in AmountOfServices.
        /// </summary>
        public ExportProtocol(int id, string smallestDataset, string biggestDataset, int amountOfInseminations, int amountOfSrvices, int amountOfMovements, DateTime timestamp, string technician)
        {
            Id = id;
            SmallestDataset = smallestDataset;
            BiggestDataset = biggestDataset;
            AmountOfInseminations = amountOfInseminations;
            AmountOfServices = amountOfSrvices;
            AmountOfMovements = amountOfMovements;
            TimeStamp = timestamp;
            PersonalNumberOfTechnician = technician;
        }

        /// <summary>
        /// Id stays 0; every other value is taken as given.
        /// </summary>
        public ExportProtocol(string smallestDataset, string biggestDataset, int amountOfInseminations, int amountOfSrvices, int amountOfMovements, DateTime timestamp, string technician)
        {
            SmallestDataset = smallestDataset;
            BiggestDataset = biggestDataset;
            AmountOfInseminations = amountOfInseminations;
            AmountOfServices = amountOfSrvices;
            AmountOfMovements = amountOfMovements;
            TimeStamp = timestamp;
            PersonalNumberOfTechnician = technician;
        }

        /// <summary>
        /// All counts stay 0, the strings stay null and TimeStamp stays DateTime.MinValue.
        /// </summary>
        public ExportProtocol()
        {
        }

        public int AmountOfInseminations { get; set; }
        public int AmountOfMovements { get; set; }
        public int AmountOfServices { get; set; }
        public string BiggestDataset { get; set; }
        public int Id { get; set; }
        public string PersonalNumberOfTechnician { get; set; }
        public string SmallestDataset { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
