/*
 * Provides mailbox lookups and a last-message update for the business layer on top of the shared
 * base class. Each added method hands its argument to the injected repository. The lookups return
 * the repository's list for a queue, SMTP server or response template id.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business.Breeze
{
    public class EnquiryMailboxes : BaseBusiness<EnquiryMailbox, IEnquiryMailboxRepository, UserContext>, IEnquiryMailboxes
    {
        public EnquiryMailboxes(IEnquiryMailboxRepository repository, UserContext userContext)
            : base(repository, userContext)
        {

        }

        /// <summary>
        /// Returns nothing, and the repository receives the whole mailbox entity rather than an id.
        /// </summary>
        public void UpdateLastMessage(EnquiryMailbox entity)
        {
            Repository.UpdateLastMessage(entity);
        }

        public List<EnquiryMailbox> GetByQueueId(int queueId)
        {
            return Repository.GetByQueueId(queueId);
        }

        public List<EnquiryMailbox> GetBySmtpServerId(int smtpServerId)
        {
            return Repository.GetBySmtpServerId(smtpServerId);
        }

        public List<EnquiryMailbox> GetByResponseTemplateId(int responseTemplateId)
        {
            return Repository.GetByResponseTemplateId(responseTemplateId);
        }
    }
}
