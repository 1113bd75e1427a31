namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryQueueProcessor: marks the processor of enquiry queues; it has no members yet.
   /// </summary>
    public interface IEnquiryQueueProcessor
    {
    }
}
