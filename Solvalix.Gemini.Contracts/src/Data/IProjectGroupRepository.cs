/*
 * Declares project group storage with two child relations: user memberships and Active Directory
 * group mappings. Each relation has a create and two delete forms, one by ids and one by entity.
 * Mappings also have update and list-all members.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IProjectGroupRepository : IRepository<ProjectGroup, UserContext>
	{
		ProjectGroupMembership CreateMembership(ProjectGroupMembership projectGroupMembership);
		/// <summary>
		/// projectId is nullable, unlike the group and user ids.
		/// </summary>
		void DeleteMembership(int groupId, int userId, int? projectId);
		void DeleteMembership(ProjectGroupMembership groupMembership);
		ActiveDirectoryGroupMapping CreateActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping);
		void DeleteActiveGroupMapping(int groupId, int activeDirectoryGroupId);
		void DeleteActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping);
		ActiveDirectoryGroupMapping UpdateActiveGroupMapping(ActiveDirectoryGroupMapping entity);
		List<ActiveDirectoryGroupMapping> GetActiveGroupMappings();
	}     
}
