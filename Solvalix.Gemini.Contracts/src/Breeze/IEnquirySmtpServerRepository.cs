/*
 * Persistence contract for enquiry SMTP servers: the generic IRepository operations plus an
 * UpdateTokenStore that parallels the mailbox repository's method.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquirySmtpServerRepository Basic Repository Definition
   /// </summary>
    public interface IEnquirySmtpServerRepository: IRepository<EnquirySmtpServer, UserContext>
    {
        void UpdateTokenStore(EnquirySmtpServer smtpServer);
    }
}
