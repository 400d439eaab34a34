// Stand-in for Mono.Data.Sqlcipher: parameters of a SqliteCommand, bound like Mono.Data.Sqlite binds them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Mono.Data.Sqlcipher
{
    /// <summary>
    /// A named parameter (@name) of a command.
    /// </summary>
    public class SqliteParameter
    {
        public SqliteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public SqliteParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
            DbType = DbType.Object;
        }

        public string ParameterName { get; set; }

        public DbType DbType { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The value as Mono.Data.Sqlite stores it for the DbType: null as NULL, booleans as 1/0,
        /// dates as ISO 8601 text, strings as text.
        /// </summary>
        internal object BindValue()
        {
            if (Value == null || Value is DBNull)
            {
                return DBNull.Value;
            }
            var type = DbType == DbType.Object ? TypeOf(Value) : DbType;
            switch (type)
            {
                case DbType.Boolean:
                    return Convert.ToBoolean(Value, CultureInfo.CurrentCulture) ? 1 : 0;
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    return Convert.ToInt64(Value, CultureInfo.CurrentCulture);
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                    return Convert.ToDouble(Value, CultureInfo.CurrentCulture);
                case DbType.Date:
                case DbType.DateTime:
                    return Convert.ToDateTime(Value, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                case DbType.Binary:
                    return Value;
                default:
                    return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        private static DbType TypeOf(object value)
        {
            switch (Type.GetTypeCode(value.GetType().IsEnum ? Enum.GetUnderlyingType(value.GetType()) : value.GetType()))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.DateTime: return DbType.DateTime;
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single: return DbType.Double;
                case TypeCode.String: return DbType.String;
                case TypeCode.Object: return value is byte[] ? DbType.Binary : DbType.String;
                default: return DbType.Int64;
            }
        }
    }

    /// <summary>
    /// The parameters of a command.
    /// </summary>
    public class SqliteParameterCollection : List<SqliteParameter>
    {
        /// <summary>The parameter with this name.</summary>
        public SqliteParameter this[string parameterName] => Find(p => p.ParameterName == parameterName) ?? throw new IndexOutOfRangeException(parameterName);

        public SqliteParameter Add(string parameterName, DbType dbType)
        {
            var parameter = new SqliteParameter(parameterName, dbType);
            Add(parameter);
            return parameter;
        }

        public SqliteParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqliteParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }
}
