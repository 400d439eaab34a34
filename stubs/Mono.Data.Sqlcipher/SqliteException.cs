// Stand-in for Mono.Data.Sqlcipher: the exception of a failed SQLite call (from Microsoft.Data.Sqlite).
using System;
using System.Data.Common;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// Result codes of SQLite as Mono.Data.Sqlite names them (the ones the code meets).
    /// </summary>
    public enum SQLiteErrorCode
    {
        Error = 1,
        Corrupt = 11,
        NotADatabase = 26
    }

    /// <summary>
    /// A failed SQLite call; ErrorCode is the primary SQLite result code (26 = file is not a database).
    /// </summary>
    public class SqliteException : DbException
    {
        internal SqliteException(Microsoft.Data.Sqlite.SqliteException inner)
            : base(inner.Message, inner)
        {
            ErrorCode = (SQLiteErrorCode)(inner.SqliteErrorCode & 0xff);
        }

        /// <summary>The SQLite result code.</summary>
        public new SQLiteErrorCode ErrorCode { get; }
    }
}
