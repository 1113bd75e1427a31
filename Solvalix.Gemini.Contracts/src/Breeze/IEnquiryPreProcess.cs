namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryPreProcess Basic Functionality
   /// </summary>
    public interface IEnquiryPreProcess: IEnquiryListener
    {
        /// <summary>
        /// The bag is passed by ref, so a replacement made by the plugin carries on into
        /// processing.
        /// </summary>
        void PreProcessEnquiry(ref Commons.Breeze.ProcessBag bag);
    }
}
