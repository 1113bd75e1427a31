namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate.Criterion;
    using global::System.Collections.Generic;

    public class IssueAuditRepository : Repository<IssueAudit, UserContext>, IIssueAuditRepository
    {
        public List<IssueAudit> GetAll(int issueId)
        {
            // Newest entries come first, and Id breaks ties between entries that share the same
            // Created value so their order stays stable.
            return FindAll(new[] { Order.Desc("Created"), Order.Desc("Id") }, Restrictions.Eq("IssueId", issueId));
        }

        public List<IssueAudit> GetAll(int issueId, global::System.DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAll(issueId);
        }

        public IEnumerable<IssueAudit> GetAllLazy(int issueId)
        {
            // Sorts on Created only, so entries with equal timestamps may come back in a different
            // order than GetAll gives them.
            return FindAllLazy(Order.Desc("Created"), Restrictions.Eq("IssueId", issueId));
        }

        protected override void EvictRelated(IssueAudit entity)
        { }
    }
}
