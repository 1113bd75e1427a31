/*
 * Business contract for issue audit records: a list for one issue, a list as the issue stood at a
 * past time, and a lazy IEnumerable read.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IIssueAudits Business Layer Definition
   /// </summary>
    public interface IIssueAudits : IBusiness<IssueAudit, UserContext>
    {
        List<IssueAudit> GetAll(int issueId);
        List<IssueAudit> GetAll(int issueId, DateTime asOf);
        IEnumerable<IssueAudit> GetAllLazy(int issueId);
    }
}
