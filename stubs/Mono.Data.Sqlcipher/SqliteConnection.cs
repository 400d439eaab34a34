// Stand-in for Mono.Data.Sqlcipher (the SQLCipher build of Mono.Data.Sqlite): hands every call on to
// Microsoft.Data.Sqlite over Debian's libsqlcipher (libsqlcipher.so.0), so the database file is really
// encrypted with the key of the connection string ("Password=").
using System;
using System.Data;
using System.Data.Common;
using NativeLibrary = System.Runtime.InteropServices.NativeLibrary;
using SQLitePCL;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// Connection to a SQLCipher database ("Data Source=FILE;Password=KEY").
    /// </summary>
    public class SqliteConnection : IDisposable
    {
        #region Fields

        private static readonly object _initLock = new object();
        private static bool _initialized;
        private readonly Ms.SqliteConnection _inner;
        private Ms.SqliteTransaction _transaction;
        private int _transactionLevel;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a connection with a Mono style connection string (Data Source, Password, Version ...).
        /// </summary>
        public SqliteConnection(string connectionString)
        {
            InitProvider();
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (var key in new[] { "Version", "New", "UseUTF16Encoding" })
            {
                builder.Remove(key);
            }
            // like Mono.Data.Sqlite: no pool, Close really closes the file (and a key change is not bypassed)
            builder["Pooling"] = "False";
            _inner = new Ms.SqliteConnection(builder.ConnectionString);
        }

        #endregion Constructor

        #region Properties

        /// <summary>State of the connection.</summary>
        public ConnectionState State => _inner.State;

        /// <summary>The connection string handed on to Microsoft.Data.Sqlite.</summary>
        public string ConnectionString => _inner.ConnectionString;

        internal Ms.SqliteConnection Inner => _inner;

        /// <summary>The open transaction of the connection, if any.</summary>
        internal Ms.SqliteTransaction ActiveTransaction => _transactionLevel > 0 ? _transaction : null;

        #endregion Properties

        #region Methods

        /// <summary>Opens the connection (and sets the key, if the connection string has a password).</summary>
        public void Open()
        {
            Wrap(() => _inner.Open());
        }

        /// <summary>Closes the connection, rolling back an open transaction.</summary>
        public void Close()
        {
            _transaction?.Dispose();
            _transaction = null;
            _transactionLevel = 0;
            _inner.Close();
        }

        /// <summary>Starts a transaction; like Mono.Data.Sqlite, a nested one joins the open one.</summary>
        public SqliteTransaction BeginTransaction()
        {
            if (_transactionLevel == 0)
            {
                _transaction = Wrap(() => _inner.BeginTransaction());
            }
            _transactionLevel++;
            return new SqliteTransaction(this, _transaction);
        }

        /// <summary>Creates a command on this connection.</summary>
        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand(this);
        }

        public void Dispose()
        {
            Close();
            _inner.Dispose();
        }

        internal void EndTransaction(bool commit)
        {
            if (_transactionLevel == 0)
            {
                return;
            }
            if (commit && --_transactionLevel > 0)
            {
                return;
            }
            _transactionLevel = 0;
            Wrap(() =>
            {
                if (commit)
                {
                    _transaction.Commit();
                }
                else
                {
                    _transaction.Rollback();
                }
                return 0;
            });
        }

        internal static void Wrap(Action action)
        {
            Wrap(() => { action(); return 0; });
        }

        /// <summary>Runs a call of Microsoft.Data.Sqlite and turns its exceptions into SqliteException.</summary>
        internal static T Wrap<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Ms.SqliteException e)
            {
                throw new SqliteException(e);
            }
        }

        /// <summary>
        /// Makes SQLitePCLRaw use libsqlcipher, loaded by its soname (x86_64 and arm64 alike).
        /// </summary>
        private static void InitProvider()
        {
            lock (_initLock)
            {
                if (_initialized)
                {
                    return;
                }
                var library = NativeLibrary.Load("libsqlcipher.so.0");
                SQLite3Provider_dynamic_cdecl.Setup("sqlcipher", new NativeExports(library));
                raw.SetProvider(new SQLite3Provider_dynamic_cdecl());
                _initialized = true;
            }
        }

        #endregion Methods

        private class NativeExports : IGetFunctionPointer
        {
            private readonly IntPtr _library;

            public NativeExports(IntPtr library)
            {
                _library = library;
            }

            public IntPtr GetFunctionPointer(string name)
            {
                return NativeLibrary.TryGetExport(_library, name, out var address) ? address : IntPtr.Zero;
            }
        }
    }
}
