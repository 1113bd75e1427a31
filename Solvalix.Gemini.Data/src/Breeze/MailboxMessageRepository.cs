/*
 * Reads the stored messages of one mailbox a page at a time through an NHibernate QueryOver,
 * ordered by ascending Id.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Breeze
{
    public class MailboxMessageRepository : Foundation.Data.Repository<MailboxMessage, UserContext>, IMailboxMessageRepository
    {
        protected override void EvictRelated(MailboxMessage entity)
        {
        }

        public List<MailboxMessage> GetByMailboxId(int mailboxId, int Limit, int Skip)
        {
            var session = Session;
            var query = session.QueryOver<MailboxMessage>().Where(x => x.MailboxId == mailboxId);

            // Take caps the row count and Skip sets how many rows to pass over, so a Limit of 50
            // with a Skip of 100 asks for at most 50 rows after the first 100.
            return ToList(query.OrderBy(x => x.Id).Asc.Take(Limit).Skip(Skip).List());
        }
    }
}
