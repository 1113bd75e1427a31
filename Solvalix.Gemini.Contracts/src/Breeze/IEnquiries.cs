/*
 * Declares the business-layer contract for enquiries over IBusiness with a UserContext, adding
 * reads by queue id, issue id, message id and comment id.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiries Business Layer Definition
   /// </summary>
    public interface IEnquiries : IBusiness<Enquiry, UserContext>
    {
        List<Enquiry> GetByQueueId(int queueId);
        List<Enquiry> GetByIssueId(int issueId);
        List<Enquiry> Get(string messageId);
        Enquiry GetByCommentId(int commentId);
    }
}
