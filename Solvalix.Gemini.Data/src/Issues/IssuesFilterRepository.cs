/*
 * Persists IssuesFilter entities through the generic repository, changing only GetAll so filters
 * come back highest Id first.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Issues
{
    public class IssuesFilterRepository : Repository<IssuesFilter, UserContext>, IIssuesFilterRepository
    {
        public override List<IssuesFilter> GetAll()
        {
            // A descending Id order returns ids 3, 7 and 5 as 7, 5, 3.
            return FindAll(Order.Desc("Id"));
        }

        /// <summary>
        /// Empty, so no related entities are evicted with a filter.
        /// </summary>
        protected override void EvictRelated(IssuesFilter entity)
        {

        }
    }
}
