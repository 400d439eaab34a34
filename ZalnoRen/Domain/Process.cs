/*
 * Holds a process by its number, farm number, date and a boolean status. The two constructors
 * differ only in whether Id is set.
 */
using System;

namespace ZalnoRen.Domain
{
    public class Process
    {
        /// <summary>
        /// Date stays DateTime.MinValue, the strings stay null and Status stays false.
        /// </summary>
        public Process() { }

        public Process(int id, string processNumber, string farmNumber, DateTime date, bool status)
        {
            Id = id;
            ProcessNumber = processNumber;
            FarmNumber = farmNumber;
            Date = date;
            Status = status;
        }

        /// <summary>
        /// Id stays 0.
        /// </summary>
        public Process(string processNumber, string farmNumber, DateTime date, bool status)
        {
            ProcessNumber = processNumber;
            FarmNumber = farmNumber;
            Date = date;
            Status = status;
        }

        public DateTime Date { get; set; }
        public string FarmNumber { get; set; }
        public int Id { get; set; }
        public string ProcessNumber { get; set; }
        public bool Status { get; set; }
    }
}
