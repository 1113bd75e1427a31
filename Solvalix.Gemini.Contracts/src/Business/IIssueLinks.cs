/*
 * Business contract for links between issues. It reads them by issue id, either now or as of a
 * past time, and offers MoveType, which takes a relation meta entity and a new id.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Contracts;
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IIssueLinks Business Layer Definition
   /// </summary>
    public interface IIssueLinks : IBusiness<IssueLink, UserContext>
    {
        List<IssueLink> GetByIssueId(int issueId);
        List<IssueLink> GetByIssueId(int issueId, DateTime asOf);

        void MoveType(BaseMetaEntity relation, Int32 newId);
    }
}
