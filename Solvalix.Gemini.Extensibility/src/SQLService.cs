/*
 * Runs SQL through Dapper on short-lived connections and provides named exclusive locks held in
 * the database. One instance per process is created lazily. Its ConnectionString is shared by all
 * callers and must be set before use, because every call builds a fresh connection from it.
 * Connections come from the NHibernate session factory's driver. The lock class treats a
 * SqlConnection as SQL Server and any other connection as PostgreSQL. A lock is used by creating
 * it, calling TakeLock and then disposing it, which releases the lock and closes its connection.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Transactions;
using NHibernate.Engine;
using Solvalix.Foundation.Data;

namespace Solvalix.Gemini.Extensibility
{
    public class SQLService
    {
        /// <summary>
        /// volatile makes the unlocked read in Instance see a fully constructed object written by
        /// another thread.
        /// </summary>
        static volatile SQLService _instance;
        static object _syncRoot = new Object();

        /// <summary>
        /// Write-only from outside; one value serves every caller of the singleton, so setting it
        /// changes the target of all later queries and locks, each of which reads it at call time.
        /// </summary>
        public string ConnectionString { private get; set; }

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        SQLService()
        {
        }

        public static SQLService Instance
        {
            get
            {
                // The check outside the lock avoids locking on every read; the second check inside
                // stops two threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SQLService();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// A new connection of the database NHibernate is configured for (the session's driver), not
        /// necessarily SQL Server; the caller opens and disposes it.
        /// </summary>
        internal static DbConnection CreateConnection(string connectionString)
        {
            // GetSession is used only to reach the session factory; the returned connection is
            // created fresh by the driver and belongs to no session.
            var factory = (ISessionFactoryImplementor)new SessionManager().GetSession().SessionFactory;
            var conn = factory.ConnectionProvider.Driver.CreateConnection();
            conn.ConnectionString = connectionString;
            return conn;
        }

        public IEnumerable<T> RunQuery<T>(string sql, Object param = null)
        {
            IEnumerable<T> result;
            using (var conn = CreateConnection(ConnectionString))
            {
                conn.Open();
                // Dapper buffers results by default, so the rows are already in memory before the
                // connection is disposed and the returned sequence stays usable.
                result = conn.Query<T>(sql, param);                
            }
            return result;
        }

        public IEnumerable<dynamic> RunQuery(string sql, Object param = null)
        {
            IEnumerable<dynamic> result;
            using (var conn = CreateConnection(ConnectionString))
            {
                conn.Open();
                result = conn.Query(sql, param);
            }
            return result;
        }

        public int ExecuteQuery(string sql, Object param = null)
        {
            int result;
            using (var conn = CreateConnection(ConnectionString))
            {
                conn.Open();
                // Returns the row count the provider reports for the statement.
                result = conn.Execute(sql, param);
            }
            return result;
        }

        public SqlApplicationLock CreateApplicationLock(string key)
        {
            // The constructor opens a connection at once, so the returned lock must be disposed
            // even if TakeLock is never called.
            var lck = new SqlApplicationLock(key, ConnectionString);
            return lck;
        }

        /// <summary>
        /// Wraps an application lock held by its own dedicated connection; the lock lives as long
        /// as that session. The connection is of the database NHibernate is configured for: SQL
        /// Server takes sp_getapplock, another database (PostgreSQL) an advisory lock on the key.
        /// </summary>
        public class SqlApplicationLock : IDisposable
        {
            readonly string _uniqueId;
            readonly DbConnection _sqlConnection;
            /// <summary>
            /// Set only after a lock is granted, so disposing after a failed TakeLock just closes
            /// the connection.
            /// </summary>
            bool _isLockTaken;

            public SqlApplicationLock(string uniqueId, string connectionString)
            {
                _uniqueId = uniqueId;

                _sqlConnection = CreateConnection(connectionString);
                _sqlConnection.Open();
            }

            public IDisposable TakeLock(TimeSpan takeLockTimeout)
            {
                //do not include this command in the upper-level transaction, it likely will be changed during the runtime if it fails (absolutely needed!)
                using (var sc = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    if (!(_sqlConnection is SqlConnection))
                    {
                        // PostgreSQL: tries the session's advisory lock on the key's hash until the
                        // timeout has passed.
                        var until = DateTime.UtcNow + takeLockTimeout;

                        while (!_sqlConnection.ExecuteScalar<bool>("SELECT pg_try_advisory_lock(hashtext(@Resource))", new { Resource = _uniqueId }))
                        {
                            // Time is checked only after a failed try: with a 2-second timeout,
                            // about twenty tries run 100 ms apart, and the last one may fall just
                            // past the deadline.
                            if (DateTime.UtcNow > until)
                                throw new Exception("advisory lock not granted: " + _uniqueId);

                            System.Threading.Thread.Sleep(100);
                        }

                        _isLockTaken = true;
                        sc.Complete();
                        return this;
                    }

                    // CommandTimeout is whole seconds, truncated, so 1.5 s gives 1 while
                    // LockTimeout gets 1500 ms; anything under one second gives 0, which
                    // SqlCommand treats as no limit.
                    var sqlCommand = new SqlCommand("sp_getapplock", (SqlConnection)_sqlConnection) { CommandType = CommandType.StoredProcedure, CommandTimeout = (int)takeLockTimeout.TotalSeconds };
                    sqlCommand.Parameters.AddWithValue("Resource", _uniqueId);
                    // Session ownership ties the lock to this connection instead of a transaction,
                    // so it outlives the suppressed scope until it is released or the connection
                    // closes.
                    sqlCommand.Parameters.AddWithValue("LockOwner", "Session");
                    sqlCommand.Parameters.AddWithValue("LockMode", "Exclusive");
                    sqlCommand.Parameters.AddWithValue("LockTimeout", (int)takeLockTimeout.TotalMilliseconds);
                    var returnParameter = sqlCommand.Parameters.Add("ReturnValue", SqlDbType.Int);
                    returnParameter.Direction = ParameterDirection.ReturnValue;

                    sqlCommand.ExecuteNonQuery();

                    // sp_getapplock returns 0 or 1 when the lock is granted and a negative code
                    // otherwise, such as -1 for a timeout.
                    if ((int)returnParameter.Value < 0)
                        throw new Exception(string.Format("sp_getapplock failed with errorCode '{0}'", returnParameter.Value));

                    _isLockTaken = true;

                    sc.Complete();
                }

                // Returning this lets a caller write using (lck.TakeLock(t)); leaving that block
                // disposes the whole object, releasing the lock and closing its connection.
                return this;
            }

            public void ReleaseLock()
            {
                //do not include this command in the upper-level transaction, it likely will be changed during the runtime if it fails (absolutely needed!)
                using (var sc = new TransactionScope(TransactionScopeOption.Suppress))
                {
                    if (!(_sqlConnection is SqlConnection))
                    {
                        // Uses the same hashtext key as TakeLock, so it frees the same advisory
                        // lock.
                        _sqlConnection.ExecuteScalar<bool>("SELECT pg_advisory_unlock(hashtext(@Resource))", new { Resource = _uniqueId });
                        _isLockTaken = false;
                        sc.Complete();
                        return;
                    }

                    var sqlCommand = new SqlCommand("sp_releaseapplock", (SqlConnection)_sqlConnection) { CommandType = CommandType.StoredProcedure };
                    sqlCommand.Parameters.AddWithValue("Resource", _uniqueId);
                    // Resource and LockOwner must match the values given to sp_getapplock for the
                    // release to find the lock.
                    sqlCommand.Parameters.AddWithValue("LockOwner", "Session");

                    sqlCommand.ExecuteNonQuery();

                    _isLockTaken = false;

                    sc.Complete();
                }
            }

            public void Dispose()
            {
                // Releases first, while the connection is still open, and only then closes it.
                if (_isLockTaken)
                    ReleaseLock();

                _sqlConnection.Close();
            }
        }
    }
}
