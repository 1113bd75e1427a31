/*
 * Declares reads of source control files tied to an issue, as a List or a lazy sequence, plus a
 * lazy batch read over many issue ids.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface ISourceControlFileRepository : IRepository<SourceControlFile, UserContext>
	{
		List<SourceControlFile> GetAll(int issueId);
		IEnumerable<SourceControlFile> GetAllLazy(int issueId);
		IEnumerable<SourceControlFile> GetAllLazy(List<int> issueIds);
	}     
}
