/*
 * Exposes management of global groups and project groups, and of user membership in them, as typed
 * calls to a REST API under /api/groups.ashx. Each method formats a path with String.Format and
 * passes it, with an optional body and an HTTP verb, to the inherited GetResponse, which returns
 * the reply typed by its generic argument. Global groups and their membership are addressed by
 * group id alone. Project group membership and member lists also carry a project id in the path.
 * Create and update calls send the entity as the body, while membership, member list and delete
 * calls send none.
 */
using System;
using SolvaLix.Gemini.Commons.Rest;
using SolvaLix.Gemini.Commons;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.WebServices
{
    public class GroupsService : BaseService
    {
        public GroupsService() : base() { }
               
        public GroupsService(String url, String username, String password, String apiKey)
            : base(url, username, password, apiKey)
		{}                        

        #region Group
        public GlobalGroupEN CreateGlobalGroup(GlobalGroupEN group)
        {
            // With an empty argument array, String.Format returns the literal path unchanged. The
            // group entity is sent as the POST body.
            return GetResponse<GlobalGroupEN>(String.Format("/api/groups.ashx/globalgroups", new Object[] { }), group, RestConstants.RequestType.Post);
        }

        public GlobalGroupEN[] GetGlobalGroup()
        {
            return GetResponse<GlobalGroupEN[]>(String.Format("/api/groups.ashx/globalgroups", new Object[] { }),null, RestConstants.RequestType.Get);
        }

        public GlobalGroupEN[] GetGlobalGroup(GeminiConstant.EntityLoadPattern loadPattern)
        {
            // Only Partial yields ?loadpattern=partial; any other value of the enum maps to
            // ?loadpattern=full.
            string loadPatternQuery = loadPattern == GeminiConstant.EntityLoadPattern.Partial ? "?loadpattern=partial" : "?loadpattern=full";
            // The query string is appended directly after globalgroups, so Partial gives
            // /api/groups.ashx/globalgroups?loadpattern=partial. The parameterless overload sends
            // no query at all.
            return GetResponse<GlobalGroupEN[]>(String.Format("/api/groups.ashx/globalgroups{0}", new Object[] { loadPatternQuery }), null, RestConstants.RequestType.Get);
        }

        public GlobalGroupEN GetGlobalGroup(int groupId)
        {
            return GetResponse<GlobalGroupEN>(String.Format("/api/groups.ashx/globalgroups/{0}", new Object[] { groupId }), null, RestConstants.RequestType.Get);
        }

        public GlobalGroupEN UpdateGlobalGroup(GlobalGroupEN group)
        {
            // The path id is read from group.GlobalGroupID, so a null group throws
            // NullReferenceException before any request is made. The same object is also sent as
            // the PUT body.
            return GetResponse<GlobalGroupEN>(String.Format("/api/groups.ashx/globalgroups/{0}", new Object[] { group.GlobalGroupID }), group, RestConstants.RequestType.Put);
        }

        public void DeleteGlobalGroup(int groupId)
        {
            // The reply is requested as GlobalGroupEN and then discarded.
            GetResponse<GlobalGroupEN>(String.Format("/api/groups.ashx/globalgroups/{0}", new Object[] { groupId }), null, RestConstants.RequestType.Delete);
        }


        public ProjectGroupEN CreateProjectGroup(ProjectGroupEN group)
        {
            return GetResponse<ProjectGroupEN>(String.Format("/api/groups.ashx/projectgroups", new Object[] { }), group, RestConstants.RequestType.Post);
        }

        public ProjectGroupEN[] GetProjectGroup()
        {
            return GetResponse<ProjectGroupEN[]>(String.Format("/api/groups.ashx/projectgroups", new Object[] { }), null, RestConstants.RequestType.Get);
        }

        public ProjectGroupEN[] GetProjectGroup(GeminiConstant.EntityLoadPattern loadPattern)
        {
            // This uses the same Partial-or-full mapping as the GetGlobalGroup overload that takes
            // a load pattern.
            string loadPatternQuery = loadPattern == GeminiConstant.EntityLoadPattern.Partial ? "?loadpattern=partial" : "?loadpattern=full";
            return GetResponse<ProjectGroupEN[]>(String.Format("/api/groups.ashx/projectgroups{0}", new Object[] { loadPatternQuery }), null, RestConstants.RequestType.Get);
        }

        public ProjectGroupEN GetProjectGroup(int groupId)
        {
            return GetResponse<ProjectGroupEN>(String.Format("/api/groups.ashx/projectgroups/{0}", new Object[] { groupId }), null, RestConstants.RequestType.Get);
        }

        public ProjectGroupEN UpdateProjectGroup(ProjectGroupEN group)
        {
            // As with global groups, the path id comes from group.ProjectGroupID, and the object
            // doubles as the body.
            return GetResponse<ProjectGroupEN>(String.Format("/api/groups.ashx/projectgroups/{0}", new Object[] { group.ProjectGroupID }), group, RestConstants.RequestType.Put);
        }

        public void DeleteProjectGroup(int groupId)
        {
            GetResponse<ProjectGroupEN>(String.Format("/api/groups.ashx/projectgroups/{0}", new Object[] { groupId }), null, RestConstants.RequestType.Delete);
        }
        #endregion

        #region Membership
        public GlobalGroupMembershipEN AddGlobalGroupMembership(int globalGroupId, int userId)
        {
            // Adding a member is a POST with no body, and both ids go in the path. For example,
            // (3, 17) gives /api/groups.ashx/globalgroups/3/users/17/membership.
            return GetResponse<GlobalGroupMembershipEN>(String.Format("/api/groups.ashx/globalgroups/{0}/users/{1}/membership", new Object[] { globalGroupId, userId }), null, RestConstants.RequestType.Post);
        }

        public ProjectGroupMembershipEN AddProjectGroupMembership(int projectGroupId, int projectId, int userId)
        {
            // The path carries the group, project and user ids in that order, which matches the
            // parameter order.
            return GetResponse<ProjectGroupMembershipEN>(String.Format("/api/groups.ashx/projectgroups/{0}/projects/{1}/users/{2}/membership", new Object[] { projectGroupId, projectId, userId }), null, RestConstants.RequestType.Post);
        }

        public void RemoveGlobalGroupMembership(int globalGroupId, int userId)
        {
            // Removal reuses the exact path of AddGlobalGroupMembership with the DELETE verb, and
            // the reply is discarded.
            GetResponse<GlobalGroupMembershipEN>(String.Format("/api/groups.ashx/globalgroups/{0}/users/{1}/membership", new Object[] { globalGroupId, userId }), null, RestConstants.RequestType.Delete);
        }

        public void RemoveProjectGroupMembership(int projectGroupId, int projectId, int userId)
        {
            // This is the DELETE counterpart of AddProjectGroupMembership on the same three-id
            // path.
            GetResponse<ProjectGroupMembershipEN>(String.Format("/api/groups.ashx/projectgroups/{0}/projects/{1}/users/{2}/membership", new Object[] { projectGroupId, projectId, userId }), null, RestConstants.RequestType.Delete);
        }

        public UserEN[] GetProjectGroupMembers(int projectId, int projectGroupId)
        {
            // The parameters arrive as (projectId, projectGroupId), but the group id goes first in
            // the path. So GetProjectGroupMembers(5, 2) requests
            // /api/groups.ashx/projectgroups/2/projects/5/members.
            return GetResponse<UserEN[]>(String.Format("/api/groups.ashx/projectgroups/{0}/projects/{1}/members", new Object[] { projectGroupId, projectId }), null, RestConstants.RequestType.Get);
        }

        public UserEN[] GetGlobalGroupMembers(int groupId)
        {
            return GetResponse<UserEN[]>(String.Format("/api/groups.ashx/globalgroups/{0}/members", new Object[] { groupId }), null, RestConstants.RequestType.Get);
        }

        public UserEN[] GetProjectGroupNonMembers(int projectId, int projectGroupId)
        {
            // This follows the same argument swap as GetProjectGroupMembers, with nonmembers as
            // the last path segment.
            return GetResponse<UserEN[]>(String.Format("/api/groups.ashx/projectgroups/{0}/projects/{1}/nonmembers", new Object[] { projectGroupId, projectId }), null, RestConstants.RequestType.Get);
        }

        public UserEN[] GetGlobalGroupNonMembers(int groupId)
        {
            return GetResponse<UserEN[]>(String.Format("/api/groups.ashx/globalgroups/{0}/nonmembers", new Object[] { groupId }), null, RestConstants.RequestType.Get);
        }
        #endregion
    }
}
