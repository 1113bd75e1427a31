/*
 * Queries enquiries by raw message id, queue, issue or comment. Every list query is ordered by
 * ascending Id except GetAll, which returns the newest Created first.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.Breeze
{
    public class EnquiryRepository : Foundation.Data.Repository<Enquiry, UserContext>, IEnquiryRepository
    {
        public override List<Enquiry> GetAll()
        {
            return FindAll(Order.Desc("Created"));
        }

        /// <summary>
        /// The message id is matched against RawId, and a list is returned, so several enquiries
        /// sharing one raw message id all come back.
        /// </summary>
        public List<Enquiry> Get(string messageId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("RawId", messageId));
        }

        public List<Enquiry> GetByQueueId(int queueId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("QueueId", queueId));
        }

        public List<Enquiry> GetByIssueId(int issueId)
        {
            return FindAll(Order.Asc("Id"), Restrictions.Eq("IssueId", issueId));
        }

        /// <summary>
        /// Returns one enquiry through FindOne rather than a list, treating a comment id as
        /// belonging to a single enquiry.
        /// </summary>
        public Enquiry GetByCommentId(int commentId)
        {
            return FindOne(Restrictions.Eq("CommentId", commentId));
        }

        protected override void EvictRelated(Enquiry entity)
        {
        }
    }
}
