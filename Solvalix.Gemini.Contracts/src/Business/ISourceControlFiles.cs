/*
 * Declares the source control file contract on IBusiness. Files can be read for one issue as a
 * List or an IEnumerable, or for several issue ids as an IEnumerable.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface ISourceControlFiles : IBusiness<SourceControlFile, UserContext>
    {
        List<SourceControlFile> GetAll(int issueId);

        IEnumerable<SourceControlFile> GetAllLazy(int issueId);

        IEnumerable<SourceControlFile> GetAllLazy(List<int> issueIds);
    }
}
