/*
 * Unit tests of PermissionsManager, built in memory from one user, one permission set and optional
 * item types, with no organizations. User gives user 5 the global Everyone group plus group 10 in
 * project 1 only. Set gathers roles into set 3, which both projects use, and Item builds item 100
 * of type 20 in a given project. Each test grants roles to a group or to the user directly. It
 * then checks project access, item visibility, attribute screens or comment deletion. Some checks
 * are repeated on a global administrator made with Copy.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons;
using Xunit;

namespace Gemini.Tests.Commons
{
    public class PermissionsManagerTests
    {
        private const int UserId = 5;
        private const int Developers = 10;
        /// <summary>
        /// Both projects point at this set, and every role that Role builds carries it.
        /// </summary>
        private const int SetId = 3;

        // Project 1 and 2 share permission set 3; the user is a developer in project 1 only.
        private static readonly Project Project1 = new Project { Id = 1, PermissionId = SetId, TemplateId = 7 };
        private static readonly Project Project2 = new Project { Id = 2, PermissionId = SetId, TemplateId = 7 };

        private static UserDto User(bool admin = false)
        {
            var user = new UserDto(new User { Id = UserId }) { IsGlobalAdmin = admin };
            // Everyone is a membership with no project id, so it applies in both projects; group
            // 10 applies only in project 1.
            user.ProjectGroups.Add(Group(Constants.GlobalGroupEveryone, null));
            user.ProjectGroups.Add(Group(Developers, Project1.Id));
            return user;
        }

        private static ProjectGroup Group(int id, int? projectId)
        {
            // Each group holds a single membership row that links user 5 to it within the given
            // project scope.
            return new ProjectGroup { Id = id, Members = new List<ProjectGroupMembership> { new ProjectGroupMembership { ProjectGroupId = id, ProjectId = projectId, UserId = UserId } } };
        }

        private static PermissionSetDto Set(params PermissionRole[] roles)
        {
            var set = new PermissionSetDto();
            set.Entity.Id = SetId;
            foreach (var role in roles) set.Entity.AddRole(role);
            return set;
        }

        private static PermissionRole Role(Roles role, MemberType type, int member)
        {
            return new PermissionRole { PermissionSetId = SetId, Role = (int)role, MemberType = type, MemberId = member };
        }

        private static PermissionsManager Manager(UserDto user, PermissionSetDto set, params IssueTypeDto[] types)
        {
            // Only the given set is passed, so any project with PermissionId 3 takes its roles
            // from it.
            return new PermissionsManager(user, new List<IssueTypeDto>(types), new List<PermissionSetDto> { set }, new List<Organization>(), 0);
        }

        private static IssueDto Item(Project project, int reportedBy, int visibility = 1)
        {
            // ReportedBy and Creator are both the given user, so checks on own items turn on this
            // one argument. Passing a group id as visibility restricts the item to that group.
            return new IssueDto(new Issue { Id = 100, ProjectId = project.Id, ReportedBy = reportedBy, Creator = reportedBy, Visibility = visibility, TypeId = 20 }, project);
        }

        [Fact]
        public void Project_roles_hold_for_the_groups_the_user_has_in_that_project()
        {
            // CanViewProject goes to group 10, which the user has only in project 1. CanDeleteItem
            // goes to user 5 directly, so it holds in either project of the set.
            var set = Set(Role(Roles.CanViewProject, MemberType.ProjectGroup, Developers), Role(Roles.CanDeleteItem, MemberType.User, UserId));
            var manager = Manager(User(), set);

            Assert.True(manager.CanViewProject(Project1));
            // Project 2 shares the set, but the user has no group 10 membership there.
            Assert.False(manager.CanViewProject(Project2));
            Assert.True(manager.IsInRole(Project2, Roles.CanDeleteItem));
            Assert.False(manager.IsInRole(Project1, Roles.CanManageVersions));

            // Copy builds a manager for another user with the same types and sets. The
            // administrator passes both checks the regular user failed.
            var admin = manager.Copy(User(admin: true));
            Assert.True(admin.CanViewProject(Project2));
            Assert.True(admin.IsInRole(Project1, Roles.CanManageVersions));
        }

        [Fact]
        public void Items_are_hidden_by_their_visibility_group_and_by_own_items_only()
        {
            // Everyone may view both projects, but members of group 10, which the user is in for
            // project 1, only see their own items.
            var set = Set(Role(Roles.CanViewProject, MemberType.ProjectGroup, Constants.GlobalGroupEveryone),
                Role(Roles.CanOnlyViewOwnItems, MemberType.ProjectGroup, Developers));
            var manager = Manager(User(), set);

            Assert.True(manager.CanSeeItem(Project1, Item(Project1, UserId)));
            // In project 1 the own-items role applies, so an item reported by user 6 is hidden.
            Assert.False(manager.CanSeeItem(Project1, Item(Project1, 6)));
            // In project 2 the user is not in group 10, so another user's item shows. It is hidden
            // once its visibility is restricted to group 10.
            Assert.True(manager.CanSeeItem(Project2, Item(Project2, 6)));
            Assert.False(manager.CanSeeItem(Project2, Item(Project2, 6, visibility: Developers)));
            Assert.False(manager.CanEditItem(Item(Project1, 6)));

            // No restricting role applies to an administrator.
            Assert.True(manager.Copy(User(admin: true)).CanSeeItem(Project1, Item(Project1, 6)));
        }

        [Fact]
        public void A_project_without_a_permission_set_gets_the_default_granting_roles()
        {
            // The empty set is never consulted, because project 9 has no PermissionId. The default
            // roles it gets grant viewing and deleting but not read-only.
            var manager = Manager(User(), Set());
            var open = new Project { Id = 9 };

            Assert.True(manager.CanViewProject(open));
            Assert.True(manager.CanDeleteItem(Item(open, 6)));
            Assert.False(manager.IsInRole(open, Roles.ReadOnly));
            Assert.False(manager.IsProjectReadOnly(open));
        }

        [Fact]
        public void Attributes_show_where_the_type_screen_lists_them_for_the_users_groups()
        {
            // Type 20 is the TypeId that Item gives every item, and its template 7 matches both
            // projects, so this type's screens decide attribute visibility.
            var type = new IssueTypeDto(new IssueType { Id = 20, TemplateId = 7 });
            type.Entity.Screen.View.Add(new ScreenField { Id = "Title", Type = ScreenField.FieldType.Internal });
            // Description is listed for viewing only for group 10, with the enum value as text for
            // its field id.
            type.Entity.Screen.View.Add(new ScreenField { Id = ((int)ItemAttributeVisibility.Description).ToString(), Type = ScreenField.FieldType.Internal, ProjectGroups = new List<int> { Developers } });
            type.Entity.Screen.Edit.Add(new ScreenField { Id = "Title", Type = ScreenField.FieldType.Internal, Required = true });
            var set = Set(Role(Roles.CanViewProject, MemberType.ProjectGroup, Constants.GlobalGroupEveryone));
            var manager = Manager(User(), set, type);

            Assert.True(manager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.Title, Project2, Item(Project2, 6)));
            // Description shows in project 1, where the user is in group 10, and is hidden in
            // project 2.
            Assert.True(manager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.Description, Project1, Item(Project1, 6)));
            Assert.False(manager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.Description, Project2, Item(Project2, 6)));
            // Status appears on no screen of this type, so it can be neither seen nor set on
            // create.
            Assert.False(manager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.Status, Project1, Item(Project1, 6)));
            Assert.True(manager.IsFieldRequired(ItemAction.Edit, Item(Project1, 6), ItemAttributeVisibility.Title));
            Assert.False(manager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Status, Project1, Item(Project1, 6)));
        }

        [Fact]
        public void Only_own_comments_can_be_deleted_under_the_own_comment_role()
        {
            // Everyone may view, and user 5 may delete only comments they wrote.
            var set = Set(Role(Roles.CanViewProject, MemberType.ProjectGroup, Constants.GlobalGroupEveryone),
                Role(Roles.CanOnlyDeleteOwnComment, MemberType.User, UserId));
            var item = Item(Project1, 6);
            // Comment 1 is by user 5 and comment 2 by user 6. The last argument of CanDoAction
            // selects the comment by id.
            item.Comments.Add(new IssueCommentDto(new IssueComment { Id = 1, UserId = UserId }));
            item.Comments.Add(new IssueCommentDto(new IssueComment { Id = 2, UserId = 6 }));
            var manager = Manager(User(), set);

            Assert.True(manager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Comments, Project1, item, 1));
            Assert.False(manager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Comments, Project1, item, 2));
            // The own-comment role limits only deleting, so adding a comment is still allowed.
            Assert.True(manager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Comments, Project1, item));
        }
    }
}
