using System;
using NHibernate.Exceptions;
using Npgsql;
using Solvalix.Foundation.Commons.Exceptions;

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// Turns PostgreSQL errors into the exceptions callers catch: a unique violation (23505) into
    /// DuplicateKeyException, any other integrity violation (class 23, e.g. a foreign key) into
    /// ConstraintViolationException. Other errors stay NHibernate's GenericADOException.
    /// </summary>
    public class SqlExceptionConverter : ISQLExceptionConverter
    {
        public Exception Convert(AdoExceptionContextInfo exceptionInfo)
        {
            var postgres = FindPostgresException(exceptionInfo.SqlException);

            if (postgres != null && postgres.SqlState == "23505")
            {
                return new DuplicateKeyException(exceptionInfo.Message + ": " + postgres.Message, exceptionInfo.SqlException);
            }

            if (postgres != null && postgres.SqlState.StartsWith("23", StringComparison.Ordinal))
            {
                return new ConstraintViolationException(exceptionInfo.Message, exceptionInfo.SqlException, exceptionInfo.Sql, postgres.ConstraintName);
            }

            return SQLStateConverter.HandledNonSpecificException(exceptionInfo.SqlException, exceptionInfo.Message, exceptionInfo.Sql);
        }

        private static PostgresException FindPostgresException(Exception exception)
        {
            while (exception != null && !(exception is PostgresException))
            {
                exception = exception.InnerException;
            }

            return (PostgresException)exception;
        }
    }
}
