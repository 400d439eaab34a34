/*
 * Describes one storage volume found by Helper: its root directory plus a type and removable and
 * emulated flags, which Helper.Create fills after construction. Equality and hashing depend only
 * on the directory.
 */
using Java.IO;

namespace Peltator.IO.Storages
{

    // Class representing a storage volume
    public class StorageVolume
    {
        private readonly File _file; // The file object representing the volume
        internal bool emulated;
        internal bool removable;
        internal VolumeType volumeType;

        // Constructor
        internal StorageVolume(File file)
        {
            this._file = file;
        }

        // Getters
        public File File
        {
            get { return _file; } // The file object representing the volume
        }

        /// <summary>
        /// Returns the volume type, not System.Type. Calls through an object-typed reference still
        /// reach object.GetType.
        /// </summary>
        public VolumeType GetType() { return volumeType; }
        public bool IsRemovable() { return removable; }
        public bool IsEmulated() { return emulated; }

        /// <summary>
        /// Yields 31 plus the file's hash, or 31 when the file is null.
        /// </summary>
        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            result = prime * result + ((_file == null) ? 0 : _file.GetHashCode());
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            if (obj == null)
                return false;
            // obj is typed object, so this compares runtime types and a subclass instance is never
            // equal.
            if (obj.GetType() != typeof(StorageVolume))
                return false;
            StorageVolume other = (StorageVolume)obj;
            if (_file == null)
            {
                if (other._file != null)
                    return false;
            }
            else if (!_file.Equals(other._file))
                return false;
            return true;
        }

        public override string ToString()
        {
            return _file.AbsolutePath;
        }

        public enum VolumeType
        {
            INTERNAL,
            EXTERNAL,
            USB
        }
    }
}
