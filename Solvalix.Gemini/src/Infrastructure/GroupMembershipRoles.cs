using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Permission roles as their stored numbers, for comparing with PermissionRole.Role.
    /// </summary>
    public static class GroupMembershipRoles
    {
        /// <summary>
        /// The members of a group that holds this role can be assigned work (resources).
        /// </summary>
        public const int ResourceMemebership = (int)Roles.CanBeAssigedWork;
    }
}
