using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Commons.Permissions
{
    /// <summary>
    /// Answers what one user may see and do. Project roles come from the project's permission set
    /// (the default set when the project has none); item visibility, own-item and organization
    /// limits come from the roles that restrict; attribute visibility comes from the item type's
    /// screens, whose fields name the project groups that see them. Global administrators pass every
    /// check that grants, and no restricting role applies to them.
    /// </summary>
    public class PermissionsManager
    {
        /// <summary>
        /// Roles that take rights away instead of granting them.
        /// </summary>
        private static readonly Roles[] RestrictingRoles =
        {
            Roles.CanOnlyViewOwnItems, Roles.CanOnlyAmendOwnItems, Roles.CanOnlyDeleteOwnItems, Roles.CanOnlyDeleteOwnComment,
            Roles.ReadOnly, Roles.CanOnlyViewOwnOrganizationItems, Roles.ReadOnlyWithComments
        };

        private UserDto _user;
        private UserDto _savedUser;
        private List<IssueTypeDto> _types;
        private List<PermissionSetDto> _permissionSets;
        private readonly List<Organization> _organizations;
        private readonly int _helpDeskModeGroup;
        private readonly bool _isInConfiguration;
        private readonly bool _allAttributes;

        /// <param name="isInConfiguration">The user is on a configuration page, where every attribute shows.</param>
        /// <param name="allAttributes">Every attribute and custom field of every screen counts as visible (the API and the
        /// background jobs, which need all fields); project, role and item checks still apply.</param>
        public PermissionsManager(UserDto user, List<IssueTypeDto> types, List<PermissionSetDto> permissionSets, List<Organization> organizations,
            int helpDeskModeGroup, bool isInConfiguration = false, bool allAttributes = false)
        {
            _user = user ?? new UserDto();
            _types = types ?? new List<IssueTypeDto>();
            _permissionSets = permissionSets ?? new List<PermissionSetDto>();
            _organizations = organizations ?? new List<Organization>();
            _helpDeskModeGroup = helpDeskModeGroup;
            _isInConfiguration = isInConfiguration;
            _allAttributes = allAttributes;
        }

        private bool IsAdmin
        {
            get { return _user.IsGlobalAdmin; }
        }

        private int UserId
        {
            get { return _user.Entity.Id; }
        }

        /// <summary>
        /// The same lists and settings for another user; null keeps the current user.
        /// </summary>
        public PermissionsManager Copy(UserDto user)
        {
            return new PermissionsManager(user ?? _user, _types, _permissionSets, _organizations, _helpDeskModeGroup, _isInConfiguration, _allAttributes);
        }

        /// <summary>
        /// Checks run for the given user until ResetUserContext.
        /// </summary>
        public void SetUserContext(UserDto user)
        {
            if (_savedUser == null)
            {
                _savedUser = _user;
            }

            _user = user ?? new UserDto();
        }

        public void ResetUserContext()
        {
            if (_savedUser != null)
            {
                _user = _savedUser;
                _savedUser = null;
            }
        }

        public void SetMeta(List<IssueTypeDto> types, List<PermissionSetDto> permissionSets)
        {
            _types = types ?? new List<IssueTypeDto>();
            _permissionSets = permissionSets ?? new List<PermissionSetDto>();
        }

        /// <summary>
        /// The set that applies where nothing is configured: project group Everyone holds every role that grants.
        /// </summary>
        public PermissionSetDto GetDefault()
        {
            var set = new PermissionSetDto();
            set.Entity.Id = 0;
            set.Entity.Name = "Default";
            set.Entity.RemoveRoles();

            foreach (Roles role in Enum.GetValues(typeof(Roles)).Cast<Roles>().Distinct())
            {
                if (role == Roles.None || RestrictingRoles.Contains(role))
                {
                    continue;
                }

                set.Entity.AddRole(new PermissionRole { PermissionSetId = 0, Role = (int)role, MemberType = MemberType.ProjectGroup, MemberId = Constants.GlobalGroupEveryone });
            }

            return set;
        }

        private PermissionSet GetPermissionSet(Project project)
        {
            int id = project == null || !project.PermissionId.HasValue ? 0 : project.PermissionId.Value;

            var set = _permissionSets.Find(p => p != null && p.Entity.Id == id);

            return set != null ? set.Entity : GetDefault().Entity;
        }

        private bool HasRole(Project project, Roles role)
        {
            int projectId = project == null ? 0 : project.Id;

            foreach (var permissionRole in GetPermissionSet(project).GetRoles().Where(r => r.Role == (int)role))
            {
                switch (permissionRole.MemberType)
                {
                    case MemberType.User:
                        if (permissionRole.MemberId == UserId) return true;
                        break;
                    case MemberType.GlobalGroup:
                    case MemberType.ProjectGroup:
                        if (IsInGroup(permissionRole.MemberId, projectId)) return true;
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// A granting role holds for administrators and for members of the project's set; a
        /// restricting role holds only for the members it names, never for administrators.
        /// </summary>
        public bool IsInRole(Project project, Roles role)
        {
            if (RestrictingRoles.Contains(role))
            {
                return !IsAdmin && HasRole(project, role);
            }

            return IsAdmin || HasRole(project, role);
        }

        /// <summary>
        /// Membership valid in every project (a membership that names no project).
        /// </summary>
        public bool IsInGroup(int groupId)
        {
            var group = _user.ProjectGroups.Find(g => g.Id == groupId);

            return group != null && group.Members.Any(m => !m.ProjectId.HasValue);
        }

        /// <summary>
        /// Membership in the project or in every project; a null project asks for any membership.
        /// </summary>
        public bool IsInGroup(int groupId, int? projectId)
        {
            var group = _user.ProjectGroups.Find(g => g.Id == groupId);

            if (group == null)
            {
                return false;
            }

            return !projectId.HasValue || group.Members.Any(m => !m.ProjectId.HasValue || m.ProjectId.Value == projectId.Value);
        }

        public bool IsInGroup(GroupType group)
        {
            return IsInGroup((int)group);
        }

        /// <summary>
        /// Shown when no groups are named, or when the user is in one of them for the project.
        /// </summary>
        public bool IsVisible(List<int> projectGroups, int projectId)
        {
            return IsAdmin || projectGroups == null || projectGroups.Count == 0 || projectGroups.Any(g => IsInGroup(g, projectId));
        }

        public bool IsInOrganization(int organizationId)
        {
            return _user.Organizations.Any(o => o.Id == organizationId)
                || _organizations.Any(o => o.Id == organizationId && o.Members.Any(m => m.UserId == UserId));
        }

        /// <summary>
        /// A help-desk user is a non-administrator in the configured help-desk group.
        /// </summary>
        public bool IsHelpdeskUser()
        {
            return _helpDeskModeGroup > 0 && !IsAdmin && IsInGroup(_helpDeskModeGroup, null);
        }

        public bool CanViewProject(Project project)
        {
            if (project == null || project.Id == 0)
            {
                return true;
            }

            return IsInRole(project, Roles.CanViewProject);
        }

        public bool IsProjectReadOnly(Project project)
        {
            if (project == null)
            {
                return false;
            }

            return project.ReadOnly || IsInRole(project, Roles.ReadOnly) || IsInRole(project, Roles.ReadOnlyWithComments);
        }

        public bool CanCreateItem(Project project)
        {
            return CanViewProject(project) && !IsProjectReadOnly(project);
        }

        public bool CanEditItem(Project project)
        {
            return CanViewProject(project) && !IsProjectReadOnly(project);
        }

        public bool CanPerformBulkOperations(Project project)
        {
            return CanEditItem(project) && IsInRole(project, Roles.CanPerformBulkOperations);
        }

        /// <summary>
        /// The user reported, created or is assigned to the item.
        /// </summary>
        private bool IsOwn(IssueDto issue)
        {
            return issue.Entity.ReportedBy == UserId || issue.Entity.Creator == UserId || issue.Entity.GetResources().Contains(UserId);
        }

        /// <summary>
        /// Item visibility holds a project group id; 0 and below (public, system) hide nothing, and
        /// ProjectGroup.ASSIGNEECREATOR shows the item to its reporter, creator and resources only.
        /// </summary>
        private bool IsVisibleItem(IssueDto issue)
        {
            int visibility = issue.Entity.Visibility;

            if (visibility == ProjectGroup.ASSIGNEECREATOR)
            {
                return IsOwn(issue);
            }

            return visibility <= 0 || IsInGroup(visibility, issue.Entity.ProjectId);
        }

        public bool CanSeeItem(Project project, IssueDto issue)
        {
            if (issue == null)
            {
                return false;
            }

            project = project ?? issue.Project;

            if (!CanViewProject(project))
            {
                return false;
            }

            if (IsAdmin)
            {
                return true;
            }

            if (!IsVisibleItem(issue))
            {
                return false;
            }

            if (IsInRole(project, Roles.CanOnlyViewOwnItems) && !IsOwn(issue))
            {
                return false;
            }

            if (IsInRole(project, Roles.CanOnlyViewOwnOrganizationItems)
                && !(issue.Entity.OrganizationId.HasValue && IsInOrganization(issue.Entity.OrganizationId.Value)) && !IsOwn(issue))
            {
                return false;
            }

            return true;
        }

        public bool CanEditItem(IssueDto issue)
        {
            if (issue == null || !CanSeeItem(issue.Project, issue) || !CanEditItem(issue.Project))
            {
                return false;
            }

            return !IsInRole(issue.Project, Roles.CanOnlyAmendOwnItems) || IsOwn(issue);
        }

        public bool CanDeleteItem(IssueDto issue)
        {
            if (issue == null || !CanSeeItem(issue.Project, issue) || !CanEditItem(issue.Project) || !IsInRole(issue.Project, Roles.CanDeleteItem))
            {
                return false;
            }

            return !IsInRole(issue.Project, Roles.CanOnlyDeleteOwnItems) || IsOwn(issue);
        }

        public bool CanSeeComment(IssueComment comment)
        {
            if (comment == null)
            {
                return false;
            }

            return IsAdmin || comment.UserId == UserId || comment.Visibility <= 0 || IsInGroup(comment.Visibility, comment.ProjectId);
        }

        public bool CanSeeComment(IssueDto issue, IssueCommentDto comment)
        {
            return comment != null && CanSeeItem(issue.Project, issue) && CanSeeComment(comment.Entity);
        }

        /// <summary>
        /// Viewing actions need the attribute on the view screen. Changing actions also need an
        /// editable project; read-only-with-comments still allows comments. Deleting a comment needs
        /// CanDeleteComment, or CanOnlyDeleteOwnComment and the user's own comment; editing a comment
        /// needs the user's own comment or CanDeleteComment. Other deletes need the right to edit the item.
        /// </summary>
        public bool CanDoAction(UserAction action, ItemAttributeVisibility attribute, Project project, IssueDto issue, int id = 0)
        {
            project = project ?? (issue == null ? null : issue.Project);

            if (issue == null || !CanSeeItem(project, issue) || !CanSeeAttribute(ItemAction.View, attribute, project, issue))
            {
                return false;
            }

            bool isComment = attribute == ItemAttributeVisibility.Comments || attribute == ItemAttributeVisibility.Comment;

            switch (action)
            {
                case UserAction.All:
                case UserAction.View:
                case UserAction.ListCommentsHistory:
                case UserAction.Search:
                case UserAction.ViewAttachments:
                case UserAction.Anonymous:
                    return true;
            }

            if (!CanViewProject(project) || project.ReadOnly || IsInRole(project, Roles.ReadOnly))
            {
                return false;
            }

            if (IsInRole(project, Roles.ReadOnlyWithComments) && !(isComment && (action == UserAction.Create || action == UserAction.Comment)))
            {
                return false;
            }

            if (isComment && (action == UserAction.Delete || action == UserAction.Edit))
            {
                if (IsAdmin)
                {
                    return true;
                }

                var comment = issue.Comments == null ? null : issue.Comments.Find(c => c.Entity.Id == id);
                bool own = comment != null && comment.Entity.UserId == UserId;

                if (action == UserAction.Edit)
                {
                    return own || IsInRole(project, Roles.CanDeleteComment);
                }

                return (IsInRole(project, Roles.CanDeleteComment) && !IsInRole(project, Roles.CanOnlyDeleteOwnComment))
                    || (own && (IsInRole(project, Roles.CanDeleteComment) || IsInRole(project, Roles.CanOnlyDeleteOwnComment)));
            }

            if (isComment && (action == UserAction.Create || action == UserAction.Comment))
            {
                return true;
            }

            return CanEditItem(issue);
        }

        private IssueTypeDto GetType(int typeId)
        {
            return _types.Find(t => t != null && t.Entity.Id == typeId);
        }

        private static List<ScreenField> GetScreen(IssueTypeDto type, ItemAction action)
        {
            if (type == null || type.Entity.Screen == null)
            {
                return null;
            }

            switch (action)
            {
                case ItemAction.Create:
                    return type.Entity.Screen.Create;
                case ItemAction.Edit:
                case ItemAction.Transition:
                    return type.Entity.Screen.Edit;
                default:
                    return type.Entity.Screen.View;
            }
        }

        private static bool IsAttribute(ScreenField field, ItemAttributeVisibility attribute)
        {
            ItemAttributeVisibility value;

            return field.Type == ScreenField.FieldType.Internal && Enum.TryParse(field.Id, true, out value) && value == attribute;
        }

        private static bool IsCustom(ScreenField field, string id)
        {
            return field.Type != ScreenField.FieldType.Internal && string.Equals(field.Id, id, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool CanSeeField(ScreenField field, IEnumerable<int> projectIds)
        {
            if (field.ProjectGroups == null || field.ProjectGroups.Count == 0 || IsAdmin)
            {
                return true;
            }

            var ids = projectIds == null ? new List<int>() : projectIds.ToList();

            if (ids.Count == 0)
            {
                return field.ProjectGroups.Any(g => IsInGroup(g, null));
            }

            return field.ProjectGroups.Any(g => ids.Any(p => IsInGroup(g, p)));
        }

        /// <summary>
        /// A screen with no fields shows everything; otherwise the field must be on it and visible
        /// to one of the user's groups in the project.
        /// </summary>
        private bool CanSeeOnScreen(List<ScreenField> screen, Func<ScreenField, bool> match, int projectId)
        {
            if (_allAttributes || _isInConfiguration || screen == null || screen.Count == 0)
            {
                return true;
            }

            var field = screen.FirstOrDefault(match);

            return field != null && CanSeeField(field, new[] { projectId });
        }

        public bool CanSeeAttribute(ItemAction action, ItemAttributeVisibility attribute, Project project, IssueDto issue)
        {
            if (issue == null)
            {
                return CanSeeAttribute(attribute, project);
            }

            int projectId = project != null ? project.Id : issue.Entity.ProjectId;

            return CanSeeOnScreen(GetScreen(GetType(issue.Entity.TypeId), action), f => IsAttribute(f, attribute), projectId);
        }

        public bool CanSeeAttribute(ItemAction action, ScreenField field, Project project, IssueDto issue)
        {
            if (field == null)
            {
                return false;
            }

            return _allAttributes || CanSeeField(field, new[] { project != null ? project.Id : issue.Entity.ProjectId });
        }

        /// <summary>
        /// Visible on the view screen of any type of the project's template.
        /// </summary>
        public bool CanSeeAttribute(ItemAttributeVisibility attribute, Project project)
        {
            var types = GetProjectTypes(project);

            if (types.Count == 0)
            {
                return true;
            }

            return types.Any(t => CanSeeOnScreen(GetScreen(t, ItemAction.View), f => IsAttribute(f, attribute), project.Id));
        }

        /// <summary>
        /// Among the given (combined) fields, the attribute is visible in one of the projects.
        /// </summary>
        public bool CanSeeAttribute(List<ScreenField> fields, ItemAttributeVisibility attribute, List<int> projectIds)
        {
            if (_allAttributes || fields == null || fields.Count == 0)
            {
                return true;
            }

            var field = fields.FirstOrDefault(f => IsAttribute(f, attribute));

            return field != null && CanSeeField(field, projectIds);
        }

        public bool CanSeeAttributeInAllTypes(ItemAttributeVisibility attribute, Project project)
        {
            return CanSeeAttributeInAllTypes(attribute, project, GetProjectTypes(project));
        }

        /// <summary>
        /// The same check for the project's types among typeIds; an empty list means all of them.
        /// </summary>
        public bool CanSeeAttributeInAllTypes(ItemAttributeVisibility attribute, Project project, List<int> typeIds)
        {
            List<IssueTypeDto> types = GetProjectTypes(project);

            if (types != null && typeIds != null && typeIds.Count > 0)
            {
                types = types.FindAll(t => typeIds.Contains(t.Entity.Id));
            }

            return CanSeeAttributeInAllTypes(attribute, project, types);
        }

        public bool CanSeeAttributeInAllTypes(ItemAttributeVisibility attribute, Project project, List<IssueTypeDto> types)
        {
            int projectId = project == null ? 0 : project.Id;

            return types == null || types.All(t => CanSeeOnScreen(GetScreen(t, ItemAction.View), f => IsAttribute(f, attribute), projectId));
        }

        public bool CanSeeCustom(ItemAction action, string id, Project project, IssueDto issue)
        {
            int projectId = project != null ? project.Id : issue.Entity.ProjectId;

            return CanSeeOnScreen(GetScreen(GetType(issue.Entity.TypeId), action), f => IsCustom(f, id), projectId);
        }

        public bool CanSeeCustom(List<ScreenField> fields, string id, List<int> projectIds)
        {
            if (_allAttributes || fields == null || fields.Count == 0)
            {
                return true;
            }

            var field = fields.FirstOrDefault(f => IsCustom(f, id));

            return field != null && CanSeeField(field, projectIds);
        }

        public bool CanSeeCustom(List<ScreenField> fields, string id, int projectId)
        {
            return CanSeeCustom(fields, id, new List<int> { projectId });
        }

        /// <summary>
        /// A type allows an action in a project when its screen for that action is empty or shows
        /// the user at least one field.
        /// </summary>
        public bool CanDoItemTypeAction(ItemAction action, IssueTypeDto type, int projectId)
        {
            var screen = GetScreen(type, action);

            return _allAttributes || screen == null || screen.Count == 0 || screen.Any(f => CanSeeField(f, new[] { projectId }));
        }

        public bool CanSeeType(IssueTypeDto type, int projectId)
        {
            return CanDoItemTypeAction(ItemAction.View, type, projectId);
        }

        public bool IsFieldRequired(ItemAction action, IssueDto issue, ItemAttributeVisibility attribute)
        {
            var screen = GetScreen(GetType(issue.Entity.TypeId), action);
            var field = screen == null ? null : screen.FirstOrDefault(f => IsAttribute(f, attribute));

            return field != null && field.Required;
        }

        /// <summary>
        /// Position of the field on the type's screen; fields that are not on it sort last.
        /// </summary>
        public int GetOrder(ItemAction action, ItemAttributeVisibility attribute, IssueDto issue)
        {
            return GetOrder(GetScreen(GetType(issue.Entity.TypeId), action), f => IsAttribute(f, attribute));
        }

        public int GetOrder(ItemAction action, string id, IssueDto issue)
        {
            return GetOrder(GetScreen(GetType(issue.Entity.TypeId), action), f => IsCustom(f, id));
        }

        private static int GetOrder(List<ScreenField> screen, Func<ScreenField, bool> match)
        {
            var field = screen == null ? null : screen.FirstOrDefault(match);

            return field == null ? Int32.MaxValue : field.Sequence;
        }

        private List<IssueTypeDto> GetProjectTypes(Project project)
        {
            if (project == null)
            {
                return new List<IssueTypeDto>();
            }

            return _types.FindAll(t => t != null && t.Entity.TemplateId == project.TemplateId);
        }

        /// <summary>
        /// Administration areas need a global administrator or a project administrator; the other
        /// areas need a project the user can view.
        /// </summary>
        public bool CanSeeArea(AreaVisibility area, ProjectDto project)
        {
            if (IsAdmin)
            {
                return true;
            }

            var entity = project == null ? null : project.Entity;

            switch (area)
            {
                case AreaVisibility.Administration:
                case AreaVisibility.EmailTemplates:
                case AreaVisibility.Settings:
                    return entity != null && entity.Id > 0 && (IsInRole(entity, Roles.Admin) || IsInRole(entity, Roles.ManageProject));
            }

            return CanViewProject(entity);
        }

        /// <summary>
        /// A page in the project's template menu shows to the groups the menu entry names.
        /// </summary>
        public bool CanSeePage(ProjectTemplatePageType pageType, ProjectDto project)
        {
            if (project == null)
            {
                return true;
            }

            if (!CanViewProject(project.Entity))
            {
                return false;
            }

            var menu = project.Template == null || project.Template.Template == null ? null : project.Template.Menu;
            var item = menu == null ? null : menu.Find(m => m.PageType == pageType);

            return item == null || IsVisible(item.ProjectGroups, project.Entity.Id);
        }
    }
}
