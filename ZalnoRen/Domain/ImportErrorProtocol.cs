/*
 * Records one failure during an import: the file name, an ErrorType, the raw line being read and,
 * optionally, the field number and the regular technician number.
 */
using ZalnoRen.Domain.Enums;

namespace ZalnoRen.Domain
{
    public class ImportErrorProtocol
    {
        public ImportErrorProtocol()
        {
            
        }
        /// <summary>
        /// FieldNumber stays 0 and RegularTechnicianNumber stays null.
        /// </summary>
        public ImportErrorProtocol(string filename, ErrorType failerType, string currentLine)
        {
            Filename = filename;
            FailureType = failerType;
            CurrentLine = currentLine;
        }

        /// <summary>
        /// Takes every value the short constructor takes, plus the field number and the technician
        /// number.
        /// </summary>
        public ImportErrorProtocol(string filename, ErrorType failureType, string currentLine, int fieldNumber, string regularTechnicianNumber)
        {
            Filename = filename;
            FailureType = failureType;
            CurrentLine = currentLine;
            FieldNumber = fieldNumber;
            RegularTechnicianNumber = regularTechnicianNumber;
        }

        public string CurrentLine { get; set; }
        public ErrorType FailureType { get; set; }
        public string Filename { get; set; }
        public int FieldNumber { get; set; }
        public string RegularTechnicianNumber { get; set; }
    }
}
