/*
 * Declares the project group contract on IBusiness. It adds group membership operations and
 * create, read, update and delete for Active Directory group mappings.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IProjectGroups : IBusiness<ProjectGroup, UserContext>
    {
        ProjectGroupMembership CreateMembership(ProjectGroupMembership projectGroupMembership);

        /// <summary>
        /// projectId is nullable, so a membership removal may pass null for it.
        /// </summary>
        void DeleteMembership(int groupId, int userId, int? projectId);

        ActiveDirectoryGroupMapping CreateActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping);

        /// <summary>
        /// A mapping can be deleted either by its group id and directory group id or by passing the
        /// mapping entity itself.
        /// </summary>
        void DeleteActiveGroupMapping(int groupId, int activeDirectoryGroupId);

        void DeleteActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping);

        List<ActiveDirectoryGroupMapping> GetActiveGroupMappings();

        ActiveDirectoryGroupMapping UpdateActiveGroupMapping(ActiveDirectoryGroupMapping entity);
    }
}
