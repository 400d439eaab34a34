/*
 * Base for the semicolon-separated importers. It supplies the separator, the ISO-8859-1 encoding
 * used to read import files, expected field lengths and a logger. Each importer implements the
 * Import contract: read its file from importFilesPath and add problems to the caller's error list,
 * which is passed by ref.
 */
using System.Collections.Generic;
using System.Text;
using ZalnoRen.Domain;
using ZalnoRen.Helper;
using log4net;
using Android.App;
using ZalnoRen.MVP.MvpInterfaces;

namespace ZalnoRen.ImportCSV
{
    public abstract class ImportHelper
    {
        protected const char SEPARATOR = ';';

        protected IViewHelper _viewHelper;

        protected ILog Log = LogManager.GetLogger("ImportHelper");

        protected int FAMRNUMBER_LENGTH = 8;
        protected int BULLNUMBER_LENGTH = 8;
        protected int BIC_FATHER_LENGTH = 2;
        protected int EARNUMBER_LENGTH = 15;
        protected int BARNNUMBER_LENGTH = 4;
        protected int TECHNICIAN_PERSONALNUMBER_LENGTH = 4;

        protected Encoding _encoding = Encoding.GetEncoding("ISO-8859-1");

        public abstract bool Import(string importFilesPath, IViewHelper viewHelper, User currentTechnician, string numberOfEmployee, ref List<ImportErrorProtocol> listOfErrors);


    }
}
