/*
 * Manages project groups and two kinds of rows that depend on them: user memberships and Active
 * Directory group mappings, each handled by its own helper repository. Deleting a group follows a
 * fixed order. Issues whose visibility equals the group id are reassigned with raw SQL, and
 * membership and mapping rows for the group are removed by HQL and flushed. Only then is the group
 * row itself deleted. Groups are listed by name, and memberships are removed by matching group,
 * user and project.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace Solvalix.Gemini.Data.Security
{
    public class ProjectGroupRepository : Repository<ProjectGroup, UserContext>, IProjectGroupRepository
    {
        private readonly RepositoryImpl<ProjectGroupMembership, UserContext> _membership;
        private readonly RepositoryImpl<ActiveDirectoryGroupMapping, UserContext> _adgroupmapping;

        public ProjectGroupRepository()
        {
            _membership = new RepositoryImpl<ProjectGroupMembership, UserContext>();
            _adgroupmapping = new RepositoryImpl<ActiveDirectoryGroupMapping, UserContext>();
        }

        /// <summary>
        /// Detaches every membership object and every AD group mapping object held by the group
        /// from the current session.
        /// </summary>
        protected override void EvictRelated(ProjectGroup entity)
        {
            ISession session = Session;

            foreach (var r in entity.Members)
            {
                session.Evict(r);
            }

            foreach (var ag in entity.ADGroups)
            {
                session.Evict(ag);
            }
        }

        /// <summary>
        /// Both delete overloads end here, so the cleanup runs the same way whichever overload the
        /// caller uses.
        /// </summary>
        public override void Delete(int id)
        {
            ISession session = Session;

            // Items restricted to the deleted group become visible to the admin group
            var query = session.CreateSQLQuery($"UPDATE gemini_issues SET visibility = :geminiAdminGroup WHERE visibility= :deleteVisibility");
            // Both values are bound as named integer parameters. For example, deleting group 7
            // changes every gemini_issues row with visibility 7 to visibility 2.
            query.SetInt32("geminiAdminGroup", 2);
            query.SetInt32("deleteVisibility", id);
            query.ExecuteUpdate();

            // Delete membership/memberships linked to project group
            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.ProjectGroupMembership g where g.ProjectGroupId= ?", id, NHibernateUtil.Int32);

            // Mapping rows are removed with the same positional Int32 parameter as the membership
            // rows.
            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.ActiveDirectoryGroupMapping g where g.ProjectGroupId= ?", id, NHibernateUtil.Int32);

            // Flushing pushes the update and both deletes to the database before base.Delete
            // removes the group row, so no dependent rows remain for that id.
            session.Flush();

            // Delete group
            base.Delete(id);
        }

        public override void Delete(ProjectGroup entity)
        {
            // Only the Id is used, so the group's cleanup does not depend on which collections the
            // passed entity has loaded.
            Delete(entity.Id);
        }

        public override List<ProjectGroup> GetAll()
        {
            // Sorts ascending by Name.
            return FindAll(Order.Asc("Name"));
        }

        #region Membership

        public ProjectGroupMembership CreateMembership(ProjectGroupMembership projectGroupMembership)
        {
            return _membership.Save(projectGroupMembership);
        }

        public void DeleteMembership(int groupId, int userId, int? projectId)
        {
            // A null projectId switches to IsNull, because an equality test against null would
            // match nothing. With projectId null, a membership with ProjectId 5 is left untouched.
            // Every match is deleted one by one, and no match means nothing happens.
            List<ProjectGroupMembership> memberships = _membership.FindAll(Order.Asc("Id"), Expression.Eq("ProjectGroupId", groupId), Expression.Eq("UserId", userId),
                                            projectId != null ? Expression.Eq("ProjectId", projectId) : Expression.IsNull("ProjectId"));

            foreach (ProjectGroupMembership projectGroupMembership in memberships)
            {
                DeleteMembership(projectGroupMembership);
            }
        }

        public void DeleteMembership(ProjectGroupMembership groupMembership)
        {
            // The null check lets callers pass a lookup result straight in without checking it
            // first.
            if (groupMembership != null)
            {
                _membership.Delete(groupMembership);
            }
        }

        #endregion

        #region AD Groups

        public ActiveDirectoryGroupMapping CreateActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping)
        {
            return _adgroupmapping.Save(activeDirectoryGroupMapping);
        }

        public void DeleteActiveGroupMapping(int groupId, int activeDirectoryGroupId)
        {
            // Matches on both the group and the AD group. If no mapping is found, the result is
            // null and the overload below does nothing.
            var mapping = _adgroupmapping.FindOne(
                    Expression.Eq("ProjectGroupId", groupId),
                    Expression.Eq("ADGroupId", activeDirectoryGroupId)
                    );

            DeleteActiveGroupMapping(mapping);
        }

        public void DeleteActiveGroupMapping(ActiveDirectoryGroupMapping activeDirectoryGroupMapping)
        {
            if (activeDirectoryGroupMapping != null)
            {
                _adgroupmapping.Delete(activeDirectoryGroupMapping);
            }
        }

        public List<ActiveDirectoryGroupMapping> GetActiveGroupMappings()
        {
            return _adgroupmapping.FindAll();
        }

        public ActiveDirectoryGroupMapping UpdateActiveGroupMapping(ActiveDirectoryGroupMapping entity)
        {
            return _adgroupmapping.SaveOrUpdate(entity);
        }

        #endregion
    }
}
