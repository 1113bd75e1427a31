/*
 * Declares the navigation card contract on IBusiness. It adds a default card, system card lists
 * split by anonymous and authenticated users, and workspace issue sequences keyed by card id. It
 * also covers owner transfer, deletion driven by an originator card, and opt-out email records.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface INavigationCards : IBusiness<NavigationCard, UserContext>
    {
        NavigationCard GetDefaultCard();

        #region System

        List<NavigationCard> GetSystemCards();

        List<NavigationCard> GetSystemCardsForAnonymousUser();

        List<NavigationCard> GetSystemCardsForAuthenticatedUser();

        #endregion

        /// <summary>
        /// This differs from the base delete by the extra deleteKids flag.
        /// </summary>
        void Delete(int id, bool deleteKids);

        WorkspaceIssueSequence GetWorkspaceIssueSequence(int cardId);

        WorkspaceIssueSequence SaveWorkspaceIssueSequence(WorkspaceIssueSequence sequence);

        void DeleteWorkspaceIssueSequence(int id);

        void DeleteWorkspaceIssueSequenceByWorkspace(int cardId);

        void ChangeOwner(int from, int to);

        /// <summary>
        /// Users in usersNotToDelete are left out of the deletion tied to the originator card.
        /// </summary>
        void DeleteByOriginator(int originatorCardId, List<int> usersNotToDelete);

        OptOutEmails CreateOptOut(OptOutEmails entity);

        List<OptOutEmails> GetOptOuts(int userId);

        List<OptOutEmails> GetOptOuts();

        /// <summary>
        /// Opt-outs can be read for a user, for all users, or for one card id.
        /// </summary>
        List<OptOutEmails> GetOptOutsByCard(int cardId);

        void DeleteOptOut(int optOutId);

        void DeleteCards(int originatorCardId, IEnumerable<int> cardIdsToDelete);
    }
}
