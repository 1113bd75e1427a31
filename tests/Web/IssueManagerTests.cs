using System;
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models.Admin;
using Xunit;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// Closed and resolved dates on gemini_test, as IssueManager.Update stores them for a user whose time zone is not
    /// UTC: the item page hands Update the item as Get gave it (dates in the user's zone); and the status an item
    /// keeps when it moves to a project of another template.
    /// </summary>
    public class IssueManagerTests : ManagerTests
    {
        [Fact]
        public void Closing_and_resolving_an_item_stores_the_time_in_utc_and_a_later_edit_keeps_it()
        {
            var admin = new UserRepository().Get(1);
            admin.Timezone = "Asia/Tokyo"; // UTC+9 all year
            var code = "CD" + new Random().Next(1000, 9999);
            var project = Manager<ProjectManager>(admin).Create(new Project { Code = code, Name = "Dates " + code, TemplateId = 1, LeadId = 1 });
            try
            {
                var issues = Manager<IssueManager>(admin);
                var meta = Manager<MetaManager>(admin);
                var id = issues.Create(new Issue { ProjectId = project.Entity.Id, Title = "Closed in Tokyo" }, false).Entity.Id;

                var before = DateTime.UtcNow.AddMinutes(-1);
                var item = issues.Get(id).Entity;
                item.StatusId = meta.StatusGetAll(1).Find(s => s.Entity.IsFinal).Entity.Id;
                item.ResolutionId = meta.ResolutionGetAll(1).Find(r => r.IsResolved).Id;
                issues.Update(item);
                new SessionManager().CloseSession();

                var stored = _context.Issues.Get(id);
                Assert.InRange(stored.ClosedDate.Value, before, DateTime.UtcNow.AddMinutes(1));
                Assert.InRange(stored.ResolvedDate.Value, before, DateTime.UtcNow.AddMinutes(1));

                // A later edit of the closed item (a title, a comment) stores the dates it read unchanged.
                issues = Manager<IssueManager>(admin);
                item = issues.Get(id).Entity;
                item.Title = "Edited in Tokyo";
                issues.Update(item);
                new SessionManager().CloseSession();

                var edited = _context.Issues.Get(id);
                Assert.Equal(stored.ClosedDate, edited.ClosedDate);
                Assert.Equal(stored.ResolvedDate, edited.ResolvedDate);
            }
            finally
            {
                Manager<ProjectManager>(admin).Delete(project.Entity.Id);
            }
        }

        [Fact]
        public void Moving_an_item_to_a_template_without_its_status_gives_it_the_new_projects_default_status()
        {
            var admin = new UserRepository().Get(1);
            var issues = Manager<IssueManager>(admin);
            var open = Manager<MetaManager>(admin).StatusGetAll(1)[0].Entity.Id;
            var locked = new List<ScreenFieldOptionsModel> { new ScreenFieldOptionsModel { Field = new ScreenField { Id = "State", Type = ScreenField.FieldType.System } } };

            // The new project's template (999, no template's id) has no statuses.
            issues.UserContext.Issue = new IssueDto(new Issue { StatusId = open }, new Project { TemplateId = 999 });
            var moved = issues.MoveProjectCopyValues(locked, new ProjectDefaultValuesData { StatusId = 77 }, false, new IssueDto(new Issue { StatusId = open }, new Project { TemplateId = 1 }));

            Assert.Equal(77, moved.Entity.StatusId);
        }
    }
}
