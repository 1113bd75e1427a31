using System;
using System.Web;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using Environment = NHibernate.Cfg.Environment;

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// Hands out the current NHibernate session: one per web request, or one per thread outside a
    /// request (jobs, background tasks). The session factory is built once, from the
    /// hibernate-configuration section of the host's config file.
    /// </summary>
    public class SessionManager
    {
        private const string ItemKey = "Solvalix.Foundation.Data.SessionManager";

        private static readonly object Sync = new object();

        private static Configuration _configuration;

        private static ISessionFactory _factory;

        private static SqlSyntax _syntax;

        [ThreadStatic]
        private static ISession _threadSession;

        /// <summary>
        /// SQL text that depends on the configured database; readable before any session is open.
        /// </summary>
        public static SqlSyntax Syntax
        {
            get
            {
                if (_syntax == null)
                {
                    _syntax = new SqlSyntax(Dialect.GetDialect(GetConfiguration().Properties));
                }

                return _syntax;
            }
        }

        /// <summary>
        /// The current session; a new one is opened when there is none or it was closed.
        /// </summary>
        public ISession GetSession()
        {
            var session = Current;

            if (session == null || !session.IsOpen)
            {
                session = GetFactory().OpenSession();
                Current = session;
            }

            return session;
        }

        /// <summary>
        /// Closes the current session, if any; an open transaction on it is rolled back.
        /// </summary>
        public void CloseSession()
        {
            var session = Current;
            Current = null;

            if (session != null)
            {
                session.Dispose();
            }
        }

        private static ISession Current
        {
            get
            {
                var context = HttpContext.Current;
                return context != null ? context.Items[ItemKey] as ISession : _threadSession;
            }
            set
            {
                var context = HttpContext.Current;

                if (context != null)
                {
                    context.Items[ItemKey] = value;
                }
                else
                {
                    _threadSession = value;
                }
            }
        }

        private static Configuration GetConfiguration()
        {
            lock (Sync)
            {
                if (_configuration == null)
                {
                    var configuration = new Configuration().Configure();

                    // Unique and foreign key violations become the exceptions callers catch.
                    if (!configuration.Properties.ContainsKey(Environment.SqlExceptionConverter))
                    {
                        configuration.SetProperty(Environment.SqlExceptionConverter, typeof(SqlExceptionConverter).AssemblyQualifiedName);
                    }

                    _configuration = configuration;
                }

                return _configuration;
            }
        }

        private static ISessionFactory GetFactory()
        {
            lock (Sync)
            {
                if (_factory == null)
                {
                    _factory = GetConfiguration().BuildSessionFactory();
                }

                return _factory;
            }
        }
    }
}
