/*
 * Repository contract for stored mailbox messages, adding a read by mailbox id that takes limit
 * and skip values so callers can fetch the messages in pages.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IMailboxMessageRepository Basic Repository Definition
   /// </summary>
    public interface IMailboxMessageRepository : IRepository<MailboxMessage, UserContext>
    {
        List<MailboxMessage> GetByMailboxId(int mailboxId, int limit, int skip);
    }
}
