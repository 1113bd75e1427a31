/*
 * Reports facts about the database behind configuration items. The installed schema version is
 * read from gemini_install once and cached for the process, while the product version and edition
 * are fixed answers.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;

namespace Solvalix.Gemini.Data.Configuration
{
    public class ConfigurationRepository : Foundation.Data.Repository<ConfigurationItem, UserContext>, IConfigurationRepository
    {
        /// <summary>
        /// Static, so one cached version is shared by every instance in the process.
        /// </summary>
        private static string _version;

        public string GetDBVersion()
        {
            // Only a null value triggers the query; if there is no VERSION row, FirstOrDefault
            // leaves null and the query runs again on the next call.
            if (_version == null)
            {
                var i =  Session.CreateSQLQuery("select attribute_value from gemini_install where attribute_key='VERSION'").List<string>();
                _version = i.FirstOrDefault();
            }

            return _version;
        }

        public int GetSqlProductVersion()
        {
            // The database is PostgreSQL, not SQL Server: there is no SQL Server version, and 0 keeps temporal reads off.
            return 0;
        }

        public string GetSqlEdition()
        {
            // Returns a fixed string without querying the database.
            return "PostgreSQL";
        }

        protected override void EvictRelated(ConfigurationItem entity)
        {
        }
    }
}
