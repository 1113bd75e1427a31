/*
 * Reads issue watchers through IIssueWatcherRepository. GetAll returns a built list for one issue,
 * and the GetAllLazy overloads return an IEnumerable for one issue or for several.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System.Collections.Generic;
    using System.Net.Mail;

    public class IssueWatchers : BaseBusiness<IssueWatcher, IIssueWatcherRepository, UserContext>, IIssueWatchers
    {
        public IssueWatchers(IIssueWatcherRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public List<IssueWatcher> GetAll(int issueId)
        {
            // Builds the full watcher list for one issue.
            return Repository.GetAll(issueId);
        }

        public IEnumerable<IssueWatcher> GetAllLazy(int issueId)
        {
            return Repository.GetAllLazy(issueId);
        }

        public IEnumerable<IssueWatcher> GetAllLazy(List<int> issueIds)
        {
            // The batch overload fetches the watchers of several issues through a single
            // repository call.
            return Repository.GetAllLazy(issueIds);
        }
    }
}
