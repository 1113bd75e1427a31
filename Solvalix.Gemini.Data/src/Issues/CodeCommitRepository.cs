/*
 * Loads the code commits linked to one issue through an NHibernate criteria query, newest first.
 */
namespace Solvalix.Gemini.Data.Issues

{
    using Commons.Entity;

    using Contracts.Data;

    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;

    using NHibernate.Criterion;

    using global::System.Collections.Generic;

    public class CodeCommitRepository : Repository<CodeCommit, UserContext>, ICodeCommitRepository

    {
        public List<CodeCommit> GetAll(int issueId)
        {
            // Sorting by Id descending after Created breaks ties between commits with the same
            // Created value, so their order stays stable.
            return FindAll(new Order[] { Order.Desc("Created"), Order.Desc("Id") },
                Restrictions.Eq("IssueId", issueId));
        }

        protected override void EvictRelated(CodeCommit entity)
        {
        }
    }
}
