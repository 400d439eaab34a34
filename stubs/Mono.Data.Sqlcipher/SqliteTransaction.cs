// Stand-in for Mono.Data.Sqlcipher: the transaction of a SqliteConnection (Microsoft.Data.Sqlite underneath).
using System;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// Transaction; commands of the connection join it without being told.
    /// </summary>
    public class SqliteTransaction : IDisposable
    {
        private readonly SqliteConnection _connection;
        private bool _done;

        internal SqliteTransaction(SqliteConnection connection, Ms.SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal Ms.SqliteTransaction Inner { get; }

        public void Commit()
        {
            _done = true;
            _connection.EndTransaction(true);
        }

        public void Rollback()
        {
            _done = true;
            _connection.EndTransaction(false);
        }

        /// <summary>Rolls back, if neither committed nor rolled back.</summary>
        public void Dispose()
        {
            if (!_done && _connection.ActiveTransaction == Inner)
            {
                _connection.EndTransaction(false);
            }
            _done = true;
        }
    }
}
