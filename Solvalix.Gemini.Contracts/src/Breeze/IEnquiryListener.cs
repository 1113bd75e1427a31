/*
 * Holds the name, description and application guid string that the enquiry pre-processing and
 * post-processing hooks inherit by extending this interface.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryListener Basic Functionality
   /// </summary>
    public interface IEnquiryListener
    {
        string Description { get; set; }
        string Name { get; set; }
        string AppGuid { get; set; }
    }
}
