// Stand-in for Mono.Data.Sqlcipher: a SQL command on a SqliteConnection (Microsoft.Data.Sqlite underneath).
using System;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// A SQL command (one or more statements); it joins the connection's open transaction by itself.
    /// </summary>
    public class SqliteCommand : IDisposable
    {
        private readonly SqliteConnection _connection;
        private readonly Ms.SqliteCommand _inner;

        public SqliteCommand(SqliteConnection connection)
        {
            _connection = connection;
            _inner = connection.Inner.CreateCommand();
        }

        public string CommandText { get; set; }

        public SqliteParameterCollection Parameters { get; } = new SqliteParameterCollection();

        /// <summary>Runs the statements; returns the number of changed rows (-1 for queries).</summary>
        public int ExecuteNonQuery()
        {
            return SqliteConnection.Wrap(() => Prepare().ExecuteNonQuery());
        }

        /// <summary>First column of the first row, or null.</summary>
        public object ExecuteScalar()
        {
            return SqliteConnection.Wrap(() => Prepare().ExecuteScalar());
        }

        public SqliteDataReader ExecuteReader()
        {
            return new SqliteDataReader(SqliteConnection.Wrap(() => Prepare().ExecuteReader()));
        }

        public void Dispose()
        {
            _inner.Dispose();
        }

        private Ms.SqliteCommand Prepare()
        {
            _inner.CommandText = CommandText;
            _inner.Transaction = _connection.ActiveTransaction;
            _inner.Parameters.Clear();
            foreach (var parameter in Parameters)
            {
                _inner.Parameters.AddWithValue(parameter.ParameterName, parameter.BindValue());
            }
            return _inner;
        }
    }
}
