// Stand-in for DNN's data layer: the data provider's tab order update over the in-memory site, and PetaPoco over a real SQL Server connection.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DotNetNuke.Common;

namespace DotNetNuke.Data
{
    public class DataProvider
    {
        private static readonly DataProvider Provider = new DataProvider();

        public static DataProvider Instance() => Provider;

        /// <summary>Where the SQL data provider keeps its scripts and upgrade logs.</summary>
        public virtual string GetProviderPath() =>
            Path.Combine(Globals.ApplicationMapPath, "Providers", "DataProviders", "SqlDataProvider") + Path.DirectorySeparatorChar;

        /// <summary>Moves the tab to the order under the parent.</summary>
        public virtual void UpdateTabOrder(int tabId, int tabOrder, int parentId, int lastModifiedByUserID)
        {
            // Unlike DNN, which runs an UpdateTabOrder stored procedure on the database, this stub
            // only changes the tab held by the in-memory site, under its Sync lock, and ignores
            // lastModifiedByUserID.
            lock (InMemorySite.Sync)
            {
                // A tab id that the in-memory site does not hold throws ArgumentException here,
                // whereas DNN's database update raises no such error.
                var tab = InMemorySite.Tabs.FirstOrDefault(t => t.TabID == tabId) ?? throw new ArgumentException("No tab " + tabId + ".", nameof(tabId));
                tab.TabOrder = tabOrder;
                tab.ParentId = parentId;
            }
        }
    }
}

namespace DotNetNuke.Data.PetaPoco
{
    /// <summary>Runs SQL on SQL Server; the arguments become the parameters @0, @1, ... (a stored procedure gets them in order).</summary>
    public static class PetaPocoHelper
    {
        public static void ExecuteNonQuery(string connectionString, CommandType type, string sql, params object[] args)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = CreateCommand(connection, type, sql, args))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static T ExecuteScalar<T>(string connectionString, CommandType type, string sql, params object[] args)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = CreateCommand(connection, type, sql, args))
            {
                connection.Open();
                var value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                    return default(T);
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)(target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
            }
        }

        /// <summary>The reader closes the connection when it is disposed.</summary>
        public static IDataReader ExecuteReader(string connectionString, CommandType type, string sql, params object[] args)
        {
            var connection = new SqlConnection(connectionString);
            try
            {
                var command = CreateCommand(connection, type, sql, args);
                connection.Open();
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType type, string sql, object[] args)
        {
            args = args ?? new object[0];
            var names = args.Select((_, i) => "@" + i).ToArray();
            var command = connection.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = type == CommandType.StoredProcedure ? "EXEC " + sql + " " + string.Join(", ", names) : sql;
            for (var i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue(names[i], args[i] ?? DBNull.Value);
            return command;
        }
    }
}
