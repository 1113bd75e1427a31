/*
 * Business-layer face of mailbox messages, offering the same limit-and-skip read by mailbox id as
 * IMailboxMessageRepository on top of IBusiness.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IMailboxMessages Business Layer Definition
   /// </summary>
    public interface IMailboxMessages : IBusiness<MailboxMessage, UserContext>
    {
        List<MailboxMessage> GetByMailboxId(int mailboxId, int limit, int skip);
    }
}
