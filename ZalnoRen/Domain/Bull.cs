/*
 * Holds one bull's master data together with stock sums that are filled in after construction. No
 * constructor sets the four SumFree/SumPrepaid parts, so they start at 0 until assigned. SumFree
 * and SumPrepaid each add a positive and a negative part, and the two Has flags read those sums.
 * The constructors differ only in how much data they take; any value not passed keeps its default.
 */
using System;

namespace ZalnoRen.Domain
{
    public class Bull
    {
        /// <summary>
        /// Sets a fallback display name so Name is not null; every other property keeps its
        /// default.
        /// </summary>
        public Bull()
        {
            Name = "Unbekannter Bulle";
        }

        /// <summary>
        /// The parameter is named Id, so this.Id is needed to reach the property rather than the
        /// parameter.
        /// </summary>
        public Bull(int Id, string name, string number, Codeset isTestBull, string breed, string father, string motherFather, int inseminationAmount, DateTime inseminationDate, decimal price)
        {
            this.Id = Id;
            Name = name;
            Number = number;
            IsTestBull = isTestBull;
            Breed = breed;
            Father = father;
            MotherFather = motherFather;
            InseminationDate = inseminationDate;
            InseminationAmount = inseminationAmount;
            Price = price;
        }

        /// <summary>
        /// Id stays 0 here, while all other master data is taken as given.
        /// </summary>
        public Bull(string name, string number, Codeset isTestBull, string breed, string father, string motherFather, int inseminationAmount, DateTime inseminationDate, decimal price)
        {
            Name = name;
            Number = number;
            IsTestBull = isTestBull;
            Breed = breed;
            Father = father;
            MotherFather = motherFather;
            InseminationDate = inseminationDate;
            InseminationAmount = inseminationAmount;
            Price = price;
        }

        /// <summary>
        /// InseminationAmount stays 0 and InseminationDate stays DateTime.MinValue.
        /// </summary>
        public Bull(string name, string number, Codeset isTestBull, string breed, string father, string motherFather, decimal price)
        {
            Name = name;
            Number = number;
            IsTestBull = isTestBull;
            Breed = breed;
            Father = father;
            MotherFather = motherFather;
            Price = price;
        }

        /// <summary>
        /// Uses the same fallback name as the parameterless constructor and sets Id to 0
        /// explicitly; breed, parents, insemination data and price stay at their defaults.
        /// </summary>
        public Bull(string number, Codeset isTestBull)
        {
            Name = "Unbekannter Bulle";
            Number = number;
            Id = 0;
            IsTestBull = isTestBull;
        }

        public string Breed { get; set; }
        public Codeset IsTestBull { get; set; }                 // Codeset
        public string Father { get; set; }
        public int Id { get; set; }
        public int InseminationAmount { get; set; }
        public DateTime InseminationDate { get; set; }
        public string MotherFather { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Worked example: SumFreePositive 10 and SumFreeNegative -3 give SumFree 7.
        /// </summary>
        public int SumFree { get { return SumFreePositive + SumFreeNegative; } }
        public int SumPrepaid { get { return SumPrepaidPositive + SumPrepaidNegative; } }
        public int SumFreePositive { get; set; }
        public int SumPrepaidPositive { get; set; }

        public int SumFreeNegative { get; set; }
        public int SumPrepaidNegative { get; set; }

        /// <summary>
        /// Also true when the net sum is 0 but the negative part is not: SumPrepaidPositive 5 and
        /// SumPrepaidNegative -5 give SumPrepaid 0, yet HasPrepaidStocks is true.
        /// </summary>
        public bool HasPrepaidStocks { get { return SumPrepaid != 0 || SumPrepaidNegative !=0; } }
        /// <summary>
        /// Same rule as HasPrepaidStocks, applied to the free parts.
        /// </summary>
        public bool HasFreeStocks { get { return SumFree != 0 || SumFreeNegative != 0; } }
    }
}
