/*
 * Supplies an enquiry post-process step that does nothing: the bag passes through unchanged, and
 * the three string properties simply hold whatever values callers assign.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class EnquiryPostProcess : IEnquiryPostProcess
    {
        public void PostProcessEnquiry(ref Solvalix.Gemini.Commons.Breeze.ProcessBag bag)
        {
            //no post process
        }
        public string Description { get; set; }
        public string Name { get; set; }
        public string AppGuid { get; set; }
    }
}
