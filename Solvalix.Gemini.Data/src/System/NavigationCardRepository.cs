/*
 * Stores NavigationCard entities through the NHibernate session of the generic Repository base,
 * and reads and writes WorkspaceIssueSequence rows through a second repository held in a field.
 * Reads go through FindAllInternal, which joins the caller's active transaction or opens and
 * commits its own, and passes the loaded cards through the base Evict before returning them. When
 * the session syntax's StringPlus is "+", reads and SaveOrUpdate set read committed isolation
 * before their work and read uncommitted after it. Deletes are bulk HQL statements. Id lists are
 * split into chunks of 1000, and rows tied to a card are removed before the card itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.System
{
    public class NavigationCardRepository : Repository<NavigationCard, UserContext>, INavigationCardRepository
    {
        /// <summary>
        /// Separate repository for WorkspaceIssueSequence, used only by the four sequence methods
        /// at the end of the class.
        /// </summary>
        RepositoryImpl<WorkspaceIssueSequence, UserContext> _workspaceIssueSequence;

        public NavigationCardRepository() : base()
        {
            _workspaceIssueSequence = new RepositoryImpl<WorkspaceIssueSequence, UserContext>();
        }

        /// <summary>
        /// Unfiltered, with the highest Id first; because it goes through FindAllInternal, the
        /// cards come back through Evict.
        /// </summary>
        public override List<NavigationCard> GetAll()
        {
            return FindAllInternal(Order.Desc("Id"));
        }

        /// <summary>
        /// Declared with new, not override, so a call through a base-typed reference runs the base
        /// SaveOrUpdate without the isolation switching.
        /// </summary>
        public new NavigationCard SaveOrUpdate(NavigationCard entity)
        {
            // When true, the save runs under read committed, and read uncommitted is set again
            // once it returns.
            var isPostgres = SessionManager.Syntax.StringPlus == "+";

            if (isPostgres)
                Session.CreateSQLQuery("set transaction isolation level read committed").ExecuteUpdate();

            var cardEntity = base.SaveOrUpdate(entity);

            if (isPostgres)
                Session.CreateSQLQuery("set transaction isolation level read uncommitted").ExecuteUpdate();

            return cardEntity;
        }

        public List<NavigationCard> FindAllInternal(Order order, params ICriterion[] criteria)
        {
            return FindAllInternal(new Order[] { order }, criteria);
        }

        /// <summary>
        /// With an active session transaction, the query runs inside it and leaves it open for the
        /// caller. Otherwise a transaction is opened only for this read and committed afterwards.
        /// Both branches build the criteria the same way.
        /// </summary>
        public List<NavigationCard> FindAllInternal(Order[] orders, params ICriterion[] criteria)
        {
            List<NavigationCard> items = new List<NavigationCard>();

            var isPostgres = SessionManager.Syntax.StringPlus == "+";

            if (Session.Transaction != null && Session.Transaction.IsActive)
            {
                var crit = RepositoryHelper<NavigationCard>.CreateCriteriaFromArray(Session, criteria, orders);
                // Requests no row locks for this read.
                crit.SetLockMode( LockMode.None);

                if (isPostgres)
                    Session.CreateSQLQuery("set transaction isolation level read committed").ExecuteUpdate();


                items = Evict(((List<NavigationCard>)crit.List<NavigationCard>()));

                if (isPostgres)
                    Session.CreateSQLQuery("set transaction isolation level read uncommitted").ExecuteUpdate();
            }
            else
            {
                // The using block disposes the transaction; if an exception escapes before Commit,
                // it is disposed uncommitted.
                using (ITransaction txn = Session.BeginTransaction())
                {
                    var crit = RepositoryHelper<NavigationCard>.CreateCriteriaFromArray(Session, criteria, orders);
                    crit.SetLockMode(LockMode.None);

                    if (isPostgres)
                        Session.CreateSQLQuery("set transaction isolation level read committed").ExecuteUpdate();


                    items = Evict(((List<NavigationCard>)crit.List<NavigationCard>()));

                    if (isPostgres)
                        Session.CreateSQLQuery("set transaction isolation level read uncommitted").ExecuteUpdate();

                    txn.Commit();
                }
            }
            return items;
        }

        public NavigationCard GetDefaultCard()
        {
            // Matches a generated card that is hidden from both anonymous and authenticated users.
            var d = DetachedCriteria.For(typeof(NavigationCard));
            d.Add(Restrictions.Eq("IsGenerated", true));
            d.Add(Restrictions.Eq("VisibleToAnonymousUser", false));
            d.Add(Restrictions.Eq("VisibleToAuthenticatedUser", false));

            return FindFirst(d);
        }

        /// <summary>
        /// Delete cards by id's list
        /// </summary>
        public void DeleteCards(int originatorCardId, IEnumerable<int> cardIdsToDelete)
        {
            // Copied to a list so the chunking can consume it without touching the caller's
            // sequence; an empty input runs no query.
            var idList = cardIdsToDelete.ToList();

            if (idList.Count > 0)
            {
                // Example: 2500 ids give deletes of 1000, 1000 and 500 ids. The loop stops when
                // the next chunk taken from the now empty list has no ids.
                var cardIdsPart = new List<int>(idList.GetRange(0, Math.Min(idList.Count, 1000)));
                idList.RemoveRange(0, Math.Min(idList.Count, 1000));

                do
                {
                    // Each delete is also limited to cards of the given originator, so ids
                    // belonging to other originators are left alone.
                    Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.NavigationCard WHERE OriginatorCardId=:id AND CardId IN (:cardids)")
                           .SetInt32("id", originatorCardId)
                           .SetParameterList("cardids", cardIdsPart)
                           .ExecuteUpdate();

                    cardIdsPart = new List<int>(idList.GetRange(0, Math.Min(idList.Count, 1000)));
                    idList.RemoveRange(0, Math.Min(idList.Count, 1000));
                }
                while (cardIdsPart.Count > 0);
            }
        }

        /// <summary>
        /// Delete card with all issues
        /// </summary>
        public void DeleteByOriginator(int originatorCardId, List<int> usersNotToDelete)
        {
            // Consumes the caller's list: RemoveRange empties usersNotToDelete, so it is empty
            // after the call.
            if (usersNotToDelete.Count > 0)
            {
                var idList = new List<int>(usersNotToDelete.GetRange(0, Math.Min(usersNotToDelete.Count, 1000)));
                usersNotToDelete.RemoveRange(0, Math.Min(usersNotToDelete.Count, 1000));

                var batches = new List<List<int>>();

                do
                {
                    // Each batch becomes its own NOT IN condition of a single delete, so a card
                    // survives if its user is in any batch.
                    batches.Add(idList);

                    idList = new List<int>(usersNotToDelete.GetRange(0, Math.Min(usersNotToDelete.Count, 1000)));
                    usersNotToDelete.RemoveRange(0, Math.Min(usersNotToDelete.Count, 1000));
                }
                while (idList.Count > 0);

                // Example: 2300 users give batches of 1000, 1000 and 300, and three clauses bound
                // to :users0, :users1 and :users2, all ANDed in one statement.
                var hql = "DELETE Solvalix.Gemini.Commons.Entity.NavigationCard WHERE OriginatorCardId=:id";
                for (int i = 0; i < batches.Count; i++)
                    hql += " AND UserId NOT IN (:users" + i + ")";

                var query = Session.CreateQuery(hql).SetInt32("id", originatorCardId);
                for (int i = 0; i < batches.Count; i++)
                    query.SetParameterList("users" + i, batches[i]);

                query.ExecuteUpdate();
            }
            else
            {
                // With no users to keep, every card of the originator is deleted.
                Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.NavigationCard WHERE OriginatorCardId=:id")
                       .SetInt32("id", originatorCardId)
                       .ExecuteUpdate();
            }
        }

        public void Delete(int id, bool deleteKids)
        {
            if (deleteKids)
            {
                // Runs before the child cards are deleted, because the subselect finds the
                // opt-outs through those children.
                Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.OptOutEmails WHERE CardId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.NavigationCard WHERE OriginatorCardId=:id)")
                       .SetInt32("id", id)
                       .ExecuteUpdate();

                Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.NavigationCard WHERE OriginatorCardId=:id")
                       .SetInt32("id", id)
                       .ExecuteUpdate();
            }

            // Chats, the workspace sequence and opt-outs keyed to this card are removed before
            // base.Delete removes the card itself.
            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.Chat WHERE CardId=:id")
                .SetInt32("id", id)
                .ExecuteUpdate();

            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.WorkspaceIssueSequence WHERE CardId=:id")
                .SetInt32("id", id)
                .ExecuteUpdate();

            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.OptOutEmails Where CardId=:id")
                .SetInt32("id", id)
                .ExecuteUpdate();

            base.Delete(id);
        }

        public override void Delete(NavigationCard entity)
        {
            // Children are deleted only for a card whose OriginatorCardId is null or 0 and whose
            // CardData.Lock is true. Because && short-circuits, CardData is read only when the
            // card has no originator. Example: originator null with Lock true deletes the
            // children; originator 5 does not.
            Delete(entity.Id, entity.OriginatorCardId.GetValueOrDefault() == 0 && entity.CardData.Lock);
        }

        public List<NavigationCard> GetSystemCards()
        {
            // Generated cards visible to at least one audience, highest Sequence first; the two
            // methods below each keep a single audience.
            return FindAllInternal(Order.Desc("Sequence"), new ICriterion[] {
                Restrictions.Eq("IsGenerated", true),
                Restrictions.Or(  Restrictions.Eq("VisibleToAnonymousUser", true), Restrictions.Eq("VisibleToAuthenticatedUser", true))});
        }

        public List<NavigationCard> GetSystemCardsForAnonymousUser()
        {
            return FindAllInternal(Order.Desc("Sequence"), new ICriterion[] {
                Restrictions.Eq("IsGenerated", true),
                Restrictions.Eq("VisibleToAnonymousUser", true)});
        }

        public List<NavigationCard> GetSystemCardsForAuthenticatedUser()
        {
            return FindAllInternal(Order.Desc("Sequence"), new ICriterion[] {
                Restrictions.Eq("IsGenerated", true),
                Restrictions.Eq("VisibleToAuthenticatedUser", true)});
        }

        public void ChangeOwner(int from, int to)
        {
            // Ids are formatted straight into the HQL. Example, from 3 to 7: cards 8 and 9 with
            // originator 3 move to 7. Card 7 is skipped here, and the next statement clears its
            // originator so it has none.
            Session.CreateQuery(
                string.Format("update Solvalix.Gemini.Commons.Entity.NavigationCard i set i.OriginatorCardId = {0} where i.Id != {0} and i.OriginatorCardId = {1}", to, from))
                .ExecuteUpdate();

            Session.CreateQuery(
                string.Format("update Solvalix.Gemini.Commons.Entity.NavigationCard i set i.OriginatorCardId = null where i.Id = {0}", to))
                .ExecuteUpdate();

            // Chats move from the old card to the new one.
            Session.CreateQuery(
                string.Format("update Solvalix.Gemini.Commons.Entity.Chat i set i.CardId = {0} where i.CardId = {1}", to, from))
                .ExecuteUpdate();
        }

        public WorkspaceIssueSequence GetWorkspaceIssueSequence(int cardId)
        {
            return _workspaceIssueSequence.FindOne(Restrictions.Eq("CardId", cardId));
        }

        public WorkspaceIssueSequence SaveWorkspaceIssueSequence(WorkspaceIssueSequence sequence)
        {
            return _workspaceIssueSequence.SaveOrUpdate(sequence);
        }

        public void DeleteWorkspaceIssueSequence(int id)
        {
            _workspaceIssueSequence.Delete(id);
        }

        public void DeleteWorkspaceIssueSequenceByWorkspace(int cardId)
        {
            // Looks the sequence up by card id first, then deletes the entity that was found.
            _workspaceIssueSequence.Delete(GetWorkspaceIssueSequence(cardId));
        }

        /// <summary>
        /// No related entities are evicted along with a card.
        /// </summary>
        protected override void EvictRelated(NavigationCard entity)
        {
            
        }
    }
}
