/*
 * Business layer for CodeCommit entities, built on BaseBusiness with ICodeCommitRepository and
 * UserContext. It adds a lookup of all commits for one issue.
 */
using System.Collections.Generic;
namespace Solvalix.Gemini.Business
{
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Business;    
    using Solvalix.Gemini.Commons;
    using Commons.Entity;
    using Contracts.Business;
    using Contracts.Data;

	#region Class: CodeCommits

    public class CodeCommits : BaseBusiness<CodeCommit, ICodeCommitRepository, UserContext>, ICodeCommits
    {
        #region Constructors

        public CodeCommits(ICodeCommitRepository repository, UserContext userContext)
			: base(repository, userContext)
		{
        }

        #endregion

        /// <summary>
        /// Returns the repository's list for the given issue ID as is, with no filtering here.
        /// </summary>
        public List<CodeCommit> GetAll(int issueId)
        {
            return Repository.GetAll(issueId);
        }
    }
    #endregion
}
