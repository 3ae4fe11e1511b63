// Stand-in for the maker's ORM restrictions (SelteRo.Common.Orm.ActiveTable.IRestriction, .Restrictions.Eq): a criterion as SQL and as an in-memory test.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SelteRo.Common.Orm.ActiveTable.Attributes;

namespace SelteRo.Common.Orm.ActiveTable
{
    public interface IRestriction
    {
        /// <summary>The criterion as a SQL condition.</summary>
        string ToSql();

        /// <summary>Whether a row held in memory meets the criterion.</summary>
        bool IsMatch(object row);
    }
}

namespace SelteRo.Common.Orm.ActiveTable.Restrictions
{
    /// <summary>Column (or property) equals value; a null value means IS NULL.</summary>
    public class Eq : IRestriction
    {
        public Eq(string property, object value)
        {
            if (string.IsNullOrWhiteSpace(property))
                throw new ArgumentException("A column is required.", nameof(property));
            Property = property;
            Value = value;
        }

        public string Property { get; }
        public object Value { get; }

        public string ToSql()
        {
            var column = SqlLiteral.Column(Property);
            return Value == null ? column + " IS NULL" : column + " = " + SqlLiteral.Of(Value);
        }

        public bool IsMatch(object row)
        {
            var property = Find(row.GetType(), Property);
            if (property == null)
                throw new ArgumentException("Invalid column name '" + Property + "' for " + row.GetType().Name + ".");
            return SameValue(property.GetValue(row), Value);
        }

        internal static PropertyInfo Find(Type type, string name)
        {
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? properties.FirstOrDefault(p => string.Equals(p.GetCustomAttribute<FieldAttribute>(true)?.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Compares as SQL Server does by default: numbers by value, text ignoring case.</summary>
        internal static bool SameValue(object stored, object wanted)
        {
            if (stored == null || wanted == null)
                return stored == null && wanted == null;
            if (stored is Guid || wanted is Guid)
                return Guid.TryParse(stored.ToString(), out var a) && Guid.TryParse(wanted.ToString(), out var b) && a == b;
            if (stored is DateTimeOffset || wanted is DateTimeOffset)
                return ToOffset(stored) == ToOffset(wanted);
            if (IsNumber(stored) && IsNumber(wanted))
                return Convert.ToDecimal(stored, CultureInfo.InvariantCulture) == Convert.ToDecimal(wanted, CultureInfo.InvariantCulture);
            if (stored is string || wanted is string)
                return string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), Convert.ToString(wanted, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            return stored.Equals(wanted);
        }

        private static bool IsNumber(object value) => value is byte || value is short || value is int || value is long || value is decimal
            || value is double || value is float || value is bool || value is Enum;

        private static DateTimeOffset? ToOffset(object value) => value is DateTimeOffset o ? o : value is DateTime d ? new DateTimeOffset(d) : (DateTimeOffset?)null;
    }
}

namespace SelteRo.Common.Orm
{
    /// <summary>Writes values as T-SQL literals for the statements the ORM builds as text.</summary>
    internal static class SqlLiteral
    {
        public static string Column(string name) => "[" + name.Replace("]", "]]") + "]";

        public static string Of(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case bool b: return b ? "1" : "0";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case Guid g: return "'" + g.ToString("D") + "'";
                case DateTime d: return "'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case DateTimeOffset o: return "'" + o.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'";
                case byte _: case short _: case int _: case long _: case decimal _: case double _: case float _:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default: return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }
    }
}
