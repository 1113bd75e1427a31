using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Issues
{
    /// <summary>
    /// Repository for issue comments. Lists come back newest first unless a method states its own
    /// order.
    /// </summary>
    public class IssueCommentRepository : Repository<IssueComment, UserContext>, IIssueCommentRepository
    {
        public override List<IssueComment> GetAll()
        {
            return FindAll(Order.Desc("Created"));
        }

        /// <summary>
        /// Get All Comments for an Issue. Normal mode - this will immediately fetch all comments for the issue
        /// </summary>
        /// <param name="issueId"></param>
        /// <returns></returns>
        public List<IssueComment> GetAll(int issueId)
        {
            return FindAll(Order.Desc("Created"), Restrictions.Eq("IssueId", issueId));
        }

        /// <summary>
        /// Gets all comments for an issue lazily, not firing a Database query until enumerated.
        /// </summary>
        /// <param name="issueId"></param>
        /// <returns></returns>
        public IEnumerable<IssueComment> GetAllLazy(int issueId)
        {
            // Future defers the query. It is sent together with other pending futures in the same
            // session when any of them is first enumerated.
            return Session.QueryOver<IssueComment>().Where(c => c.IssueId == issueId).OrderBy(c => c.IssueId).Asc.OrderBy(c => c.Created).Desc.Future<IssueComment>();
        }

        public IEnumerable<IssueComment> GetAllLazy(int issueId, DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllLazy(issueId);
        }

        /// <summary>
        /// Get all Lazy for a list of Issues, not firing a Database query until enumerated.
        /// </summary>
        /// <param name="issueIds"></param>
        /// <returns></returns>
        public IEnumerable<IssueComment> GetAllLazy(List<int> issueIds)
        {
            // Ordering by IssueId first keeps each issue's comments together, newest first within
            // each issue. An empty issueIds list still builds an IN restriction.
            return Session.QueryOver<IssueComment>().WhereRestrictionOn(c => c.IssueId).IsIn(issueIds).OrderBy(c => c.IssueId).Asc.OrderBy(c => c.Created).Desc.Future<IssueComment>();
        }

        public IEnumerable<IssueComment> GetAllLazy(List<int> issueIds, DateTime? asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllLazy(issueIds);
        }

        public int GetCount()
        {
            // Reading Value runs the count at once, along with any futures already queued in this
            // session.
            return Session.QueryOver<IssueComment>().Select(Projections.RowCount()).FutureValue<int>().Value;
        }

        public string GetRecentSQL()
        {
            // The {0} placeholder must be filled with a comma-separated list of issue ids before
            // use. The date range is half-open, the same as in GetRecent.
            return @"select * from gemini_issuecomments where created >= :commentFrom and created < :commentTo and issueid in ({0}) order by created";
        }

        public List<IssueComment> GetRecent(int? projectId, DateTime from, DateTime to)
        {
            // Adding one day makes "to" inclusive of its whole day when it is a midnight date. For
            // example, from day 1 to day 3 matches created >= day 1 00:00 and < day 4 00:00.
            var query = Session.QueryOver<IssueComment>().Where(e => e.Created >= from && e.Created < to.AddDays(1));

            if (projectId.HasValue) // only for this project
            {
                query.And(e => e.ProjectId == projectId.Value);
            }

            return ToList(query.OrderBy(e => e.Created).Asc.List());
        }

        public void RemoveCommenter(int userId)
        {
            // This raw SQL update skips the session, so comment entities already loaded keep their
            // old userid until they are reloaded.
            var sql = Session.CreateSQLQuery(@"UPDATE gemini_issuecomments SET userid = :anonUserId WHERE userid = :deleteUserId");
            // The value -1 is the user id that stands for the anonymous commenter.
            sql.SetInt32("anonUserId", -1);
            sql.SetInt32("deleteUserId", userId);
            sql.ExecuteUpdate();
        }

        protected override void EvictRelated(IssueComment entity)
        {

        }
    }
}
