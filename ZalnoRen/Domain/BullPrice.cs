/*
 * Pairs a bull with an Id and a price; this price is an int, while Bull.Price is a decimal.
 */
namespace ZalnoRen.Domain
{
	public class BullPrice
	{
		public BullPrice() { }

		public BullPrice(int Id, Bull bull, int price)
		{
			this.Id = Id;
			Bull = bull;
			Price = price;
		}

		public Bull Bull { get; set; }
		public int Id { get; set; }
		public int Price { get; set; }
	}
}
