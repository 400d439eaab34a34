/*
 * Holds the fields that all service records share: process number, dataset, date, technician and
 * farm numbers, plus ear number, status, payment method, fee and timestamp. There are four
 * constructors, short and full, each with or without an id. Service chains to whichever one
 * matches its own constructor.
 */
namespace ZalnoRen.Domain
{
    public class ServiceBase
    {
        /// <summary>
        /// Short form: sets only the identifying fields. EarNumber, DatasetStatus and PaymentMethod
        /// stay null, Fee stays 0 and Timestamp stays default(DateTime).
        /// </summary>
        public ServiceBase(int id, string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber)
        {
            this.Id = id;
            this.ProcessNumber = processNumber;
            this.Dataset = dataset;
            this.Date = date;
            this.TechnicianNumber = technicianNumber;
            this.FarmNumber = farmNumber;
        }
        /// <summary>
        /// Short form without an id, so Id keeps 0 as well as the other defaults of the short form.
        /// </summary>
        public ServiceBase(string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber)
        {
            this.ProcessNumber = processNumber;
            this.Dataset = dataset;
            this.Date = date;
            this.TechnicianNumber = technicianNumber;
            this.FarmNumber = farmNumber;
        }
        /// <summary>
        /// Full form: sets every property, including Id.
        /// </summary>
        public ServiceBase(int id, string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset datasetStatus, Codeset paymentMethod, decimal fee, System.DateTime timestamp)
        {
            this.Id = id;
            this.ProcessNumber = processNumber;
            this.Dataset = dataset;
            this.Date = date;
            this.TechnicianNumber = technicianNumber;
            this.FarmNumber = farmNumber;

            this.EarNumber = earNumber;
            this.DatasetStatus = datasetStatus;
            this.PaymentMethod = paymentMethod;
            this.Fee = fee;
            this.Timestamp = timestamp;
        }
        /// <summary>
        /// Full form without an id, so Id reads 0 until it is assigned.
        /// </summary>
        public ServiceBase(string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset datasetStatus, Codeset paymentMethod, decimal fee, System.DateTime timestamp)
        {
            this.ProcessNumber = processNumber;
            this.Dataset = dataset;
            this.Date = date;
            this.TechnicianNumber = technicianNumber;
            this.FarmNumber = farmNumber;

            this.EarNumber = earNumber;
            this.DatasetStatus = datasetStatus;
            this.PaymentMethod = paymentMethod;
            this.Fee = fee;
            this.Timestamp = timestamp;
        }

        public string Dataset { get; set; }
        public Codeset DatasetStatus { get; set; }
        public System.DateTime Date { get; set; }
        public string EarNumber { get; set; }
        public string FarmNumber { get; set; }
        public decimal Fee { get; set; }
        /// <summary>
        /// This is 0 when one of the id-less constructors was used.
        /// </summary>
        public int Id { get; set; }
        public Codeset PaymentMethod { get; set; }
        public string ProcessNumber { get; set; }
        public string TechnicianNumber { get; set; }
        /// <summary>
        /// This stays default(DateTime) when one of the short constructors was used.
        /// </summary>
        public System.DateTime Timestamp { get; set; }
    }
}
