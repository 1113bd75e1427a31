using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// Outgoing mail servers of the help desk.
    /// </summary>
    public interface IEnquirySmtpServers : IBusiness<EnquirySmtpServer, UserContext>
    {
    }
}
