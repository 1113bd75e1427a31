/*
 * Reads links between issues through IIssueLinkRepository, either as they are now or as of a given
 * time, and forwards relation type moves to the repository.
 */
namespace Solvalix.Gemini.Business
{
    using Gemini.Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Foundation.Commons.Entity;
    using Newtonsoft.Json;
    using Solvalix.Gemini.Commons.Meta;
    using System;
    using System.Collections.Generic;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;

    public class IssueLinks : BaseBusiness<IssueLink, IIssueLinkRepository, UserContext>, IIssueLinks
    {
        public IssueLinks(IIssueLinkRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public List<IssueLink> GetByIssueId(int issueId)
        {
            // Returns the current links for one issue.
            return Repository.GetByIssueId(issueId);
        }

        public List<IssueLink> GetByIssueId(int issueId, DateTime asOf)
        {
            // The asOf overload asks the repository for the links as they were at that moment.
            return Repository.GetByIssueId(issueId, asOf);
        }

        public void MoveType(BaseMetaEntity relation, int newId)
        {
            // The relation is passed as a BaseMetaEntity together with the new id, and the
            // repository carries out the move.
            Repository.MoveType(relation, newId);
        }
    }
}
