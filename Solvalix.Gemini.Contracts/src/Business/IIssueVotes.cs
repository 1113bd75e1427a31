/*
 * Business contract for issue votes: all votes for one issue, and the single vote for a given
 * issue and user pair.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IIssueVotes Business Layer Definition
   /// </summary>
    public interface IIssueVotes : IBusiness<IssueVote, UserContext>
    {
        List<IssueVote> GetAll(int issueId);

        IssueVote GetIssueUser(int issueId, int userId);
    }
}
