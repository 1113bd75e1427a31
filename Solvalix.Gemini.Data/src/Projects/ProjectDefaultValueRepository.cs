/*
 * Loads ProjectDefaultValues rows through the generic Repository base, keyed by project id and an
 * optional type id.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectDefaultValueRepository : Repository<ProjectDefaultValues, UserContext>, IProjectDefaultValueRepository
    {
        public override List<ProjectDefaultValues> GetAll()
        {
            return FindAll(Order.Desc("ProjectId"));
        }

        /// <summary>
        /// A null typeId becomes an IS NULL test, because a SQL equality test against null matches
        /// no row. So Get(5, null) finds project 5's row with no type, and Get(5, 2) finds its row
        /// for type 2.
        /// </summary>
        public ProjectDefaultValues Get(int projectId, int? typeId)
        {
            if (typeId == null)
                return FindOne(Restrictions.Eq("ProjectId", projectId), Restrictions.IsNull("TypeId"));

            return FindOne(Restrictions.Eq("ProjectId", projectId), Restrictions.Eq("TypeId", typeId));
        }

        protected override void EvictRelated(ProjectDefaultValues entity) { }
    }
}
