/*
 * Declares reads of time entries logged against issues: an eager list, lazy sequences for one
 * issue now or as of a time, a batch over issue ids with a nullable asOf, and a count.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueTimeTrackingRepository : IRepository<IssueTimeTracking, UserContext>
	{
		List<IssueTimeTracking> GetAllIssueTimes(int issueId);
		IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId);
		IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId, DateTime asOf);
		IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(List<int> issueIds, DateTime? asOf);
		int GetCount();
	} 
}
