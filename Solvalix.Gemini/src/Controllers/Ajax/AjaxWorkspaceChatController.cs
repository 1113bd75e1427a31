/*
 * Handles AJAX requests for a workspace team chat pane. AddChat saves a message against the card
 * that owns the chat thread and returns the re-rendered messages for a date window. In a
 * background task it also raises the chat badge on the other cards cut from the same original and
 * tells the other web nodes to drop their navigation card cache. GetChatPane builds its model
 * through GetModel, which steps day by day from a start date until it finds a day with messages or
 * leaves the range of days that can hold chats.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;

using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System.Collections.Generic;
using System;
using System.Web.Mvc;
using System.Threading.Tasks;

namespace Solvalix.Gemini.Controllers.Ajax
{
    [ValidateInput(false), SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly), OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class AjaxWorkspaceChatController : BaseAjaxController
    {
        [HttpPost]
        public ActionResult AddChat(string text, string from, string to, string chatIds)
        {
            Chat chat = new Chat();
            chat.UserId = CurrentUser.Entity.Id;
            // A card copied from another uses the original's id, so all copies share one thread:
            // an OriginatorCardId of 12 gives 12, while null or 0 gives CurrentCard.Id.
            chat.CardId = CurrentCard.OriginatorCardId.GetValueOrDefault() > 0 ? CurrentCard.OriginatorCardId.Value : CurrentCard.Id;
            chat.Text = text;

            chat = NavigationCardsManager.CreateChat(chat);

            DateTime start = DateTime.Today;
            // TryParse writes DateTime.MinValue on failure, so today must be set again for a
            // missing or unparsable date.
            if (!DateTime.TryParse(from, out start))
            {
                start = DateTime.Today;
            }
            DateTime end;
            if (!DateTime.TryParse(to, out end))
            {
                // With no usable end date, the window covers one day from start.
                end = start.AddDays(1);
            }

            var chats = NavigationCardsManager.GetChat(chat.CardId, start, end);
            var messages = ChatHelper.GetMessages(chats, this.UserContext, UserManager, null, chatIds.ToIntList('|', true));

            var otherCards = NavigationCardsManager.GetByOriginalCard(chat.CardId);
            // The sender's own card is removed so it gets no badge for its own message.
            otherCards.RemoveAll(c => c.Id == CurrentCard.Id);

            // The task is not awaited, so the response can be sent before the badges and caches
            // are updated.
            Task.Factory.StartNew(() =>
            {
                foreach (var otherCard in otherCards)
                {
                    otherCard.CardData.Chat.IncrementBadge(chat.Id);
                    NavigationCardsManager.Update(otherCard, false, false);
                }

                Cache.NavigationCards.Invalidate();
                // This node invalidated its cache locally on the line above, so only the other
                // nodes are sent the cache key.
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData() { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.NavigationCards.CacheKey });
            });

            // When GetMessages returns null, Chats is null and no partial view is rendered.
            return JsonSuccess(new { Chats = messages == null ? null : RenderPartialViewToString(this, "~/Views/Workspace/Chat/_Chats.cshtml", messages) });
        }

        [HttpPost]
        public ActionResult GetChatPane(string from, string to, int? day)
        {
            WorkspaceChatModel model = GetModel(from, to, day.GetValueOrDefault());

            return JsonSuccess(new { Content = RenderPartialViewToString(this, "~/Views/Workspace/Chat/Chat.cshtml", model), Script = "gemini_chat.init", Toolbar = RenderPartialViewToString(this, "~/Views/Workspace/Chat/ChatToolbar.cshtml", model) });
        }

        /// <summary>
        /// Builds the chat model starting at from and moving day days per step. For example, with
        /// start today and day -1, it reads yesterday; if that day has no messages, it reads the
        /// day before, and so on. It stops at the earliest chat day or when a day with messages is
        /// found; a day of 0 reads a single day.
        /// </summary>
        WorkspaceChatModel GetModel(string from, string to, int day)
        {
            var model = new WorkspaceChatModel();

            model.CurrentPageCard = CurrentCard;

            DateTime start = DateTime.Today;
            if (!DateTime.TryParse(from, out start))
            {
                start = DateTime.Today;
            }

            int cardid = CurrentCard.OriginatorCardId.GetValueOrDefault() > 0 ? CurrentCard.OriginatorCardId.Value : CurrentCard.Id;
            
            DateTime end;
            // DateTime.MinValue means the card has no chats, so day is forced to 0 and only today
            // is read.
            var earliestDate = GeminiContext.Chats.GetStartDate(cardid);
            if (earliestDate == DateTime.MinValue)
            {
                earliestDate = DateTime.Today;
                day = 0;
            }
            else
            {
                earliestDate = earliestDate.ClearTime();
            }

            do
            {
                start = start.AddDays(day);

                // Stepping past today or before the first chat day stops the search, leaving
                // FromDate at the last day that was read.
                if (start >= DateTime.Today.AddDays(1) || start < earliestDate)
                {
                    break;
                }

                // Unless to parses, end is derived again on each pass so the window follows the
                // moving start.
                if (!DateTime.TryParse(to, out end))
                {
                    end = start.AddDays(1);
                }

                model.FromDate = start;
                model.DateRangeLabel = start == DateTime.Today ? GetResource(ResourceKeys.Today) : start.ToString("dddd, dd MMMM yyyy");
                 
                var chats = NavigationCardsManager.GetChat(cardid, start, end);

                foreach (var chat in chats)
                {
                    model.TeamChat.Add(ChatHelper.GetMessage(chat, this.UserContext, UserManager, null));
                }
            }
            while (day != 0 && model.TeamChat.Count == 0);

            // The back control is offered only while earlier chat days remain.
            model.CanGoBack = model.FromDate > earliestDate;

            return model;
        }
    }
}
