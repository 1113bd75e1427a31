/*
 * Integration tests that run the project and item business classes against the test database,
 * signed in as the user with id 1. The constructor builds one user context, and both business
 * classes share it. Each test creates a project with a random code and creates items through the
 * business layer. It then closes the session before reading back, so the assertions see what a new
 * session loads rather than the objects that did the writing. Dispose closes the session after
 * every test.
 */
using System;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.Issues;
using Solvalix.Gemini.Data.Projects;
using Solvalix.Gemini.Data.Users;
using Xunit;

namespace Gemini.Tests.Business
{
    /// <summary>
    /// 010's business classes over 003's repositories on gemini_test, built and called as 007's
    /// container and managers do (ProjectManager.Create, IssueManager.Create).
    /// </summary>
    public class ProjectsIssuesTests : IDisposable
    {
        /// <summary>
        /// Shared by both business classes, so the items they create are attributed to this user.
        /// </summary>
        private readonly UserContext _context;
        private readonly Projects _projects;
        private readonly Issues _issues;

        public ProjectsIssuesTests()
        {
            // The seeded admin (id 1) signs in, as Global.asax's BuildUserContext does.
            _context = new UserContext { User = new UserDto(new Users(new UserRepository()).Get(1)) };
            _projects = new Projects(new ProjectRepository(), _context);
            _issues = new Issues(new IssueRepository(), new IssueAttachmentRepository(), new IssueTimeTrackingRepository(), _context);
        }

        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        private Project NewProject()
        {
            // Takes ten upper-case hex characters of a new GUID, such as "3F2A9C0B1D", so each run
            // gets a different project code.
            var code = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            return _projects.Create(new Project { Code = code, Name = "Project " + code, LeadId = _context.User.Entity.Id });
        }

        [Fact]
        public void Creates_a_project_and_an_item_with_its_resources()
        {
            var project = NewProject();
            // FixedInVersionId 0 goes in and is expected back as null. Resources "|1|" is a pipe
            // list naming user 1, which is checked below as one link row.
            var item = new Issue { ProjectId = project.Id, Title = "First item", Creator = _context.User.Entity.Id, FixedInVersionId = 0, Resources = "|1|" };

            var created = _issues.Create(item);
            new SessionManager().CloseSession();

            Assert.Equal(project.Id, _projects.Get(project.Code).Id);
            var loaded = _issues.Get(created.Id);
            Assert.Equal("First item", loaded.Title);
            Assert.Equal(project.Id, loaded.ProjectId);
            Assert.Equal(1, loaded.Creator);
            Assert.Null(loaded.FixedInVersionId);
            // Counts the link rows directly in SQL, because the check is on the stored resource
            // table rather than on the item entity.
            Assert.Equal(1L, new SessionManager().GetSession().CreateSQLQuery("select count(*) from gemini_issueresources where issueid = :id and userid = 1")
                .SetInt32("id", created.Id).UniqueResult<long>());
        }

        [Fact]
        public void A_sub_item_marks_its_parent_and_extends_the_hierarchy_key()
        {
            var project = NewProject();
            var parent = _issues.Create(new Issue { ProjectId = project.Id, Title = "Parent" });
            var child = _issues.Create(new Issue { ProjectId = project.Id, Title = "Child", ParentIssueId = parent.Id });
            var grandchild = _issues.Create(new Issue { ProjectId = project.Id, Title = "Grandchild", ParentIssueId = child.Id });
            new SessionManager().CloseSession();

            Assert.True(_issues.Get(parent.Id).IsParent);
            // A child's key is its ancestors' ids wrapped in pipes. With parent 12 and child 13,
            // the child gets "|12|" and the grandchild "|12|13|".
            Assert.Equal(string.Format("|{0}|", parent.Id), _issues.Get(child.Id).HierarchyKey);
            Assert.Equal(string.Format("|{0}|{1}|", parent.Id, child.Id), _issues.Get(grandchild.Id).HierarchyKey);
            // No Creator was set on these items, so getting 1 shows it was taken from the
            // signed-in user.
            Assert.Equal(1, _issues.Get(grandchild.Id).Creator);
        }
    }
}
