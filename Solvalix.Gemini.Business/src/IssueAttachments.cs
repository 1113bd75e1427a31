/*
 * Exposes issue attachments through the shared business base class, and adds a lookup that returns
 * the attachments of a single issue straight from the repository.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
    public class IssueAttachments : BaseBusiness<IssueAttachment, IIssueAttachmentRepository, UserContext>, IIssueAttachments
    {
        public IssueAttachments(IIssueAttachmentRepository repository, UserContext userContext) : base(repository, userContext)
        {
        }

        /// <summary>
        /// Passes issueId to the repository unchanged, so matching and empty results are left to
        /// the repository.
        /// </summary>
        public List<IssueAttachment> GetAll(int issueId)
        {
            return Repository.GetIssueAttachments(issueId);
        }        
    }
}
