/*
 * User holds a name, personal number, farm number, inseminator type and Id. The constructors
 * differ only in which of these they fill, and any field they skip keeps its default.
 */
namespace ZalnoRen.Domain
{
    public class User
    {
        public User()
        {
        }

        /// <summary>
        /// The ownsFarm argument is stored in FarmNumber.
        /// </summary>
        public User(int id, string name, string personalNumber, string ownsFarm, Codeset inseminatorType)
        {
            this.Id = id;
            this.Name = name;
            this.PersonalNumber = personalNumber;
            this.FarmNumber = ownsFarm;
            this.InseminatorType = inseminatorType;
        }

        /// <summary>
        /// Sets only the name and personal number. FarmNumber and InseminatorType stay null and Id
        /// stays 0.
        /// </summary>
        public User(string name, string personalNumber)
        {
            this.Name = name;
            this.PersonalNumber = personalNumber;
        }

        /// <summary>
        /// firstName goes into Name and inseminationType into InseminatorType. Id stays 0.
        /// </summary>
        public User(string firstName, string personalNumber, string ownsFarm, Codeset inseminationType)
        {
            this.Name = firstName;
            this.PersonalNumber = personalNumber;
            this.FarmNumber = ownsFarm;
            this.InseminatorType = inseminationType;
        }
        public string FarmNumber { get; set; }
        public int Id { get; set; }
        public Codeset InseminatorType { get; set; }
        public string Name { get; set; }
        public string PersonalNumber { get; set; }
    }
}
