/*
 * Business contract for issue comments. It offers eager and lazy reads for one issue, and lazy
 * reads as of a past time for one issue or many, where the list overload's asOf is nullable. It
 * also gives recent comments in a date range with a nullable project id, a total count, commenter
 * removal by user id, and lazy attachment reads per comment.
 */
using System;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IIssueComments Business Layer Definition
   /// </summary>
    public interface IIssueComments : IBusiness<IssueComment, UserContext>
    {
        List<IssueComment> GetAll(int issueId);

        IEnumerable<IssueComment> GetAllLazy(int issueId);

        IEnumerable<IssueComment> GetAllLazy(int issueId, DateTime asOf);

        IEnumerable<IssueComment> GetAllLazy(List<int> issueIds, DateTime? asOf);

        List<IssueComment> GetRecent(int? projectId, DateTime from, DateTime to);

        void RemoveCommenter(int userId);

        int GetCount();

        string GetRecentSQL();

        IEnumerable<IssueAttachment> GetAttachmentsLazy(int issueId, int commentId);
    }
}
