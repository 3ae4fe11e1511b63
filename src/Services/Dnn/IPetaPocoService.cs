/*
 * Runs raw SQL or stored procedures against a connection string passed on every call, with
 * positional arguments, returning nothing, a typed scalar or an IDataReader.
 */
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IPetaPocoService
    {
        void ExecuteNonQuery(string connectionString, string sql, IEnumerable<object> args);

        T ExecuteScalar<T>(string connectionString, string sql, IEnumerable<object> args);

        System.Data.IDataReader ExecuteReader(string connectionString, string sql, IEnumerable<object> args);

        /// <summary>
        /// The stored-procedure variants mirror the three SQL methods above, taking a procedure
        /// name instead of a statement.
        /// </summary>
        void ExecuteNonQueryStoredProcedure(string connectionString, string spName, IEnumerable<object> args);

        T ExecuteScalarStoredProcedure<T>(string connectionString, string spName, IEnumerable<object> args);

        System.Data.IDataReader ExecuteReaderStoredProcedure(string connectionString, string sql,
            IEnumerable<object> args);
    }
}
