/*
 * Runs SQL through DNN's PetaPocoHelper against an explicit connection string, either as plain
 * text or as a stored procedure name, for non-query, scalar and reader calls. Each method first
 * copies its argument sequence into an array, so a null sequence throws ArgumentNullException
 * before any database work.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Data.PetaPoco;

namespace SelteRo.Common2.Services.Dnn
{
    public class PetaPocoService : IPetaPocoService
    {
        public void ExecuteNonQuery(string connectionString, string sql, IEnumerable<object> args)
        {
            PetaPocoHelper.ExecuteNonQuery(connectionString, CommandType.Text, sql, args.ToArray());
        }

        public void ExecuteNonQueryStoredProcedure(string connectionString, string spName, IEnumerable<object> args)
        {
            PetaPocoHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, spName, args.ToArray());
        }

        public T ExecuteScalar<T>(string connectionString, string sql, IEnumerable<object> args)
        {
            return PetaPocoHelper.ExecuteScalar<T>(connectionString, CommandType.Text, sql, args.ToArray());
        }

        public T ExecuteScalarStoredProcedure<T>(string connectionString, string spName, IEnumerable<object> args)
        {
            return PetaPocoHelper.ExecuteScalar<T>(connectionString, CommandType.StoredProcedure, spName, args.ToArray());
        }

        /// <summary>
        /// The reader is returned open and is not disposed here; the caller owns it and must
        /// dispose it.
        /// </summary>
        public IDataReader ExecuteReader(string connectionString, string sql, IEnumerable<object> args)
        {
            return PetaPocoHelper.ExecuteReader(connectionString, CommandType.Text, sql, args.ToArray());
        }

        public IDataReader ExecuteReaderStoredProcedure(string connectionString, string spName, IEnumerable<object> args)
        {
            return PetaPocoHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, spName, args.ToArray());
        }
    }
}
