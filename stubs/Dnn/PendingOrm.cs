// Stand-in for DNN types the ORM, credential store and database services use (pending: reconciled with stubs/Dnn at merge): portal settings, user, PetaPoco helper, CBO.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DotNetNuke.Abstractions.Portals
{
    public interface IPortalSettings
    {
        int PortalId { get; }
    }
}

namespace DotNetNuke.Data.PetaPoco
{
    /// <summary>Runs SQL on SQL Server; @0, @1 ... are the args in order, @@ is a literal @.</summary>
    public static class PetaPocoHelper
    {
        public static int ExecuteNonQuery(string connectionString, CommandType type, string sql, params object[] args)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = CreateCommand(connection, type, sql, args))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static T ExecuteScalar<T>(string connectionString, CommandType type, string sql, params object[] args)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = CreateCommand(connection, type, sql, args))
            {
                connection.Open();
                var value = command.ExecuteScalar();
                return value == null || value is DBNull ? default(T) : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        /// <summary>The reader closes its connection when it is closed.</summary>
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
            var command = connection.CreateCommand();
            command.CommandType = type;
            command.CommandText = Regex.Replace(sql, @"@@|@(\d+)", m =>
            {
                if (m.Value == "@@")
                    return "@";
                var index = int.Parse(m.Groups[1].Value);
                if (index >= args.Length)
                    throw new ArgumentException("The SQL names parameter @" + index + " but only " + args.Length + " are given.");
                var name = "@p" + index;
                if (!command.Parameters.Contains(name))
                    command.Parameters.AddWithValue(name, args[index] ?? DBNull.Value);
                return name;
            });
            return command;
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class CBO
    {
        /// <summary>One object per row, its public properties filled from the columns of the same name; the reader is closed.</summary>
        public static List<T> FillCollection<T>(IDataReader reader)
        {
            var list = new List<T>();
            using (reader)
            {
                var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                while (reader.Read())
                {
                    var item = Activator.CreateInstance<T>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var property = Array.Find(properties, p => p.CanWrite && string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        var value = reader.GetValue(i);
                        if (property != null && !(value is DBNull))
                            property.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                    }
                    list.Add(item);
                }
            }
            return list;
        }
    }
}
