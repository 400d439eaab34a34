/*
 * Writes every row of the held DataTable as its field values joined by semicolons, one row per
 * line. The text is returned as a string, written to a file, or encoded as UTF-8 bytes that start
 * with the byte-order mark.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace ZalnoRen.Export
{
    class ExportCSV
    {
        public DataTable DataToExport { get { return dataToExport; } set { dataToExport = value; } }
        private DataTable dataToExport = new DataTable();

        public string Export() {
            StringBuilder Result = new StringBuilder();
            foreach (DataRow row in dataToExport.Rows) {
                // No header line is written, and values are joined exactly as their ToString
                // output gives them.
                Result.Append(string.Join(";", row.ItemArray));
                Result.AppendLine();
            }
            return Result.ToString();
        }

        public void ExportToFile(string path) {
            // An empty table creates or overwrites no file.
            if (dataToExport.Rows.Count > 0) {
                File.WriteAllText(path, Export());
            }
        }

        public byte[] ExportToBytes() {
            byte[] Result = Encoding.UTF8.GetBytes(Export());
            return Encoding.UTF8.GetPreamble().Concat(Result).ToArray();
        }
    }
}
