/*
 * Checks, for each of five due-date system filters, that the in-memory check and the database
 * query agree on every item. The test creates a project of its own with eight items, due from
 * three days ago to thirty days ahead, and lists what the filter returns from the database. It
 * then asks IsItemInFilter about each item and compares the two answers item by item. The project
 * is deleted afterwards, whether the assertions pass or not.
 */
using System;
using System.Linq;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure.Managers;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// ItemFilterManager.IsItemInFilter on gemini_test (the check that marks a workspace's badge when an item changes),
    /// against the items that the same filter lists from the database.
    /// </summary>
    public class ItemFilterManagerTests : ManagerTests
    {
        [Theory]
        [InlineData(IssuesFilter.SystemFilterTypes.Overdue)]
        [InlineData(IssuesFilter.SystemFilterTypes.DueToday)]
        [InlineData(IssuesFilter.SystemFilterTypes.DueTomorrow)]
        [InlineData(IssuesFilter.SystemFilterTypes.DueNextWeek)]
        [InlineData(IssuesFilter.SystemFilterTypes.DueNextMonth)]
        public void A_due_date_filter_takes_in_memory_the_items_it_lists(IssuesFilter.SystemFilterTypes due)
        {
            var admin = new UserRepository().Get(1);
            var code = "IF" + new Random().Next(1000, 9999);
            var project = Manager<ProjectManager>(admin).Create(new Project { Code = code, Name = "Due " + code, TemplateId = 1, LeadId = 1 });
            try
            {
                var issues = Manager<IssueManager>(admin);
                // The offsets sit on both sides of today and across the next week and month. Each
                // date is a UTC midnight; for example, -3 gives midnight UTC three days ago. Each
                // item is read back with Get, so the in-memory check sees the stored item.
                var items = new[] { -3, -1, 0, 1, 2, 7, 8, 30 }.Select(days => issues.Create(new Issue { ProjectId = project.Entity.Id, Title = "Due in " + days,
                    DueDate = DateTime.UtcNow.Date.AddDays(days) }, false).Entity.Id).Select(id => issues.Get(id)).ToList();

                // Projects limits the database list to this test's project, so items of other
                // projects cannot enter the comparison.
                var filter = new IssuesFilter { Projects = project.Entity.Id.ToString(), SystemFilter = due };
                var listed = issues.GetFiltered(filter, false).Select(i => i.Id).ToList();

                var filters = Manager<ItemFilterManager>(admin);
                // Both sides are sequences of booleans in the order of the offsets, so a failure
                // shows which due date the two checks disagree on.
                Assert.Equal(items.Select(i => listed.Contains(i.Id)), items.Select(i => filters.IsItemInFilter(i, filter)));
            }
            finally
            {
                Manager<ProjectManager>(admin).Delete(project.Entity.Id);
            }
        }
    }
}
