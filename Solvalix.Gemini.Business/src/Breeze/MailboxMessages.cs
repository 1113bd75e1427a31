/*
 * Gives paged access to stored mailbox messages on top of the shared base class built from the
 * repository and user context. The one added method forwards a mailbox id with limit and skip to
 * the injected repository.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Data;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Contracts.Managers;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Business.Breeze;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Business.Breeze
{
    public class MailboxMessages : BaseBusiness<MailboxMessage, IMailboxMessageRepository, UserContext>, IMailboxMessages
    {
        public MailboxMessages(IMailboxMessageRepository repository, UserContext userContext)
            : base(repository, userContext)
        {

        }

        /// <summary>
        /// Limit and skip are passed on without checks, so the paging happens in the repository.
        /// </summary>
        public List<MailboxMessage> GetByMailboxId(int mailboxId, int limit, int skip)
        {
            return Repository.GetByMailboxId(mailboxId, limit, skip);
        }
    }
}
