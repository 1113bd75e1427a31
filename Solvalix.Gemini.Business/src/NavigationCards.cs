/*
 * Manages navigation cards and the email opt-outs tied to them. Card operations, including
 * workspace issue sequences kept per card, go through INavigationCardRepository from the base
 * class. Opt-out records use a separate IOptOutEmailsRepository supplied to the constructor. Every
 * method forwards to one of these two repositories without adding logic of its own.
 */
namespace Solvalix.Gemini.Business
{
    using Gemini.Contracts.Business;
    using Commons;
    using Commons.Dto;
    using Commons.Entity;
    using Commons.Meta;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Data;
    using Solvalix.Gemini.Extensibility;
    using System.Collections.Generic;
    using System.Linq;

    public class NavigationCards : BaseBusiness<NavigationCard, INavigationCardRepository, UserContext>, INavigationCards
    {
        /// <summary>
        /// This repository is used only by the methods in the Card Opt Out region.
        /// </summary>
        private IOptOutEmailsRepository _optoutRepository;
        public NavigationCards(INavigationCardRepository repository, UserContext userContext, IOptOutEmailsRepository optoutRepository)
            : base(repository, userContext)
        {
            _optoutRepository = optoutRepository;
        }

        public List<NavigationCard> GetSystemCards()
        {
            // There are three system card queries: all system cards, those for anonymous users and
            // those for authenticated users. Each maps to its own repository call.
            return Repository.GetSystemCards();
        }

        public List<NavigationCard> GetSystemCardsForAnonymousUser()
        {
            return Repository.GetSystemCardsForAnonymousUser();
        }

        public List<NavigationCard> GetSystemCardsForAuthenticatedUser()
        {
            return Repository.GetSystemCardsForAuthenticatedUser();
        }

        public NavigationCard GetDefaultCard()
        {
            return Repository.GetDefaultCard();
        }
        
        public void Delete(int id, bool deleteKids)
        {
            // The deleteKids flag is passed through as given, and the repository decides which
            // records count as children.
            Repository.Delete(id, deleteKids);
        }

        public WorkspaceIssueSequence GetWorkspaceIssueSequence(int cardId)
        {
            // Workspace issue sequences are read, and deleted in bulk, by card id.
            // DeleteWorkspaceIssueSequence instead takes the id of the sequence itself.
            return Repository.GetWorkspaceIssueSequence(cardId);
        }

        public WorkspaceIssueSequence SaveWorkspaceIssueSequence(WorkspaceIssueSequence sequence)
        {
            // Returns the saved sequence that the repository hands back.
            return Repository.SaveWorkspaceIssueSequence(sequence);
        }

        public void DeleteWorkspaceIssueSequence(int id)
        {
            Repository.DeleteWorkspaceIssueSequence(id);
        }

        public void DeleteWorkspaceIssueSequenceByWorkspace(int cardId)
        {
            Repository.DeleteWorkspaceIssueSequenceByWorkspace(cardId);
        }

        /// <summary>
        /// Change ownership of all cards
        /// </summary>
        /// <param name="from">Who Id was changed from </param>
        /// <param name="to">Who the from Id was changed to</param>
        public void ChangeOwner(int from, int to)
        {
            // Moves card ownership from user id from to user id to in a single repository call.
            Repository.ChangeOwner(from, to);
        }

        public void DeleteByOriginator(int originatorCardId, List<int> usersNotToDelete)
        {
            // Passes the originator card id along with the user ids to exclude from the deletion.
            Repository.DeleteByOriginator(originatorCardId, usersNotToDelete);
        }

        #region Card Opt Out

        public OptOutEmails CreateOptOut(OptOutEmails entity)
        {
            // Opt-outs are written through SaveOrUpdate rather than a create-only call.
            return _optoutRepository.SaveOrUpdate(entity);
        }

        public List<OptOutEmails> GetOptOuts(int userId)
        {
            // Opt-outs can be read for one user id, for all users, or by card id, each through its
            // own repository method.
            return _optoutRepository.GetAll(userId);
        }

        public List<OptOutEmails> GetOptOuts()
        {
            return _optoutRepository.GetAll();
        }

        public List<OptOutEmails> GetOptOutsByCard(int cardId)
        {
            return _optoutRepository.GetAllByCard(cardId);
        }

        public void DeleteOptOut(int optOutId)
        {
            _optoutRepository.Delete(optOutId);
        }

        #endregion


        public void DeleteCards(int originatorCardId, IEnumerable<int> cardIdsToDelete)
        {
            // Passes the originator card id together with the ids of the cards to delete.
            Repository.DeleteCards(originatorCardId, cardIdsToDelete);
        }
    }
}
