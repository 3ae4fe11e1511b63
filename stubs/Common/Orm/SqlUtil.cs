// Stand-in for the maker's SQL helpers (SelteRo.Common.Orm.SqlUtil, SqlMergeOptions) and the site's connection string (SelteRo.Common.Dnn.DnnConfig).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelteRo.Common.Dnn;

namespace SelteRo.Common.Dnn
{
    public static class DnnConfig
    {
        /// <summary>The site database's connection string (DNN's "SiteSqlServer"); null when the site has none.</summary>
        public static string ConnStr => ConfigurationManager.ConnectionStrings["SiteSqlServer"]?.ConnectionString;
    }
}

namespace SelteRo.Common.Orm
{
    /// <summary>A MERGE from a source table into a target: rows are matched on the ignored columns (the row's identity, never updated).</summary>
    public class SqlMergeOptions
    {
        public SqlMergeOptions(string connectionString, string targetTable, string sourceTable, IList<string> columns, IList<string> ignoreColumnsOnUpdate,
            bool updateMatched, bool insertNotMatched, bool deleteNotMatchedBySource)
        {
            ConnectionString = connectionString;
            TargetTable = targetTable;
            SourceTable = sourceTable;
            Columns = columns;
            IgnoreColumnsOnUpdate = ignoreColumnsOnUpdate;
            UpdateMatched = updateMatched;
            InsertNotMatched = insertNotMatched;
            DeleteNotMatchedBySource = deleteNotMatchedBySource;
        }

        /// <summary>The database the statement is meant for.</summary>
        public string ConnectionString { get; }
        public string TargetTable { get; }
        public string SourceTable { get; }
        public IList<string> Columns { get; }
        public IList<string> IgnoreColumnsOnUpdate { get; }
        public bool UpdateMatched { get; }
        public bool InsertNotMatched { get; }
        public bool DeleteNotMatchedBySource { get; }
    }

    public static class SqlUtil
    {
        /// <summary>A connection (not opened) to the given database, or to the site's when none is given and defaultToSite.</summary>
        public static SqlConnection GetDbConnection(string connectionString, bool defaultToSite)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                if (!defaultToSite || string.IsNullOrWhiteSpace(DnnConfig.ConnStr))
                    throw new InvalidOperationException("No connection string is given and the site has none.");
                connectionString = DnnConfig.ConnStr;
            }
            return new SqlConnection(connectionString);
        }

        public static string GenerateMergeSql(SqlMergeOptions options)
        {
            if (options.IgnoreColumnsOnUpdate == null || options.IgnoreColumnsOnUpdate.Count == 0)
                throw new ArgumentException("The columns that identify a row are required.", nameof(options));
            var updated = options.Columns.Where(c => !options.IgnoreColumnsOnUpdate.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
            var sql = new StringBuilder();
            sql.AppendLine("MERGE INTO " + options.TargetTable + " AS T USING " + options.SourceTable + " AS S");
            sql.AppendLine("ON " + string.Join(" AND ", options.IgnoreColumnsOnUpdate.Select(c => "T." + SqlLiteral.Column(c) + " = S." + SqlLiteral.Column(c))));
            if (options.UpdateMatched && updated.Count > 0)
                sql.AppendLine("WHEN MATCHED THEN UPDATE SET " + string.Join(", ", updated.Select(c => "T." + SqlLiteral.Column(c) + " = S." + SqlLiteral.Column(c))));
            if (options.InsertNotMatched)
                sql.AppendLine("WHEN NOT MATCHED BY TARGET THEN INSERT (" + string.Join(", ", options.Columns.Select(SqlLiteral.Column))
                    + ") VALUES (" + string.Join(", ", options.Columns.Select(c => "S." + SqlLiteral.Column(c))) + ")");
            if (options.DeleteNotMatchedBySource)
                sql.AppendLine("WHEN NOT MATCHED BY SOURCE THEN DELETE");
            return sql.ToString().TrimEnd() + ";";
        }
    }
}
