using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// IEnquiryQueueRepository Basic Repository Definition
    /// </summary>
    public interface IEnquiryQueueRepository : IRepository<EnquiryQueue, UserContext>
    {
    }
}
