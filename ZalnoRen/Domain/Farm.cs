/*
 * Holds a farm's master data: number, name, address, optional phone numbers, a regular technician
 * and several settings. Those settings are stored as Codeset entries rather than as plain values.
 * Four constructors cover the combinations of with or without Id and with or without phone
 * numbers, and anything not passed keeps its default. No value is checked, so null codesets or a
 * null technician are stored as given.
 */
namespace ZalnoRen.Domain
{
    public class Farm
    {
        public Farm() { }

        /// <summary>
        /// Phone numbers are taken mobile first, then fixed line. Both are strings, so swapping the
        /// arguments compiles and stores them the wrong way round.
        /// </summary>
        public Farm(int id, string number, string name, string street, string countryCode, string zip, string district, string city,
                    Codeset farmStatus, Codeset paymentMethod, User regularTechnician, Codeset isMemberOfMlp, Codeset useTestBulls, Codeset paidBy, string mobilePhonenumber, string fixedLinePhonenumber)
        {
            Id = id;
            Number = number;
            Name = name;
            Street = street;
            CountryCode = countryCode;
            Zip = zip;
            District = district;
            City = city;
            // The parameter farmStatus is stored in Status.
            Status = farmStatus;
            PaymentMethod = paymentMethod;
            RegularTechnician = regularTechnician;
            IsMemberOfMlp = isMemberOfMlp;
            UseTestBulls = useTestBulls;
            PaidBy = paidBy;
            FixedLinePhonenumber = fixedLinePhonenumber;
            MobilePhonenumber = mobilePhonenumber;
        }

        /// <summary>
        /// Id stays 0; otherwise this matches the constructor above.
        /// </summary>
        public Farm(string number, string name, string street, string countryCode, string zip, string district, string city,
                    Codeset farmStatus, Codeset paymentMethod, User regularTechnician, Codeset isMemberOfMlp, Codeset useTestBulls, Codeset paidBy, string mobilePhonenumber, string fixedLinePhonenumber)
        {
            Number = number;
            Name = name;
            Street = street;
            CountryCode = countryCode;
            Zip = zip;
            District = district;
            City = city;
            Status = farmStatus;
            PaymentMethod = paymentMethod;
            RegularTechnician = regularTechnician;
            IsMemberOfMlp = isMemberOfMlp;
            UseTestBulls = useTestBulls;
            PaidBy = paidBy;
            FixedLinePhonenumber = fixedLinePhonenumber;
            MobilePhonenumber = mobilePhonenumber;
        }

        /// <summary>
        /// Both phone numbers stay null here.
        /// </summary>
        public Farm(int id, string number, string name, string street, string countryCode, string zip, string district, string city,
        Codeset farmStatus, Codeset paymentMethod, User regularTechnician, Codeset isMemberOfMlp, Codeset useTestBulls, Codeset paidBy)
        {
            Id = id;
            Number = number;
            Name = name;
            Street = street;
            CountryCode = countryCode;
            Zip = zip;
            District = district;
            City = city;
            Status = farmStatus;
            PaymentMethod = paymentMethod;
            RegularTechnician = regularTechnician;
            IsMemberOfMlp = isMemberOfMlp;
            UseTestBulls = useTestBulls;
            PaidBy = paidBy;
        }

        /// <summary>
        /// Id stays 0 and both phone numbers stay null.
        /// </summary>
        public Farm(string number, string name, string street, string countryCode, string zip, string district, string city,
                    Codeset farmStatus, Codeset paymentMethod, User regularTechnician, Codeset isMemberOfMlp, Codeset useTestBulls, Codeset paidBy)
        {
            Number = number;
            Name = name;
            Street = street;
            CountryCode = countryCode;
            Zip = zip;
            District = district;
            City = city;
            Status = farmStatus;
            PaymentMethod = paymentMethod;
            RegularTechnician = regularTechnician;
            IsMemberOfMlp = isMemberOfMlp;
            UseTestBulls = useTestBulls;
            PaidBy = paidBy;
        }

        public string City { get; set; }
        public string CountryCode { get; set; }
        public string District { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Membership is a Codeset, not a bool, so its meaning comes from the fields of the
        /// referenced entry; UseTestBulls and PaidBy work the same way.
        /// </summary>
        public Codeset IsMemberOfMlp { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public Codeset PaymentMethod { get; set; }
        public Codeset PaidBy { get; set; }
        /// <summary>
        /// Holds a User object, whereas Charge and Process refer to related records only by number
        /// strings.
        /// </summary>
        public User RegularTechnician { get; set; }
        public Codeset Status { get; set; }
        public string Street { get; set; }
        public Codeset UseTestBulls { get; set; }
        public string Zip { get; set; }
        public string FixedLinePhonenumber { get; set; }
        public string MobilePhonenumber { get; set; }
    }
}
