/*
 * Serves enquiry lookups for the business layer on top of the shared base class built from the
 * repository and user context. Each added method passes its argument straight to the injected
 * repository and returns that result unchanged.
 */
using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Commons.Breeze;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business.Breeze
{
    public class Enquiries : BaseBusiness<Enquiry, IEnquiryRepository, UserContext>, IEnquiries
    {
        public Enquiries(IEnquiryRepository repository, UserContext userContext)
            : base(repository, userContext)
        {

        }

        public List<Enquiry> GetByQueueId(int queueId)
        {
            return Repository.GetByQueueId(queueId);
        }

        public List<Enquiry> GetByIssueId(int issueId)
        {
            return Repository.GetByIssueId(issueId);
        }

        public Enquiry GetByCommentId(int commentId)
        {
            return Repository.GetByCommentId(commentId);
        }

        /// <summary>
        /// Searches by a message identifier string and returns a list, unlike GetByCommentId, which
        /// returns a single enquiry.
        /// </summary>
        public List<Enquiry> Get(string messageId)
        {
            return Repository.Get(messageId);
        }
    }
}
