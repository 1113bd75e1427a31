/*
 * Declares an empty class implementing IEnquiryQueueProcessor; it has no members of its own.
 */
using Solvalix.Gemini.Contracts.Breeze;

namespace Solvalix.Gemini.Business.Breeze
{
    public class EnquiryQueueProcessor : IEnquiryQueueProcessor
    {
    }
}
