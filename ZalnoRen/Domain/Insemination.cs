/*
 * Describes one insemination as a service. Common service data goes to ServiceBase, and this class
 * adds animal, bull, charge, container, codeset choices and a Send flag. The two short
 * constructors pass only the basic process data to the base, leaving every property declared here
 * at its default. The two full constructors also forward ear number, dataset status, payment
 * method, fee and timestamp to the base, and set the remaining values here.
 */
using System;

namespace ZalnoRen.Domain
{
    public class Insemination : ServiceBase
    {
        /// <summary>
        /// Every property declared in this class stays null, 0 or false.
        /// </summary>
        public Insemination(int id, string processNumber, string dataset, DateTime date, string technicianNumber, string farmNumber)
            : base(id, processNumber, dataset, date, technicianNumber, farmNumber) { }

        public Insemination(string processNumber, string dataset, DateTime date, string technicianNumber, string farmNumber)
            : base(processNumber, dataset, date, technicianNumber, farmNumber) { }

        /// <summary>
        /// The argument order differs from the base order: earNumber, datasetStatus, paymentMethod,
        /// fee and timestamp are picked from scattered positions and passed on. Adding a parameter
        /// therefore means checking both lists.
        /// </summary>
        public Insemination(int id, string processNumber, string dataset, DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset animalType, int counter, string bullNumber, string barnNumber, string animalName, decimal fee, Codeset portion, Codeset representationType, string representative, Codeset paymentMethod, Codeset paidBy, string container, Codeset empryoTransfer, string chargeNumber, Codeset datasetStatus, DateTime timestamp, bool send)
            : base(id, processNumber, dataset, date, technicianNumber, farmNumber, earNumber, datasetStatus, paymentMethod, fee, timestamp)
        {
            Id = id;
            AnimalType = animalType;
            Counter = counter;
            BullNumber = bullNumber;
            BarnNumber = barnNumber;
            AnimalName = animalName;
            Portion = portion;
            RepresentationType = representationType;
            Representative = representative;
            PaidBy = paidBy;
            Container = container;
            // The parameter empryoTransfer is stored in EmbryoTransfer.
            EmbryoTransfer = empryoTransfer;
            ChargeNumber = chargeNumber;
            Send = send;
        }

        /// <summary>
        /// Same as the constructor above without an id; the base constructor without id is chosen.
        /// </summary>
        public Insemination(string processNumber, string dataset, DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset animalType, int counter, string bullNumber, string barnNumber, string animalName, decimal fee, Codeset portion, Codeset representationType, string representative, Codeset paymentMethod, Codeset paidBy, string container, Codeset empryoTransfer, string chargeNumber , Codeset datasetStatus, DateTime timestamp, bool send)
            : base(processNumber, dataset, date, technicianNumber, farmNumber, earNumber, datasetStatus, paymentMethod, fee, timestamp)
        {
            AnimalType = animalType;
            Counter = counter;
            BullNumber = bullNumber;
            BarnNumber = barnNumber;
            AnimalName = animalName;
            Portion = portion;
            RepresentationType = representationType;
            Representative = representative;
            PaidBy = paidBy;
            Container = container;
            EmbryoTransfer = empryoTransfer;
            ChargeNumber = chargeNumber;
            Send = send;
        }

        public string AnimalName { get; set; }
        public Codeset AnimalType { get; set; }
        public string BarnNumber { get; set; }
        public string BullNumber { get; set; }
        public string ChargeNumber { get; set; }
        public string Container { get; set; }
        public int Counter { get; set; }
        public Codeset EmbryoTransfer { get; set; }
        public Codeset Portion { get; set; }    
        public Codeset PaidBy { get; set; }
        public Codeset RepresentationType { get; set; }
        /// <summary>
        /// A plain string, while RepresentationType beside it is a Codeset.
        /// </summary>
        public string Representative { get; set; }
        public bool Send { get; set; }
    }                                                               
}
