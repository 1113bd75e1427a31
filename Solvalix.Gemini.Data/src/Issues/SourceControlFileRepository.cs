/*
 * Reads source control file records for all issues or for one issue, newest id first. The lazy
 * forms defer their query, and the list form covers many issues in one query.
 */
namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.Linq;
    using global::System.Collections.Generic;
    using global::System.Linq;

    public class SourceControlFileRepository : Repository<SourceControlFile, UserContext>, ISourceControlFileRepository
    {
        public override List<SourceControlFile> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        public List<SourceControlFile> GetAll(int issueId)
        {
            return FindAll(Order.Desc("Id"), Restrictions.Eq("IssueId", issueId));
        }

        public IEnumerable<SourceControlFile> GetAllLazy(int issueId)
        {
            return FindAllLazy(Order.Desc("Id"), Restrictions.Eq("IssueId", issueId));
        }

        public IEnumerable<SourceControlFile> GetAllLazy(List<int> issueIds)
        {
            // Sorting by IssueId first groups each issue's files together, with the newest id
            // first inside each group; for issues 7 and 3, the files of 3 come before those of 7.
            // Future defers the SQL until the result is enumerated, so it can run together with
            // the session's other pending future queries.
            return Session.QueryOver<SourceControlFile>().WhereRestrictionOn(s => s.IssueId).IsIn(issueIds).OrderBy(s => s.IssueId).Asc.OrderBy(s => s.Id).Desc.Future<SourceControlFile>();
        }

        protected override void EvictRelated(SourceControlFile entity)
        { }
    }
}
