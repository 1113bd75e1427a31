/*
 * Reads issue watcher rows through the base repository's FindAll and FindAllLazy helpers, sorting
 * them by Created with the newest first, either across all issues, for one issue, or for a list of
 * issues grouped by IssueId.
 */
namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate.Criterion;
    using global::System.Collections.Generic;

    public class IssueWatcherRepository : Repository<IssueWatcher, UserContext>, IIssueWatcherRepository
    {
        /// <summary>
        /// Returns watchers of every issue, not of one.
        /// </summary>
        public override List<IssueWatcher> GetAll()
        {
            return FindAll(Order.Desc("Created"));
        }

        /// <summary>
        /// Created is the only sort key, so watchers added at the same instant may come back in any
        /// order.
        /// </summary>
        public List<IssueWatcher> GetAll(int issueId)
        {
            return FindAll(Order.Desc("Created"), Restrictions.Eq("IssueId", issueId));
        }

        public IEnumerable<IssueWatcher> GetAllLazy(int issueId)
        {
            return FindAllLazy(Order.Desc("Created"), Restrictions.Eq("IssueId", issueId));
        }

        public IEnumerable<IssueWatcher> GetAllLazy(List<int> issueIds)
        {
            // Results are grouped by issue, with the newest watchers first inside each group, so
            // callers can split them into consecutive runs per issue.
            return FindAllLazy(new[] { Order.Asc("IssueId"), Order.Desc("Created") }, Restrictions.In("IssueId", issueIds));
        }

        /// <summary>
        /// Empty, so evicting a watcher evicts nothing else.
        /// </summary>
        protected override void EvictRelated(IssueWatcher entity)
        { }
    }
}
