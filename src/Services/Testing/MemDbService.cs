/*
 * Backs the database service interface with in-process data for tests. Scale settings live in a
 * static dictionary keyed by each config's cache key. Entity reads and writes go to the
 * ActiveTable layer's TableAccess for the entity type. Reads run the table's own query over its
 * rows, then call OnPostLoad on each result that is an ActiveTableBase; overloads that take
 * extents ignore them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelteRo.Common.Orm;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Attributes;
using SelteRo.Common.Orm.ActiveTable.Extents;
using SelteRo.Common.Orm.ActiveTable.Properties;
using SelteRo.Common.Orm.ActiveTable.Restrictions;
using SelteRo.Common2.Services.Db;
using SelteRo.Common.Orm.ScaleConfig;


namespace SelteRo.Common2.Services.Testing 
{
    /// <summary>
    /// In-memory IDbService for tests: the rows are the ORM's own in-memory tables, so rows saved
    /// here and rows that save themselves are the same.
    /// </summary>
    public class MemDbService: IDbService
    {
        /// <summary>
        /// Static, so every instance in the process shares one settings store, and data saved by
        /// one test stays visible to later ones until it is overwritten.
        /// </summary>
        private static ConcurrentDictionary<string, IEnumerable<ISetting>> _scaleDb = new ConcurrentDictionary<string, IEnumerable<ISetting>>();

        public IEnumerable<ISetting> GetFromDb(ScaleDbConfig scaleDbConfig)
        {
            var sectionData = scaleDbConfig.GetSectionData();
            var key = scaleDbConfig.BuildCacheKey(sectionData);
            if (_scaleDb.TryGetValue(key, out IEnumerable<ISetting> items))
                return items;
            // A missing key gives a fresh empty list rather than null, and that list is not
            // stored.
            return new List<ISetting>();
        }

        public void Save(ScaleDbConfig scaleDbConfig, IEnumerable<ISetting> settings)
        {
            var sectionData = scaleDbConfig.GetSectionData();
            var key = scaleDbConfig.BuildCacheKey(sectionData);
            // The whole stored set for the key is replaced by the given sequence.
            _scaleDb.AddOrUpdate(key, settings, (existingKey, oldValue) => settings);
        }

        public void Save(ScaleDbConfig scaleDbConfig, ISetting setting)
        {
            var sectionData = scaleDbConfig.GetSectionData();
            // Example: with A and b stored, saving B leaves A then B, because the replaced entry
            // moves to the end.
            var key = scaleDbConfig.BuildCacheKey(sectionData);
            // One setting replaces the stored setting of the same name (names ignore case, as in SQL).
            _scaleDb.AddOrUpdate(key, new List<ISetting> { setting }, (existingKey, oldValue) => oldValue.Where(x => !string.Equals(x.Name, setting.Name, StringComparison.OrdinalIgnoreCase)).Concat(new[] { setting }).ToList());
        }

        public void Save(ScaleDbConfig scaleDbConfig)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// One list per entity type: the ORM's table, static like the settings store.
        /// </summary>
        private IList<T> GetRecords<T>()
        {
            return ActiveTableBase<T>.TableAccess.Rows;
        }

        public T GetOneByProperty<T>(string orderBy = null, params IRestriction[] criteria)
        {
            // Asks for at most one row in the requested order and returns the first, or default(T)
            // when nothing matches.
            var items = GetAllByProperty<T>(orderBy, 1, criteria);
            return items.FirstOrDefault();
        }

        public T GetOneByProperty<T>(IExtent[] extents, string orderBy = null, params IRestriction[] criteria)
        {
            return GetOneByProperty<T>(orderBy, criteria);
        }

        public IList<T> GetAllByProperty<T>(string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            // TableAccess filters, orders and limits the table's rows. OnPostLoad then runs on
            // each returned row that derives from ActiveTableBase<T>, and rows of other types pass
            // through untouched.
            var records = ActiveTableBase<T>.TableAccess.Query(GetRecords<T>(), orderBy, top, criteria);
            foreach (var record in records)
            {
                (record as ActiveTableBase<T>)?.OnPostLoad();
            }

            return records;
        }

        public IList<T> GetAllByProperty<T>(IExtent[] extents, string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            return GetAllByProperty<T>(orderBy, top, criteria);
        }

        public IList<T> GetSomeOfEach<T>(string orderBy, int top, string groupBy, int maxGroupSize, params IRestriction[] criteria)
        {
            // Returns every row of the table without applying orderBy, top, groupBy, maxGroupSize
            // or criteria.
            return GetRecords<T>();
        }

        public int Count<T>(params IRestriction[] criteria)
        {
            // Counts through the full query with no top limit, so OnPostLoad also runs on every
            // matching row.
            return GetAllByProperty<T>(null, null, criteria).Count;
        }

        public void Create<T>(ActiveTableBase<T> entry)
        {
            throw new NotImplementedException();
        }

        public void Create<T>(T entry)
        {
            throw new NotImplementedException();
        }

        public void Save<T>(T entry)
        {
            // Saves through ExecuteUpdate, the same call that the ActiveTableBase overload makes.
            ActiveTableBase<T>.TableAccess.ExecuteUpdate(entry);
        }

        public void InsertWithIdentity<T>(T entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteInsertWithIdentityInsert(entry);
        }

        public void Save<T>(ActiveTableBase<T> entry)
        {
            // Matched by the row's key, so a row with a stored key replaces that row. A new row's
            // identity is one more than the current maximum, or 1 for an empty table; with ids 3
            // and 7 the new id is 8.
            ActiveTableBase<T>.TableAccess.ExecuteUpdate(entry);
        }

        public void Delete<T>(ActiveTableBase<T> entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteDelete(entry);
        }

        public void Delete<T>(T entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteDelete(entry);
        }

        public void DeleteAllByProperty<T>(params IRestriction[] criteria)
        {
            ActiveTableBase<T>.TableAccess.DeleteAllByProperty(criteria);
        }

        public void BulkCopy<T>(IEnumerable<ActiveTableBase<T>> entries)
        {
            // Entries are saved one at a time through the ActiveTableBase overload of Save, so a
            // failure partway through leaves the earlier entries saved.
            foreach (var entry in entries)
            {
                Save(entry);
            }
        }

        public IList<string> GetTables(string connStr)
        {
            // Nothing describes a schema in memory, so table and column lookups return new empty
            // lists whatever the connection string, table name or query.
            return new List<string>();
        }

        public IList<string> GetColumnFromTable(string connStr, string tableName)
        {
            return new List<string>();
        }

        public IList<string> GetColumnFromQuery(string connStr, string query)
        {
            return new List<string>();
        }
    }
}
