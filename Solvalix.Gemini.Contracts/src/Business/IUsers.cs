/*
 * Declares the user business contract. It adds lookups by username, email, open id, and ADFS name
 * with sid, along with merging one user into another. GetByEmail defaults activeOnly to true.
 */
using System.Collections.Generic;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
	public interface IUsers : IBusiness<User, UserContext>
	{
		User Get(string username);
        User GetByEmail(string email, bool activeOnly = true);
        bool EmailExists(string email);
		User GetOpenIdUser(string openId);
		List<User> GetActive();
		void DeleteRelated(User entity);
		User GetByADFS(string username, string sid);
		void Merge(int id, int mergedUserId, bool mergeNotifications, bool mergeOrganizations, bool mergeWorkspaces, bool disableMergedUser);
	}
}
