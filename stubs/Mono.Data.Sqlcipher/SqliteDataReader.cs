// Stand-in for Mono.Data.Sqlcipher: the result rows of a SqliteCommand (Microsoft.Data.Sqlite underneath).
using System;
using System.Globalization;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// Reads the rows of a query. Like Mono.Data.Sqlite, values of columns declared BOOL.. come as bool
    /// and values of columns declared DATE../..TIME as DateTime.
    /// </summary>
    public class SqliteDataReader : IDisposable
    {
        private readonly Ms.SqliteDataReader _inner;

        internal SqliteDataReader(Ms.SqliteDataReader inner)
        {
            _inner = inner;
        }

        public bool HasRows => _inner.HasRows;

        public object this[string name] => GetValue(GetOrdinal(name));

        public object this[int ordinal] => GetValue(ordinal);

        public bool Read()
        {
            return SqliteConnection.Wrap(() => _inner.Read());
        }

        public void Close()
        {
            _inner.Close();
        }

        public void Dispose()
        {
            _inner.Dispose();
        }

        public int GetOrdinal(string name)
        {
            return _inner.GetOrdinal(name);
        }

        /// <summary>Like Mono.Data.Sqlite (sqlite3_column_type): a column beyond the result's columns is NULL.</summary>
        public bool IsDBNull(int ordinal)
        {
            return ordinal >= _inner.FieldCount || _inner.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            return _inner.GetString(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return _inner.GetInt32(ordinal);
        }

        public long GetInt64(int ordinal)
        {
            return _inner.GetInt64(ordinal);
        }

        public decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(_inner.GetDouble(ordinal));
        }

        /// <summary>1/0 as well as the text 'true'/'false'.</summary>
        public bool GetBoolean(int ordinal)
        {
            var value = _inner.GetValue(ordinal);
            return value is string text ? text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(value) != 0;
        }

        /// <summary>ISO 8601 text (or other text that parses) as DateTime.</summary>
        public DateTime GetDateTime(int ordinal)
        {
            var value = _inner.GetValue(ordinal);
            if (value is string text)
            {
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.Parse(text, CultureInfo.CurrentCulture);
            }
            return _inner.GetDateTime(ordinal);
        }

        public object GetValue(int ordinal)
        {
            if (_inner.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            var declared = (_inner.GetDataTypeName(ordinal) ?? "").ToUpperInvariant();
            if (declared.Contains("BOOL"))
            {
                return GetBoolean(ordinal);
            }
            if (declared.Contains("DATE") || declared.Contains("TIME"))
            {
                try
                {
                    return GetDateTime(ordinal);
                }
                catch (FormatException)
                {
                }
            }
            return _inner.GetValue(ordinal);
        }
    }
}
