/*
 * Extends ServiceBase with the service-specific codesets (base price, service and time-unit order
 * numbers, reason), a time unit, an amount and a send flag. Each constructor chains to the
 * ServiceBase constructor with the same shape, with or without an id. The short forms set only the
 * six base fields. SpecialValue, RepresentationType and Representative are never set by a
 * constructor, so callers must assign them afterwards.
 */
namespace ZalnoRen.Domain
{
    public class Service : ServiceBase
    {
        /// <summary>
        /// Sets only the base fields, so every Service-specific property keeps its default (null, 0
        /// or false).
        /// </summary>
        public Service(int id, string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber)
        : base(id, processNumber, dataset, date, technicianNumber, farmNumber)
        {
        }
        /// <summary>
        /// Same as the short form above but without an id, so Id keeps its default of 0.
        /// </summary>
        public Service(string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber) : base(processNumber, dataset, date, technicianNumber, farmNumber)
        {
        }
        /// <summary>
        /// The parameters run fee, paymentMethod, timestamp, but the base constructor takes
        /// paymentMethod, fee, timestamp. The call reorders them, so callers must follow this
        /// signature and not the base one.
        /// </summary>
        public Service(int id, string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset orderNumberBasePrice, Codeset orderNumberService, Codeset orderNumberTimeUnit, int timeUnit, Codeset reason, Codeset datasetStatus, decimal fee, Codeset paymentMethod, System.DateTime timestamp, int amount, bool send)
        : base(id, processNumber, dataset, date, technicianNumber, farmNumber, earNumber, datasetStatus, paymentMethod, fee, timestamp)
        {
            this.OrderNumberBasePrice = orderNumberBasePrice;
            this.OrderNumberService = orderNumberService;
            this.OrderNumberTimeUnit = orderNumberTimeUnit;
            this.Reason = reason;
            this.Amount = amount;
            this.TimeUnit = timeUnit;
            this.Send = send;
        }
        /// <summary>
        /// Id-less counterpart of the full constructor, so Id stays 0 until it is assigned.
        /// </summary>
        public Service(string processNumber, string dataset, System.DateTime date, string technicianNumber, string farmNumber, string earNumber, Codeset orderNumberBasePrice, Codeset orderNumberService, Codeset orderNumberTimeUnit, int timeUnit, Codeset reason, Codeset datasetStatus, decimal fee, Codeset paymentMethod, System.DateTime timestamp, int amount, bool send) : base(processNumber, dataset, date, technicianNumber, farmNumber, earNumber, datasetStatus, paymentMethod, fee, timestamp)
        {
            this.OrderNumberBasePrice = orderNumberBasePrice;
            this.OrderNumberService = orderNumberService;
            this.OrderNumberTimeUnit = orderNumberTimeUnit;
            this.TimeUnit = timeUnit;
            this.Reason = reason;
            this.Amount = amount;
            this.Send = send;
        }

        public int Amount { get; set; }
        public Codeset OrderNumberBasePrice { get; set; }
        public Codeset OrderNumberService { get; set; }
        public Codeset OrderNumberTimeUnit { get; set; }
        public Codeset Reason { get; set; }
        /// <summary>
        /// No constructor sets this, so it reads 0 until assigned.
        /// </summary>
        public int SpecialValue { get; set; }
        public int TimeUnit { get; set; }
        public bool Send { get; set; }

        /// <summary>
        /// These two are set only through their setters, so they are null after construction.
        /// </summary>
        public Codeset RepresentationType { get; set; }
        public string Representative { get; set; }
    }
}
