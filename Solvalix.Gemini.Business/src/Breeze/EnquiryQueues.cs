/*
 * Exposes EnquiryQueue records through the shared BaseBusiness layer, passing the repository and
 * user context straight to the base and adding no logic.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;

namespace Solvalix.Gemini.Business.Breeze
{
    public class EnquiryQueues : BaseBusiness<EnquiryQueue, IEnquiryQueueRepository, UserContext>, IEnquiryQueues
    {
        public EnquiryQueues(IEnquiryQueueRepository repository, UserContext userContext) : base(repository, userContext) { }
    }
}
