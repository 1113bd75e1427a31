/*
 * Answers issue vote queries by forwarding both of them straight to the vote repository. Nothing
 * is filtered, checked or cached here.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
	public class IssueVotes : BaseBusiness<IssueVote, IIssueVoteRepository, UserContext>, IIssueVotes
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public IssueVotes(IIssueVoteRepository repository, UserContext userContext) : base(repository, userContext)
		{
		}
		public List<IssueVote> GetAll(int issueId)
		{
			return Repository.GetAll(issueId);
		}
		/// <summary>
		/// Fetches the vote record for one issue and user pair. What is returned when no such
		/// record exists is left to the repository.
		/// </summary>
		public IssueVote GetIssueUser(int issueId, int userId)
		{
			return Repository.GetIssueUser(issueId, userId);
		}
	}
}
