/*
 * Forwards Chat lookups to IChatRepository: by chat IDs, by one card and a time window, or by
 * several cards, plus a card's start date. Only the open-ended card query computes an argument
 * itself.
 */
namespace Solvalix.Gemini.Business
{
	using System;
	using System.Collections.Generic;
	using Solvalix.Foundation.Business;
	using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;

    public class Chats : BaseBusiness<Chat, IChatRepository, UserContext>, IChats, IBusiness<Chat, UserContext>
	{
		public Chats(IChatRepository repository, UserContext userContext)
			: base(repository, userContext)
		{
		}

		public List<Chat> Get(List<int> chatIds)
		{
			return Repository.Get(chatIds);
		}

		public List<Chat> Get(int cardId, DateTime from, DateTime to)
		{
			return Repository.Get(cardId, from, to);
		}

		public List<Chat> Get(int cardId, DateTime from)
		{
			// Ends the window at the current UTC time plus one hour, so a call at 10:00 UTC reads
			// up to 11:00 UTC.
			return Get(cardId, from, DateTime.UtcNow.AddHours(1));
		}

		public List<Chat> Get(List<int> cardIds, DateTime from, DateTime to)
		{
			return Repository.Get(cardIds, from, to);
		}
           
        public DateTime GetStartDate(int cardId)
        {
            return Repository.GetStartDate(cardId);
        }

    }
}
