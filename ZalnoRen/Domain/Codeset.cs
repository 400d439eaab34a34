/*
 * Represents one code table entry, identified by Group and Name and carrying a Value. Other domain
 * types use it wherever a status, type or choice is stored. Three constructors fill progressively
 * more fields, and the parameterless one leaves everything at its defaults. IsCodesetOfRuw is an
 * alias of IsCodesetOfPellevik, so both always read the same value.
 */
namespace ZalnoRen.Domain
{
    public class Codeset
    {
        /// <summary>
        /// Only id, group, name and value are set. IsActive and both flags stay false, and the
        /// descriptions and SpecialValue stay null.
        /// </summary>
        public Codeset(int codesetId, string group, string name, string value)
        {
            Id = codesetId;
            Group = group;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The parameter codesetValueSpecial is stored in SpecialValue.
        /// </summary>
        public Codeset(int id, string group, string name, string value, string codesetValueSpecial, string shortDescription, string description, bool active, bool isCodesetOfPellevik)
        {
            Id = id;
            Group = group;
            Name = name;
            Description = description;
            ShortDescription = shortDescription;
            SpecialValue = codesetValueSpecial;
            Value = value;
            IsActive = active;
            IsCodesetOfPellevik = isCodesetOfPellevik;
        }

        /// <summary>
        /// Same as the constructor above, but Id stays 0.
        /// </summary>
        public Codeset(string group, string name, string value, string codesetValueSpecial, string shortDescription, string description, bool active, bool isCodesetOfPellevik)
        {
            Group = group;
            Name = name;
            Description = description;
            ShortDescription = shortDescription;
            SpecialValue = codesetValueSpecial;
            Value = value;
            IsActive = active;
            IsCodesetOfPellevik = isCodesetOfPellevik;
        }

        public Codeset() { }

        public string Description { get; set; }
        public string Group { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string Value { get; set; }
        public string SpecialValue{ get; set; }
        public bool IsCodesetOfPellevik { get; set; }

        /// <summary>
        /// Same flag as <see cref="IsCodesetOfPellevik"/> (column codesetRuw): the codeset comes from the office.
        /// </summary>
        public bool IsCodesetOfRuw { get => IsCodesetOfPellevik; set => IsCodesetOfPellevik = value; }
    }
}
