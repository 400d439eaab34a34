/*
 * Finds and checks download files in FTP directory listings, and reads FTP access data from stored
 * settings. Each FoundFile overload builds a case-insensitive regular expression from the
 * requested file kind. It keeps the non-directory entries whose names match and returns the name
 * that sorts highest. Technician names use the extension and state fragment from GetFileExt, so
 * FoundFile and IsCurrentFileValid accept the same names for the same inputs. The ParseSettings
 * overloads turn the four FTP settings into raw strings or into a Uri built by SetUri, and report
 * any failure through the logger and a warning dialog.
 */
using ZalnoRen.Domain;
using ZalnoRen.Domain.Enums;
using ZalnoRen.Helper;
using ZalnoRen.MVP.MvpInterfaces;
using FluentFTP;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZalnoRen.MVP.DataTransfer
{
    /// <summary>
    /// Carries no state or behavior; it exposes only an empty public constructor.
    /// </summary>
    class AutomaticDataTransfer
    {
        public AutomaticDataTransfer()
        {
        }
    }

    static class DataTransferHelper
    {
        public static bool FoundFile(DownloadFilePublicEnums dfpEnum, FtpListItem[] directoryDetailsPublic, out string file)
        {
            // The pattern is the enum member's name, then one character, then neu or ein; for a
            // member named Foo it is ^Foo.(neu|ein)$, which matches Foo.neu and Foo.ein.
            string pattern = string.Format("^{0}.(neu|ein)$", Enum.GetName(typeof(DownloadFilePublicEnums), dfpEnum));

            IEnumerable<FtpListItem> candidates = directoryDetailsPublic
                .Where(item => item.Type != FtpFileSystemObjectType.Directory && Regex.IsMatch(item.Name, pattern, RegexOptions.IgnoreCase));

            if (candidates == null || candidates.Count() == 0)
            {
                file = null;
                return false;
            }

            // When several names match, the one that sorts last wins, so of Foo.ein and Foo.neu
            // the .neu file is returned.
            file = candidates
                .OrderByDescending(v => v.Name)
                .First()
                .Name;

            return true;

        }

        public static bool FoundFile(DownloadFileTechnicianEnums dftEnum, string mainTechnicianNr, string numberOfEmployee, FtpListItem[] directoryDetailsTechnician, out string file)
        {
            string state = string.Empty;
            string ext = GetFileExt(dftEnum, out state);

            // With mainTechnicianNr 12 and numberOfEmployee 345, Stamm gives ^12_345_n.ps2$ and
            // Codeset gives ^12_345_(n|e).co2$, which accepts both 12_345_n.co2 and 12_345_e.co2.
            string pattern = string.Format("^{0}_{1}_{2}.{3}$", mainTechnicianNr, numberOfEmployee, state, ext);

            IEnumerable<FtpListItem> candidates = directoryDetailsTechnician
                .Where(item => item.Type != FtpFileSystemObjectType.Directory && Regex.IsMatch(item.Name, pattern, RegexOptions.IgnoreCase));


            if (candidates == null || candidates.Count() == 0)
            {
                file = null;
                return false;
            }

            // If both the n and the e variant exist, descending order picks the n file.
            file = candidates
                .OrderByDescending(v => v.Name)
                .First()
                .Name;
            return true;
        }

        /// <summary>
        /// Applies the same pattern as the technician FoundFile overload to a single entry, and
        /// returns false for any directory whatever its name.
        /// </summary>
        public static bool IsCurrentFileValid(DownloadFileTechnicianEnums dftEnum, string mainTechnicianNr, string numberOfEmployee, FTPFileInfo currentFile)
        {
            string state = string.Empty;
            string ext = GetFileExt(dftEnum, out state);
            string pattern = string.Format("^{0}_{1}_{2}.{3}$", mainTechnicianNr, numberOfEmployee, state, ext);

            return !currentFile.IsDirectory && Regex.IsMatch(currentFile.Name, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Maps a technician file kind to its extension and returns through state the regex
        /// fragment for the status part of the name, where (n|e) accepts either letter;
        /// TiereLoeschen uses the word tiere instead, and an unlisted kind yields x and
        /// &lt;unknown&gt;.
        /// </summary>
        public static string GetFileExt(DownloadFileTechnicianEnums dftEnum, out string state)
        {
            switch (dftEnum)
            {
                case DownloadFileTechnicianEnums.Codeset: { state = "(n|e)"; return "co2"; } //new or changed
                case DownloadFileTechnicianEnums.Stamm: { state = "n"; return "ps2"; } //new
                case DownloadFileTechnicianEnums.Besamer: { state = "(n|e)"; return "te2"; }
                case DownloadFileTechnicianEnums.Kunden: { state = "(n|e)"; return "kn2"; }
                case DownloadFileTechnicianEnums.Besamung: { state = "(n|e)"; return "dl2"; }
                case DownloadFileTechnicianEnums.Bullen: { state = "(n|e)"; return "bu2"; }
                case DownloadFileTechnicianEnums.Bullenbestand: { state = "n"; return "bs2"; }
                case DownloadFileTechnicianEnums.Chargen: { state = "n"; return "ch2"; }
                case DownloadFileTechnicianEnums.Tier: { state = "(n|e)"; return "ti2"; }
                case DownloadFileTechnicianEnums.Lagerorte: { state = "n"; return "lk2"; }
                case DownloadFileTechnicianEnums.LagerorteBullen: { state = "n"; return "lb2"; }
                case DownloadFileTechnicianEnums.FTP: { state = "n"; return "ft2"; }
                case DownloadFileTechnicianEnums.Einstellungen: { state = "e"; return "es2"; } //changed
                case DownloadFileTechnicianEnums.Zuchtwerte: { state = "n"; return "zw2"; }
                case DownloadFileTechnicianEnums.TiereLoeschen: { state = "tiere"; return "abg2"; }
                default: { state = "x"; return "<unknown>"; }
            }
        }

        /// <summary>
        /// Looks up FTP_SERVER, FTP_PFAD, FTP_NUTZER and FTP_PASSWORT by Description, ignoring
        /// case, and takes the first entry when a key repeats; a missing key makes FirstOrDefault
        /// return null, so reading Value throws and the catch clears the outputs, logs, shows the
        /// warning and returns false.
        /// </summary>
        public static bool ParseSettings(List<Setting> settings, out string ipAddress, out string destDir, out string userName, out string password, IViewHelper viewHelper, ILog logger)
        {
            try
            {
                ipAddress = settings.Where(s => string.Compare(s.Description, "FTP_SERVER", true) == 0)
                    .FirstOrDefault().Value;

                destDir =settings.Where(s=>string.Compare(s.Description,"FTP_PFAD",true)==0)
                    .FirstOrDefault().Value;

                userName = settings.Where(s => string.Compare(s.Description, "FTP_NUTZER", true) == 0)
                    .FirstOrDefault().Value;

                password = settings.Where(s => string.Compare(s.Description, "FTP_PASSWORT", true) == 0)
                    .FirstOrDefault().Value;
                return true;
            }
            catch (Exception exc)
            {
                // On failure the location outputs become empty strings while the credentials
                // become null.
                destDir = "";
                ipAddress = "";
                userName = null;
                password = null;
                logger.Error(exc.Message);
                viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageAccessDataCouldNotDetermined));
                return false;
            }
        }

        /// <summary>
        /// Does the same lookup as the other overload, but combines server and path through SetUri;
        /// a malformed address throws inside the try and takes the same failure path, with uri set
        /// to null.
        /// </summary>
        public static bool ParseSettings(List<Setting> settings, out Uri uri, out string userName, out string password, IViewHelper viewHelper, ILog logger)
        {
            try
            {
                uri = DataTransferHelper.SetUri(
                    settings.Where(s => String.Compare(s.Description, "FTP_SERVER", true) == 0)
                        .FirstOrDefault().Value,
                    settings.Where(s => String.Compare(s.Description, "FTP_PFAD", true) == 0)
                        .FirstOrDefault().Value
                );

                userName = settings.Where(s => string.Compare(s.Description, "FTP_NUTZER", true) == 0)
                    .FirstOrDefault().Value;

                password = settings.Where(s => string.Compare(s.Description, "FTP_PASSWORT", true) == 0)
                    .FirstOrDefault().Value;
                return true;
            }
            catch (Exception exc)
            {
                uri = null;
                userName = null;
                password = null;
                logger.Error(exc.Message);
                viewHelper.ShowDialogMessage(R.GetString(Resource.String.HeaderWarning), R.GetString(Resource.String.MessageAccessDataCouldNotDetermined));
                return false;
            }
        }

        public static Uri SetUri(string server, string path)
        {
            // Hack for missing prefix
            if (server.IndexOf("http://", StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                server = "http://" + server;
            }
            return new Uri(new Uri(server), path);
        }
    }
}
