/*
 * Builds a board over a new project whose three items are 30, 60 and 90 percent complete. It
 * checks the one column that holds them: a count of 3 and a Complete of 60, the average (30 + 60 +
 * 90) / 3, where a sum would give 180. It runs once with no rows and once with rows by type. The
 * project is deleted in the finally block.
 */
using System;
using System.Linq;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// The board's column totals on gemini_test, as PlannerManager builds them for the board of a project of the seeded
    /// template (columns by status), with and without rows (by type).
    /// </summary>
    public class PlannerManagerTests : ManagerTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("Type")]
        public void A_columns_complete_is_the_average_of_its_items_percent_complete(string rows)
        {
            var admin = new UserRepository().Get(1);
            var code = "PM" + new Random().Next(1000, 9999);
            var project = Manager<ProjectManager>(admin).Create(new Project { Code = code, Name = "Board " + code, TemplateId = 1, LeadId = 1 });
            try
            {
                var issues = Manager<IssueManager>(admin);
                foreach (var complete in new[] { 30, 60, 90 })
                {
                    // No status is set on the items, and the test needs all three to land in one
                    // column of the first row.
                    issues.Create(new Issue { ProjectId = project.Entity.Id, Title = complete + "% done", PercentComplete = complete }, false);
                }

                // The model holds the board options as strings. Axis1 "Status" gives the columns.
                // Axis2Selected is the value under test: "" for no rows, "Type" for rows by type.
                var model = new PlannerModel { Axis1Selected = "Status", Axis1Sort = "asc", Axis2Selected = rows, Axis2Sort = "asc", OrderBySelected = "Revised",
                    OrderBySort = "desc", ThenBySelected = "", ThenBySort = "asc", ColorBySelected = "Type", DateRangeSelected = "AsIs", TottingModeSelected = "Count",
                    SwimLaneLimits = 10, PlannerLevel = 2 };
                // The planner takes the issue manager's cache, user context and data context, so
                // it reads the items just created in the same session.
                var planner = new PlannerManager(issues.Cache, issues.UserContext, issues.GeminiContext, model);
                planner.UserContext.Project = project;
                planner.UserContext.Card = new NavigationCard();
                // The project and a blank card are set on the context before the board data is
                // built, and ColumnInfoForRow is read only after this call.
                planner.GetSequencedIssueData();

                // Single fails if no column, or more than one column, of row 0 holds items, so
                // this also asserts that the three items were not split.
                var open = planner.ColumnInfoForRow(0).Single(c => c.Count > 0);
                Assert.Equal(3, open.Count);
                Assert.Equal(60, open.Complete);
            }
            finally
            {
                Manager<ProjectManager>(admin).Delete(project.Entity.Id);
            }
        }
    }
}
