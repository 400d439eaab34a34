/*
 * Asks the Android media scanner to index folders and files. An instance binds a
 * MediaScannerConnection to one folder: Connect starts the binding, the connected callback
 * requests the scan, and the completion callback disconnects. The static ScanFile methods send a
 * media-scan broadcast for a single file instead. VisualizeFolder broadcasts every file in a
 * folder, first writing a hidden placeholder when the folder is empty.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using System;
using System.IO;

namespace Peltator.IO.Storages
{
    public class SingleMediaScanner : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener, MediaScannerConnection.IMediaScannerConnectionClient
    {
        private MediaScannerConnection connection;
        private DirectoryInfo folder;

        /// <summary>
        /// The connection and folder are set only for an existing path, which is the same check
        /// ScanFolder makes before constructing.
        /// </summary>
        public SingleMediaScanner(DirectoryInfo path)
        {
            if (path != null && path.Exists)
            {
                this.connection = new MediaScannerConnection(Application.Context, this);
                this.folder = path;
            }
        }

        public void Connect()
        {
            this.connection.Connect();
        }

        public void OnMediaScannerConnected()
        {
            // This runs once Connect has bound to the scanner; the null MIME type leaves the type
            // to the scanner.
            connection.ScanFile(this.folder.FullName, null);
        }

        public void OnScanCompleted(string path, Android.Net.Uri uri)
        {
            // Disconnecting after the single scan ends this instance's work.
            connection.Disconnect();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public static void ScanFolder(DirectoryInfo path)
        {
            if (path != null && path.Exists)
            {
                var scanner = new SingleMediaScanner(path);
                // The caller keeps no reference, so the scan and the disconnect happen later
                // through the callbacks.
                scanner.Connect();
            }
        }

        public static void ScanFile(string path, string mimeType = "text/plain")
        {
            if (!string.IsNullOrEmpty(path))
            {
                ScanFile(new System.IO.FileInfo(path), mimeType);
            }
        }

        /// <summary>
        /// Missing files are ignored. From API 19 the broadcast uses the scan-file action, and
        /// older versions use media-mounted. The file URI and MIME type travel on the intent.
        /// </summary>
        public static void ScanFile(System.IO.FileInfo fileInfo, string mimeType = "text/plain")
        {
            if (fileInfo != null && fileInfo.Exists)
            {
                var action = string.Empty;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    action = Intent.ActionMediaScannerScanFile;
                }
                else
                {
                    action = Intent.ActionMediaMounted;
                }

                var uri = Android.Net.Uri.FromFile(new Java.IO.File(fileInfo.FullName));
                var mediaScanIntent = new Intent(action, uri);
                mediaScanIntent.SetDataAndType(uri, mimeType);
                Application.Context.SendBroadcast(mediaScanIntent);
            }
        }

        /// <summary>
        /// An empty folder gets a 16-byte random "~dummy.tmp", marked temporary and hidden, and is
        /// listed again so at least one file is broadcast. Each file then goes to ScanFile as
        /// text/plain.
        /// </summary>
        public static void VisualizeFolder(DirectoryInfo path)
        {
            if (path != null && path.Exists)
            {
                var files = path.GetFiles();
                if (files == null || files.Length == 0)
                {
                    var data = CreateRandomData(16);
                    var tempFile = new System.IO.FileInfo(System.IO.Path.Combine(path.FullName, "~dummy.tmp"));
                    WriteToFile(tempFile, data);
                    tempFile.Attributes = FileAttributes.Temporary | FileAttributes.Hidden;
                    path.Refresh();
                    files = path.GetFiles();
                }
                foreach (var fileInfo in files)
                {
                    ScanFile(fileInfo);
                }
            }
        }

        /// <summary>
        /// Writes to a sibling file named with the current tick count, then copies that file over
        /// the target through Move.
        /// </summary>
        static void WriteToFile(System.IO.FileInfo file, byte[] data)
        {
            // remove file if exists
            DeleteAnyway(file);

            string tempPath = $"{file.FullName}.{DateTime.Now.Ticks}";

            System.IO.FileInfo tempPathFileInfo = new System.IO.FileInfo(tempPath);

            using (var fileStream = tempPathFileInfo.Open(FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
                fileStream.Close();
            }

            // try to move our temp file
            Move(tempPathFileInfo, file);
        }

        /// <summary>
        /// Deletes fileTo, copies fileFrom over it and reports whether the copy exists, or returns
        /// false if fileFrom is missing. The finally block deletes fileFrom in every case, even
        /// when the copy throws.
        /// </summary>
        static bool Move(System.IO.FileInfo fileFrom, System.IO.FileInfo fileTo)
        {
            try
            {
                if (fileFrom.Exists)
                {
                    DeleteAnyway(fileTo);
                    fileTo = fileFrom.CopyTo(fileTo.FullName, overwrite: true);
                    fileTo.Refresh();
                    return fileTo.Exists;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                fileFrom.Delete();
            }
        }

        /// <summary>
        /// Errors are swallowed, so a file that cannot be deleted stays without notice.
        /// </summary>
        static void DeleteAnyway(System.IO.FileInfo file)
        {
            try
            {
                if (file.Exists)
                    file.Delete();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills up to 65535 bytes, since length is a ushort, from a new Random.
        /// </summary>
        static byte[] CreateRandomData(ushort length)
        {
            Random rand = new Random();
            var data = new byte[length];
            rand.NextBytes(data);
            return data;
        }
    }

}
