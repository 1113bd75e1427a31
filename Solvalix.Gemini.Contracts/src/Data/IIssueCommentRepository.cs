/*
 * Declares comment access: per-issue lists, lazy and point-in-time variants, and a batch read over
 * issue ids. It also gives comments in a date range with a nullable project id, a total count, and
 * removal of a commenter by user id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueCommentRepository : IRepository<IssueComment, UserContext>
	{
		List<IssueComment> GetAll(int issueId);
		IEnumerable<IssueComment> GetAllLazy(int issueId);
		IEnumerable<IssueComment> GetAllLazy(int issueId, DateTime asOf);
		IEnumerable<IssueComment> GetAllLazy(List<int> issueIds, DateTime? asOf);
		List<IssueComment> GetRecent(int? projectId, DateTime from, DateTime to);
		void RemoveCommenter(int userId);
		int GetCount();
		/// <summary>
		/// Returns SQL text as a string rather than comment rows.
		/// </summary>
		string GetRecentSQL();
	}  
}
