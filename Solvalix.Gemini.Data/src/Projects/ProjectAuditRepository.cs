/*
 * Queries ProjectAudit records through NHibernate, using the session inherited from the generic
 * Repository base. It offers full and per-user listings plus two grouped counts.
 * GetUserRecentProjects groups one user's rows by ProjectId and ranks them by row count.
 * GetVisitedSummary groups View actions by Area and maps the raw object rows into the private VP
 * type. No state is kept beyond the base session.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using NHibernate.Transform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Linq;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using static Solvalix.Gemini.Commons.Constants;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectAuditRepository : Repository<ProjectAudit, UserContext>, IProjectAuditRepository
    {
        public override List<ProjectAudit> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        public List<ProjectAudit> GetUser(int userId)
        {
            var criteria = DetachedCriteria.For(typeof(ProjectAudit)).Add(Restrictions.Eq("UserId", userId));

            return FindAll(criteria);            
        }

        /// <summary>
        /// Holds one row of GetVisitedSummary: an Area value and how many View audit rows it has.
        /// </summary>
        private class VP
        {
            public int Area { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Returns the user's project ids ranked by how many audit rows each has, highest first,
        /// not by time. For example, 3 rows on project 7 and 1 on project 2 give [7, 2]. Projects
        /// the user has no audit rows for do not appear.
        /// </summary>
        public List<int> GetUserRecentProjects(int userId)
        {
            var query = 
                Session.QueryOver<ProjectAudit>()
                .Select(Projections.Group<ProjectAudit>(e => e.ProjectId))
                .Where(e => e.UserId == userId)
                .OrderBy(Projections.Count<ProjectAudit>(e => e.ProjectId)).Desc.List<int>();

            var list = new List<int>(query.ToList());
            return list;
        }

        /// <summary>
        /// Counts View actions (visits) per Area, busiest first, returned as a list of VP behind an
        /// object.
        /// </summary>
        public object GetVisitedSummary()
        {
            var query = Session.QueryOver<ProjectAudit>().Where(a => a.Action == UserAction.View).Select(Projections.Group<ProjectAudit>(p => p.Area), Projections.Count<ProjectAudit>(pa => pa.Area));
              
            IList<Object[]> result = query.OrderBy(Projections.Count<ProjectAudit>(x => x.Area)).Desc.List<Object[]>();
                                    
            var items = new List<VP>(result.Count);
            foreach (var row in result)
            {
                var vp = new VP();
                // Row columns follow the Select order: index 0 is the grouped Area and index 1 the
                // count. Both casts expect int values.
                vp.Area = (int)row[0];
                vp.Count = (int)row[1];
                items.Add(vp);
            }

            return items;            
        }

        /// <summary>
        /// Nothing related is evicted from the session along with an audit entity.
        /// </summary>
        protected override void EvictRelated(ProjectAudit entity) { }
    }
}
