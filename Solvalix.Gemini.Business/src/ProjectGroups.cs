namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Commons.Entity.Security;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Manages project groups, their user memberships and mappings to Active Directory groups.
    /// </summary>
    public class ProjectGroups : BaseBusiness<ProjectGroup, IProjectGroupRepository, UserContext>, IProjectGroups
    {

        public ProjectGroups(IProjectGroupRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        #region Membership

        /// <summary>
        /// Creates a Project-To-Group membership.
        /// </summary>
        /// <param name="projectGroupMembership">The latest information about this <see cref="ProjectGroupMembership"/> object.</param>
        public ProjectGroupMembership CreateMembership(ProjectGroupMembership projectGroupMembership)
        {
            return Repository.CreateMembership(projectGroupMembership);
        }

        /// <summary>
        /// Removes the membership described by the given object.
        /// </summary>
        public void DeleteMembership(ProjectGroupMembership groupMembership)
        {
            Repository.DeleteMembership(groupMembership);
        }

        /// <summary>
        /// A null projectId is passed to the store as is, where it may refer to a membership that
        /// spans all projects.
        /// </summary>
        public void DeleteMembership(int groupId, int userId, int? projectId)
        {
            Repository.DeleteMembership(groupId, userId, projectId);
        }

        #endregion Membership

        #region Active directory group mappings


        /// <summary>
        /// Creates an active directory group to Gemini Group mapping.
        /// </summary>
        /// <param name="activeDirectoryGroupMapping">The latest information about this <see cref="ActiveDirectoryGroupMapping"/> object.</param>
        public ActiveDirectoryGroupMapping CreateActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping)
        {
           return Repository.CreateActiveGroupMapping(activeDirectoryGroupMapping);
        }

        /// <summary>
        /// Removes the mapping between the given Gemini group and the given Active Directory group.
        /// </summary>
        public void DeleteActiveGroupMapping(int groupId, int activeDirectoryGroupId)
        {
            Repository.DeleteActiveGroupMapping(groupId, activeDirectoryGroupId);
        }

        public void DeleteActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping)
        {
            Repository.DeleteActiveGroupMapping(activeDirectoryGroupMapping);
        }
        
        /// <summary>
        /// Gets all of the active directory group mappings (mapping a Gemini group to an Active Directory group). 
        /// Can be called from the context of a <see cref="UserContext"/> object.
        /// </summary>
        public List<ActiveDirectoryGroupMapping> GetActiveGroupMappings()
        {
            return Repository.GetActiveGroupMappings();
        }

        /// <summary>
        /// Saves the changed mapping and returns the stored result.
        /// </summary>
        public ActiveDirectoryGroupMapping UpdateActiveGroupMapping(ActiveDirectoryGroupMapping entity)
        {
            return Repository.UpdateActiveGroupMapping(entity);
        }

        #endregion Active directory group mappings

       


    }
}
