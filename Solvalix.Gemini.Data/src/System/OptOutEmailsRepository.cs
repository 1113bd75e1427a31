/*
 * Lists opt-out email records newest first by descending Id, returning all of them, only those for
 * one user, or only those for one card.
 */
using NHibernate.Criterion;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class OptOutEmailsRepository : Repository<OptOutEmails, UserContext>, IOptOutEmailsRepository
    {
        public override global::System.Collections.Generic.List<Commons.Entity.OptOutEmails> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        /// <summary>
        /// The restriction names the mapped property "UserId" as a string, so renaming that entity
        /// property means changing this string too.
        /// </summary>
        public global::System.Collections.Generic.List<Commons.Entity.OptOutEmails> GetAll(int userId)
        {
            return FindAll(Order.Desc("Id"), Restrictions.Eq("UserId", userId));
        }

        public global::System.Collections.Generic.List<Commons.Entity.OptOutEmails> GetAllByCard(int cardId)
        {
            return FindAll(Order.Desc("Id"), Restrictions.Eq("CardId", cardId));
        }
        
        protected override void EvictRelated(OptOutEmails entity)
        {
        }
    }
}
