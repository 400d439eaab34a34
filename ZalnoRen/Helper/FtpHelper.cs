using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace ZalnoRen.Helper
{
    /// <summary>
    /// Bearbeitet FTP-Anfragen. Diese Klasse unterstützt viele wichtige Standard-FTP-Funktionen wie das herunterladen und hochladen von Dateien.
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        /// Ein weitere Moeglichkeit die Monate als Zahl zu erhalten.
        /// </summary>
        private readonly Dictionary<string, int> m_Month = new Dictionary<string, int>
        {
            {"Jan", 1}, {"Feb", 2}, {"Mar", 3}, {"Apr", 4},
            {"May", 5}, {"Jun", 6}, {"Jul", 7}, {"Aug", 8},
            {"Sep", 9}, {"Oct", 10}, {"Nov", 11}, {"Dec", 12}
        };

        /// <summary>
        /// Ein Pattern um zu testen ob der Server einen Unix Style Response verwendet
        /// </summary>
        private readonly Regex m_UnixStyle = new Regex(@"^(?<Mode>(?<First>[-bcdlps])(?<Next>[-rwx]{9}))\s+(?<Links>\d+)\s+(?<Owner>\S+)\s+(?<Group>\S+)\s+(?<Size>\d+)\s+(?<DateTime>(?<Month>(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec))\s+(?<Day>\d{1,2})\s+((?<Year>\d{4})|(?<Hour>\d{1,2})[:](?<Minute>\d{1,2})))\s+(?<Name>.+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Ein Pattern um zu testen ob der Server einen Microsoft Style Response verwendet.
        /// </summary>
        private readonly Regex m_WinStyle = new Regex(@"^(?<DateTime>(?<Month>\d{1,2})[-](?<Day>\d{1,2})[-](?<Year>\d{1,2})\s+(?<Hour>\d{1,2})[:](?<Minute>\d{1,2})(?<AmPm>am|pm))\s+(?<Dir>[<]dir[>])?\s+(?<Size>\d+)?\s+(?<Name>.+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// URI der FTP Serverlocation.
        /// </summary>
        private Uri _ServerUri;

        /// <summary>
        /// Der Benutzername.
        /// </summary>
        private string _UserName;

        /// <summary>
        /// Das Passwort.
        /// </summary>
        private string _Password;

        /// <summary>
        /// When true, every request is sent with EnableSsl and the host's ServicePoint is limited
        /// to one connection.
        /// </summary>
        private bool _EnableSsl;


        /// <summary>
        /// Initialisiert einen FTP Client Request zur Verwendung.
        /// </summary>
        /// <param name="baseUri">Der absolute Ordner vom FTP-Server, z.B. ftp://ftp.contoso.com/some/folder.</param>
        /// <param name="userName">Der Benutzername.</param>
        /// <param name="password">Das Passwort.</param>
        public FtpHelper(Uri baseUri, string userName, string password, bool enableSsl=false)
        {
            if (baseUri.Scheme != Uri.UriSchemeFtp)
            {
                throw new ArgumentException("The URI described by serverUri does not use the ftp:// scheme.");
            }

            // The path of baseUri is the root that every source or destination path below is
            // appended to.
            this._ServerUri = baseUri;
            this._UserName = userName;
            this._Password = password;
            _EnableSsl = enableSsl;
        }
       /// <summary>
        /// Returns a File/Directory listing using the FTP protocol
        /// </summary>
        /// <param name="source">Quell-Verzeichnis</param>
        /// <param name="directoryDetails">Referenz auf das Ergebnis-Dictionary</param>
        /// <param name="err">Fehlerrückgabe der Operation</param>
        /// <returns>True wenn erfolgreich</returns>
        public bool GetDirectoryDetails(string source, out List<FTPFileInfo> directoryDetails, out string err)
        {
            // Both out values are set before any I/O, so the caller always gets a list and err
            // stays null on success. On a failure midway, the entries read so far stay in the
            // list.
            directoryDetails = new List<FTPFileInfo>();
            // The listing path is rooted and ends with '/', so it resolves as a directory against
            // the server URI. For example, base path /pub and source "in\x" give /pub/in/x/.
            err = null;
            // build URI
            source = "/" + CombineVirtualPath(this._ServerUri.AbsolutePath, source).TrimStart('/') + "/";
            
            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(this._ServerUri, source));
            request.Credentials = new NetworkCredential(this._UserName, this._Password);
            request.EnableSsl = _EnableSsl;
            // The ServicePoint is shared by all requests to the same host, so with TLS those
            // requests use at most one connection at a time.
            if(_EnableSsl)
                request.ServicePoint.ConnectionLimit = 1;
            FtpWebResponse response = null;
            try
            {
                FTPFileInfo fileInfo = new FTPFileInfo();
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                response = (FtpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Every line is parsed as a Unix or Windows listing entry. Lines matching
                    // neither, such as a "total 12" header, are dropped without error.
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (this.GetFileInfo(line, out fileInfo))
                        {
                            // The "." and ".." entries are left out, so only real children are
                            // returned.
                            if(fileInfo.Name != "." && fileInfo.Name != "..")
                                directoryDetails.Add(fileInfo);
                        }
                    }
                    reader.Close();
                }
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure from the request or the stream ends up here; only its message is
                // kept and the method never throws.
                err = ex.Message;
                return false;
            }
            finally
            {
                // This also closes the response when GetResponse succeeded but reading failed.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Lädt eine Datei vom FTP-Server.
        /// </summary>
        /// <param name="source">Quelle der Datei</param>
        /// <param name="destination">Ziel der Datei</param>
        /// <param name="err">Fehlerrückgabe der Operation</param>
        /// <param name="usePassive">Ob passiver Modus für die Verbindung verwendet werden soll (Standard ist true).</param>
        /// <param name="useBinary">Ob der Binärmodus für die Verbindung verwendet werden soll (Standard ist true).</param>
        /// <returns>True wenn erfolgreich</returns>
        public bool DownloadFile(string source, string destination, out string err, bool usePassive = true, bool useBinary = true)
        {
            err = null;
            // build URI
            source = "/" + CombineVirtualPath(this._ServerUri.AbsolutePath, source).TrimStart('/');
            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(this._ServerUri, source));
            request.Credentials = new NetworkCredential(this._UserName, this._Password);
            request.EnableSsl = _EnableSsl;
            // Keeps the control connection open after the transfer, so later requests to the host
            // can reuse it.
            request.KeepAlive = true;
            request.UsePassive = usePassive;
            request.UseBinary = useBinary;
            if(_EnableSsl)
                request.ServicePoint.ConnectionLimit = 1;
            FtpWebResponse response = null;
            try
            {
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                // The response is requested before the local file is created, so a server-side
                // error leaves no local file behind.
                response = (FtpWebResponse)request.GetResponse();
                // CreateNew throws IOException if destination already exists. An existing file is
                // never overwritten, and the error comes back through err.
                using (FileStream fs = new FileStream(destination, FileMode.CreateNew, FileAccess.Write))
                {
                    // Copies in 4096-byte chunks until Read returns 0, so the file is streamed
                    // rather than held in memory.
                    int bufferSize = 4096;
                    int bytesReceived = 0;
                    byte[] buffer = new byte[bufferSize];
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        while ((bytesReceived = responseStream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            fs.Write(buffer, 0, bytesReceived);
                        }
                        responseStream.Close();
                    }
                    fs.Close();
                }
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message; 
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }


        /// <summary>
        /// Lädt eine Datei zum FTP-Server.
        /// </summary>
        /// <param name="source">Quelldatei</param>
        /// <param name="destination">Zieldatei</param>
        /// <param name="err">Fehlerrückgabe der Operation</param>
        /// <param name="usePassive">Ob passiver Modus für die Verbindung verwendet werden soll (Standard ist true).</param>
        /// <param name="useBinary">Ob der Binärmodus für die Verbindung verwendet werden soll (Standard ist true).</param>
        /// <returns>True wenn erfolgreich</returns>
        public bool UploadFile(string source, string destination, out string err, bool usePassive = true, bool useBinary = true)
        {
            err = null;
            FtpWebResponse response = null;
            // build URI
            destination = "/" + CombineVirtualPath(this._ServerUri.AbsolutePath, destination).TrimStart('/');
            // Delete file on remote destination, but only if exsists
            Uri uri = new Uri(this._ServerUri, destination);
            // Any existing remote file is removed first, always in passive and binary mode
            // whatever this call was given. DeleteFile swallows its errors, so a missing remote
            // file does not stop the upload. This runs before the local file is opened, so the
            // remote file is gone even if the upload then fails.
            DeleteFile(uri, true, true);
            
            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(this._UserName, this._Password);
            request.EnableSsl = _EnableSsl;
            request.KeepAlive = true;
            request.UsePassive = usePassive;
            request.UseBinary = useBinary;
            if(_EnableSsl)
                request.ServicePoint.ConnectionLimit = 1;
            try
            {
                //
                // load the content of the file we want to upload
                // before we do our request - is it accessable
                // from memory?
                //
                using (MemoryStream sourceMem = new MemoryStream())
                {
                    int bufferSize = 4096;
                    int bytesRead = 0;
                    int fullSize = 0;
                    byte[] buffer = new byte[bufferSize];
                    // The whole local file is buffered in memory first, so ContentLength is known
                    // and a missing or locked source fails before any data is sent. FileMode.Open
                    // throws FileNotFoundException when source does not exist.
                    using (BinaryReader br = new BinaryReader(File.Open(source, FileMode.Open)))
                    {
                        br.BaseStream.Position = 0;
                        while ((bytesRead = br.Read(buffer, 0, bufferSize)) > 0)
                        {
                            fullSize += bytesRead;
                            sourceMem.Write(buffer, 0, bytesRead);
                        }
                        br.Close();
                    }
                    //
                    // Make the request
                    //
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    // This must be set before GetRequestStream; it equals the byte count read
                    // above.
                    request.ContentLength = fullSize;
                    // write the contents to the output stream for this request
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // After writing, the memory stream sits at its end, so it is rewound
                        // before copying to the request.
                        sourceMem.Position = 0;
                        while ((bytesRead = sourceMem.Read(buffer, 0, bufferSize)) > 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    sourceMem.Close();
                }
                // The upload completes only when the response is read after the request stream is
                // closed. Server rejections surface here as WebException.
                response = (FtpWebResponse)request.GetResponse();
                // read out the response
                string z = new StreamReader(response.GetResponseStream()).ReadToEnd();
                if (response != null)
                {
                    response.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            finally
            {
                if(response != null)
                {
                    response.Close();
                }
            }
        }
        /// <summary>
        /// Löscht eine Datei auf dem FTP Server.
        /// </summary>
        /// <param name="newUri">Datei die gelöscht werden soll</param>
        /// <param name="usePassive">Ob passiver Modus für die Verbindung verwendet werden soll (Standard ist true).</param>
        /// <param name="useBinary">Ob der Binärmodus für die Verbindung verwendet werden soll (Standard ist true).</param>
        public void DeleteFile(Uri newUri, bool usePassive = true, bool useBinary = true)
        {
            FtpWebResponse response = null;
            // Get the object used to communicate with the server.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(newUri);
            request.Credentials = new NetworkCredential(this._UserName, this._Password);
            request.EnableSsl = _EnableSsl;
            request.KeepAlive = true;
            request.UsePassive = usePassive;
            request.UseBinary = useBinary;
            if(_EnableSsl)
                request.ServicePoint.ConnectionLimit = 1;
            try
            {
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                response = (FtpWebResponse)request.GetResponse();
                response.Close();
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }
        /// <summary>
        /// No need to worry about slashes "/" and ending with "/"
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static string CombineVirtualPath(params string[] paths)
        {
            // A null array returns null, while an empty array returns an empty string.
            if (paths == null)
                return null;

            string newPath = string.Empty;

            foreach (string s in paths)
            {
                // Blank entries are skipped and each part is trimmed before joining. For example,
                // ("a/", " ", "\b") gives "a/b".
                if (!string.IsNullOrWhiteSpace(s))
                    newPath = CombineVirtualPath(newPath, s.Trim());
            }

            return newPath;
        }

        /// <summary>
        /// No need to worry about slashes "/" and ending with "/"
        /// </summary>
        /// <param name="basePath">Base path with old file</param>
        /// <param name="relativePath">Relative path with new file</param>
        public static string CombineVirtualPath(string basePath, string relativePath)
        {
            // Null and whitespace-only parts count as empty; if both parts are empty the result is
            // "".
            if (string.IsNullOrWhiteSpace(basePath) && string.IsNullOrWhiteSpace(relativePath))
                return string.Empty;

            // With only one part present, it is trimmed and backslashes become '/', but its outer
            // slashes are kept. For example, " /pub/ " gives "/pub/".
            if (!string.IsNullOrWhiteSpace(basePath) && string.IsNullOrWhiteSpace(relativePath))
                return basePath.Trim().Replace('\\', '/');

            if (string.IsNullOrWhiteSpace(basePath) && !string.IsNullOrWhiteSpace(relativePath))
                return relativePath.Trim().Replace('\\', '/');

            // With both parts present, outer slashes of either kind are stripped before joining,
            // so the result never starts or ends with '/'. For example, "/pub/" and "\in\" give
            // "pub/in".
            char[] delimiters = new char[] { '\\', '/' };
            basePath = basePath.Trim(delimiters).Replace('\\', '/');
            relativePath = relativePath.Trim(delimiters).Replace('\\', '/');

            return basePath + "/" + relativePath;
        }
        /// <summary>
        /// Erstellt ein Datensatz von Positionsbeschreibung. Die Info wird in einem Unix- oder WindowsStil-Zeilenformat geparst.
        /// </summary>
        /// <param name="line">Info in Unix- oder Windows-Format</param>
        /// <returns>FileInfo objekt je FTP-Eintrag</returns>
        private bool GetFileInfo(string line, out FTPFileInfo fileInfo)
        {
            // Versuche zuerst den Line String zu parsen.
            try
            {
                // Entferne und Leerzeichen am Ende.
                line = line.TrimEnd();

                // Führe den Unix-RegEx-String aus.
                Match match = this.m_UnixStyle.Match(line);
                // The Unix pattern is tried before the Windows one. Errors thrown while building
                // the entry, such as an impossible date or a size beyond long, are caught like a
                // non-matching line and give false with fileInfo null.
                if (match.Success)
                {
                    fileInfo = this.ParseMatchUnix(match.Groups);
                    return true;
                }

                // Wenn dieser fehlschlägt führe den Windows-RegEx-String aus.
                match = this.m_WinStyle.Match(line);

                if (match.Success)
                {
                    fileInfo= this.ParseMatchWindows(match.Groups);
                    return true;
                }

                // Wenn beides fehlschlägt, ist es ein ungültiges Linienformat.
                throw new Exception("Invalid line format.");
            }
            catch (Exception)
            {
                // Bei einem Fehler wird das FileInfoobjekt fileInfo auf null gesetzt.
                fileInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Parse a match for unix style files and directories.
        /// </summary>
        /// <param name="matchGroups">Das zu parsende Match</param>
        /// <returns>Ein FileInfo-Objekt.</returns>
        private FTPFileInfo ParseMatchUnix(GroupCollection matchGroups)
        {
            // IsDirectory comes from a leading 'd' in the mode, and directories get Size 0
            // whatever the listing shows. For example, "drwxr-xr-x 2 ftp ftp 4096 Mar 5 12:30
            // data" gives a directory named "data" with size 0 and Owner "ftp / ftp". Name takes
            // the rest of the line, so a symlink keeps its " -> target" part.
            return new FTPFileInfo
            {
                Style = ListStyle.Windows,
                Authority = matchGroups["Mode"].Value,
                DateTime = this.GetDateTimeUnix(matchGroups),
                IsDirectory = String.Compare(matchGroups["First"].Value, "d", true) == 0,
                Name = matchGroups["Name"].Value,
                Owner = string.Format("{0} / {1}", matchGroups["Owner"].Value, matchGroups["Group"].Value),
                Size = (String.Compare(matchGroups["First"].Value, "d", true) == 0) ? 0 : long.Parse(matchGroups["Size"].Value),

            };
        }

        /// <summary>
        /// Erhält die Datetime-Instanz für Unix-Artdateien und -verzeichnisse.
        /// </summary>
        /// <param name="matchGroups">Match-Gruppe von diesem Muster</param>
        /// <returns>Gibt die DateTime-Instanz von dieser Übereinstimmung zurück.</returns>
        private DateTime GetDateTimeUnix(GroupCollection matchGroups)
        {
            // Unix listings show a year for older entries and hour:minute without a year for
            // recent ones. The year form has no time, so it yields midnight.
            if (matchGroups["Year"].Success)
            {
                int year = int.Parse(matchGroups["Year"].Value);
                int month = this.m_Month[matchGroups["Month"].Value];
                int day = int.Parse(matchGroups["Day"].Value);
                return new DateTime(year, month, day);
            }
            else
            {
                int month = this.m_Month[matchGroups["Month"].Value];
                int day = int.Parse(matchGroups["Day"].Value);
                // The year is not in this form, so it is inferred from today's date.
                int year = this.GetYear(month, day);
                int hour = int.Parse(matchGroups["Hour"].Value);
                int minute = int.Parse(matchGroups["Minute"].Value);
                // An impossible day, such as Feb 29 in an inferred non-leap year, throws here, and
                // GetFileInfo then drops the line.
                return new DateTime(year, month, day, hour, minute, 0);
            }
        }

        /// <summary>
        /// Hilfsmethode zu bestimmen welche Jahreszahl zu einem Datum gehört.
        /// </summary>
        /// <param name="month">Der Monat als Zahl.</param>
        /// <param name="day">Der Tag als Zahl.</param>
        /// <returns>Die Jahreszahl wann genau das Datum auftritt.</returns>
        private int GetYear(int month, int day)
        {
            // A month and day later than today is taken to be from the previous year, using local
            // time. For example, if today is March 10, "Mar 12" gives last year, while "Mar 10"
            // and "Feb 28" give this year.
            int year = DateTime.Now.Year;
            int currentMonth = DateTime.Now.Month;
            int currentDay = DateTime.Now.Day;
            if (month > currentMonth)
            {
                return year - 1;
            }

            if (month < currentMonth)
            {
                return year;
            }

            return day > currentDay ? year - 1 : year;
        }

        /// <summary>
        /// Parse a match for Windows style files and directories.
        /// </summary>
        /// <param name="matchGroups">Das zu parsende Match</param>
        /// <returns>Ein FileInfo-Objekt.</returns>
        private FTPFileInfo ParseMatchWindows(GroupCollection matchGroups)
        {
            // A "<DIR>" marker makes the entry a directory with Size 0. Otherwise Size must be
            // present, because long.Parse fails on an empty group and the line is dropped.
            return new FTPFileInfo()
            {
                Style = ListStyle.Windows,
                Authority = "", // Windows doesn't do this.
                DateTime = this.GetDateTimeWindows(matchGroups),
                IsDirectory= matchGroups["Dir"].Success ? true : false,
                Name = matchGroups["Name"].Value,
                Owner = "", // Windows doesn't do this.
                Size = matchGroups["Dir"].Success ? 0 : long.Parse(matchGroups["Size"].Value),
            };
        }

        /// <summary>
        /// Erhält die Datetime-Instanz für Windows-Stil-Dateien und -verzeichnisse.
        /// </summary>
        /// <param name="matchGroups">Match-Gruppe von diesem Muster</param>
        /// <returns>Gibt die DateTime-Instanz von dieser Übereinstimmung zurück.</returns>
        private DateTime GetDateTimeWindows(GroupCollection matchGroups)
        {
            int year = int.Parse(matchGroups["Year"].Value);
            int month = int.Parse(matchGroups["Month"].Value);
            int day = int.Parse(matchGroups["Day"].Value);
            int hour = int.Parse(matchGroups["Hour"].Value);
            int minute = int.Parse(matchGroups["Minute"].Value);
            string ampm = matchGroups["AmPm"].Value;
            // Two-digit years map to 20xx unless that would lie after the current year, in which
            // case they map to 19xx. For example, with a current year of 2024, "12" gives 2012 and
            // "98" gives 1998.
            year = year + 2000 > DateTime.Now.Year ? year + 1900 : year + 2000;
            // Converts to 24-hour time: PM adds 12 to hours 1 to 11, and 12 PM stays 12.
            if (String.Compare(ampm, "PM", true) == 0 && hour != 12)
            {
                hour += 12;
            }

            // The fields are read as month-day-year, so "03-05-12" is March 5.
            return new DateTime(year, month, day, hour, minute, 0);
        }

    }

    /// <summary>
    /// The setters are internal, so instances are only filled within this assembly, here by the
    /// Unix and Windows parsers.
    /// </summary>
    public class FTPFileInfo
    {
        public ListStyle Style { get; internal set; }
        public string Owner { get; internal set; }
        public string Authority { get; internal set; }
        public string Name { get; internal set; }
        public DateTime DateTime { get; internal set; }
        public bool IsDirectory { get; internal set; }
        public long Size { get; internal set; }
    }
}
