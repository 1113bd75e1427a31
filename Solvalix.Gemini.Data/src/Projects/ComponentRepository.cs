/*
 * Deletes a component along with its references from issues, and lists a project's components
 * ordered by name. Everything else comes from the generic repository base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.NHibernateExtensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Projects
{
    public class ComponentRepository : Repository<Component, UserContext>, IComponentRepository
	{
		public List<Component> GetForProject(int projectId)
		{
            return FindAll(Order.Asc("Name"), Restrictions.Eq("ProjectId", projectId));
        }

        public override void Delete(int id)
        {
            //remove this component from all issues that link to it
            ISQLQuery q = Session.CreateSQLQuery(string.Format("UPDATE gemini_issues SET components = REPLACE(components,'|{0}|', '|')  WHERE components LIKE '%|{0}|%'", id));
            // The components column holds a pipe-delimited list, so deleting id 12 turns '|4|12|'
            // into '|4|'. The surrounding pipes stop id 12 from matching inside 112.
            q.ExecuteUpdate();
            
            //delete from IssueComponent table
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueComponent i where i.ComponentId= ?", id, NHibernate.NHibernateUtil.Int32);
            // The component row is removed only after both cleanups have run.
            base.Delete(id);
        }
        protected override void EvictRelated(Component entity) { }
    }
}
