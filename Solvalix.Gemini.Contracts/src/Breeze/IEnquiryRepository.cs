/*
 * Repository-level mirror of IEnquiries, with the same four reads over IRepository instead of
 * IBusiness. Get by message id returns a list, so it may yield several enquiries.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryRepository Basic Repository Definition
   /// </summary>
    public interface IEnquiryRepository : IRepository<Enquiry, UserContext>
    {
        List<Enquiry> GetByQueueId(int queueId);
        List<Enquiry> GetByIssueId(int issueId);
        List<Enquiry> Get(string messageId);
        Enquiry GetByCommentId(int commentId);
    }
}
