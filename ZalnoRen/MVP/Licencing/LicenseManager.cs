/*
 * Binds functions of a native licence library through P/Invoke and wraps the two calls the
 * licencing presenter uses. One derives a letter code from a hardware id and a program code; the
 * other verifies a digit key against a letter code. The letter-code wrapper supplies a fixed-size
 * StringBuilder buffer and turns the result into a managed string. FormatLicenseLetterCode groups
 * that code for display. Every member is static and the class holds no mutable state.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalnoRen.MVP.Licencing
{
    class LicenseManager
    {

        const string Libname = "libPeltator.System.FS.so";
        private const CallingConvention callingConvention = CallingConvention.StdCall;
        private const CharSet charset = CharSet.Auto;

        //***********************************************************/
        //*** PRIVATE CALL ON PELTATOR FUNCTIONS                     ***/
        //***********************************************************/

        // Prüft die Gültigkeit eines gegebenen Ziffern-Lizenzschlüssels
        // gegen einen Buchstabencode für einen angegebenen Rechner
        [DllImport("libPeltator.System.FS.so", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "PeltatorLicVerifyKeyEx")]
        public static extern int PeltatorLicVerifyKeyEx(string pLetterCode, string pLicenseKey);


        //--------------------+-----------------------------------------------
        // Parameter          | Beschreibung
        //--------------------+-----------------------------------------------
        // pLetterCode        | Eingabe: [String] Peltator Buchstabencode
        // pLicenseKey        | Eingabe: [String] Licence-Key (Ziffern)
        //--------------------+-----------------------------------------------
        // Rückgabe           | Beschreibung
        //--------------------+-----------------------------------------------
        // Licence-Checksumme | 0: die Eingabe-Parameter konnten nicht ausgewertet
        //                    |    werden (z.B.: NULL-Pointer ohne Inhalt)
        //                    |
        //                    | 1: der Schlüssel wurde als gültig für Programmcode
        //                    |    und Hardware-ID erkannt.
        //                    |
        //                    | Ansonsten wird ein Wert größer Null zurück gegeben.
        //---------------------------------------------------------------------


        //Checksumme der  LicenseKey - nicht der LetterCode !!!!, vergl. LetterCode mit Checksumme -> ok, nicht ok
        [DllImport("libPeltator.System.FS.so", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "PeltatorLicVerifyKey")]
        public static extern int PeltatorLicVerifyKey(string pHardwareId, string pProgrammcode, string pLicenseKey);



        [DllImport("libPeltator.System.FS.so", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "PeltatorLicVerifyKeyExW")]
        public static extern int PeltatorLicVerifyKeyW(string pLetterCode, string pLicenseKey);


        [DllImport("libPeltator.System.FS.so", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "PeltatorLicGetLetterCodeW")]
        private static extern bool PeltatorLicGetLetterCodeW(
            string pHardwareId, 
            string pProgrammcode,
            out string pLetterCode,
            int bufferSizeLetterCode);

        /// <summary>
        /// Native call that writes the letter code into the supplied StringBuilder;
        /// bufferSizeLetterCode tells the library how many characters it may write. Being private,
        /// it is reached through the public three-argument overload below.
        /// </summary>
        [DllImport("libPeltator.System.FS.so", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "PeltatorLicGetLetterCode")]
        private static extern bool PeltatorLicGetLetterCode(
            string pHardwareId, 
            string pProgrammcode, 
            ref StringBuilder pLetterCode,
            int bufferSizeLetterCode);

        //***********************************************************/
        //*** HELPER                                              ***/
        //***********************************************************/

        /// <summary>
        /// Inserts a dash after every third character, e.g. ABCDEFG becomes ABC-DEF-G
        /// </summary>
        public static string FormatLicenseLetterCode(string letterCode)
        {
            string result = "";
            // Appends each character and, after every third one except the final character, a
            // dash: ABCD gives ABC-D, ABCDEF gives ABC-DEF, and an empty code gives an empty
            // string. A null code throws on Length.
            for (int i = 0; i < letterCode.Length; i++)
            {
                result += letterCode[i];
                // Skipping the dash after the last character keeps codes whose length is a
                // multiple of three from ending in a dash.
                if ((i + 1) != letterCode.Length)
                {
                    if ((i + 1) % 3 == 0)
                    {
                        result += "-";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the native letter-code call into an out string and passes its boolean result
        /// through.
        /// </summary>
        public static bool PeltatorLicGetLetterCode(
            string sHardwareId, 
            string sProgrammcode,
            out string sLetterCode)
        {
            // Set before the call so callers get an empty string on failure rather than any buffer
            // content.
            sLetterCode = "";
            // The buffer has capacity 21 while the library is told 20, so the limit given to the
            // library stays below the buffer's capacity.
            StringBuilder stb = new StringBuilder(21);

            bool returnCode = PeltatorLicGetLetterCode(sHardwareId, sProgrammcode, ref stb, 20);
            if(returnCode)
                sLetterCode = stb.ToString();
        
            return returnCode;            
        }
        
        /// <summary>
        /// Despite its name, this forwards to the PeltatorLicVerifyKeyEx entry point, not to the
        /// ExW entry point bound as PeltatorLicVerifyKeyW. LicensingPresenter compares its result
        /// with the key's digit sum.
        /// </summary>
        public static int PeltatorLicVerifyKeyExW(string pLetterCode,string pLicenseKey)
        {
            return PeltatorLicVerifyKeyEx(pLetterCode, pLicenseKey);
        }
    }
}
