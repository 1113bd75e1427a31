/*
 * Declares chat data access on top of IRepository: chats for one card id or several card ids
 * between two DateTime bounds, chats by a list of ids, and the start date for a card.
 */
namespace Solvalix.Gemini.Contracts.Data
{
    using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using global::System;
    using global::System.Collections.Generic;

    public interface IChatRepository : IRepository<Chat, UserContext>
    {
        List<Chat> Get(int cardId, DateTime from, DateTime to);

        List<Chat> Get(List<int> cardIds, DateTime from, DateTime to);

        List<Chat> Get(List<int> chatIds);

        DateTime GetStartDate(int cardId);
    }
}
