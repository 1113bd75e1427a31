/*
 * Tests the data layer against the gemini_test database. The first test opens one row of every
 * mapped class to check the mappings against the schema. The others go through the repositories
 * for items, comments, users and versions, and use the seeded admin (id 1) and project 1. Names
 * and search words carry a GUID, so rows left by earlier runs do not affect the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Exceptions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Data.Issues;
using Solvalix.Gemini.Data.Projects;
using Solvalix.Gemini.Data.Users;
using Xunit;

namespace Gemini.Tests.Data
{
    /// <summary>
    /// The data part (003) on gemini_test: its embedded mappings against the loaded schema, and its repositories.
    /// </summary>
    public class GeminiDataTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance for each test and disposes it afterwards, so the session is
        /// closed after every test.
        /// </summary>
        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        [Fact]
        public void Every_mapped_class_of_the_data_part_can_be_queried()
        {
            var session = new SessionManager().GetSession();
            // Only entity names in the Solvalix.Gemini namespace are kept, which leaves out
            // classes mapped from other assemblies.
            var entities = session.SessionFactory.GetAllClassMetadata().Values
                .Select(m => m.EntityName)
                .Where(n => n.StartsWith("Solvalix.Gemini."))
                .ToList();

            Assert.NotEmpty(entities);

            foreach (var entity in entities)
            {
                try
                {
                    // Asking for at most one row is enough to make the database resolve every
                    // table and column the mapping names.
                    session.CreateCriteria(entity).SetMaxResults(1).List();
                }
                catch (Exception ex)
                {
                    // Adds the entity name so the failing class can be seen. The first failure
                    // ends the loop.
                    throw new Exception(entity + ": " + ex.Message, ex);
                }
            }
        }

        [Fact]
        public void An_item_with_a_comment_is_saved_read_updated_and_deleted_through_IssueRepository()
        {
            var issues = new IssueRepository();
            var comments = new IssueCommentRepository();

            // Project 1 and user 1 are assumed to be present in the seeded database.
            var issue = issues.Save(new Issue { ProjectId = 1, Title = "Printer on fire", Description = "Smoke rises", ReportedBy = 1 });
            comments.Save(new IssueComment { IssueId = issue.Id, ProjectId = 1, UserId = 1, Comment = "Water brought" });

            var loaded = issues.Get(issue.Id);
            Assert.Equal("Printer on fire", loaded.Title);
            Assert.Equal("Water brought", comments.GetAll(issue.Id).Single().Comment);

            loaded.Title = "Printer put out";
            issues.SaveOrUpdate(loaded);
            Assert.Equal("Printer put out", issues.Get(issue.Id).Title);

            issues.Delete(issue.Id);
            Assert.Null(issues.Get(issue.Id));
            // Deleting the item must also remove its comments.
            Assert.Empty(comments.GetAll(issue.Id));
        }

        [Fact]
        public void A_second_user_with_the_same_user_name_in_any_case_is_a_duplicate_key()
        {
            var users = new UserRepository();
            var name = "user" + Guid.NewGuid().ToString("N");

            users.Save(new User { Username = name, Firstname = "First", Surname = "User" });

            // The upper-case copy of the name must be refused, so user names are unique without
            // regard to case.
            Assert.Throws<DuplicateKeyException>(() => users.Save(new User { Username = name.ToUpperInvariant(), Firstname = "Second", Surname = "User" }));
        }

        /// <summary>
        /// The seeded admin (id 1) in the Everyone group (1), as UserManager's conversion adds it.
        /// </summary>
        private static UserContext AdminContext()
        {
            var context = new UserContext { User = new UserDto(new UserRepository().Get(1)) };
            // Group 1 is added by hand because the user is built here and not through UserManager.
            context.User.ProjectGroups.Add(new ProjectGroup { Id = 1 });
            return context;
        }

        [Fact]
        public void Items_filtered_by_comment_text_and_by_keywords_match_each_on_its_own_words()
        {
            // Eight hex characters from a new GUID, so only this run's items can match.
            var word = Guid.NewGuid().ToString("N").Substring(0, 8);
            var issues = new IssueRepository { Context = AdminContext() };
            var comments = new IssueCommentRepository();

            var printer = issues.Save(new Issue { ProjectId = 1, Title = "Printer-" + word, ReportedBy = 1 });
            var scanner = issues.Save(new Issue { ProjectId = 1, Title = "Scanner-" + word, ReportedBy = 1 });
            comments.Save(new IssueComment { IssueId = printer.Id, ProjectId = 1, UserId = 1, Comment = "Toner-" + word });
            comments.Save(new IssueComment { IssueId = scanner.Id, ProjectId = 1, UserId = 1, Comment = "Toner-" + word });
            // The session is closed after saving, so the filtered query that follows runs in a new
            // session.
            new SessionManager().CloseSession();

            // The filter text is lower case while the stored text is capitalised, so the match
            // must ignore case. Both items have the comment, but only the printer matches the
            // keywords, which leaves a single item.
            var filter = new IssuesFilter { Comments = "toner-" + word, SearchKeywords = "printer-" + word };
            filter.ProjectsIn.Add(1);

            Assert.Equal(new[] { printer.Id }, issues.GetFiltered(filter, new List<CustomField>(), new List<int>()).Select(i => i.Id));
        }

        [Fact]
        public void A_version_burnup_counts_the_estimate_of_closed_items_only_as_closed()
        {
            var versions = new VersionRepository { Context = AdminContext() };
            var issues = new IssueRepository();

            // The type is fully qualified because System.Version is also in scope.
            var version = versions.Save(new Solvalix.Gemini.Commons.Entity.Version { ProjectId = 1, Name = "Burnup " + Guid.NewGuid().ToString("N") });
            issues.Save(new Issue { ProjectId = 1, Title = "Open work", ReportedBy = 1, StatusId = 1, FixedInVersionId = version.Id, EstimatedHours = 5 });
            // Totals: 5 hours open plus 3 closed gives 8 estimated, of which 3 are closed.
            issues.Save(new Issue { ProjectId = 1, Title = "Done work", ReportedBy = 1, StatusId = 2, ClosedDate = DateTime.Now, FixedInVersionId = version.Id, EstimatedHours = 3 });
            new SessionManager().CloseSession();

            // Asks for two dates, today and tomorrow, and takes the last point. TimeTracking
            // counts hours.
            var burnup = versions.GetVersionBurnupData(1, version.Id, new List<DateTime> { DateTime.Today, DateTime.Today.AddDays(1) }, CountTypes.TimeTracking, false).Last();

            Assert.Equal(8, burnup.TotalEstimatedHours);
            Assert.Equal(3, burnup.ClosedEstimatedHours);
        }
    }
}
