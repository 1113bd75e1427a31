/*
 * Brings the SQL Server schema up to date by walking a chain of version steps. Initialize builds
 * the chain under a lock and calls Upgrade on its newest step. Each step lets its predecessor run
 * first, then applies its embedded script only if the version it receives equals its start
 * version.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Solvalix.Gemini.Data.Issues;
using NHibernate.Cfg.ConfigurationSchema;
using System.Configuration;

namespace Solvalix.Gemini.Infrastructure
{
    public class Initializer
    {
        /// <summary>
        /// Serializes concurrent Initialize calls within the process.
        /// </summary>
        private static object _synchObj = new object();

        public static void Initialize()
        {
            try
            {
                lock (_synchObj)
                {
                    // Example: at 5.1.2 the 5.0 and 5.1.0 steps skip, then c, d and e run in turn,
                    // ending at 5.1.6.
                    BaseUpgrader b = new BaseUpgrader("Upgrade_v5-1-2.sql", "5.1.2", "5.1.0", new BaseUpgrader());
                    BaseUpgrader c = new BaseUpgrader("Upgrade_v5-1-3.sql", "5.1.3", "5.1.2", b);
                    BaseUpgrader d = new BaseUpgrader("Upgrade_v5-1-5.sql", "5.1.5", "5.1.3", c);
                    BaseUpgrader e = new BaseUpgrader("Upgrade_v5-1-6.sql", "5.1.6", "5.1.5", d);
                    e.Upgrade();
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced; steps already committed stay applied.
                System.Diagnostics.Trace.TraceError("Database upgrade failed: {0}", ex);
            }
        }
    }

    class BaseUpgrader : Upgrader
    {
        string _filename;
        string _version;
        string _fromVersion;

        BaseUpgrader _previousUpgarder;

        string GetDatabaseVersion()
        {
            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                var cmd = new SqlCommand(
                    "SELECT attribute_value FROM gemini_install WHERE attribute_key=N'VERSION'",
                    conn);
                // Null when no VERSION row exists; Upgrade then does nothing.
                return cmd.ExecuteScalar() as string;
            }
        }

        string GetConnectionString()
        {
            // Reuses the connection string NHibernate is configured with, looked up by name.
            var sessionFactory = ((HibernateConfiguration)ConfigurationManager.GetSection("hibernate-configuration")).SessionFactory;
            string connectionStringName = sessionFactory.Properties["connection.connection_string_name"];
            return ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
        }

        protected virtual bool RunSQL(string filename)
        {
            Assembly asm = Assembly.GetAssembly(typeof(IssueRepository));
            // Scripts are embedded resources in the IssueRepository assembly.
            var reader = new StreamReader(asm.GetManifestResourceStream(string.Format("Solvalix.Gemini.Data.SQL.Upgrades.{0}", filename)));

            string sql = reader.ReadToEnd();

            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                // Each script runs in one transaction: any failure rolls back all its batches and
                // yields false, not an exception.
                var transaction = conn.BeginTransaction();

                try
                {
                    // GO is a batch separator SqlCommand cannot execute, so the script is split on
                    // GO lines.
                    var commands = sql.Split(new[] { string.Format("{0}GO{0}", Environment.NewLine) }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var stmt in commands)
                    {
                        if (!string.IsNullOrWhiteSpace(stmt.Replace("\r\n", string.Empty)))
                        {
                            var command = new SqlCommand(stmt, conn, transaction);
                            command.CommandType = System.Data.CommandType.Text;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    try { 
                        // A failed rollback is swallowed so the caller still gets false.
                        transaction.Rollback();
                    }
                    catch { }

                    return false;
                }
            }
        }

        public BaseUpgrader() : this("Upgrade_v5-1.sql", "5.1.0", "5.0", null) {}

        public BaseUpgrader(string filename, string version, string fromVersion, BaseUpgrader previousUpgrader = null)
        {
            _filename = filename;
            _version = version;
            _fromVersion = fromVersion;
            _previousUpgarder = previousUpgrader;
        }

        /// <summary>
        /// Returns the version reached after this step and all earlier ones, or null if none could
        /// be read.
        /// </summary>
        public virtual string Upgrade(string version = null)
        {
            if (string.IsNullOrEmpty(version))
            {
                version = GetDatabaseVersion();
                if (string.IsNullOrEmpty(version))
                    return null;
            }

            if(_previousUpgarder != null)
                version = _previousUpgarder.Upgrade(version);

            // On script failure the version is returned unchanged, so later steps, whose start
            // versions differ, skip too.
            if (version == _fromVersion && RunSQL(_filename))
                return _version;

            return version;
        }
    }
}
