/*
 * Persistence contract for enquiry mailboxes on top of the generic IRepository. It adds lookups by
 * queue, SMTP server and response template id, and two separately named updates: one for the last
 * message and one for the token store.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryMailboxRepository Basic Repository Definition
   /// </summary>
    public interface IEnquiryMailboxRepository : IRepository<EnquiryMailbox, UserContext>
    {
        List<EnquiryMailbox> GetByQueueId(int queueId);
        List<EnquiryMailbox> GetBySmtpServerId(int smtpServerId);
        List<EnquiryMailbox> GetByResponseTemplateId(int responseTemplateId);

        void UpdateLastMessage(EnquiryMailbox entity);

        void UpdateTokenStore(EnquiryMailbox mailbox);
    }
}
