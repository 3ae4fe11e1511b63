/*
 * Database access in three groups: loading and saving scale settings for a ScaleDbConfig, generic
 * active-table queries and writes filtered by restrictions, and listing tables and columns for a
 * connection string.
 */
using System.Collections.Generic;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Extents;
using SelteRo.Common.Orm.ScaleConfig;

namespace SelteRo.Common2.Services.Db
{
    public interface IDbService
    {
        #region Scale settings
        IEnumerable<ISetting> GetFromDb(ScaleDbConfig scaleDbConfig);

        void Save(ScaleDbConfig scaleDbConfig, ISetting setting);

        void Save(ScaleDbConfig scaleDbConfig, IEnumerable<ISetting> settings);

        void Save(ScaleDbConfig scaleDbConfig);
        #endregion

        #region Active table
        /// <summary>
        /// Criteria form a params array after the optional orderBy, so a caller passing criteria
        /// without ordering must pass null for orderBy.
        /// </summary>
        T GetOneByProperty<T>(string orderBy = null, params IRestriction[] criteria);
        T GetOneByProperty<T>(IExtent[] extents, string orderBy = null, params IRestriction[] criteria);

        /// <summary>
        /// Here both orderBy and top precede the criteria, so both must be given, possibly as null,
        /// to pass criteria.
        /// </summary>
        IList<T> GetAllByProperty<T>(string orderBy = null, int? top = null, params IRestriction[] criteria);
        IList<T> GetAllByProperty<T>(IExtent[] extents, string orderBy = null, int? top = null, params IRestriction[] criteria);

        /// <summary>
        /// Unlike GetAllByProperty, ordering, row limit, grouping column and group size are all
        /// required here.
        /// </summary>
        IList<T> GetSomeOfEach<T>(string orderBy, int top, string groupBy, int maxGroupSize,
            params IRestriction[] criteria);

        int Count<T>(params IRestriction[] criteria);

        void Save<T>(ActiveTableBase<T> entry);
        void Save<T>(T entry);

        void InsertWithIdentity<T>(T entry);
        
        void Delete<T>(ActiveTableBase<T> entry);

        void Delete<T>(T entry);

        /// <summary>
        /// Deletes by criteria alone, with no entity instance needed.
        /// </summary>
        void DeleteAllByProperty<T>(params IRestriction[] criteria);

        void BulkCopy<T>(IEnumerable<ActiveTableBase<T>> entries);
        #endregion

        #region Database Introspection
        /// <summary>
        /// Introspection methods take an explicit connection string for each call.
        /// </summary>
        IList<string> GetTables(string connStr);
        IList<string> GetColumnFromTable(string connStr, string tableName);
        IList<string> GetColumnFromQuery(string connStr, string query);
        #endregion
    }
}
