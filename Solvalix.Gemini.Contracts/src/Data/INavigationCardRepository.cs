/*
 * Declares navigation card storage: the default card and system cards, with variants for anonymous
 * and authenticated users. It also covers workspace issue sequences keyed by card id, owner
 * changes and several delete forms.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface INavigationCardRepository : IRepository<NavigationCard, UserContext>
	{
		NavigationCard GetDefaultCard();	
		List<NavigationCard> GetSystemCards();
		List<NavigationCard> GetSystemCardsForAnonymousUser();
		List<NavigationCard> GetSystemCardsForAuthenticatedUser();
		/// <summary>
		/// Takes a deleteKids flag besides the card id.
		/// </summary>
		void Delete(int id, bool deleteKids);
		WorkspaceIssueSequence GetWorkspaceIssueSequence(int cardId);
		WorkspaceIssueSequence SaveWorkspaceIssueSequence(WorkspaceIssueSequence sequence);
		void DeleteWorkspaceIssueSequence(int id);
		void DeleteWorkspaceIssueSequenceByWorkspace(int cardId);
		void ChangeOwner(int from, int to);
		/// <summary>
		/// usersNotToDelete holds user ids passed alongside the originator card id.
		/// </summary>
		void DeleteByOriginator(int originatorCardId, List<int> usersNotToDelete);
		/// <summary>
		/// Accepts any IEnumerable of card ids, not only a List.
		/// </summary>
		void DeleteCards(int originatorCardId, IEnumerable<int> cardIdsToDelete);
	} 
}
