/*
 * Declares watcher reads for one issue as a List or a lazy sequence, and a lazy batch read over
 * many issue ids.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueWatcherRepository : IRepository<IssueWatcher, UserContext>
	{
		List<IssueWatcher> GetAll(int issueId);
		IEnumerable<IssueWatcher> GetAllLazy(int issueId);
		IEnumerable<IssueWatcher> GetAllLazy(List<int> issueIds);
	}   
}
