/*
 * Groups configuration operations for enquiry queues and enquiry mailboxes behind one interface,
 * keeping a repository for each in fields set at construction. Each method is a single repository
 * call whose result is returned unchanged. No other state is kept, and queue methods use only the
 * queue repository while mailbox methods use only the mailbox repository.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Breeze;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Business.Breeze
{
    public class EnquiryConfiguration : IEnquiryConfiguration
    {
        IEnquiryQueueRepository _queues;

        IEnquiryMailboxRepository _mailbox;

        public EnquiryConfiguration(IEnquiryQueueRepository queues, IEnquiryMailboxRepository mailbox)
        {
            _queues = queues;

            _mailbox = mailbox;
        }

        #region Queue
        /// <summary>
        /// CreateQueue and UpdateQueue make the same Save call, so any difference between creating
        /// and updating a queue lies within the repository.
        /// </summary>
        public EnquiryQueue CreateQueue(EnquiryQueue entity)
        {
            return _queues.Save(entity);
        }

        public EnquiryQueue GetQueue(int id)
        {
            return _queues.Get(id);
        }

        public List<EnquiryQueue> GetQueues()
        {
            return _queues.GetAll();
        }

        public EnquiryQueue UpdateQueue(EnquiryQueue entity)
        {
            return _queues.Save(entity);
        }

        public void DeleteQueue(int id)
        {
            _queues.Delete(id);
        }
        #endregion

        #region Mailbox
        public EnquiryMailbox CreateMailbox(EnquiryMailbox entity)
        {
            return _mailbox.Save(entity);
        }

        public EnquiryMailbox GetMailbox(int id)
        {
            return _mailbox.Get(id);
        }

        public List<EnquiryMailbox> GetMailboxes()
        {
            return _mailbox.FindAll();
        }


        /// <summary>
        /// Unlike CreateMailbox, which calls Save, updating a mailbox calls SaveOrUpdate on the
        /// repository.
        /// </summary>
        public EnquiryMailbox UpdateMailbox(EnquiryMailbox entity)
        {
            return _mailbox.SaveOrUpdate(entity);
        }

        public void DeleteMailbox(int id)
        {
            _mailbox.Delete(id);
        }
        #endregion
    }
}
