namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryPostProcess Basic Functionality
   /// </summary>
    public interface IEnquiryPostProcess: IEnquiryListener
    {
        /// <summary>
        /// The bag is passed by ref, so a plugin may replace it with a new ProcessBag and the
        /// caller sees the new one.
        /// </summary>
        void PostProcessEnquiry(ref Commons.Breeze.ProcessBag bag);
    }
}
