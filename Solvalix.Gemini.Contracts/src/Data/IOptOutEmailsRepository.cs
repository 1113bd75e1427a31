/*
 * Declares opt-out email reads that list entries either by user id or by card id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IOptOutEmailsRepository : IRepository<OptOutEmails, UserContext>
	{
		List<OptOutEmails> GetAll(int userId);
		List<OptOutEmails> GetAllByCard(int cardId);
	}    
}
