// Stand-in for MvcMiniProfiler's bundled copy of Dapper (namespace MvcMiniProfiler.Helpers.Dapper),
// written for this code base: the two extension methods the callers use, handed on to the Dapper
// package.

namespace MvcMiniProfiler.Helpers.Dapper
{
    using System.Collections.Generic;
    using System.Data;

    public static class SqlMapper
    {
        public static IEnumerable<T> Query<T>(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = null, CommandType? commandType = null)
        {
            return global::Dapper.SqlMapper.Query<T>(cnn, sql, param, transaction, buffered, commandTimeout, commandType);
        }

        public static int Execute(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            return global::Dapper.SqlMapper.Execute(cnn, sql, param, transaction, commandTimeout, commandType);
        }
    }
}
