/*
 * Declares vote reads: all votes on an issue, or the single vote matching an issue id and a user
 * id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueVoteRepository : IRepository<IssueVote, UserContext>
	{
		List<IssueVote> GetAll(int issueId);
		IssueVote GetIssueUser(int issueId, int userId);
	}    
}
