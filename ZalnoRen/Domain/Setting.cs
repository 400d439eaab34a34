/*
 * Setting is a group, description and value entry identified by Id. The id-less and parameterless
 * constructors leave Id at 0.
 */
namespace ZalnoRen.Domain
{
    public class Setting
    {
        /// <summary>
        /// The capitalised parameter Id is the argument, so this.Id = Id copies it into the
        /// property.
        /// </summary>
        public Setting(int Id, string group, string description, string value)
        {
            this.Id = Id;
            this.Group = group;
            this.Description = description;
            this.Value = value;
        }
        public Setting(string @group, string description, string value)
        {
            this.Group = group;
            this.Description = description;
            this.Value = value;
        }

        /// <summary>
        /// Leaves all strings null and Id 0.
        /// </summary>
        public Setting()
        {
        }

        public string Description { get; set; }
        public string Group { get; set; }
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
