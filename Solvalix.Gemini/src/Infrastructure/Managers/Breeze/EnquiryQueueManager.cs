/*
 * Manages enquiry queues stored through GeminiContext.EnquiryQueues. GetAll attaches each queue's
 * mailboxes using an EnquiryMailboxManager that shares this manager's cache and contexts. Create,
 * Update and Delete call GeminiEventDispatcher before and after the store call, passing the
 * current user. Get and GetAll do not raise events.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Breeze;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers.Breeze
{
    public class EnquiryQueueManager : BaseManager
    {
        EnquiryMailboxManager enquiryMailboxManager { get; set; }

        public EnquiryQueueManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public EnquiryQueueManager(Contracts.Caching.ICacheContainer cache, Commons.UserContext userContext, Contracts.Business.IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
            enquiryMailboxManager = new EnquiryMailboxManager(cache, userContext, geminiContext);
        }

        public List<EnquiryQueue> GetAll()
        {
            var queues = GeminiContext.EnquiryQueues.GetAll();
            List<EnquiryQueue> list = new List<EnquiryQueue>();
            // One mailbox lookup runs per queue, so N queues cost N+1 store calls.
            foreach (var queue in queues)
            {
                var queueItemWithMailBoxes = queue;
                queueItemWithMailBoxes.EnquiryMailboxes = enquiryMailboxManager.GetByQueueId(queue.Id);
                list.Add(queueItemWithMailBoxes);
            }
            // Sorted by Sequence ascending after loading. OrderBy is stable, so queues with equal
            // Sequence keep the store's order.
            return list.OrderBy(x => x.Sequence).ToList();
        }

        public EnquiryQueue Get(int id)
        {
            // Does not fill EnquiryMailboxes, unlike GetAll.
            return GeminiContext.EnquiryQueues.Get(id);  
        }

        public EnquiryQueue Create(EnquiryQueue enquiryQueue)
        {
            // The value returned by the Before hook replaces the argument, so a handler can change
            // what is stored. The After hook gets the stored result.
            enquiryQueue = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, enquiryQueue);
            enquiryQueue = GeminiContext.EnquiryQueues.Create(enquiryQueue);
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, enquiryQueue);
            return enquiryQueue;
        }

        public EnquiryQueue Update(EnquiryQueue entity)
        {
            // The stored version is read before the update so both hooks can compare old and new
            // values.
            EnquiryQueue oldItem = GeminiContext.EnquiryQueues.Get(entity.Id);

            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, oldItem);
            entity = GeminiContext.EnquiryQueues.Update(entity);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, oldItem);

            return entity;
        }

        public void Delete(int id)
        {
            // Read before deletion so the After hook still has the entity once it is gone from the
            // store.
            EnquiryQueue e = GeminiContext.EnquiryQueues.Get(id);
            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, e);
            GeminiContext.EnquiryQueues.Delete(id);
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, e);
        }
    }
}
