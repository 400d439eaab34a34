/*
 * Ties a charge number to a bull, a container and optionally a farm. All of these are referenced
 * by number strings rather than by object references.
 */
namespace ZalnoRen.Domain
{
    public class Charge
    {
        public Charge() { }
        /// <summary>
        /// FarmNumber stays null. The parameter container is stored in ContainerNumber.
        /// </summary>
        public Charge(int Id, string bullNumber,string chargeNumber, string container)
        {
			this.Id = Id;
            BullNumber = bullNumber;
			ChargeNumber = chargeNumber;
			ContainerNumber = container;
        }
        public Charge(int Id, string bullNumber,string chargeNumber, string container, string farmNumber)
        {
			this.Id = Id;
            BullNumber = bullNumber;
			ChargeNumber = chargeNumber;
			ContainerNumber = container;
			FarmNumber = farmNumber;
        }
        public int Id { get; set; }
        public string BullNumber { get; set; }
        public string ChargeNumber { get; set; }
        public string ContainerNumber { get; set; }
        public string FarmNumber { get; set; }
    }
}
