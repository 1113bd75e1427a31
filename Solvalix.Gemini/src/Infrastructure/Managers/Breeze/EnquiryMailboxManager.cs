/*
 * Reads and writes enquiry mailbox records through GeminiContext and returns them enriched: every
 * mailbox handed back gets its queue's name and four lists of match expressions resolved from
 * '|'-separated id strings. Create, Update and Delete are wrapped in GeminiEventDispatcher before
 * and after events for the current user. Deleting a mailbox that authenticates by OAuth2 first
 * removes its token account. Message reads and writes go straight to the mailbox message store.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Mailer.OAuth;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers.Breeze
{
    public class EnquiryMailboxManager : BaseManager
    {
        /// <summary>
        /// Source of the match expressions that GetMatchExpressions resolves ids against; both
        /// constructors set it.
        /// </summary>
        MatchExpressionManager matchExpressionManager { get; set; }

        public EnquiryMailboxManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
            // The chained constructor has already set the field; this line replaces it with one
            // built from the given manager.
            matchExpressionManager = new MatchExpressionManager(manager);
        }


        public EnquiryMailboxManager(ICacheContainer cache, Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
            matchExpressionManager = new MatchExpressionManager(cache, userContext, geminiContext);
        }

        /// <summary>
        /// Fills the four match-expression lists on the same mailbox object and returns it. Each
        /// list is rebuilt from scratch, so repeated calls don't accumulate entries.
        /// </summary>
        EnquiryMailbox GetMatchExpressions(EnquiryMailbox mailbox)
        {
            mailbox.SubjectLikeMatchExpressions = new List<MatchExpression>();
            mailbox.SubjectNotLikeMatchExpressions = new List<MatchExpression>();
            mailbox.ReplaceMatchExpressions = new List<MatchExpression>();
            mailbox.TruncateMatchExpressions = new List<MatchExpression>();

            // Loaded once and shared by all four lookups below.
            var matchExpressions = matchExpressionManager.GetAll();

            // Each expression string is split on '|' and must not be null. Empty segments are
            // skipped, as are ids with no matching expression, while duplicates are kept in order.
            // For example, '3||7' with only expression 3 defined gives one entry, expression 3.
            var matchFilters = mailbox.SubjectLikeExpressions.Split('|');
            foreach (var matchFilter in matchFilters)
            {
                if (!string.IsNullOrEmpty(matchFilter))
                {
                    var expression = matchExpressions.FirstOrDefault(x => x.Id == matchFilter.ToInt());
                    if (expression != null)
                        mailbox.SubjectLikeMatchExpressions.Add(expression);
                }
            }

            matchFilters = mailbox.SubjectNotLikeExpressions.Split('|');
            foreach (var matchFilter in matchFilters)
            {
                if (!string.IsNullOrEmpty(matchFilter))
                {
                    var expression = matchExpressions.FirstOrDefault(x => x.Id == matchFilter.ToInt());
                    if (expression != null)
                        mailbox.SubjectNotLikeMatchExpressions.Add(expression);
                }
            }

            matchFilters = mailbox.ReplaceExpressions.Split('|');
            foreach (var matchFilter in matchFilters)
            {
                if (!string.IsNullOrEmpty(matchFilter))
                {
                    var expression = matchExpressions.FirstOrDefault(x => x.Id == matchFilter.ToInt());
                    if (expression != null)
                        mailbox.ReplaceMatchExpressions.Add(expression);
                }
            }

            matchFilters = mailbox.TruncateExpressions.Split('|');
            foreach (var matchFilter in matchFilters)
            {
                if (!string.IsNullOrEmpty(matchFilter))
                {
                    var expression = matchExpressions.FirstOrDefault(x => x.Id == matchFilter.ToInt());
                    if (expression != null)
                        mailbox.TruncateMatchExpressions.Add(expression);
                }
            }
            return mailbox;
        }


        public List<EnquiryMailbox> GetAll()
        {
            var mailboxes    = GeminiContext.EnquiryMailboxes.GetAll();
            var returnlist   = new List<EnquiryMailbox>();
            foreach (var mailbox in mailboxes)
            {
                // Costs one queue lookup and one full match-expression load per mailbox.
                mailbox.QueueName = GeminiContext.EnquiryQueues.Get(mailbox.QueueId).Name;
                var enquiryMailbox = GetMatchExpressions(mailbox);
                returnlist.Add(enquiryMailbox);
            }
            return returnlist;
        }

        public List<MailboxMessage> GetMessages(int MailboxId, int Limit, int Skip)
        {
            // Limit and Skip are passed to the store as given; ToList materializes the result
            // before it is returned.
            var messages = GeminiContext.MailboxMessages.GetByMailboxId(MailboxId, Limit, Skip).ToList();
            return messages;
        }

        public bool UpdateMessages(List<MailboxMessage> messages)
        {
            // Every message goes to MailboxMessages.Create, in list order. True comes back
            // whenever no call throws, including for an empty list.
            foreach (var message in messages)
            {
                GeminiContext.MailboxMessages.Create(message);
            }

            return true;
        }

        public EnquiryMailbox Get(int id)
        {
            var enquiryMailbox = GeminiContext.EnquiryMailboxes.Get(id);
            // Same enrichment as GetAll, applied to a single record.
            enquiryMailbox.QueueName = GeminiContext.EnquiryQueues.Get(enquiryMailbox.QueueId).Name;
            enquiryMailbox = GetMatchExpressions(enquiryMailbox);
            return enquiryMailbox;
        }

        public List<EnquiryMailbox> GetByQueueId(int id)
        { 
            var mailboxes = GeminiContext.EnquiryMailboxes.GetByQueueId(id);
            var returnlist = new List<EnquiryMailbox>();
            foreach (var mailbox in mailboxes)
            {
                mailbox.QueueName = GeminiContext.EnquiryQueues.Get(mailbox.QueueId).Name;
                var enquiryMailbox = GetMatchExpressions(mailbox);
                returnlist.Add(enquiryMailbox);
            }
            return returnlist;
        }

        public EnquiryMailbox Create(EnquiryMailbox enquiryMailbox)
        {
            ///before create event
            enquiryMailbox = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, enquiryMailbox);

            // Whatever BeforeCreated returns is what gets stored, so a handler can change or
            // replace the mailbox before it is persisted.
            var newMailbox = GeminiContext.EnquiryMailboxes.Create(enquiryMailbox);
            // Enrichment runs on the stored copy before AfterCreated, so after-create handlers see
            // the queue name and expression lists.
            newMailbox.QueueName = GeminiContext.EnquiryQueues.Get(newMailbox.QueueId).Name;
            newMailbox = GetMatchExpressions(newMailbox);
            ///after create event
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, newMailbox);
            return newMailbox;
        }

        public EnquiryMailbox Update(EnquiryMailbox enquiryMailbox)
        {
            //get existing entity
            var old = GeminiContext.EnquiryMailboxes.Get(enquiryMailbox.Id);
            //before update event
            enquiryMailbox = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, enquiryMailbox, old);
            // old is loaded before BeforeUpdated runs, so handlers get the stored state next to
            // the incoming one; the value they return is what is saved.
            var updatedMailbox = GeminiContext.EnquiryMailboxes.Update(enquiryMailbox);
            updatedMailbox.QueueName = GeminiContext.EnquiryQueues.Get(updatedMailbox.QueueId).Name;
            updatedMailbox = GetMatchExpressions(updatedMailbox);
            //after update event
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, enquiryMailbox, old);
            // AfterUpdated received the saved input and old, while the caller gets updatedMailbox
            // with its queue name and expression lists filled.
            return updatedMailbox;
        }

        public void Delete(int id)
        {
            // Loaded first so the events and the OAuth2 check see the record as it was before
            // deletion.
            var existingMailbox = GeminiContext.EnquiryMailboxes.Get(id);
            //before delete event
            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, existingMailbox);
            // The token account is removed before the record, so if DeleteAccount throws, the
            // mailbox stays in place and AfterDeleted is not raised.
            if (existingMailbox.AuthenticationMode == Gemini.Commons.Breeze.IncomingAuthenticationMode.OAuth2)
            {
                var rootUrl = GeminiApp.Config.Url;

                var authenticator = new OAuthTokenManager(rootUrl);

                var tokenProvider = authenticator.Create(existingMailbox, null);
                tokenProvider.DeleteAccount();
            }

            // AfterDeleted receives the entity loaded before the delete, since the record no
            // longer exists.
            GeminiContext.EnquiryMailboxes.Delete(id);
            //after delete event
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, existingMailbox);

        }
    }
}
