using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
	/// <summary>
	/// Users class.
	/// </summary>
	public class Users : BaseBusiness<User, IUserRepository, Commons.UserContext>, IUsers
	{
		/// <summary>
		/// No context is passed to the base class.
		/// </summary>
		public Users(IUserRepository repository) : base(repository, null) { }
	

		/// <summary>
		/// Gets the all.
		/// </summary>
		public override List<User> GetAll()
		{
			// Every user returned is given membership of project group 1 if it is missing. Every
			// user except id -1 is given group 3. The memberships are added only to the returned
			// objects.
			var users = base.GetAll();
			var permies = users.FindAll(e => e.GetProjectGroups().Find(p => p.ProjectGroupId == 1) == null);

			permies.ForEach(m => {
				m.AddProjectGroup(new ProjectGroupMembership() { ProjectGroupId = 1, UserId = m.Id });
			});

			// Id -1 is left out of group 3.
			var activeUsers = users.FindAll(e => e.Id != -1 && e.GetProjectGroups().Find(p => p.ProjectGroupId == 3) == null);
			activeUsers.ForEach(m => {
				m.AddProjectGroup(new ProjectGroupMembership() { ProjectGroupId = 3, UserId = m.Id });
			});


			return users;
		}

		/// <summary>
		/// Gets the specified username.
		/// </summary>
		public User Get(string username)
		{
			return Repository.Get(username);
		}

		/// <summary>
		/// Gets the adfs.
		/// </summary>
		public User GetByADFS(string username, string sid)
		{
			return Repository.GetByADFS(username, sid);
		}

		/// <summary>
		/// Gets the email.
		/// </summary>
		public User GetByEmail(string email, bool activeOnly = true)
		{
			return Repository.GetByEmail(email, activeOnly);
		}

		/// <summary>
		/// Determines whether email exists.
		/// </summary>
		public bool EmailExists(string email)
		{
			return Repository.EmailExists(email);
		}

		/// <summary>
		/// Gets the open id user.
		/// </summary>
		public User GetOpenIdUser(string openId)
		{
			return Repository.GetOpenIdUser(openId);
		}

		/// <summary>
		/// Gets the active.
		/// </summary>
		public List<User> GetActive()
		{
			return Repository.GetActive();
		}

		/// <summary>
		/// Deletes the related.
		/// </summary>
		public void DeleteRelated(User entity)
		{
			Repository.DeleteRelated(entity);
		}

		/// <summary>
		/// Merges the specified id.
		/// </summary>
		public void Merge(int id, int mergedUserId, bool mergeNotifications, bool mergeOrganizations, bool mergeWorkspaces, bool disableMergedUser)
		{
			// The flags are passed through unchanged. Which user survives, and what the merge
			// moves, are decided by the repository.
			Repository.Merge(id, mergedUserId, mergeNotifications, mergeOrganizations, mergeWorkspaces, disableMergedUser);
		}
	}
}
