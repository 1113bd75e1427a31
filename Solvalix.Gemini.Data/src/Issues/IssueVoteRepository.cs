/*
 * Looks up issue votes: every vote on one issue, newest Created first, or the vote one user cast
 * on one issue.
 */
namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate.Criterion;
    using global::System.Collections.Generic;

    public class IssueVoteRepository : Repository<IssueVote, UserContext>, IIssueVoteRepository
    {
        public List<IssueVote> GetAll(int issueId)
        {
            return FindAll(Order.Desc("Created"), Restrictions.Eq("IssueId", issueId));
        }

        public IssueVote GetIssueUser(int issueId, int userId)
        {
            // Both restrictions must hold. Every matched row has the same UserId, so the ascending
            // order cannot decide which row comes first when several match.
            var criteria = DetachedCriteria.For<IssueVote>().Add(Restrictions.Eq("IssueId", issueId)).Add(Restrictions.Eq("UserId", userId));
            return FindFirst(criteria, Order.Asc("UserId"));
        }

        protected override void EvictRelated(IssueVote entity)
        { }
    }
}
