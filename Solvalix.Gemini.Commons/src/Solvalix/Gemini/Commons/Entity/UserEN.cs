/*
 * Holds one user's account data and answers the permission questions the program asks about that
 * user, using the group memberships and scheme roles loaded onto it. Text setters null-guard, trim
 * and length-limit their input, while list-valued members live in private lists and are handed out
 * as fresh arrays. Permission checks run through CanPerformRole, which matches the project's
 * GlobalSchemeID against SecuritySchemesRoles and then tests user, global-group or project-group
 * membership. The ProjectRole_ methods add administrator fallbacks on top of that, and the Can...
 * methods add ownership and visibility rules. AccessibleProjects, SecuritySchemesRoles and the two
 * membership lists must be filled before these checks mean anything, and user settings are read by
 * name with defaults for missing or unparsable values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
    /// Domain Entity
	/// </summary>    
    [Serializable()]
    [XmlInclude(typeof(UserEN))]
    public class UserEN : BaseEN, IIdentity
    {
        /// <summary>
        /// Limits handed to the inherited GetStringWithMaxLength by the UserName, Firstname,
        /// Surname, EmailAddress and Comment setters; Comment takes 500 and the rest take 255.
        /// Password, ResetPassword and APIKey get no limit.
        /// </summary>
        private static readonly int m_siUserNameLength = 255;
        private static readonly int m_siFirstnameLength = 255;
        private static readonly int m_siSurnameLength = 255;
        private static readonly int m_siEmailAddressLength = 255;
        private static readonly int m_siCommentLength = 500;

        private int m_iUserID;
        private string m_strUserName;
        private string m_strFirstname;
        private string m_strSurname;
        private string m_strPassword;
        private string m_strResetpassword;
        private string m_strEmailAddress;
        private DateTime m_dtDateRevised;
        /// <summary>
        /// Stays false unless the three-argument constructor or the IsAuthenticated setter writes
        /// it, because SetDefaults does not touch it.
        /// </summary>
        private bool m_bIsAuthenticated;
        private string m_strAuthType;
        /// <summary>
        /// Backing store shared by Roles and RolesString; it only holds non-empty strings, because
        /// the Roles setter filters its input and RolesString writes through Roles.
        /// </summary>
        private StringCollection m_scRolesList = new StringCollection();
        /// <summary>
        /// Byte-array forms of the password and reset password, kept beside the string forms;
        /// nothing in this class converts between the two.
        /// </summary>
        private byte[] m_abPassword;
        private byte[] m_abResetPassword;
        private bool m_bActive;
        private string m_strComment;

        /// <summary>
        /// Membership and role lists read by the permission checks. SetDefaults starts them empty,
        /// so a new UserEN belongs to no group and passes no CanPerformRole check until they are
        /// loaded.
        /// </summary>
        private IList<GlobalGroupMembershipEN> m_GlobalGroupMembership;
        private IList<ProjectGroupMembershipEN> m_ProjectGroupMembership;
        private List<GlobalSecuritySchemeRoleEN> m_SecuritySchemesRoles;
        /// <summary>
        /// The AccessibleProjects setter derives the second list from the first, and it keeps only
        /// the non-archived subset.
        /// </summary>
        private List<ProjectEN> m_AccessibleProjects;
        private List<ProjectEN> m_AccessibleActiveProjects;
        private IList<UserSettingsEN> m_UserSettings;
        private string m_APIKey;

        /// <summary>
        /// Set default values
        /// </summary>
        private void SetDefaults()
        {
            // Both constructors call this first. m_strUserName is not set here, so after the
            // parameterless constructor Name and UserName return null until UserName is assigned.
            m_scRolesList = new StringCollection();
            m_iUserID = 0;
            m_strFirstname = "";
            m_strSurname = "";
            m_strEmailAddress = "";
            m_dtDateRevised = DateTime.MinValue;
            m_bActive = true;
            m_strComment = "";
            m_strAuthType = "";
            m_strPassword = "";
            m_strResetpassword = "";
            m_strEmailAddress = "";
            m_abPassword = new byte[0];
            m_abResetPassword = new byte[0];
            m_GlobalGroupMembership = new List<GlobalGroupMembershipEN>();
            m_ProjectGroupMembership = new List<ProjectGroupMembershipEN>();
            m_AccessibleProjects = new List<ProjectEN>();
            m_AccessibleActiveProjects = new List<ProjectEN>();
            m_SecuritySchemesRoles = new List<GlobalSecuritySchemeRoleEN>();
            m_UserSettings = new List<UserSettingsEN>();
            m_APIKey = "";
        }

        /// <summary>
        /// Parameterless constructor allowing lazy creation of objects.
        /// </summary>
        public UserEN()
        {
            SetDefaults();
        }

        /// <summary>
        /// Constructor used to carry data in a Principal.GenericPrincipal object
        /// </summary>
        public UserEN(string strUserName, bool bIsAuthenticated, string strAuthType)
        {
            // Defaults come first, then the fields are written directly. As a result strUserName
            // bypasses the trimming and 255-character limit that the UserName setter applies.
            SetDefaults();
            m_strUserName = strUserName;
            m_bIsAuthenticated = bIsAuthenticated;
            m_strAuthType = strAuthType;
        }

        /// <summary>
        /// IIdentity member (read only)
        /// </summary>
        public string Name
        {
            // Reads the same field as UserName, so IIdentity consumers see the stored user name.
            get { return m_strUserName; }
        }

        /// <summary>
        /// IIdentity member
        /// </summary>
        public string AuthenticationType
        {
            get { return m_strAuthType; }
            set { m_strAuthType = value; }
        }

        /// <summary>
        /// IIdentity member
        /// </summary>
        public bool IsAuthenticated
        {
            get { return m_bIsAuthenticated; }
            set { m_bIsAuthenticated = value; }
        }

        /// <summary>
        /// Roles that the user belongs to - used to grant permissions to user identity
        /// </summary>
        public string[] Roles
        {
            get
            {
                // Returns a copy, so changing the returned array does not change the user's roles.
                string[] submitters = new string[m_scRolesList.Count];
                m_scRolesList.CopyTo(submitters, 0);
                return submitters;
            }
            set
            {
                // Replaces the whole set rather than adding to it; null and empty entries are
                // skipped and the others keep their order, so {"A", "", "B"} stores A and B.
                m_scRolesList = new StringCollection();
                foreach (string role in value)
                    if (role != null && role.Length > 0) m_scRolesList.Add(role);
            }
        }

        public bool IsAnonymous
        {
            get
            {
                // Compares only UserID with GeminiConstant.ANONYMOUS_USERID; the name and
                // authentication state play no part.
                return UserID == GeminiConstant.ANONYMOUS_USERID;
            }
        }

        /// <summary>
        /// Id for the user (ie. user id stored in the database)
        /// </summary>
        public int UserID
        {
            get { return m_iUserID; }
            set { m_iUserID = value; }
        }

        /// <summary>
        /// Username used to log into gemini
        /// </summary>
        public string UserName
        {
            // Max size allowed is defined in the database schema
            get { return m_strUserName; }
            // Null becomes an empty string; any other value is trimmed before the length limit is
            // applied, so surrounding spaces do not count toward the 255.
            set { m_strUserName = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siUserNameLength); }
        }

        public string Fullname
        {
            get 
            {
                // Always the first name, one space, then the surname; with both empty the result
                // is a single space.
                return string.Format("{0} {1}", m_strFirstname, m_strSurname);
            }
            set
            {
            }
        }
        /// <summary>
        /// First name of user
        /// </summary>
        public string Firstname
        {
            // Max size allowed is defined in the database schema
            get { return m_strFirstname; }
            // Same null, trim and limit handling as UserName.
            set { m_strFirstname = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siFirstnameLength); }
        }

        /// <summary>
        /// Surname of user
        /// </summary>
        public string Surname
        {
            // Max size allowed is defined in the database schema
            get { return m_strSurname; }
            set { m_strSurname = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siSurnameLength); }
        }



        /// <summary>
        /// Password of user - used when EnCrypt is false to store password in plain text
        /// </summary>
        public string Password
        {
            get { return m_strPassword; }
            // Trimmed and null-guarded but not length-limited, so leading and trailing spaces in a
            // password are dropped on assignment.
            set { m_strPassword = value == null ? "" : value.Trim(); }
        }

        /// <summary>
        /// Encrypted Password of user - used when EnCrypt is true to stored password as an encrypted string
        /// </summary>
        public byte[] PasswordB
        {
            // The array itself is stored and returned, so a caller that changes its bytes changes
            // this user's value too.
            get { return m_abPassword; }
            set { m_abPassword = value; }
        }
        public byte[] ResetPasswordB
        {
            get { return m_abResetPassword; }
            set { m_abResetPassword = value; }
        }

        /// <summary>
        /// Reset Password of user
        /// </summary>
        public string ResetPassword
        {
            get { return m_strResetpassword; }
            // Same null and trim handling as Password.
            set { m_strResetpassword = value == null ? "" : value.Trim(); }
        }


        /// <summary>
        /// Email Address of user
        /// </summary>
        public string EmailAddress
        {
            // Max size allowed is defined in the database schema
            get { return m_strEmailAddress; }
            // Same handling as UserName, with its own 255 limit.
            set { m_strEmailAddress = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siEmailAddressLength); }
        }

        /// <summary>
        /// Date the user was changed
        /// </summary>
        public DateTime DateRevised
        {
            get { return m_dtDateRevised; }
            set { m_dtDateRevised = value; }
        }

        /// <summary>
        /// Used as a property to encapsulate a "!" delimited string
        /// </summary>
        public string RolesString
        {
            get
            {
                // Each role is followed by '!', the last one included: roles A and B give "A!B!",
                // and no roles give an empty string.
                StringBuilder sb = new StringBuilder(100);
                foreach (string strRole in m_scRolesList)
                {
                    sb.Append(strRole);
                    sb.Append("!");
                }
                return sb.ToString();
            }
            set
            {
                // Goes through Roles, which drops the empty piece Split produces after the
                // trailing '!'. "A!B!" therefore becomes A and B again, so the round trip is
                // stable.
                Roles = value == null ? new string[0] : value.Split('!');
            }
        }

        public bool Active
        {
            get { return m_bActive; }
            set { m_bActive = value; }
        }

        /// <summary>
        /// Comment for user - free format text
        /// </summary>
        public string Comment
        {
            get { return m_strComment; }
            // The steps run in this order: null guard, trim, length limit, then
            // GeminiHelper.ReplaceSpurious on the result.
            set { m_strComment = GeminiHelper.ReplaceSpurious( value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siCommentLength) ); }
        }

        public string APIKey
        {
            get { return m_APIKey; }
            // Stored as given; unlike the other text setters, there is no trim and no null guard.
            set { m_APIKey = value; }
        }

        /// <summary>
        /// Last login date stored just after login
        /// Used to compare with PreviousLoginDate to identify issues changed since last login
        /// </summary>
        public DateTime LoginDate
        {
            get;
            set;
        }

        /// <summary>
        /// Previous login date that is set just before login
        /// Used to compare with LoginDate to identify issues changed since last login
        /// This is used for reporting
        /// </summary>
        public DateTime PreviousLoginDate
        {
            get;
            set;
        }

        public ProjectEN[] AccessibleProjects
        {
            get
            {
                // Each read builds a new array from the private list, so callers cannot change the
                // stored list through it. Loops that read this property again and again pay for a
                // copy each time.
                return m_AccessibleProjects.ToArray();
            }
            set
            {
                // Copies the incoming array into a new list, then passes the same array to
                // AccessibleActiveProjects so the active subset is rebuilt from it. Setting
                // AccessibleActiveProjects alone afterwards changes only the subset.
                m_AccessibleProjects = new List<ProjectEN>(value);
                AccessibleActiveProjects = value;
            }
        }

        public ProjectEN[] IssueCreateProjects
        {
            get 
            {
                // Keeps accessible projects that are neither read-only nor archived and for which
                // ProjectRole_CreateIssue grants creation, so even an administrator gets no
                // read-only or archived projects here.
                List<ProjectEN> projects = new List<ProjectEN>();
                foreach (ProjectEN project in AccessibleProjects)
                    if (!project.ProjectReadOnly && !project.ProjectArchived && ProjectRole_CreateIssue(project.ProjectID))
                        projects.Add(project);
                return projects.ToArray();
            }
            set
            {
            
            }
        }

        public ProjectEN[] IssueEditProjects
        {
            get
            {
                // Uses the same filter as IssueCreateProjects, with ProjectRole_EditIssue as the
                // permission test.
                List<ProjectEN> projects = new List<ProjectEN>();
                foreach (ProjectEN project in AccessibleProjects)
                    if (!project.ProjectReadOnly && !project.ProjectArchived && ProjectRole_EditIssue(project.ProjectID))
                        projects.Add(project);
                return projects.ToArray();
            }
            set
            {

            }
        }

        public ProjectEN[] AccessibleActiveProjects
        {
            get
            {
                return m_AccessibleActiveProjects.ToArray();
            }
            set
            {
                // Active = not archived
                m_AccessibleActiveProjects = new List<ProjectEN>();
                // Rebuilt from scratch on each set: given project 1 (archived) and project 2 (not
                // archived), only project 2 is kept.
                foreach (ProjectEN project in value)
                    if (!project.ProjectArchived)
                        m_AccessibleActiveProjects.Add(project);
            }
        }

        public GlobalSecuritySchemeRoleEN[] SecuritySchemesRoles
        {
            get
            {
                return m_SecuritySchemesRoles.ToArray();
            }
            set
            {
                // Copies the array into a new list. FindRoles and GetProjectPermissions read it
                // back through this property, and FindRoles feeds CanPerformRole.
                m_SecuritySchemesRoles = new List<GlobalSecuritySchemeRoleEN>(value);
            }
        }

        /// <summary>
        /// Hidden from JSON and XML serialization. It returns the stored list itself rather than a
        /// copy, so changes made through it act on this user's memberships directly.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        protected virtual IList<GlobalGroupMembershipEN> GlobalGroupMembership_Persist
        {
            get
            {
                return m_GlobalGroupMembership;
            }
            set
            {
                m_GlobalGroupMembership = value;
            }
        }

        public virtual GlobalGroupMembershipEN[] GlobalGroupMembership
        {
            get
            {
                // Copies before returning, so callers get a snapshot; the setter stores the
                // incoming array as the backing list without copying.
                List<GlobalGroupMembershipEN> copiedList = new List<GlobalGroupMembershipEN>(m_GlobalGroupMembership);
                return copiedList.ToArray();
            }
            set
            {
                m_GlobalGroupMembership = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        protected virtual IList<ProjectGroupMembershipEN> ProjectGroupMembership_Persist
        {
            get
            {
                return m_ProjectGroupMembership;
            }
            set
            {
                m_ProjectGroupMembership = value;
            }
        }

        public virtual ProjectGroupMembershipEN[] ProjectGroupMembership
        {
            get
            {
                // Same copy-on-read, store-on-write pattern as GlobalGroupMembership.
                List<ProjectGroupMembershipEN> copiedList = new List<ProjectGroupMembershipEN>(m_ProjectGroupMembership);
                return copiedList.ToArray();
            }
            set
            {
                m_ProjectGroupMembership = value;
            }
        }

        public string[] GetProjectGroupNames(int projectID)
        {
            // An entry counts when a membership with the same group ID exists for projectID. Each
            // name is added once, in the order it is first seen, and no matches give an empty
            // array.
            List<string> projectGroupNames = new List<string>();
            foreach (ProjectGroupMembershipEN membership in ProjectGroupMembership)
                if (IsInProjectGroup(membership.ProjectGroupID, projectID) && !projectGroupNames.Contains(membership.ProjectGroupName))
                    projectGroupNames.Add(membership.ProjectGroupName);
            return projectGroupNames.ToArray();
        }

        public GeminiConstant.ProjectPermission[] GetProjectPermissions(int projectID)
        {
            // Returns the distinct permissions in the project's scheme that this user can perform.
            // Each scheme entry is retested through CanPerformRole, so a permission appears once
            // even when several entries grant it. An unknown projectID uses the empty ProjectEN
            // from GetProject.
            List<GeminiConstant.ProjectPermission> permissions = new List<GeminiConstant.ProjectPermission>();
            ProjectEN project = GetProject(projectID);
            foreach (GlobalSecuritySchemeRoleEN schemeRole in SecuritySchemesRoles)
                if (project.GlobalSchemeID == schemeRole.SchemeID && CanPerformRole(projectID, schemeRole.SchemeRole) && !permissions.Contains(schemeRole.SchemeRole))
                    permissions.Add(schemeRole.SchemeRole);
            return permissions.ToArray();
        }

        public bool ProjectRole_AdministerProject(int projectID)
        {
            // Global administrators pass without any scheme entry. Most other ProjectRole_ methods
            // fall back to this method and to ProjectRole_AdministerIssues, so project
            // administrators inherit those permissions.
            return GlobalRole_Administrator || CanPerformRole(projectID, GeminiConstant.ProjectPermission.AdministerProject);
        }

        public bool ProjectRole_AdministerIssues(int projectID)
        {
            // Includes ProjectRole_AdministerProject, so a project administrator also administers
            // issues; CanViewIssue, CanViewComment and CanView use this as their shortcut.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.AdministerIssues) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_Planner(int projectID)
        {
            // Unlike most roles, Planner falls back only to the global administrator, not to the
            // issue or project administrator roles.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.Planner) || GlobalRole_Administrator;
        }

        public bool ProjectRole_CreateIssue(int projectID)
        {
            // The common pattern: the permission itself, or issue administration, or project
            // administration, or global administrator. ProjectRole_AdministerIssues already
            // includes the last two.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.CreateIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_EditIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_EditOwnIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditOwnIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_DeleteIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.DeleteIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_DeleteOwnIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.DeleteOwnIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_LinkIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.LinkIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_MoveIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.MoveIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_SetIssueVisibility(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.SetIssueVisibility) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_CloseIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.CloseIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ResolveIssue(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ResolveIssue) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_LinkSourceControlFiles(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.LinkSourceControlFiles) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_AssignResource(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.AssignResource) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_Assignable(int projectID)
        {
            // No administrator fallback: being assignable comes only from an explicit scheme
            // entry, so an administrator without one is not assignable.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.Assignable);
        }

        public bool ProjectRole_AssignVersion(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.AssignVersion) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ManageRepository(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ManageRepository) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ManageSchedule(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ManageSchedule) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_UpdateProgress(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.UpdateProgress) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_LogTime(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.LogTime) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ManageTime(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ManageTime) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_SetWatchers(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.SetWatchers) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_BatchEdit(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.BatchEdit) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_CreateComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.CreateComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_EditDescription(int projectID, IssueEN issue)
        {
            // EditOwnIssue counts only when ReportedBy equals this UserID. For example, with only
            // EditOwnIssue granted, an issue reported by user 7 is editable for user 7 and not for
            // user 8.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditIssue) ||
                    (CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditOwnIssue) && issue.ReportedBy == UserID) ||
                    ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) ||
                    GlobalRole_Administrator;
        }

        public bool ProjectRole_EditComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_EditOwnComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.EditOwnComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_MarkClosingComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.MarkClosingComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_DeleteAttachment(IssueEN issue)
        {
            // Attachment deletion follows the rights to edit or delete the issue, including their
            // own-issue forms through CanEditIssue and CanDeleteIssue.
            return CanEditIssue(issue) || CanDeleteIssue(issue);
        }

        public bool ProjectRole_DeleteCommentAttachment(IssueEN issue, IssueCommentEN comment)
        {
            // Either issue rights or comment rights are enough; CanEditComment and
            // CanDeleteComment judge comment ownership by comment.UserID.
            return CanEditIssue(issue) || CanDeleteIssue(issue) || CanEditComment(comment) || CanDeleteComment(comment);
        }

        public bool ProjectRole_DeleteComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.DeleteComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_DeleteOwnComment(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.DeleteOwnComment) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewTime(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewTime) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewOwnIssuesOnly(int projectID)
        {
            // No administrator fallback here either. This role narrows what is visible, and
            // CanViewIssue applies it only after its administrator shortcut.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewOwnIssuesOnly);
        }

        public bool ProjectRole_ViewProject(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewProject) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewSourceControlFiles(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewSourceControlFiles) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewWatchersVoters(int projectID)
        {
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewWatchersVoters) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewRepository(int projectID)
        {
            // Managing the repository implies viewing it.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewRepository) || ProjectRole_ManageRepository(projectID) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool ProjectRole_ViewSchedule(int projectID)
        {
            // Managing the schedule implies viewing it, along with the usual administrator
            // fallbacks.
            return CanPerformRole(projectID, GeminiConstant.ProjectPermission.ViewSchedule) || ProjectRole_ManageSchedule(projectID) || CanPerformRole(projectID, GeminiConstant.ProjectPermission.ManageSchedule) || ProjectRole_AdministerIssues(projectID) || ProjectRole_AdministerProject(projectID) || GlobalRole_Administrator;
        }

        public bool GlobalRole_Administrator
        {
            get
            {
                // Membership in global group 2 is what GlobalRole_Administrator tests, and so what
                // every administrator fallback in the ProjectRole_ and Can... methods depends on.
                return IsInGlobalGroup(2);
            }
        }

        public bool GlobalRole_Everyone
        {
            get
            {
                // Membership in global group 1. The visibility checks treat visibility 1 on a
                // global group as open to all without calling this.
                return IsInGlobalGroup(1);
            }
        }

        public bool CanViewIssue(IssueEN issue)
        {
            // Administrators see every issue and skip the visibility, ownership and ViewProject
            // checks.
            if (GlobalRole_Administrator || ProjectRole_AdministerIssues(issue.ProjectID))
                return true;

            // Visibility 1 on a global group is treated as open to all, because group 1 is the
            // Everyone group (see GlobalRole_Everyone). This path skips the group checks, but it
            // still applies the view-own-only rule and the ViewProject check.
            if (issue.Visibility == 1 && issue.VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup)
            {
                if (ProjectRole_ViewOwnIssuesOnly(issue.ProjectID) && issue.ReportedBy != UserID && !issue.IsAssignedTo(UserID))
                    return false;
                return ProjectRole_ViewProject(issue.ProjectID);
            }

            // Otherwise Visibility holds a group ID whose kind VisibilityMemberType gives, and the
            // user must belong to that group; project groups are checked within the issue's
            // project. Other member types pass this step.
            if (issue.VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup && !IsInGlobalGroup(issue.Visibility))
                return false;
            
            if (issue.VisibilityMemberType == GeminiConstant.SecurityMemberType.ProjectGroup && !IsInProjectGroup(issue.Visibility, issue.ProjectID))
                return false;
            
            // With ViewOwnIssuesOnly, only issues reported by or assigned to this user stay
            // visible. User 5 sees an issue reported by 5 or assigned to 5, but not one reported
            // by 6 and assigned to 9.
            if (ProjectRole_ViewOwnIssuesOnly(issue.ProjectID) && issue.ReportedBy != UserID && !issue.IsAssignedTo(UserID))
                return false;
            
            // Passing the group checks is not enough on its own; ViewProject, or one of the
            // administrator roles behind it, is still required.
            return ProjectRole_ViewProject(issue.ProjectID);

        }


        public bool CanViewComment(IssueCommentEN comment)
        {
            if (GlobalRole_Administrator || ProjectRole_AdministerIssues(comment.ProjectID))
                return true;

            // Unlike CanViewIssue, open comments return true at once, with no ViewProject or
            // own-issues check.
            if (comment.Visibility == 1 && comment.VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup)
                return true;
            
            if (comment.VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup && !IsInGlobalGroup(comment.Visibility))
                return false;
            
            if (comment.VisibilityMemberType == GeminiConstant.SecurityMemberType.ProjectGroup && !IsInProjectGroup(comment.Visibility, comment.ProjectID))
                return false;

            
            // Comments with any other member type reach this point and are visible.
            return true;
        }

        public bool CanViewAllComments(IssueCommentEN[] comments)
        {
            // A null or empty set counts as visible.
            if (comments == null || comments.Length == 0)
                return true;

            // The administrator shortcut uses the first comment's ProjectID for the whole array.
            if (GlobalRole_Administrator || ProjectRole_AdministerIssues(comments[0].ProjectID))
                return true;

            foreach (IssueCommentEN comment in comments)
            {
                // Open comments are skipped, and the first hidden comment ends the loop with
                // false. For a user in global groups 1 and 4, comments restricted to global groups
                // 1, 4 and 6 return false at the third.
                if (comment.Visibility != 1 || comment.VisibilityMemberType != GeminiConstant.SecurityMemberType.GlobalGroup)
                {
                    if (comment.VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup && !IsInGlobalGroup(comment.Visibility))
                        return false;

                    if (comment.VisibilityMemberType == GeminiConstant.SecurityMemberType.ProjectGroup && !IsInProjectGroup(comment.Visibility, comment.ProjectID))
                        return false;
                }
            }

            return true;
        }

        public bool CanView(int projectID, int visibility, GeminiConstant.SecurityMemberType visibilityMemberType)
        {
            // Same rules as CanViewComment, for callers that hold only the project, the visibility
            // value and the member type.
            if (GlobalRole_Administrator || ProjectRole_AdministerIssues(projectID))
                return true;

            if (visibility == 1 && visibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup)
                return true;

            if (visibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup && !IsInGlobalGroup(visibility))
                return false;

            if (visibilityMemberType == GeminiConstant.SecurityMemberType.ProjectGroup && !IsInProjectGroup(visibility, projectID))
                return false;

            return true;
        }

        public bool CanEditIssue(IssueEN issue)
        {
            // Full edit rights are checked first, then edit-own rights, which apply only to issues
            // whose ReportedBy is this user.
            if (ProjectRole_EditIssue(issue.ProjectID))
                return true;

            if (ProjectRole_EditOwnIssue(issue.ProjectID) && issue.ReportedBy == UserID)
                return true;

            return false;
        }

        public bool CanDeleteIssue(IssueEN issue)
        {
            // Same two-step order as CanEditIssue, using the delete permissions.
            if (ProjectRole_DeleteIssue(issue.ProjectID))
                return true;

            if (ProjectRole_DeleteOwnIssue(issue.ProjectID) && issue.ReportedBy == UserID)
                return true;

            return false;

        }

        public bool CanCreateIssue()
        {
            // Returns true as soon as one accessible, non-archived project grants creation; unlike
            // IssueCreateProjects, it does not test ProjectReadOnly.
            foreach (ProjectEN project in this.AccessibleProjects)
            {
                if (ProjectRole_CreateIssue(project.ProjectID) && !project.ProjectArchived)
                    return true;
            }
            return false;
        }

        public bool CanEditComment(IssueCommentEN comment)
        {
            // Comment ownership is judged by comment.UserID, not by who reported the issue.
            if (ProjectRole_EditComment(comment.ProjectID))
                return true;

            if (ProjectRole_EditOwnComment(comment.ProjectID) && comment.UserID == UserID)
                return true;
            
            return false;
        }

        public bool CanDeleteComment(IssueCommentEN comment)
        {
            // Same two-step order as CanEditComment, using the delete permissions.
            if (ProjectRole_DeleteComment(comment.ProjectID))
                return true;

            if (ProjectRole_DeleteOwnComment(comment.ProjectID) && comment.UserID == UserID)
                return true;

            return false;

        }

        public bool IsInGroup(GeminiConstant.SecurityMemberType memberType, int groupID, int projectID)
        {
            // Any member type other than the two group kinds yields false.
            if (memberType == GeminiConstant.SecurityMemberType.GlobalGroup)
                return IsInGlobalGroup(groupID);
            else if (memberType == GeminiConstant.SecurityMemberType.ProjectGroup)
                return IsInProjectGroup(groupID, projectID);
            return false;
        }

        public bool IsInGlobalGroup(int groupID)
        {
            // A linear scan of the backing list: any membership with a matching GlobalGroupID
            // counts, and an empty list means no groups.
            foreach (GlobalGroupMembershipEN membership in m_GlobalGroupMembership)
                if (membership.GlobalGroupID == groupID)
                    return true;
            return false;
        }

        public bool IsInProjectGroup(int groupID, int projectID)
        {
            // Both the group ID and the project must match, so the same group ID under another
            // project does not count.
            foreach (ProjectGroupMembershipEN membership in m_ProjectGroupMembership)
                if (membership.ProjectGroupID == groupID && membership.ProjectID == projectID)
                    return true;
            return false;
        }

        private List<GlobalSecuritySchemeRoleEN> FindRoles(GeminiConstant.ProjectPermission role)
        {
            // Filters SecuritySchemesRoles down to the entries for one permission, across all
            // schemes; CanPerformRole then narrows them to the project's scheme.
            List<GlobalSecuritySchemeRoleEN> roles = new List<GlobalSecuritySchemeRoleEN>();
            foreach (GlobalSecuritySchemeRoleEN memberSchemeRole in SecuritySchemesRoles)
                if (memberSchemeRole.SchemeRole == role)
                    roles.Add(memberSchemeRole);
            return roles;
        }

        private bool CanPerformRole(int projectID, GeminiConstant.ProjectPermission role)
        {
            // The project's GlobalSchemeID decides which entries apply. A User entry grants the
            // permission once its scheme matches, a global-group entry needs membership of
            // MemberID, and a project-group entry needs membership of MemberID in this project.
            // For EditIssue on a scheme-3 project, entries (scheme 3, GlobalGroup 5) and (scheme
            // 4, User) give true only if the user is in global group 5.
            List<GlobalSecuritySchemeRoleEN> roles = FindRoles(role);
            ProjectEN project = GetProject(projectID);
            foreach (GlobalSecuritySchemeRoleEN protoule in roles)
            {
                if (project.GlobalSchemeID == protoule.SchemeID)
                {
                    switch (protoule.MemberType)
                    {
                        case GeminiConstant.SecurityMemberType.User:
                            return true;
                        case GeminiConstant.SecurityMemberType.GlobalGroup:
                            if (IsInGlobalGroup(protoule.MemberID))
                                return true;
                            break;
                        case GeminiConstant.SecurityMemberType.ProjectGroup:
                            if (IsInProjectGroup(protoule.MemberID, projectID))
                                return true;
                            break;
                    }
                }
            }
            // Reached when no entry in the project's scheme grants the permission, including when
            // the user has no entries at all.
            return false;
        }

        private ProjectEN GetProject(int projectID)
        {
            // Searches only AccessibleProjects. An ID not found there yields a new ProjectEN, so
            // checks on a project outside that list run against that object's scheme value instead
            // of failing on null.
            foreach (ProjectEN project in AccessibleProjects)
                if (project.ProjectID == projectID)
                    return project;
            return new ProjectEN();
        }

        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        protected virtual IList<UserSettingsEN> UserSettings_Persist
        {
            // Same pattern as the other _Persist properties: hidden from serialization, and it
            // hands out the live list.
            get
            {
                return m_UserSettings;
            }
            set
            {
                m_UserSettings = value;
            }
        }

        public virtual UserSettingsEN[] UserSettings
        {
            get
            {
                // Copies on read, as GlobalGroupMembership does; the setter stores the array
                // itself.
                List<UserSettingsEN> copiedList = new List<UserSettingsEN>(m_UserSettings);
                return copiedList.ToArray();
            }
            set
            {
                m_UserSettings = value;
            }
        }

        public int SettingMaximumIssuesPerPage
        {
            // A missing or non-numeric setting gives 20.
            get { return GetSettingAsInt(GeminiConstant.UserSetting.MaximumIssuesPerPage, 20); }
        }

        public string SettingIssuesFont
        {
            // Each of these settings falls back to the literal shown when no entry with that name
            // exists.
            get { return GetSettingAsString(GeminiConstant.UserSetting.IssuesFont, "SR"); }
        }

        public string SettingAfterIssueCreation
        {
            get { return GetSettingAsString(GeminiConstant.UserSetting.AfterIssueCreation, "I"); }
        }

        public string SettingAfterIssueEdit
        {
            get { return GetSettingAsString(GeminiConstant.UserSetting.AfterIssueEdit, "I"); }
        }

        public string SettingSwitchProjectPage
        {
            get { return GetSettingAsString(GeminiConstant.UserSetting.SwitchProjectPage, "P"); }
        }

        public bool SettingHTMLEmailFormat
        {
            get
            {
                // Only an exact "H" means HTML. A missing setting defaults to "H", so HTML is the
                // default, while any other stored text, "h" included, gives false.
                string html = GetSettingAsString(GeminiConstant.UserSetting.EmailFormat, "H");
                if (html == "H")
                    return true;
                else
                    return false;
            }
        }

        public bool SettingReceiveEmailAlerts
        {
            get
            {
                // Only an exact "Y" counts. Missing entries default to "Y", so alerts are on
                // unless a different value is stored.
                string receive = GetSettingAsString(GeminiConstant.UserSetting.ReceiveEmailAlerts, "Y");
                if (receive == "Y")
                    return true;
                else
                    return false;
            }
        }

        public bool SettingEmailMeMyChanges
        {
            get
            {
                // Same "Y" rule as SettingReceiveEmailAlerts.
                string receive = GetSettingAsString(GeminiConstant.UserSetting.EmailMyChanges, "Y");
                if (receive == "Y")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Static, so one value serves every UserEN in the process. The setter ignores null and
        /// empty values and keeps the previous default.
        /// </summary>
        private static string m_defaultLanguage = "en-GB";
        public static string DefaultLanguage { set { if (!string.IsNullOrEmpty(value)) m_defaultLanguage = value; } }

        public string SettingLanguage
        {
            // Users with no Language entry get the static default as it stands at each read, so
            // changing DefaultLanguage affects them immediately.
            get { return GetSettingAsString(GeminiConstant.UserSetting.Language, m_defaultLanguage); }
        }

        private static string m_defaultTheme = "Default";
        /// <summary>
        /// Same static, ignore-empty rule as DefaultLanguage, read by SettingTheme.
        /// </summary>
        public static string DefaultTheme { set { if (!string.IsNullOrEmpty(value)) m_defaultTheme = value; } }

        public string SettingTheme
        {
            get { return GetSettingAsString(GeminiConstant.UserSetting.Theme, m_defaultTheme); }
        }

        public string SettingMyWorkSortProperty
        {
            get { return GetSettingAsString(GeminiConstant.UserSetting.MyWorkSortProperty, ""); }
        }

        public GeminiConstant.SortDirection SettingMyWorkSortDirection
        {
            get
            {
                // The default is the name of SortDirection.Ascending; GeminiHelper.GetEnumValue
                // turns the stored or default text into the enum.
                string strDirection = GetSettingAsString(GeminiConstant.UserSetting.MyWorkSortDirection, GeminiConstant.SortDirection.Ascending.ToString());
                return (GeminiConstant.SortDirection)GeminiHelper.GetEnumValue(typeof(GeminiConstant.SortDirection), strDirection);
            }
        }
        
        private string GetSetting(GeminiConstant.UserSetting setting, string defaultValue)
        {
            // Names are compared exactly, and case-sensitively, with the enum member's ToString
            // text. The first entry with that name wins, and its value is returned as stored.
            foreach (UserSettingsEN userSetting in m_UserSettings)
                if (userSetting.SettingsName == setting.ToString())
                {
                    try
                    {
                        return userSetting.SettingsValue;
                    }
                    catch { break; } 
                }
            return defaultValue;
        }

        private int GetSettingAsInt(GeminiConstant.UserSetting setting, int defaultValue)
        {
            try
            {
                // Int32.Parse throws on null, empty or non-numeric text, and the catch then
                // returns the default: a stored "50" gives 50, while a stored "abc" gives the
                // default.
                return Int32.Parse(GetSetting(setting, defaultValue.ToString()));
            }
            catch { } 
            return defaultValue;
        }

        private string GetSettingAsString(GeminiConstant.UserSetting setting, string defaultValue)
        {
            try
            {
                // Any exception raised while reading the settings yields the default value.
                return GetSetting(setting, defaultValue);
            }
            catch { } 
            return defaultValue;
        }

        public override bool Equals(object o)
        {
            // Equality is by UserID alone: two users with the same ID are equal whatever their
            // names, and two fresh users with ID 0 are equal. Null and non-UserEN arguments give
            // false.
            UserEN user = o as UserEN;
            if (user == null)
                return false;
            return (UserID == user.UserID);
        }
    }
}
