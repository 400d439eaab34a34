/*
 * Bundles the values chosen for one data entry: charge, container, animal, bull, several codeset
 * choices, lactation counter, final price and representative. It has no logic, and every value is
 * set through its properties.
 */
namespace ZalnoRen.Domain
{
    public class DataEntryArguments
    {
        public string Charge { get; set; }
        public User Container { get; set; }
        public Animal Animal { get; set; }
        public Bull Bull { get; set; }
        public Codeset EmbryoTransferCodeset { get; set; }
        public int LactationCounter { get; set; }
        public Codeset AnimalTypeCodeset { get; set; }
        public Codeset PortionCodeset { get; set; }
        public Codeset PaidByCodeset { get; set; }
        public decimal FinalPrice { get; set; }
        
        public Codeset RepresentativeTypeCodeset { get; set; }
        public User Representative { get; set; }
    }
}
