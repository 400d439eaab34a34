/*
 * Holds one animal's identity, farm, country code, sire details and birth and last insemination
 * dates. It also derives fixed-width slices of a 15-character EarNumber; all other values are set
 * through the constructors or the properties.
 */
using System;
using System.Collections.Generic;

namespace ZalnoRen.Domain
{
    public class Animal
    {
		public Animal()
		{

		}

	    /// <summary>
	    /// Only the ear number is real here: the name is a placeholder and Id is 0.
	    /// </summary>
	    public Animal(string earNumber)
	    {
	        this.Name = "Unbekanntes Tier";
	        this.EarNumber = earNumber;
	        this.Id = 0;
	    }

        public Animal(int Id, Farm farm, string earNumber, Codeset countryCode, string barnNumber, string name, string bicNumberOfFather, string numberOFFather, string nameOfFather, DateTime? dateOfBirth, DateTime? lastInseminationDate)
		{
			this.Id = Id;
			this.Farm = farm;
			this.CountryCode = countryCode;
			this.EarNumber = earNumber;
			this.BarnNumber = barnNumber;
			this.Name = name;
			this.BicNumberOfFather = bicNumberOfFather;
			this.NumberOfFather = numberOFFather;
			this.NameOfFather = nameOfFather;
			this.DateOfBirth = dateOfBirth;
			this.LastInseminationDate = lastInseminationDate;
		}

		/// <summary>
		/// Same as the constructor above but without an Id, which then stays 0 until assigned.
		/// </summary>
		public Animal(Farm farm, string earNumber, Codeset countryCode, string barnNumber, string name, string bicNumberOfFather, string numberOFFather, string nameOfFather, DateTime? dateOfBirth, DateTime? lastInseminationDate)
		{
			this.Farm = farm;
			this.CountryCode = countryCode;
			this.EarNumber = earNumber;
			this.BarnNumber = barnNumber;
			this.Name = name;
			this.BicNumberOfFather = bicNumberOfFather;
			this.NumberOfFather = numberOFFather;
			this.NameOfFather = nameOfFather;
			this.DateOfBirth = dateOfBirth;
			this.LastInseminationDate = lastInseminationDate;
		}

		public string BarnNumber { get; set; }

		public string BicNumberOfFather { get; set; }

		public Codeset CountryCode { get; set; }

		public DateTime? DateOfBirth { get; set; }

		public string EarNumber { get; set; }

		public Farm Farm { get; set; }

		/// <summary>
		/// Each slice property returns an empty string unless EarNumber has exactly 15 characters,
		/// and EarNumber must not be null when read. For abcdefghijklmno this gives klmno, the last
		/// five characters.
		/// </summary>
		public string FivePositionsEarNumber
		{
			get
			{
				if (this.EarNumber.Length == 15)
				{
					return this.EarNumber.Substring(10, 5);
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public int Id { get; set; }

		public DateTime? LastInseminationDate { get; set; }

		public string Name { get; set; }

		public string NameOfFather { get; set; }

		public string NumberOfFather { get; set; }

		/// <summary>
		/// No constructor sets this list, so it is null until assigned.
		/// </summary>
		public List<string> RecommendedCopulation { get; set; }

		/// <summary>
		/// Characters 3 to 9, counted from 0: for abcdefghijklmno this is defghij.
		/// </summary>
		public string SevenPositionsEarNumber
		{
			get
			{
				if (this.EarNumber.Length == 15)
				{
					return this.EarNumber.Substring(3, 7);
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// The last ten characters: fghijklmno for the same example.
		/// </summary>
		public string TenPositionsEarNumber
		{
			get
			{
				if (this.EarNumber.Length == 15)
				{
					return this.EarNumber.Substring(5, 10);
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// All but the first three characters: defghijklmno for the same example.
		/// </summary>
		public string TwelvePositionsEarNumber
		{
			get
			{
				if (this.EarNumber.Length == 15)
				{
					return this.EarNumber.Substring(3, 12);
				}
				else
				{
					return string.Empty;
				}
			}
		}


	}
}
