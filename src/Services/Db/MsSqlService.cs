/*
 * Runs SQL Server work for the app in three groups: reading and writing settings rows scoped by a
 * ScaleDbConfig's section data, generic CRUD and query helpers that go through
 * ActiveTableBase<T>.TableAccess, and schema queries for table and column names. Hand-built SQL
 * always passes through GetPetaPocoEscapedSql before PetaPocoHelper runs it, so literal "@"
 * characters aren't read as parameters. Every write through TableAccess is followed by ClearCache
 * on the same type, so later cached reads of that type see the change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelteRo.Common;
using SelteRo.Common.Dnn;
using SelteRo.Common.Orm;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Extents;
using SelteRo.Common.Orm.ScaleConfig;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Logging;
using DotNetNuke.Data.PetaPoco;
using AT = SelteRo.Common.Orm.ActiveTable;

namespace SelteRo.Common2.Services.Db
{
    public class MsSqlService : IDbService
    {
        private ILogger logger;
        private IWebConfiguration webConfig;

        /// <summary>
        /// Settings columns that follow the section key columns in the list copied from the
        /// temporary table during a bulk merge.
        /// </summary>
        private static readonly List<string> _settingsTableColumnNames = new List<string>
        {
            "Name", "Value", "CanOverride", "Inherit", "LastModified", "LastModifiedBy"
        };

        public MsSqlService(ILoggerFactory loggerFactory, IWebConfiguration webConfig)
        {
            logger = loggerFactory.CreateLogger("SelteRo.MsSqlService");
            this.webConfig = webConfig;
        }

        public IEnumerable<ISetting> GetFromDb(ScaleDbConfig scaleDbConfig)
        {
            var values = scaleDbConfig.GetSectionData();

            var sb = new StringBuilder();
            // Builds a WHERE clause with one equality per section key. Each clause is followed by
            // " AND ", and the Remove call strips the last " AND": "A=1 AND B=2 AND " becomes "A=1
            // AND B=2 ".
            sb.AppendFormat("SELECT * FROM {0} Where ", scaleDbConfig.TableName);
            foreach (var k in values)
            {
                sb.AppendFormat("{0} AND ", new AT.Restrictions.Eq(k.Key, k.Value).ToSql());
            }
            sb.Remove(sb.Length - 5, 4);
            var sql = GetPetaPocoEscapedSql(sb.ToString());

            var ret = new List<ISetting>();
            using (var dr = PetaPocoHelper.ExecuteReader(DnnConfig.ConnStr, CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    var name = dr["Name"].ToString();

                    // Rows whose Name matches a declared db field become an instance of that
                    // field's own setting type; any other name falls back to an untyped
                    // Setting<Object>.
                    var field = scaleDbConfig.DbFieldsByName.ContainsKey(name)
                        ? scaleDbConfig.DbFieldsByName[name]
                        : null;

                    var setting = field != null
                        ? Activator.CreateInstance(field.PropertyType) as ISetting
                        : new Setting<Object>();

                    setting.Name = name;
                    setting.ValueObj = dr["Value"] is DBNull ? null : dr["Value"];
                    setting.CanOverride = (bool)dr["CanOverride"];
                    setting.Inherit = (bool)dr["Inherit"];
                    // The LastModified column can come back as DateTimeOffset, which is converted
                    // to local time, or as a plain DateTime.
                    setting.LastModified = dr["LastModified"] is DateTimeOffset
                        ? ((DateTimeOffset)dr["LastModified"]).LocalDateTime
                        : (DateTime)dr["LastModified"];
                    setting.LastModifiedBy = dr["LastModifiedBy"] is DBNull ? (int?)null : (int)dr["LastModifiedBy"];

                    ret.Add(setting);
                }
            }

            return ret;
        }

        public void Save(ScaleDbConfig scaleDbConfig, ISetting setting)
        {
            var values = scaleDbConfig.GetSectionData();

            var sb = new StringBuilder();
            // AppendField writes the whole statement for this one setting, scoped by the section
            // values.
            scaleDbConfig.AppendField(sb, setting, values);

            var sql = GetPetaPocoEscapedSql(sb.ToString());

            try
            {
                PetaPocoHelper.ExecuteNonQuery(DnnConfig.ConnStr, CommandType.Text, sql);
            }
            catch (Exception err)
            {
                throw new Exception("Error executing query " + sb.ToString(), err);
            }
        }

        public void Save(ScaleDbConfig scaleDbConfig, IEnumerable<ISetting> settings)
        {
            // An empty set returns at once, so no INSERT is ever built without a VALUES list.
            if (!settings.Any())
                return;

            var values = scaleDbConfig.GetSectionData();

            var sb = new StringBuilder();


            // The GUID in "N" format (32 hex digits, no hyphens) gives each call its own name for
            // the global (##) temporary table, so concurrent saves don't collide.
            var settingsTableName = "##TempMergeAction" + Guid.NewGuid().ToString("N");

            // SELECT TOP 0 INTO copies only the target table's column layout into the temporary
            // table; no rows are copied.
            sb.AppendLine("Select top 0 * into " + settingsTableName + " from " + scaleDbConfig.TableName);
            sb.AppendLine("INSERT INTO " + settingsTableName + " (" + String.Join(",", values.Keys.ToArray()) + ",Name,Value,CanOverride,Inherit,LastModified,LastModifiedBy) Values ");
            sb.AppendLine(String.Join(",",
                settings.Select(setting => scaleDbConfig.AppendFieldValues(setting, values.Values.ToList()))));

            var settingTableDataColumns = new List<string>(values.Keys.ToList());
            settingTableDataColumns.AddRange(_settingsTableColumnNames);

            // The section key columns and Name are left out of the merge's update list, so matched
            // rows keep those values and only the setting fields change.
            var ignoreColumns = new List<string>(values.Keys.ToList()) { "Name" };

            sb.AppendLine(
                " " +
                SqlUtil.GenerateMergeSql(
                    new SqlMergeOptions(
                        SqlUtil.GetDbConnection("", true).ConnectionString, 
                        scaleDbConfig.TableName, settingsTableName,
                        settingTableDataColumns, //Columns to copy from the dynamic table to db
                        ignoreColumns, //Columns to ignore for updating
                        true,
                        true,
                        false)));

            var sql = GetPetaPocoEscapedSql(sb.ToString());

            try
            {
                PetaPocoHelper.ExecuteNonQuery(DnnConfig.ConnStr, CommandType.Text, sql);
            }
            catch (Exception err)
            {
                throw new Exception("Error executing query " + sb.ToString(), err);
            }
            finally
            {
                //Drop dynamic table
                sb = new StringBuilder();
                // Drops the temporary table even when the merge failed. The OBJECT_ID check skips
                // the drop if the table was never created.
                sb.AppendLine("IF (SELECT OBJECT_ID('tempdb.." + settingsTableName + "')) IS NOT NULL");
                sb.AppendLine("Drop table " + settingsTableName);
                PetaPocoHelper.ExecuteNonQuery(DnnConfig.ConnStr, CommandType.Text, sb.ToString());
            }
        }

        public void Save(ScaleDbConfig scaleDbConfig)
        {
            // Declared fields are turned into named settings. A dynamic setting is added only when
            // no declared field has the same name, so the declared field wins.
            var tableFields = scaleDbConfig.DbFields.Select(x => ScaleDbConfig.ToISettingWithName(x, scaleDbConfig));
            var dynamicFields = (scaleDbConfig.DynamicSettings).Values
                .Where(x => !scaleDbConfig.DbFieldsByName.ContainsKey(x.Name));

            var items = tableFields.Concat(dynamicFields);

            Save(scaleDbConfig, items);
        }

        public T GetOneByProperty<T>(string orderBy = null, params IRestriction[] criteria)
        {
            return GetOneByProperty<T>(new IExtent[] { }, orderBy, criteria);
        }

        public T GetOneByProperty<T>(IExtent[] extents, string orderBy = null, params IRestriction[] criteria)
        {
            // Asks for at most one row and returns default(T) when nothing matches.
            var ret = GetAllByProperty<T>(extents, orderBy, 1, criteria);
            return ret.FirstOrDefault();
        }

        public IList<T> GetAllByProperty<T>(string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            return GetAllByProperty<T>(new IExtent[] { }, orderBy, top, criteria);
        }

        public IList<T> GetAllByProperty<T>(IExtent[] extents, string orderBy = null, int? top = null, params IRestriction[] criteria)
        {
            try
            {
                // Each query runs in a new QuerySession. A failure is logged with the model type's
                // name, and the bare throw passes the original exception on with its stack trace.
                return Common.Orm.ActiveTable.ActiveTableBase<T>.TableAccess.GetAllByProperty<T>(
                    new QuerySession(),
                    extents,
                    orderBy,
                    top,
                    criteria);
            }
            catch (Exception e)
            {
                logger.Error("Failed to retrieve models of type " + typeof(T).FullName + " from db.", e);
                throw;
            }
        }

        public IList<T> GetSomeOfEach<T>(string orderBy, int top, string groupBy, int maxGroupSize, params IRestriction[] criteria)
        {
            // Ranks rows inside each groupBy partition and keeps those ranked up to maxGroupSize,
            // with top limiting the whole result. With top 50 and maxGroupSize 3 that is at most 3
            // rows per group and 50 in all. RANK gives tied rows the same rank, so ties can put
            // more than maxGroupSize rows in one group.
            string query = String.Format(@"
                SELECT top {0} * FROM (
                    SELECT *, Rank() over(Partition BY {1} ORDER BY {2}) AS Rank
                    FROM {3}
                ) g WHERE Rank <= {4}", top, groupBy, orderBy, ActiveTableBase<T>.TableAccess.TableName, maxGroupSize);

            var restrictions = criteria == null ? "" : String.Join(" AND ", criteria.Select(k => k.ToSql()).ToArray());
            // Extra criteria are added with AND after the Rank filter. Null or empty criteria add
            // nothing.
            if (!String.IsNullOrEmpty(restrictions))
                query += " AND (" + restrictions + ")";

            var sql = GetPetaPocoEscapedSql(query);
            try
            {
                // CBO.FillCollection maps each reader row onto a new T by matching column names to
                // properties.
                return
                    DotNetNuke.Common.Utilities.CBO.FillCollection<T>(PetaPocoHelper.ExecuteReader(DnnConfig.ConnStr, CommandType.Text, sql));
            }
            catch (Exception err)
            {
                throw new Exception("Failed to execute sql " + query, err);
            }
        }

        public int Count<T>(params IRestriction[] criteria)
        {
            string query = "select count(*) from " + ActiveTableBase<T>.TableAccess.TableName;

            // Null or empty criteria give an unfiltered count of the whole table.
            var restrictions = criteria == null ? "" : String.Join(" AND ", criteria.Select(k => k.ToSql()).ToArray());
            if (!String.IsNullOrEmpty(restrictions))
            {
                query += " WHERE " + restrictions;
            }
            
            var sql = GetPetaPocoEscapedSql(query);

            return PetaPocoHelper.ExecuteScalar<int>(
                DnnConfig.ConnStr,
                CommandType.Text,
                sql
            );
        }




        public void Save<T>(ActiveTableBase<T> entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteUpdate(entry);
            ActiveTableBase<T>.ClearCache();
        }

        public void Save<T>(T entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteUpdate(entry);
            ActiveTableBase<T>.ClearCache();
        }

        public void InsertWithIdentity<T>(T entry)
        {
            // Uses identity insert, so the key value already set on entry is written rather than
            // generated by the server.
            ActiveTableBase<T>.TableAccess.ExecuteInsertWithIdentityInsert(entry);
            ActiveTableBase<T>.ClearCache();
        }

        public void Delete<T>(ActiveTableBase<T> entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteDelete(entry);
            ActiveTableBase<T>.ClearCache();
        }

        public void Delete<T>(T entry)
        {
            ActiveTableBase<T>.TableAccess.ExecuteDelete(entry);
            ActiveTableBase<T>.ClearCache();
        }

        public void DeleteAllByProperty<T>(params IRestriction[] criteria)
        {
            ActiveTableBase<T>.TableAccess.DeleteAllByProperty(criteria);
            ActiveTableBase<T>.ClearCache();
        }

        public void BulkCopy<T>(IEnumerable<ActiveTableBase<T>> entries)
        {
            // Starts from an empty DataTable with the target table's schema. Each entry fills a
            // row against those columns.
            var sqlTable = ActiveTableBase<T>.TableAccess.GetDataTable();

            foreach (var entry in entries)
            {
                sqlTable.Rows.Add(entry.ToDataRow(sqlTable));
            }

            // TableLock holds a table-level lock for the whole copy, and all rows are sent in one
            // WriteToServer call.
            using (var sqlBulk = new SqlBulkCopy(DnnConfig.ConnStr, SqlBulkCopyOptions.TableLock))
            {
                sqlBulk.DestinationTableName = ActiveTableBase<T>.TableAccess.TableName;

                // Maps every column to the column of the same name in the target table, so
                // matching doesn't depend on column order.
                foreach (DataColumn col in sqlTable.Columns)
                {
                    sqlBulk.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                }

                sqlBulk.WriteToServer(sqlTable);
            }

        }




        public IList<string> GetTables(string connStr)
        {
            var ret = new List<string>();
            // A blank connection string falls back to the app's default connection.
            if (String.IsNullOrWhiteSpace(connStr))
                connStr = DnnConfig.ConnStr;

            var dt = new DataTable("Tables");
            using (var sqlConn = new SqlConnection(connStr))
            {
                var cmd = sqlConn.CreateCommand();
                // Lists base tables only, leaving out views, sorted by name.
                cmd.CommandText = @"
                        SELECT T.* FROM INFORMATION_SCHEMA.Tables T
                        Where T.TABLE_TYPE = 'BASE TABLE'
                        Order By T.TABLE_NAME
                    ";

                sqlConn.Open();
                // CloseConnection closes the connection when the reader closes, and the using
                // block also closes it.
                dt.Load(cmd.ExecuteReader(CommandBehavior.CloseConnection));
                foreach (DataRow row in dt.Rows)
                {
                    ret.Add(row["TABLE_NAME"].ToString());
                }
                sqlConn.Close();
            }

            return ret;
        }

        public IList<string> GetColumnFromTable(string connStr, string tableName)
        {
            if (String.IsNullOrWhiteSpace(connStr))
                connStr = DnnConfig.ConnStr;

            var ret = new List<string>();

            // @0 is a parameter that PetaPoco binds from tableName. This query doesn't go through
            // GetPetaPocoEscapedSql because escaping would turn the placeholder into a literal. A
            // null tableName is sent as an empty string, which matches no table.
            string query = @" SELECT C.* FROM INFORMATION_SCHEMA.Columns C Where C.TABLE_NAME = @0 Order By C.COLUMN_NAME";

            using (var dr = PetaPocoHelper.ExecuteReader(connStr, CommandType.Text, query, tableName ?? ""))
            {
                while (dr.Read())
                {
                    ret.Add(dr["COLUMN_NAME"].ToString());
                }
            }

            return ret;
        }

        public IList<string> GetColumnFromQuery(string connStr, string query)
        {
            if (String.IsNullOrWhiteSpace(query))
                throw new Exception("Input query is empty.");

            // A non-blank connStr is first looked up as a connection string name in web
            // configuration. If no entry has that name, the value is used as the connection string
            // itself.
            if (String.IsNullOrWhiteSpace(connStr))
                connStr = DnnConfig.ConnStr;
            else
                connStr = webConfig.GetConnectionString(connStr)?.ConnectionString ?? connStr;

            using (var conn = new SqlConnection(connStr))
            {
                using (var dbCmd = conn.CreateCommand())
                {
                    dbCmd.CommandType = CommandType.Text;
                    dbCmd.CommandText = query;

                    conn.Open();
                    using (var dr = dbCmd.ExecuteReader())
                    {
                        var ret = new List<string>();

                        // Column names come from the reader's result schema, so the names are
                        // available without reading any rows.
                        for (int x = 0; x < dr.FieldCount; x++)
                        {
                            ret.Add(dr.GetName(x));
                        }

                        // Cancelling the command before the reader is disposed tells the server to
                        // stop sending rows, so disposing the reader doesn't read through the
                        // remaining data.
                        dbCmd.Cancel();

                        return ret;
                    }
                }
            }
        }

        private string GetPetaPocoEscapedSql(string sqlString)
        {
            return sqlString.Replace("@", "@@");
        }
    }
}
