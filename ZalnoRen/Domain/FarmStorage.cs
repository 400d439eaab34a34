/*
 * Holds one container and one shelf integer for a farm number and name. The two constructors
 * differ only in whether Id is set.
 */
namespace ZalnoRen.Domain
{
    public class FarmStorage
    {
        public int Id { get; set; }
        public string FarmNumber { get; set; }
        public string FarmName { get; set; }
        public int Container { get; set; }
        public int Shelf { get; set; }

        public FarmStorage()
        {
        }

        /// <summary>
        /// Id stays 0.
        /// </summary>
        public FarmStorage(string farmNumber, string farmName, int container, int shelf)
        {
            FarmNumber = farmNumber;
            FarmName = farmName;
            Container = container;
            Shelf = shelf;
        }

        public FarmStorage(int id, string farmNumber, string farmName, int container, int shelf)
        {
            Id = id;
            FarmNumber = farmNumber;
            FarmName = farmName;
            Container = container;
            Shelf = shelf;
        }
    }
}
