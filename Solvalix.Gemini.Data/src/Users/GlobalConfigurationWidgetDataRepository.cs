/*
 * Stores configuration data for widgets keyed by an app id, either as a global record with no
 * project or as one record per project.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using System.Linq;

namespace Solvalix.Gemini.Data.Users
{
    public class GlobalConfigurationWidgetDataRepository : Repository<GlobalConfigurationWidgetData, UserContext>, IGlobalConfigurationWidgetDataRepository
    {
        /// <summary>
        /// The global record is the one whose ProjectId is null; a project-specific record for the
        /// same app id is never returned here.
        /// </summary>
        public GlobalConfigurationWidgetData Get(string appId)
        {
            return FindOne(Restrictions.Eq("AppId", appId), Restrictions.IsNull("ProjectId"));
        }

        /// <summary>
        /// Matches both the app id and the given project, so the global record for the app is never
        /// returned here.
        /// </summary>
        public GlobalConfigurationWidgetData Get(string appId, int projectId)
        {
            return FindOne(Restrictions.Eq("AppId", appId), Restrictions.Eq("ProjectId", projectId));
        }

        public List<int> ProjectsWithData(string appId)
        {
            // Only rows that have a project pass the filter, so ProjectId.Value below cannot fail.
            // Each matching record adds its project id, repeated if several records share a
            // project.
            var list = FindWhere(r => r.ProjectId != null && r.AppId == appId);

            return list.Select(g => g.ProjectId.Value).ToList();
        }

        protected override void EvictRelated(GlobalConfigurationWidgetData entity)
        {
        }
    }
}
