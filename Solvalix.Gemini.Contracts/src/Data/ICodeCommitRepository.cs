/*
 * Declares code commit data access, adding to the repository contract a fetch of all commits for
 * one issue id.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface ICodeCommitRepository : IRepository<CodeCommit, UserContext>
	{
		List<CodeCommit> GetAll(int issueId);
	}
}
