using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// Enquiry queues.
    /// </summary>
    public interface IEnquiryQueues : IBusiness<EnquiryQueue, UserContext>
    {
    }
}
