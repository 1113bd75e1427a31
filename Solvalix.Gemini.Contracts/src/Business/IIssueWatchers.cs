/*
 * Business contract for issue watchers: an eager list for one issue, and lazy IEnumerable reads
 * for one issue or a list of issue ids.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IIssueWatchers Business Layer Definition
   /// </summary>
    public interface IIssueWatchers : IBusiness<IssueWatcher, UserContext>
    {
        List<IssueWatcher> GetAll(int issueId);

        IEnumerable<IssueWatcher> GetAllLazy(int issueId);

        IEnumerable<IssueWatcher> GetAllLazy(List<int> issueIds);
    }
}
