/*
 * Declares reads of an issue's audit entries as a List, as a List as of a given time, or as a
 * lazily enumerated sequence.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueAuditRepository : IRepository<IssueAudit, UserContext>
	{
		List<IssueAudit> GetAll(int issueId);
		List<IssueAudit> GetAll(int issueId, DateTime asOf);
		IEnumerable<IssueAudit> GetAllLazy(int issueId);
	}    
}
