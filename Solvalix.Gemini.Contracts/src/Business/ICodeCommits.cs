/*
 * Business contract for code commits that adds only GetAll by issue id to the generic IBusiness
 * operations.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// ICodeCommits Business Layer Definition
   /// </summary>
    public interface ICodeCommits : IBusiness<CodeCommit, UserContext>
    {
        List<CodeCommit> GetAll(int issueId);
    }
}
