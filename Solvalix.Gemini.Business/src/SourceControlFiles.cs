/*
 * Reads the source control files recorded against issues through ISourceControlFileRepository. It
 * returns a built list for one issue, or a lazy IEnumerable for one issue or several.
 */
namespace Solvalix.Gemini.Business
{
    using Foundation.Business;
    using Gemini.Contracts.Business;
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Commons;
    using Solvalix.Gemini.Contracts.Data;
    using Microsoft.Exchange.WebServices.Data;
    using System.Collections.Generic;

    public class SourceControlFiles : BaseBusiness<SourceControlFile, ISourceControlFileRepository, UserContext>, ISourceControlFiles
    {
        public SourceControlFiles(ISourceControlFileRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public List<SourceControlFile> GetAll(int issueId)
        {
            // Builds the complete file list for one issue.
            return Repository.GetAll(issueId);
        }

        public IEnumerable<SourceControlFile> GetAllLazy(int issueId)
        {
            return Repository.GetAllLazy(issueId);
        }

        public IEnumerable<SourceControlFile> GetAllLazy(List<int> issueIds)
        {
            // The batch overload fetches the files of several issues through a single repository
            // call.
            return Repository.GetAllLazy(issueIds);
        }
    }
}
