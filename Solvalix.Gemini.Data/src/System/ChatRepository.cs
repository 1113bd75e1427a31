/*
 * Reads chat records through NHibernate QueryOver and returns them oldest first by creation time.
 * Chats can be selected by a list of chat ids, or by one card or several cards within a time
 * window. GetStartDate gives the earliest creation time among a card's chats.
 */
using NHibernate;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class ChatRepository : Repository<Chat, UserContext>, IChatRepository
    {
        public global::System.Collections.Generic.List<Chat> Get(global::System.Collections.Generic.List<int> chatIds)
        {
            return ToList(Session.QueryOver<Chat>().WhereRestrictionOn(c => c.Id).IsIn(chatIds).OrderBy(c => c.Created).Asc.List<Chat>());
        }

        /// <summary>
        /// The window is half-open, including from and excluding to, so adjacent windows such as
        /// [Mon, Tue) and [Tue, Wed) never return the same chat twice.
        /// </summary>
        public global::System.Collections.Generic.List<Chat> Get(int cardId, global::System.DateTime from, global::System.DateTime to)
        {
            return ToList(Session.QueryOver<Chat>().Where(c => c.CardId == cardId && c.Created >= from && c.Created < to).OrderBy(c => c.Created).Asc.List<Chat>());
        }

        public global::System.Collections.Generic.List<Chat> Get(global::System.Collections.Generic.List<int> cardIds, global::System.DateTime from, global::System.DateTime to)
        {
            return ToList(Session.QueryOver<Chat>().WhereRestrictionOn(c => c.CardId).IsIn(cardIds).Where(c => c.Created >= from && c.Created < to).OrderBy(c => c.Created).Asc.List<Chat>());
        }

        /// <summary>
        /// The minimum Created value is computed in the database as a projection, so the card's
        /// chats are never loaded.
        /// </summary>
        public global::System.DateTime GetStartDate(int cardId)
        {
            return
                Session.QueryOver<Chat>().Where(c => c.CardId == cardId).Select(NHibernate.Criterion.Projections.Min<Chat>(c => c.Created)).
                SingleOrDefault<global::System.DateTime>();
        }

        /// <summary>
        /// Left empty, so no related entities are evicted along with a chat.
        /// </summary>
        protected override void EvictRelated(Chat entity)
        {
        }
    }
}
