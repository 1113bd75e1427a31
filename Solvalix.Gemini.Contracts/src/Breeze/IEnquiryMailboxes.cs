/*
 * Business-layer counterpart of IEnquiryMailboxRepository, built on IBusiness with a UserContext.
 * It has the same three lookups and the last-message update, but no token-store update.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryMailboxes Business Layer Definition
   /// </summary>
    public interface IEnquiryMailboxes : IBusiness<EnquiryMailbox, UserContext>
    {

        List<EnquiryMailbox> GetByQueueId(int queueId);

        List<EnquiryMailbox> GetBySmtpServerId(int smtpServerId);

        List<EnquiryMailbox> GetByResponseTemplateId(int responseTemplateId);

        void UpdateLastMessage(EnquiryMailbox enquiryMailbox);
    }
}
