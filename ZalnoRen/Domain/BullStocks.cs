/*
 * Records an amount of one bull's charge, optionally tied to a farm. The constructors differ in
 * whether Id and Farm are set.
 */
namespace ZalnoRen.Domain
{
	public class BullStocks
	{
		public BullStocks() { }

		public BullStocks(int Id, Bull bull, Farm farm, string chargeNumber, int amount)
		{
			this.Id = Id;
			Bull = bull;
			Farm = farm;
			ChargeNumber = chargeNumber;
			Amount = amount;
		}

        /// <summary>
        /// Farm stays null here.
        /// </summary>
        public BullStocks(Bull bull, string chargeNumber, int amount)
		{
			Id = Id;
			Bull = bull;
			ChargeNumber = chargeNumber;
			Amount = amount;
		}

		/// <summary>
		/// Id stays 0, while bull, farm, charge number and amount are taken as given.
		/// </summary>
		public BullStocks(Bull bull, Farm farm, string chargeNumber, int amount)
		{
            Bull = bull;
            Farm = farm;
			ChargeNumber = chargeNumber;
			Amount = amount;
		}
		public int Amount { get; set; }
		public Bull Bull { get; set; }
		public string ChargeNumber { get; set; }
		public Farm Farm { get; set; }
		public int Id { get; set; }
	}
}
