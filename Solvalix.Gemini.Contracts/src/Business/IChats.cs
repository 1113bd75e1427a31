/*
 * Business contract for chats keyed by card. It reads one card's chats over a date window or from
 * a start date, several cards' chats over a window, or chats by id, and gives a card's start date.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;
using System;

namespace Solvalix.Gemini.Contracts.Business
{
   /// <summary>
   /// IChats Business Layer Definition
   /// </summary>
    public interface IChats : IBusiness<Chat, UserContext>
    {
        List<Chat> Get(int cardId, DateTime from, DateTime to);
        List<Chat> Get(int cardId, DateTime from);
        List<Chat> Get(List<int> cardIds, DateTime from, DateTime to);
        /// <summary>
        /// Differs from the card-list overload only in having no dates, so the ids passed here are
        /// chat ids, not card ids.
        /// </summary>
        List<Chat> Get(List<int> chatIds);
        DateTime GetStartDate(int cardId);
    }
}
