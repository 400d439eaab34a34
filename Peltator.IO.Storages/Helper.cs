/*
 * Finds the device's storage volumes by scanning directories two levels below the filesystem root,
 * and picks a removable card for the app. GetStorages keeps readable, writable directories and
 * drops repeats of volumes already found. It then puts primary external storage first and wraps
 * each directory in a StorageVolume classed as internal, external or USB. GetExternalSdCardPath
 * takes the first removable external volume, creates the app's folder on it and has
 * SingleMediaScanner scan the folder above it.
 */
using Android.App;
using Android.OS;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using File = Java.IO.File;

namespace Peltator.IO.Storages
{
    public static class Helper
    {
        /// <summary>
        /// Returns true with path set to the app's folder on the first removable external volume,
        /// creating the folder if needed. It returns false with path null when no volume or folder
        /// is found or any step throws. USB volumes are left out before the search.
        /// </summary>
        public static bool GetExternalSdCardPath(out System.IO.DirectoryInfo path)
        {
            try
            {
                var storages = GetStorages(includeUsb: false);

                if (storages != null)
                {
                    var storage = storages
                        .FirstOrDefault(m =>
                            m.GetType() == StorageVolume.VolumeType.EXTERNAL && m.IsRemovable());

                    if (storage != null && storage.GetType() == StorageVolume.VolumeType.EXTERNAL && storage.IsRemovable())
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat /*API 19*/)
                        {
                            var dirs = Android.App.Application.Context.GetExternalFilesDirs(null);
                            // The folder is taken from the per-volume app directories the system
                            // reports. It must start with the card's plain or canonical path, and
                            // the canonical form resolves links.
                            var dir = dirs.FirstOrDefault(m => m.Path.IndexOf(storage.File.Path) == 0 || m.Path.IndexOf(storage.File.CanonicalPath) == 0);
                            if (dir == null)
                            {
                                path = null;
                                return false;
                            }
                            else
                            {
                                path = new DirectoryInfo(dir.Path);
                                if (!path.Exists)
                                    path.Create();
                                // The scan runs on the folder that holds the package folder.
                                var parent = GetAppFolderParentPath(path);
                                SingleMediaScanner.ScanFolder(parent);
                                return true;
                            }
                        }
                        else
                        {
                            // Before API 19 the folder is the volume root plus the package name,
                            // and the scan runs on the volume root.
                            var folderPath = Path.Combine(storage.File.Path, Android.App.Application.Context.PackageName);
                            path = new DirectoryInfo(folderPath);
                            if (!path.Exists)
                                path.Create();
                            SingleMediaScanner.ScanFolder(path.Parent);
                            return true;
                        }
                    }
                }
                path = null;
                return false;
            }
            catch (Exception ex)
            {
                // Any exception leaves path null and returns false after printing its message.
                Console.WriteLine(ex.Message);
                path = null;
                return false;
            }
        }

        /// <summary>
        /// Cuts the path just before the package name. With package "pkg",
        /// "/storage/sdcard1/Android/data/pkg/files" becomes "/storage/sdcard1/Android/data",
        /// because endIndex - 1 also drops the separator. If the name is absent or at index 0, the
        /// plain parent is used.
        /// </summary>
        static System.IO.DirectoryInfo GetAppFolderParentPath(DirectoryInfo path)
        {
            var fullName = path.FullName;
            var endIndex = fullName.IndexOf(Android.App.Application.Context.PackageName);

            if (endIndex > 0)
            {
                return new DirectoryInfo(fullName.Substring(0, endIndex - 1));
            }
            else
            {
                return path.Parent;
            }
        }

        /// <summary>
        /// A duplicate found by IsUnique is not added, but Optimize may swap it in for the listed
        /// entry. Paths containing "usbdrive" in any case are skipped unless includeUsb is true.
        /// </summary>
        public static List<StorageVolume> GetStorages(bool includeUsb)
        {
            var list = new List<File>();
            // dirs holds the root's top-level entries, so the inner loop looks one level below
            // them.
            var dirs = AscendingFromPath(global::Android.OS.Environment.ExternalStorageDirectory);
            foreach (var dir in dirs)
            {
                if (dir.IsDirectory && dir.CanRead())
                {
                    foreach (File item in dir.ListFiles())
                    {
                        if (item.IsDirectory && item.CanRead() && item.CanWrite())
                        {
                            if (!includeUsb && item.CanonicalPath.IndexOf("usbdrive", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {
                                continue;
                            }
                            if (IsUnique(list, item))
                            {
                                list.Add(item);
                            }
                            else
                            {
                                Optimize(list, item);
                            }
                        }
                    }
                }
            }
            SortByPath(list, global::Android.OS.Environment.ExternalStorageDirectory);
            var result = new List<StorageVolume>();
            foreach (var file in list)
            {
                result.Add(Create(file));
            }
            return result;
        }

        /// <summary>
        /// The first listed volume whose canonical path matches dir's canonical path as a
        /// ^-anchored regex prefix is replaced by dir, so a path gives way to its ancestor. If
        /// nothing matches, the list is unchanged.
        /// </summary>
        static void Optimize(List<File> volumes, File dir)
        {
            var pattern = string.Format("^{0}", dir.CanonicalPath);
            var existDir = volumes.Select((value, index) => new { Value = value, Index = index }).Where(v => Regex.IsMatch(v.Value.CanonicalPath, pattern)).FirstOrDefault();
            if (existDir != null)
            {
                volumes[existDir.Index] = dir;
            }
        }

        /// <summary>
        /// The type is set first because removable and emulated are both derived from it.
        /// </summary>
        static StorageVolume Create(File file)
        {
            var volume = new StorageVolume(file);
            volume.volumeType = GetVolumeType(volume);
            volume.removable = GetIsRemovable(volume);
            volume.emulated = volume.volumeType == StorageVolume.VolumeType.INTERNAL;
            return volume;
        }

        /// <summary>
        /// Non-primary volumes are always removable here, since GetVolumeType gives INTERNAL only
        /// to the primary storage.
        /// </summary>
        static bool GetIsRemovable(StorageVolume volume)
        {
            if (volume.File.Equals(global::Android.OS.Environment.ExternalStorageDirectory))
            {
                return global::Android.OS.Environment.IsExternalStorageRemovable;            
            }
            return volume.volumeType != StorageVolume.VolumeType.INTERNAL;      
        }

        /// <summary>
        /// Primary storage is INTERNAL only when the system says it is emulated. Otherwise a path
        /// containing "usb" makes the volume USB, and anything else is EXTERNAL.
        /// </summary>
        static StorageVolume.VolumeType GetVolumeType(StorageVolume volume)
        {
            if (volume.File.Equals(global::Android.OS.Environment.ExternalStorageDirectory) && global::Android.OS.Environment.IsExternalStorageEmulated)
            {
                return StorageVolume.VolumeType.INTERNAL;
            }
            if (volume.File.AbsolutePath.IndexOf("usb", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return StorageVolume.VolumeType.USB;
            }
            return StorageVolume.VolumeType.EXTERNAL;
        }

        /// <summary>
        /// Finds the first volume that starts with dir's first two segments, for example
        /// "/storage/emulated" for "/storage/emulated/0". That entry is removed and dir is inserted
        /// at index 0. With no match, DefaultIfEmpty yields index -1 and the list stays as it is.
        /// </summary>
        static void SortByPath(List<File> volumes, File dir)
        {
            var path = SubFirstDir(dir.CanonicalPath);
            var subs = volumes.Select((value, index) => new { Value = value, Index = index })
                .Where(v => v.Value.CanonicalPath.IndexOf(path) == 0);
            var sortable = subs.DefaultIfEmpty(new
            {
                Value = dir,
                Index = -1
            }).First().Index;
            if (sortable != -1)
            {
                volumes.RemoveAt(sortable);
                volumes.Insert(0, dir);
            }
        }

        /// <summary>
        /// A file repeats a listed volume when both report equal free and total space and
        /// OverlayedFor matches their paths.
        /// </summary>
        static bool IsUnique(List<File> volumes, File file)
        {
            return !volumes.Any(m =>
                m.FreeSpace == file.FreeSpace &&
                m.TotalSpace == file.TotalSpace &&
                OverlayedFor(m.CanonicalPath, file.CanonicalPath));
        }

        static bool OverlayedFor(string path1, string path2)
        {
            path1 = SubFirstDir(path1);
            path2 = SubFirstDir(path2);
            // Both paths are cut to two segments, and path1 must then be a case-insensitive prefix
            // of path2. For example, "/storage/emulated/0" and "/storage/emulated/legacy" both
            // reduce to "/storage/emulated".
            return path1.Length <= path2.Length && string.Compare(path1, path2.Substring(0, path1.Length), ignoreCase: true) == 0;
        }

        /// <summary>
        /// Keeps the path up to its third separator. A path with fewer separators, such as
        /// "/mnt/sdcard", is returned unchanged.
        /// </summary>
        static string SubFirstDir(string path)
        {
            var length = path.IndexOf(File.Separator, 1);
            if (length != -1)
            {
                int index2 = path.IndexOf(File.Separator, length + 1);
                if (index2 != -1)
                {
                    path = path.Substring(0, index2);
                }
            }
            return path;
        }

        /// <summary>
        /// Climbs until the parent's name is empty, which is the root, then lists the root. From
        /// "/storage/emulated/0" it steps to "/storage/emulated" and then "/storage", whose parent
        /// "/" ends the climb.
        /// </summary>
        static File[] AscendingFromPath(File path)
        {
            if (string.IsNullOrEmpty(path.ParentFile.Name))
            {
                return path.ParentFile.ListFiles();
            }
            return AscendingFromPath(path.ParentFile);
        }

    }

}
