/*
 * Holds four integer figures for one bull number and name, split by container versus shelf and by
 * free versus prepaid stock. The two constructors differ only in whether Id is set.
 */
namespace ZalnoRen.Domain
{
    public class BullStorage
	{
        public BullStorage()
        {
        }

        /// <summary>
        /// Id stays 0. The order is container then shelf for free stock, then the same pair for
        /// prepaid stock; because all four are ints, swapping two of them still compiles.
        /// </summary>
        public BullStorage(string bullNumber, string bullName, int containerFree, int shelfFree, int containerPrepaid, int shelfPrepaid)
        {
            BullNumber = bullNumber;
            BullName = bullName;
            ContainerFree = containerFree;
            ShelfFree = shelfFree;
            ContainerPrepaid = containerPrepaid;
            ShelfPrepaid = shelfPrepaid;
        }

        public BullStorage(int id, string bullNumber, string bullName, int containerFree, int shelfFree, int containerPrepaid, int shelfPrepaid)
        {
            Id = id;
            BullNumber = bullNumber;
            BullName = bullName;
            ContainerFree = containerFree;
            ShelfFree = shelfFree;
            ContainerPrepaid = containerPrepaid;
            ShelfPrepaid = shelfPrepaid;
        }
        public string BullName { get; set; }
        public string BullNumber { get; set; }
        public int ContainerFree { get; set; }
        public int ContainerPrepaid { get; set; }
        public int Id { get; set; }
        public int ShelfFree { get; set; }
        public int ShelfPrepaid { get; set; }
    }
}
