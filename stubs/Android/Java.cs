// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.IO, Java.Net, Java.Util, Java.Interop):
// plain .NET underneath, no Java VM.
using System;
using System.Collections;
using System.Linq;

namespace Java.Lang
{
    /// <summary>
    /// Base of every "Java" object; also boxes plain values (string, int ...) as Xamarin's implicit conversions do.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        #region Fields

        private readonly object _value;

        #endregion

        #region Constructor

        public Object()
        {
        }

        internal Object(object value)
        {
            _value = value;
        }

        #endregion

        #region Properties

        public IntPtr Handle
        {
            // Always IntPtr.Zero in this stub, as there is no Java VM; in Mono.Android a live
            // bound object has a non-zero JNI handle.
            get { return IntPtr.Zero; }
        }

        /// <summary>The boxed .NET value, else the object itself.</summary>
        internal object Value
        {
            get { return _value ?? this; }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty in this stub; in Mono.Android disposing releases the object's JNI reference to its
        /// Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            return _value != null ? _value.ToString() : base.ToString();
        }

        public override bool Equals(object obj)
        {
            return _value != null ? _value.Equals(obj is Object o ? o._value : obj) : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _value != null ? _value.GetHashCode() : base.GetHashCode();
        }

        public static implicit operator Object(string value) { return value == null ? null : new String(value); }
        /// <summary>
        /// Wraps the number in a plain Object here, whereas Mono.Android converts to a
        /// Java.Lang.Integer (Long, Boolean, Double for the others).
        /// </summary>
        public static implicit operator Object(int value) { return new Object(value); }
        public static implicit operator Object(long value) { return new Object(value); }
        public static implicit operator Object(bool value) { return new Object(value); }
        public static implicit operator Object(double value) { return new Object(value); }
        public static explicit operator string(Object value) { return value?.ToString(); }
        public static explicit operator int(Object value) { return Convert.ToInt32(value._value); }
        public static explicit operator long(Object value) { return Convert.ToInt64(value._value); }
        public static explicit operator bool(Object value) { return Convert.ToBoolean(value._value); }
        public static explicit operator double(Object value) { return Convert.ToDouble(value._value); }

        #endregion
    }

    /// <summary>Character sequence (a string in Java).</summary>
    public interface ICharSequence : IEnumerable
    {
    }

    /// <summary>java.lang.String</summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _text;

        public String(string text) : base(text)
        {
            _text = text ?? "";
        }

        public IEnumerator GetEnumerator()
        {
            return _text.GetEnumerator();
        }
    }

    /// <summary>java.lang.Exception</summary>
    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    /// <summary>java.lang.System</summary>
    public static class JavaSystem
    {
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

namespace Java.IO
{
    /// <summary>
    /// java.io.File over System.IO.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();

        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string Path { get; }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(Path); }
        }

        public string CanonicalPath
        {
            // GetFullPath does not resolve symbolic links, unlike java.io.File.getCanonicalPath.
            get { return System.IO.Path.GetFullPath(Path).TrimEnd('/') is var p && p.Length > 0 ? p : "/"; }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(AbsolutePath.TrimEnd('/')); }
        }

        public string Parent
        {
            get { return System.IO.Path.GetDirectoryName(AbsolutePath.TrimEnd('/')); }
        }

        public File ParentFile
        {
            get { return Parent == null ? null : new File(Parent); }
        }

        public bool IsDirectory
        {
            get { return System.IO.Directory.Exists(Path); }
        }

        public bool IsFile
        {
            get { return System.IO.File.Exists(Path); }
        }

        public long FreeSpace
        {
            get { return IsDirectory ? new System.IO.DriveInfo(AbsolutePath).AvailableFreeSpace : 0; }
        }

        public long TotalSpace
        {
            get { return IsDirectory ? new System.IO.DriveInfo(AbsolutePath).TotalSize : 0; }
        }

        public bool Exists()
        {
            return IsFile || IsDirectory;
        }

        public bool CanRead()
        {
            // Tests only the user and other permission bits, not whether this process may read;
            // java.io.File.canRead asks for this process's actual access.
            return Exists() && (System.IO.File.GetUnixFileMode(Path) & (System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.OtherRead)) != 0;
        }

        public bool CanWrite()
        {
            return Exists() && (System.IO.File.GetUnixFileMode(Path) & (System.IO.UnixFileMode.UserWrite | System.IO.UnixFileMode.OtherWrite)) != 0;
        }

        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!Exists())
            {
                return false;
            }
            var mode = System.IO.File.GetUnixFileMode(Path);
            var bits = ownerOnly ? System.IO.UnixFileMode.UserRead : System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(Path, readable ? mode | bits : mode & ~bits);
            return true;
        }

        public File[] ListFiles()
        {
            if (!IsDirectory)
            {
                return null;
            }
            try
            {
                return System.IO.Directory.GetFileSystemEntries(Path).OrderBy(p => p).Select(p => new File(p)).ToArray();
            }
            catch (UnauthorizedAccessException)
            {
                // An unreadable directory gives an empty array here; java.io.File.listFiles gives
                // null when an I/O error occurs.
                return new File[0];
            }
        }

        public override bool Equals(object obj)
        {
            return obj is File other && other.AbsolutePath == AbsolutePath;
        }

        public override int GetHashCode()
        {
            return AbsolutePath.GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Java.Util
{
    /// <summary>java.util.Enumeration</summary>
    public interface IEnumeration
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }
}

namespace Java.Net
{
    /// <summary>
    /// java.net.NetworkInterface over System.Net.NetworkInformation.
    /// </summary>
    public class NetworkInterface : Java.Lang.Object
    {
        private readonly System.Net.NetworkInformation.NetworkInterface _nic;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            _nic = nic;
        }

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get { return new Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => new NetworkInterface(n)).ToArray()); }
        }

        public string Name
        {
            get { return _nic.Name; }
        }

        public byte[] GetHardwareAddress()
        {
            return _nic.GetPhysicalAddress().GetAddressBytes();
        }

        private class Enumeration : Java.Util.IEnumeration
        {
            private readonly NetworkInterface[] _items;
            private int _index;

            public Enumeration(NetworkInterface[] items)
            {
                _items = items;
            }

            public bool HasMoreElements
            {
                get { return _index < _items.Length; }
            }

            public Java.Lang.Object NextElement()
            {
                return _items[_index++];
            }
        }
    }
}

namespace Java.Interop
{
    /// <summary>Casts between bound types.</summary>
    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Android.Runtime.IJavaObject instance) where T : class, Android.Runtime.IJavaObject
        {
            // A plain .NET cast that throws InvalidCastException unless the instance already is a
            // T, whereas Mono.Android's JavaCast can make a new T wrapper for the same Java
            // object.
            return (T)instance;
        }
    }

    /// <summary>Marks a method exported to Java (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string name)
        {
        }
    }
}

namespace Java.Lang
{
    /// <summary>java.lang.IllegalArgumentException</summary>
    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    /// <summary>java.lang.IllegalStateException</summary>
    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}
