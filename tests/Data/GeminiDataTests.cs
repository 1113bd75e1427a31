/*
 * Integration tests of the data layer's mappings and repositories on the test database. One test
 * queries a row of every mapped class under the application's namespace prefix. Another takes an
 * item and its comment through save, read, update and delete. The last checks that user names are
 * unique regardless of case. Dispose closes the session after each test.
 */
using System;
using System.Linq;
using Solvalix.Foundation.Commons.Exceptions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.Issues;
using Solvalix.Gemini.Data.Users;
using Xunit;

namespace Gemini.Tests.Data
{
    /// <summary>
    /// The data part (003) on gemini_test: its embedded mappings against the loaded schema, and its repositories.
    /// </summary>
    public class GeminiDataTests : IDisposable
    {
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void Every_mapped_class_of_the_data_part_can_be_queried()
        {
            var session = new SessionManager().GetSession();
            // Entity names come from the session factory's class metadata. They are filtered to
            // the application's own prefix, so only those classes are checked.
            var entities = session.SessionFactory.GetAllClassMetadata().Values
                .Select(m => m.EntityName)
                .Where(n => n.StartsWith("Solvalix.Gemini."))
                .ToList();

            // Keeps the test from passing vacuously if no mapping under the prefix was loaded.
            Assert.NotEmpty(entities);

            foreach (var entity in entities)
            {
                try
                {
                    // Fetching one row is enough to make the database run the mapped select, so a
                    // column or table mismatch throws here.
                    session.CreateCriteria(entity).SetMaxResults(1).List();
                }
                catch (Exception ex)
                {
                    // Rethrows with the entity name in front, so the output names the class that
                    // failed.
                    throw new Exception(entity + ": " + ex.Message, ex);
                }
            }
        }

        [Fact]
        public void An_item_with_a_comment_is_saved_read_updated_and_deleted_through_IssueRepository()
        {
            var issues = new IssueRepository();
            var comments = new IssueCommentRepository();

            // Refers to project 1 and user 1, which the test database is expected to hold already.
            var issue = issues.Save(new Issue { ProjectId = 1, Title = "Printer on fire", Description = "Smoke rises", ReportedBy = 1 });
            comments.Save(new IssueComment { IssueId = issue.Id, ProjectId = 1, UserId = 1, Comment = "Water brought" });

            var loaded = issues.Get(issue.Id);
            Assert.Equal("Printer on fire", loaded.Title);
            Assert.Equal("Water brought", comments.GetAll(issue.Id).Single().Comment);

            loaded.Title = "Printer put out";
            issues.SaveOrUpdate(loaded);
            Assert.Equal("Printer put out", issues.Get(issue.Id).Title);

            // The empty comment list after the delete shows the item's comment went with it.
            issues.Delete(issue.Id);
            Assert.Null(issues.Get(issue.Id));
            Assert.Empty(comments.GetAll(issue.Id));
        }

        [Fact]
        public void A_second_user_with_the_same_user_name_in_any_case_is_a_duplicate_key()
        {
            var users = new UserRepository();
            // A name unique to this run, so the first save does not clash with rows from earlier
            // runs.
            var name = "user" + Guid.NewGuid().ToString("N");

            users.Save(new User { Username = name, Firstname = "First", Surname = "User" });

            // Only the letter case differs, yet the save fails, so the uniqueness check ignores
            // case.
            Assert.Throws<DuplicateKeyException>(() => users.Save(new User { Username = name.ToUpperInvariant(), Firstname = "Second", Surname = "User" }));
        }
    }
}
