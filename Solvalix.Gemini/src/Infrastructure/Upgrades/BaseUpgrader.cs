/*
 * Upgrades the database through a chain of steps, each owning one embedded SQL script, a target
 * version and the version it upgrades from. Upgrade first lets the previous step run, then runs
 * its own step only if the version it holds equals its from-version, so steps run oldest first. A
 * step runs RunCodeBeforeUpgrade, the script in one transaction, then RunCodeAfterUpgrade, and
 * passes on its target version on success or the unchanged version otherwise.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Data.Common;

using Solvalix.Gemini;
using Solvalix.Gemini.Data.Issues;
using Solvalix.Foundation.Utility.Logging;
using Solvalix.Gemini.Commons;

using NHibernate.Cfg.ConfigurationSchema;

namespace Solvalix.Gemini.Infrastructure.Upgrades
{
    class BaseUpgrader : IUpgrader
    {
        private string _filename;
        private string _version;
        private string _fromVersion;
        /// <summary>
        /// The step that runs before this one; null ends the chain.
        /// </summary>
        private BaseUpgrader _previousUpgarder;

        private string GetDatabaseVersion()
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();

                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT attribute_value FROM gemini_install WHERE attribute_key=N'VERSION'";
                // Null when gemini_install has no VERSION row or its value is not a string.
                return cmd.ExecuteScalar() as string;
            }
        }

        protected string GetSchema()
        {
            using (DbConnection conn = GetConnection())
            {
                conn.Open();

                DbCommand cmd = conn.CreateCommand();
                // The schema owning gemini_issues replaces each {{schema}} placeholder in upgrade
                // scripts.
                cmd.CommandText = "SELECT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES where TABLE_NAME ='gemini_issues'";
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// A new, closed connection of the provider that the configured connection string names.
        /// </summary>
        protected DbConnection GetConnection()
        {
            // The hibernate-configuration section names a connection string entry, and that entry
            // supplies both the provider factory and the connection string.
            var settings = ConfigurationManager.ConnectionStrings[((HibernateConfiguration)ConfigurationManager.GetSection("hibernate-configuration")).SessionFactory.Properties[NHibernate.Cfg.Environment.ConnectionStringName]];
            var conn = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            conn.ConnectionString = settings.ConnectionString;
            return conn;
        }

        protected virtual bool RunSQL(string filename)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(IssueRepository));
            string Sql = new StreamReader(assembly.GetManifestResourceStream("Solvalix.Gemini.Data.SQL.Upgrades." + filename)).ReadToEnd();

            string schema = GetSchema();

            using (DbConnection conn = GetConnection())
            {
                conn.Open();
                // All batches share one transaction, so a failing batch rolls back every earlier
                // one and the method returns false.
                DbTransaction transaction = conn.BeginTransaction();

                try
                {
                    Sql = Sql.Replace("{{schema}}", schema).Replace("\n\n", Environment.NewLine);
                    // Each '\n\n' first becomes one platform newline, then batches split on lines
                    // holding only uppercase GO, so 'A\r\nGO\r\nB\r\nGO\r\n' yields 'A' and 'B',
                    // the empty tail dropped.
                    var commands = Sql.Split(new string[] { Environment.NewLine + "GO" + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string text in commands)
                    {
                        if (!string.IsNullOrWhiteSpace(text.Replace("\r\n", string.Empty)))
                        {
                            DbCommand cmd = conn.CreateCommand();
                            cmd.Transaction = transaction;
                            cmd.CommandText = text;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();

                    return true;
                }
                catch (Exception)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch
                    {

                    }

                    return false;
                }
            }
        }

        public BaseUpgrader()
            : this("Upgrade_v5-1.sql", "5.1.0", "5.0", null)
        {
        }

        virtual protected bool RunCodeBeforeUpgrade()
        {
            return true;
        }

        virtual public bool RunCodeAfterUpgrade()
        {
            return true;
        }

        public BaseUpgrader(string filename, string version, string fromVersion, BaseUpgrader previousUpgrader = null)
        {
            _filename = filename;
            _version = version;
            _fromVersion = fromVersion;
            _previousUpgarder = previousUpgrader;
        }

        virtual protected void AddMessage(string message)
        {
            Logger.Log.InfoFormat("User:{0}, Source: {1}{2}Message:{3}", "Upgrader", "Upgrader", Environment.NewLine, message);
        }

        virtual public string Upgrade(string version = null)
        {
            if (string.IsNullOrEmpty(version))
            {
                version = GetDatabaseVersion();

                if (string.IsNullOrEmpty(version))
                    return null;
            }

            if(_previousUpgarder != null)
                version = _previousUpgarder.Upgrade(version);

            if (version == _fromVersion)
            {
                bool isUpgraded = false;
                // A false result here is only logged, since RunSQL's result then replaces it and
                // decides the outcome.
                isUpgraded = RunCodeBeforeUpgrade();
                if(!isUpgraded)
                    AddMessage("Unable to run Code Before Upgrade " + _version);

                isUpgraded = RunSQL(_filename);
                if(!isUpgraded)
                    AddMessage("Unable to run SQL Upgrade " + _version);
                else isUpgraded = RunCodeAfterUpgrade();

                if (isUpgraded)
                    return _version;
            }

            // Returning the incoming version on failure or mismatch keeps later steps from
            // matching, so if a 5.0-to-5.1.0 step fails, the next step, expecting 5.1.0, sees 5.0
            // and skips.
            return version;
        }
    }
}
