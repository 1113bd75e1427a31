/*
 * Business-layer access to issue audit records. Each method hands its arguments unchanged to the
 * matching IIssueAuditRepository call and returns the result, while the BaseBusiness base class
 * holds the repository and UserContext.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
    public class IssueAudits : BaseBusiness<IssueAudit, IIssueAuditRepository, UserContext>, IIssueAudits
    {
        public IssueAudits(IIssueAuditRepository repository, UserContext userContext) : base(repository, userContext) { }
        
        public List<IssueAudit> GetAll(int issueId)
        {
            return Repository.GetAll(issueId);
        }

        /// <summary>
        /// Uses the same issue filter as the single-argument overload and adds an asOf time, which
        /// is passed through without conversion.
        /// </summary>
        public List<IssueAudit> GetAll(int issueId, DateTime asOf)
        {
            return Repository.GetAll(issueId, asOf);
        }

        /// <summary>
        /// Returns an IEnumerable instead of a List, so whether the results are built eagerly is up
        /// to the repository.
        /// </summary>
        public IEnumerable<IssueAudit> GetAllLazy(int issueId)
        {
            return Repository.GetAllLazy(issueId);
        }
    }
}
