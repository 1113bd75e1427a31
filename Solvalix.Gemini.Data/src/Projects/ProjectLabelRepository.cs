/*
 * Provides data access for project labels, keeping the generic repository's storage operations and
 * changing only the default listing order to descending id.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectLabelRepository : Repository<ProjectLabel, UserContext>, IProjectLabelRepository
    {
        /// <summary>
        /// Newest labels first, assuming ids increase as rows are added.
        /// </summary>
        public override List<ProjectLabel> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        /// <summary>
        /// Left empty, so no related entities are evicted alongside a label.
        /// </summary>
        protected override void EvictRelated(ProjectLabel entity) { }
    }
}
