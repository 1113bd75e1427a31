/*
 * Gathers configuration operations for two Breeze entities, enquiry queues and enquiry mailboxes,
 * under one contract. Each entity gets the same five operations: create, get by id, list all,
 * update, and delete by id. Create and update return the entity, and delete returns nothing.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryConfiguration Basic Functionality
   /// </summary>
    public interface IEnquiryConfiguration
    {
        EnquiryQueue CreateQueue(EnquiryQueue entity);
        EnquiryQueue GetQueue(int id);
        List<EnquiryQueue> GetQueues();
        EnquiryQueue UpdateQueue(Commons.Breeze.EnquiryQueue entity);
        void DeleteQueue(int id);

        EnquiryMailbox CreateMailbox(EnquiryMailbox entity);
        EnquiryMailbox GetMailbox(int id);
        List<EnquiryMailbox> GetMailboxes();
        EnquiryMailbox UpdateMailbox(Commons.Breeze.EnquiryMailbox entity);
        void DeleteMailbox(int id);
    }
}
