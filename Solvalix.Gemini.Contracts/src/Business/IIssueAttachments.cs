/*
 * Business contract for issue attachments, adding a per-issue lookup to the generic IBusiness
 * operations.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IIssueAttachments : IBusiness<IssueAttachment, UserContext>
    {
        /// <summary>
        /// Lists attachments by issue id; behaviour for unknown ids rests with implementations.
        /// </summary>
        List<IssueAttachment> GetAll(int issueId);
    }
}
