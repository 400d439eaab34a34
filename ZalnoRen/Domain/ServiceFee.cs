/*
 * Pairs a service codeset with a fee amount and a validity range. ValidTo is nullable, so a fee
 * can have no end date set. The second constructor leaves Id at 0.
 */
namespace ZalnoRen.Domain
{
    public class ServiceFee
    {
        public ServiceFee(int id, Codeset service, decimal amount, System.DateTime validFrom, System.DateTime? validTo)
        {
            this.Id = id;
            this.Service = service;
            this.Amount = amount;
            this.ValidFrom = validFrom;
            this.ValidTo = validTo;
        }
        /// <summary>
        /// Without an id, so Id keeps its default of 0.
        /// </summary>
        public ServiceFee(Codeset service, decimal amount, System.DateTime validFrom, System.DateTime? validTo)
        {
            this.Service = service;
            this.Amount = amount;
            this.ValidFrom = validFrom;
            this.ValidTo = validTo;
        }

        public decimal Amount { get; set; }
        public int Id { get; set; }
        public Codeset Service { get; set; }
        public System.DateTime ValidFrom { get; set; }
        /// <summary>
        /// Nullable, so a fee can carry no end date.
        /// </summary>
        public System.DateTime? ValidTo { get; set; }
    }
}
