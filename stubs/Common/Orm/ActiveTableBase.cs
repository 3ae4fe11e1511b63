// Stand-in for the maker's ORM (SelteRo.Common.Orm, .ActiveTable, .Extents): active-table rows kept in an in-memory table per row type (no SQL Server here).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SelteRo.Common.Orm.ActiveTable.Attributes;
using SelteRo.Common.Orm.ActiveTable.Extents;
using SelteRo.Common.Orm.ActiveTable.Properties;
using SelteRo.Common.Orm.ActiveTable.Restrictions;

namespace SelteRo.Common.Orm
{
    /// <summary>The unit of work one query runs in.</summary>
    public class QuerySession
    {
    }
}

namespace SelteRo.Common.Orm.ActiveTable.Extents
{
    /// <summary>What a query reads beyond the row's own table.</summary>
    public interface IExtent
    {
    }
}

namespace SelteRo.Common.Orm.ActiveTable
{
    public class PrimaryKeyInfo
    {
        public PrimaryKeyInfo(bool isIdentity, IList<IEntityProperty> keyFields)
        {
            IsIdentity = isIdentity;
            KeyFields = keyFields;
        }

        public bool IsIdentity { get; }
        public IList<IEntityProperty> KeyFields { get; }
    }

    /// <summary>
    /// The table of one row type, held in memory: rows are stored and read back as copies, as a
    /// database would, so changing a read row changes nothing until it is saved.
    /// </summary>
    public class TableAccess<TRow>
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly List<TRow> rows = new List<TRow>();

        public TableAccess()
        {
            var type = typeof(TRow);
            TableName = type.GetCustomAttribute<TableAttribute>(true)?.TableName ?? type.Name;
            var keys = new List<IEntityProperty>();
            var fields = new List<IEntityProperty>();
            var identity = false;
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<FieldAttribute>(true);
                if (attribute is PrimaryKeyAttribute key)
                {
                    var field = new EntityPropertyBase<PrimaryKeyAttribute>(property, key);
                    keys.Add(field);
                    fields.Add(field);
                    identity |= key.Identity;
                }
                else if (attribute != null)
                {
                    fields.Add(new EntityPropertyBase<FieldAttribute>(property, attribute));
                }
            }
            PrimaryKey = new PrimaryKeyInfo(identity, keys);
            Fields = fields;
        }

        public string TableName { get; }
        public PrimaryKeyInfo PrimaryKey { get; }
        public IList<IEntityProperty> Fields { get; }

        /// <summary>The stored rows themselves (for an in-memory database service working on them in place).</summary>
        public IList<TRow> Rows => rows;

        /// <summary>Rows meeting every criterion, ordered by "Column [ASC|DESC], ..." and cut to top.</summary>
        public IList<TRow> Query(IEnumerable<TRow> source, string orderBy, int? top, IRestriction[] criteria)
        {
            lock (rows)
            {
                var found = source.Where(row => criteria == null || criteria.All(c => c.IsMatch(row)));
                if (!string.IsNullOrWhiteSpace(orderBy))
                {
                    IOrderedEnumerable<TRow> ordered = null;
                    foreach (var part in orderBy.Split(','))
                    {
                        var words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        var property = Eq.Find(typeof(TRow), words[0].Trim('[', ']'))
                            ?? throw new ArgumentException("Invalid column name '" + words[0] + "' in order by.");
                        var descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                        Func<TRow, object> key = row => property.GetValue(row);
                        ordered = ordered == null
                            ? (descending ? found.OrderByDescending(key) : found.OrderBy(key))
                            : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
                    }
                    found = ordered;
                }
                if (top.HasValue)
                    found = found.Take(top.Value);
                return found.ToList();
            }
        }

        public IList<T> GetAllByProperty<T>(QuerySession session, IExtent[] extents, string orderBy, int? top, IRestriction[] criteria)
        {
            var found = Query(rows, orderBy, top, criteria).Select(Copy).Cast<T>().ToList();
            foreach (var row in found)
                (row as ActiveTableBase<T>)?.OnPostLoad();
            return found;
        }

        public int Count(IRestriction[] criteria) => Query(rows, null, null, criteria).Count;

        /// <summary>Inserts a new row (giving an identity key its next value) or replaces the row with the same key.</summary>
        public void ExecuteUpdate(object entry)
        {
            var row = (TRow)entry;
            lock (rows)
            {
                if (PrimaryKey.IsIdentity && GetIdentity(row) <= 0)
                {
                    var identity = PrimaryKey.KeyFields.First(IsIdentityField).Property;
                    var next = rows.Count == 0 ? 1 : rows.Max(r => GetIdentity(r)) + 1;
                    identity.SetValue(row, Convert.ChangeType(next, Nullable.GetUnderlyingType(identity.PropertyType) ?? identity.PropertyType, CultureInfo.InvariantCulture));
                }
                var index = IndexOf(row);
                if (index < 0)
                    rows.Add(Copy(row));
                else
                    rows[index] = Copy(row);
            }
        }

        /// <summary>Inserts the row with the key it carries; a key already stored is refused.</summary>
        public void ExecuteInsertWithIdentityInsert(object entry)
        {
            var row = (TRow)entry;
            lock (rows)
            {
                if (IndexOf(row) >= 0)
                    throw new InvalidOperationException("Violation of PRIMARY KEY constraint: the key is already in " + TableName + ".");
                rows.Add(Copy(row));
            }
        }

        public void ExecuteDelete(object entry)
        {
            var row = (TRow)entry;
            lock (rows)
            {
                var index = IndexOf(row);
                if (index >= 0)
                    rows.RemoveAt(index);
            }
        }

        public void DeleteAllByProperty(IRestriction[] criteria)
        {
            lock (rows)
            {
                foreach (var row in Query(rows, null, null, criteria))
                    rows.Remove(row);
            }
        }

        /// <summary>An empty table with one column per mapped field.</summary>
        public DataTable GetDataTable()
        {
            var table = new DataTable(TableName);
            foreach (var field in Fields)
                table.Columns.Add(field.ColumnName, Nullable.GetUnderlyingType(field.Property.PropertyType) ?? field.Property.PropertyType);
            return table;
        }

        internal int GetIdentity(object row)
        {
            var key = PrimaryKey.KeyFields.FirstOrDefault(IsIdentityField) ?? PrimaryKey.KeyFields.FirstOrDefault();
            var value = key?.Property.GetValue(row);
            return value == null || !(value is IConvertible) || value is string ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static bool IsIdentityField(IEntityProperty field) => (field as EntityPropertyBase<PrimaryKeyAttribute>)?.Attribute.Identity == true;

        /// <summary>The stored row with the same key (all fields when the table has no key).</summary>
        private int IndexOf(TRow row)
        {
            var key = PrimaryKey.KeyFields.Count > 0 ? PrimaryKey.KeyFields : Fields;
            return rows.FindIndex(stored => key.All(f => Eq.SameValue(f.Property.GetValue(stored), f.Property.GetValue(row))));
        }

        private static TRow Copy(TRow row) => (TRow)CloneMethod.Invoke(row, null);
    }

    /// <summary>A row that saves and deletes itself; the static members query its table.</summary>
    public class ActiveTableBase<T>
    {
        public static TableAccess<T> TableAccess { get; } = new TableAccess<T>();

        public virtual void Save()
        {
            TableAccess.ExecuteUpdate(this);
            ClearCache();
        }

        public virtual void Delete()
        {
            TableAccess.ExecuteDelete(this);
            ClearCache();
        }

        /// <summary>Runs on every row read from the table.</summary>
        public virtual void OnPostLoad()
        {
        }

        /// <summary>The identity key's value (0 when the key is not a number).</summary>
        public int GetIdentity() => TableAccess.GetIdentity(this);

        public DataRow ToDataRow(DataTable table)
        {
            var row = table.NewRow();
            foreach (var field in TableAccess.Fields)
                row[field.ColumnName] = field.Property.GetValue(this) ?? DBNull.Value;
            return row;
        }

        public static T GetOneByProperty(string orderBy = null, params IRestriction[] criteria)
        {
            return GetAllByProperty(orderBy, 1, criteria).FirstOrDefault();
        }

        public static IList<T> GetAllByProperty(string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            return TableAccess.GetAllByProperty<T>(new QuerySession(), new IExtent[0], orderBy, top, criteria);
        }

        public static int Count(params IRestriction[] criteria)
        {
            return TableAccess.Count(criteria);
        }

        /// <summary>Reads are not cached (the table is in memory), so there is nothing to drop.</summary>
        public static void ClearCache()
        {
        }
    }
}
