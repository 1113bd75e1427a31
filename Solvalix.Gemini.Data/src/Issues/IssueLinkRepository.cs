/*
 * Reads and rewrites links between issues through the base repository's NHibernate session. It
 * lists every link newest id first, or the links that touch one issue from either end. It can also
 * move every link of one link type to another in a single bulk update.
 */
namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Commons.Entity;
    using Solvalix.Foundation.Data;
    using Solvalix.Foundation.NHibernate.FutureQueries;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.Linq;
    using global::System.Collections.Generic;
    using global::System.Linq;

    public class IssueLinkRepository : Repository<IssueLink, UserContext>, IIssueLinkRepository
    {
        public override List<IssueLink> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        public List<IssueLink> GetByIssueId(int issueId)
        {
            // A link is found from either of its two issues, because the issue may sit on either
            // side of it; results run oldest first by Created.
            return Evict(ToList(Session.QueryOver<IssueLink>().Where(l=> l.IssueId == issueId || l.OtherIssueId == issueId).OrderBy(l => l.Created).Asc));
        }

        public List<IssueLink> GetByIssueId(int issueId, global::System.DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetByIssueId(issueId);
        }

        public void MoveType(BaseMetaEntity relation, int newLinkTypeId)
        {
            // The HQL bulk update runs as one statement in the database, and it does not refresh
            // IssueLink objects already loaded in the session. relation.Id is the id of the old
            // link type.
            var query = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Entity.IssueLink SET LinkTypeId = :newId WHERE LinkTypeId = :oldId");
            query.SetInt32("newId", newLinkTypeId);
            query.SetInt32("oldId", relation.Id);
            query.ExecuteUpdate();
        }

        protected override void EvictRelated(IssueLink entity)
        { }
    }
}
