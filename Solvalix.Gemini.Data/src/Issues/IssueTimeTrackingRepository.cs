namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Foundation.NHibernate.FutureQueries;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.Linq;
    using global::System.Collections.Generic;

    public class IssueTimeTrackingRepository : Repository<IssueTimeTracking, UserContext>, IIssueTimeTrackingRepository
    {
        public override List<IssueTimeTracking> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        public List<IssueTimeTracking> GetAllIssueTimes(int issueId)
        {
            // Entries are sorted by EntryDate, oldest first. They are evicted, so edits to them
            // are not flushed without an explicit save.
            return Evict(ToList(Session.QueryOver<IssueTimeTracking>().Where(t => t.IssueId == issueId).OrderBy(t => t.EntryDate).Asc));
        }

        public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId)
        {
            // This is a Future query. It runs together with other pending futures the first time
            // any of them is enumerated.
            return Session.QueryOver<IssueTimeTracking>().Where(t => t.IssueId == issueId).OrderBy(t => t.EntryDate).Asc.Future<IssueTimeTracking>();
        }

        public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId, global::System.DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueTimesLazy(issueId);
        }

        public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(List<int> issueIds)
        {
            // An empty issueIds list turns into an empty IN clause, and how that behaves depends
            // on NHibernate and the database dialect.
            return Session.QueryOver<IssueTimeTracking>().WhereRestrictionOn(r => r.IssueId).IsIn(issueIds).OrderBy(t => t.EntryDate).Asc.Future<IssueTimeTracking>();
        }

        public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(List<int> issueIds, global::System.DateTime? asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueTimesLazy(issueIds);
        }

        public int GetCount()
        {
            // FutureValue makes every pending future query run as soon as Value is read.
            return Session.QueryOver<IssueTimeTracking>().Select(Projections.RowCount()).FutureValue<int>().Value;
        }

        protected override void EvictRelated(IssueTimeTracking entity)
        { }
    }
}
