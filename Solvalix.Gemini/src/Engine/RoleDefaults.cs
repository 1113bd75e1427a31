using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Engine
{
    /// <summary>
    /// Roles by their stored numbers.
    /// </summary>
    public enum Role
    {
        /// <summary>
        /// The role that lets a group's members see and use a project.
        /// </summary>
        Users = Roles.CanViewProject
    }

    /// <summary>
    /// The built-in rows new projects start from.
    /// </summary>
    public static class RoleDefaults
    {
        /// <summary>
        /// Permission sets: a project without its own set (no id) uses the default roles.
        /// </summary>
        public enum ProjectPermissions
        {
            Default = 0
        }

        /// <summary>
        /// The built-in project groups: everyone including anonymous users, the administrators and
        /// every signed-in user.
        /// </summary>
        public enum ProjectGroups
        {
            Guests = Constants.GlobalGroupEveryone,
            Administrators = Constants.GlobalGroupAdministrators,
            Members = Constants.GlobalGroupEveryoneAuthenticated
        }
    }
}
