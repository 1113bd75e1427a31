/*
 * Declares three hooks, named for enquiry queue creation, update and deletion, each taking
 * EnquiryQueueEventArgs and returning an EnquiryQueue.
 */
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeEnquiryQueueListener : IGeminiListener
    {
        EnquiryQueue BeforeEnquiryQueueCreated(EnquiryQueueEventArgs args);

        EnquiryQueue BeforeEnquiryQueueUpdated(EnquiryQueueEventArgs args);

        EnquiryQueue BeforeEnquiryQueueDeleted(EnquiryQueueEventArgs args);
    }
}
