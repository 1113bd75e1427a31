/*
 * Manages enquiry queues, listing them by descending Sequence and detaching enquiries from a queue
 * before it is removed. Both Delete overloads first set QueueId to null on every enquiry pointing
 * at the queue, flush the session, and then hand the delete to the base repository.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Breeze
{
    public class EnquiryQueueRepository : Foundation.Data.Repository<EnquiryQueue, UserContext>, IEnquiryQueueRepository
    {
        public override List<EnquiryQueue> GetAll()
        {
            return FindAll(Order.Desc("Sequence"));
        }

        public override void Delete(EnquiryQueue entity)
        {
            var session = Session;
            // The enquiries themselves stay; they only stop referencing the queue. The flush sends
            // pending session work to the database before the base delete runs.
            session.CreateQuery("update Solvalix.Gemini.Commons.Breeze.Enquiry i set i.QueueId = null where i.QueueId = :queueId").SetInt32("queueId", entity.Id).ExecuteUpdate();
            session.Flush();

            base.Delete(entity);
        }

        public override void Delete(int id)
        {
            var session = Session;
            session.CreateQuery("update Solvalix.Gemini.Commons.Breeze.Enquiry i set i.QueueId = null where i.QueueId = :queueId").SetInt32("queueId", id).ExecuteUpdate();
            session.Flush();
            base.Delete(id);
        }

        protected override void EvictRelated(EnquiryQueue entity)
        {
        }
    }
}
