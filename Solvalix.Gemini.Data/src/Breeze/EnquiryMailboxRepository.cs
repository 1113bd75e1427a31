/*
 * Stores enquiry mailboxes and writes two parts of a mailbox directly through HQL bulk updates, so
 * the last-message marker and the token store can be saved without loading or saving the whole
 * entity. The three lookup methods each filter on one foreign key column and return matches in
 * ascending Id order through the base FindAll helper.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Breeze
{
    public class EnquiryMailboxRepository : Foundation.Data.Repository<EnquiryMailbox, UserContext>, IEnquiryMailboxRepository
    {
        protected override void EvictRelated(EnquiryMailbox entity)
        {
        }

        public void UpdateLastMessage(EnquiryMailbox mailbox)
        {
            var query = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Breeze.EnquiryMailbox SET LastMessageDate = :newDate, LastMessageId = :newId WHERE Id = :Id");

            // A mailbox with no last-message date gets one day before the current local time, and
            // that value is also written back onto the passed object, so the caller holds the same
            // date that reaches the database.
            if (!mailbox.LastMessageDate.HasValue) mailbox.LastMessageDate = DateTime.Now.AddDays(-1);

            query.SetDateTime("newDate", mailbox.LastMessageDate.Value);
            query.SetString("newId", mailbox.LastMessageId);
            query.SetInt32("Id", mailbox.Id);
            // ExecuteUpdate runs straight against the database and skips the session cache, so an
            // EnquiryMailbox already loaded in this session keeps its old values until it is
            // reloaded.
            query.ExecuteUpdate();
        }

        /// <summary>
        /// Writes only the TokenStore bytes of the row with this mailbox's Id; any other changed
        /// property on the object is left unsaved.
        /// </summary>
        public void UpdateTokenStore(EnquiryMailbox mailbox)
        {
            var query = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Breeze.EnquiryMailbox SET tokenstore = :newTokenStore WHERE Id = :Id");

            query.SetBinary("newTokenStore", mailbox.TokenStore);
            query.SetInt32("Id", mailbox.Id);
            query.ExecuteUpdate();
        }

        public List<EnquiryMailbox> GetByQueueId(int queueId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("QueueId", queueId));
        }

        public List<EnquiryMailbox> GetBySmtpServerId(int smtpServerId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("SmtpServerId", smtpServerId));
        }

        public List<EnquiryMailbox> GetByResponseTemplateId(int responseTemplateId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("ResponseTemplateId", responseTemplateId));
        }
    }
}
