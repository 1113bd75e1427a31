using System;
using SolvaLix.Gemini.Commons.Entity;
using static SolvaLix.Gemini.Commons.GeminiConstant;
using SolvaLix.Gemini.Commons.Rest;

namespace SolvaLix.Gemini.WebServices
{
    /// <summary>
    /// Each method maps to exactly one request under /api/users.ashx and returns the deserialized
    /// entity or array.
    /// </summary>
    public class UsersService : BaseService
    {
        public UsersService() : base() { }
        /// <summary>
        /// The server url and credentials are handed unchanged to BaseService, which issues every
        /// request made by this class.
        /// </summary>
        public UsersService(string url, String username, string password, string apiKey) : base(url,username, password, apiKey) { }

        /// <summary>
        /// Find all users by email as Collection of UserEN
        /// </summary>
        public UserEN[] FindUsersByEmail(string email)
        {
            return GetResponse<UserEN[]>("/api/users.ashx/email/" + email, null, RestConstants.RequestType.Get);
        }
 
        /// <summary>
        /// Get All users, to include project associations but not their settings
        /// </summary>
        public UserEN[] GetUsers(EntityLoadPattern loadPattern)
        {
            // Only EntityLoadPattern.Partial adds the "?partial" query flag. Every other load
            // pattern requests the full user list with no query string.
            String partial = loadPattern == EntityLoadPattern.Partial ? "?partial" : "";
            return GetResponse<UserEN[]>("/api/users.ashx/users" + partial, null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Get a user by their ID
        /// </summary>
        public UserEN GetUser(int id)
        {
            return GetResponse<UserEN>("/api/users.ashx/users/" + id, null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Get a user by their login name
        /// </summary>
        public UserEN GetUserByName(String userName)
        {
            // The login name passes through EncodeString before it is placed in the path. The
            // integer ids elsewhere are formatted directly.
            return GetResponse<UserEN>("/api/users.ashx/users/username/" + EncodeString(userName), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Creates an user, the supplied user fields displayName, Username ,Password and Email  are required
        /// If project association are supplied the user will be added as a Developer to those projects
        /// </summary>
        public UserEN CreateUser(UserEN user)
        {
            return GetResponse<UserEN>("/api/users.ashx/users", user, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Updates a user, everything but an updated password will be overlayed
        /// </summary>
        public UserEN UpdateUser(UserEN user)
        {
            // The route id comes from user.UserID, so it must be set to the target user. The same
            // object is sent as the request body.
            return GetResponse<UserEN>("/api/users.ashx/users/" + user.UserID, user, RestConstants.RequestType.Put);
        }

        /// <summary>
        /// Updates a user profile
        /// </summary>
        public UserEN UpdateUserProfile(UserEN user)
        {
            return GetResponse<UserEN>(String.Format("/api/users.ashx/users/{0}/profile", user.UserID), user, RestConstants.RequestType.Put);
        }

        /// <summary>
        /// Updates users password
        /// </summary>
        public UserEN UpdateUserPassword(UserEN user, string password)
        {
            return GetResponse<UserEN>(String.Format("/api/users.ashx/users/{0}/password/{1}", user.UserID, Uri.EscapeDataString(password)), user, RestConstants.RequestType.Put);
        }

        /// <summary>
        /// Delete an user
        /// </summary>
        public void DeleteUser(int id)
        {
            // The response is discarded. The UserEN type argument only satisfies GetResponse's
            // generic signature, and nothing is returned to the caller.
            GetResponse<UserEN>("/api/users.ashx/users/" + id, null, RestConstants.RequestType.Delete);
        }


        /// <summary>
        /// Get a users settings, includes per user settings for each project they are a member of
        /// and global settings
        /// </summary>
        public UserSettingsEN[] GetUserSettings(int userId)
        {
            return GetResponse<UserSettingsEN[]>(String.Format("/api/users.ashx/users/{0}/settings", userId), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Update a users setting, use GetUserSettings first to get the current user settings for the users
        /// </summary>
        public UserSettingsEN UpdateUserSettings(UserSettingsEN userSettings)
        {
            // The target user is taken from userSettings.UserID, not passed separately. Build the
            // object from GetUserSettings so that its id and per-project entries match the
            // server's.
            return GetResponse<UserSettingsEN>(String.Format("/api/users.ashx/users/{0}/settings", userSettings.UserID), userSettings, RestConstants.RequestType.Put);
        }

        /// <summary>
        /// Find all issues for a users Personal view
        /// </summary>
        public UserIssueViewItemEN[] GetUserIssuesView(int userId, int projectId)
        {
            // The route segment here is the singular "project", so it differs from the
            // saved-filter routes.
            return GetResponse<UserIssueViewItemEN[]>(String.Format("/api/users.ashx/users/{0}/project/{1}/userissuesview", userId, projectId), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Create a users filter 
        /// </summary>
        public IssuesFilterEN CreateIssueFilter(IssuesFilterEN filter)
        {
            // The owning user in the route comes from filter.UserID, so it must be set before
            // posting.
            return GetResponse<IssuesFilterEN>(String.Format("/api/users.ashx/users/{0}/filters", filter.UserID), filter, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Find all a users filters
        /// </summary>
        public IssuesFilterEN[] GetUserSavedFilters(int userId)
        {
            return GetResponse<IssuesFilterEN[]>(String.Format("/api/users.ashx/users/{0}/filters", userId), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Find all a user filters for  a specific project
        /// </summary>
        public IssuesFilterEN[] GetUserSavedFilters(int userId, int projectId)
        {
            // This overload narrows the result to one project. Its route uses "projects" in the
            // plural, while GetUserIssuesView uses "project".
            return GetResponse<IssuesFilterEN[]>(String.Format("/api/users.ashx/users/{0}/projects/{1}/filters", userId, projectId), null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Delete a users filter
        /// </summary>
        public void DeleteIssueFilter(int userId, int filterId)
        {
            // The response is discarded, as in DeleteUser. Both ids go into the route, so the
            // filter is addressed under its owning user.
            GetResponse<IssuesFilterEN>(String.Format("/api/users.ashx/users/{0}/filters/{1}", userId, filterId), null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Find the Projects a particular a user has access to
        /// </summary>
        public ProjectEN[] GetAccessibleProjects(UserEN user)
        {
            // Only user.UserID is read from the argument. The request carries no body, so a UserEN
            // with just its id filled in is enough.
            return GetResponse<ProjectEN[]>(String.Format("/api/users.ashx/users/{0}/projects", user.UserID), null, RestConstants.RequestType.Get);
        }
    }
}
