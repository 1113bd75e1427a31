/*
 * Reports page controller whose Report action only hands off to GoAway. The remaining members
 * build select lists for report options: grouping choices, projects, standard and custom fields,
 * saved filters and time filters. Several of these are limited by the current user's permissions,
 * the current project, or the user's own saved cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Reports;

using Solvalix.Gemini.Commons.Permissions;
using System.Web.UI;

namespace Solvalix.Gemini.Controllers
{
    [OutputCache(NoStore = false, Duration = 0, Location = OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class ReportsController : BaseViewController
    {
        [GeminiPageType(ProjectTemplatePageType.Reports)]
        public ActionResult Report(ReportOptions options)
        {
            return GoAway(null);
        }

        private bool NoReportsProjects()
        {
            bool noProjects = true;

            // The loop stops at the first active project whose Reports page the user can see, so
            // the method returns true only when no such project exists.
            foreach (var project in ProjectManager.GetAll()
                .Where(p => p.Entity.Active && PermissionsManager.CanSeePage(ProjectTemplatePageType.Reports, p)))
            {
                noProjects = false;

                break;
            }

            return noProjects;
        }

        private IEnumerable<SelectListItem> GetGroupByList(int? selected)
        {
            // The values are 1 Resource, 2 Items and 3 Time type, listed in the order Resource,
            // Time type, Items. A null selection becomes 0, so no entry is marked selected.
            SelectListItem resource = new SelectListItem { Text = GetResource(ResourceKeys.Resource), Value = "1", Selected = selected.GetValueOrDefault() == 1 };
            SelectListItem hours = new SelectListItem { Text = GetResource(ResourceKeys.TimeType), Value = "3", Selected = selected.GetValueOrDefault() == 3 };
            SelectListItem items = new SelectListItem { Text = GetResource(ResourceKeys.Items), Value = "2", Selected = selected.GetValueOrDefault() == 2 };

            return new SelectList(new SelectListItem[] { resource, hours, items }, "Value", "Text", selected);
        }

        private IEnumerable<SelectListItem> GetProjectFilter(int[] selectedProject)
        {
            // Archived projects are excluded but inactive ones are kept, and visibility is checked
            // against the Reports area rather than the Reports page.
            var projects = ProjectManager.GetAll().Where(p => !p.Entity.Archived && PermissionsManager.CanSeeArea(AreaVisibility.Reports, p))
                .Select(p => p.Entity);

            // A placeholder project with id 0 is inserted first to stand for all projects.
            var all = new Project { Id = 0, Name = GetResource(ResourceKeys.AllProjects) };

            var list = projects.ToList();

            list.Insert(0, all);

            return new SelectList(list, "id", "Name", selectedProject);
        }

        private IEnumerable<SelectListItem> GetFieldList()
        {
            // Standard fields use fixed numeric ids as string keys. Custom fields are added below
            // with a "cf_" prefix, so the two sets of keys cannot collide.
            var fields = new Dictionary<string, string>
            {
                { "13", GetResource(ResourceKeys.Component)},
                { "12", GetResource(ResourceKeys.FixedInVersion)},
                { "23", GetResource(ResourceKeys.AffectedVersions)},
                { "8", GetResource(ResourceKeys.Type)},
                { "9", GetResource(ResourceKeys.Priority)},
                { "4", GetResource(ResourceKeys.Severity)},
                { "10", GetResource(ResourceKeys.Status)},
                { "11", GetResource(ResourceKeys.Resolution)},
                { "7", GetResource(ResourceKeys.Resource)},
            };

            var customFieldManager = new CustomFieldManager(GeminiApp.Cache(), UserContext, GeminiContext);

            // Custom fields come from the current project only, leaving out types "R" and "A".
            var customFields = customFieldManager.GetByProject(CurrentProject.Entity.Id).FindAll(c => c.Entity.Type != "R" && c.Entity.Type != "A");

            var templates = ProjectTemplateManager.GetAll();

            // Each custom field label is its name followed, in parentheses, by its template's key
            // passed through ToMaxMore(15); the template is matched by the field's TemplateId.
            fields.AddRange(customFields.Select(f => new KeyValuePair<string, string>("cf_" + f.Entity.Id, f.Entity.Name + " (" + templates.Find(a => a.Id == f.Entity.TemplateId).TemplateKey.ToMaxMore(15) + ")")));

            var list = new SelectList(fields, "Key", "Value", "0");

            return list;
        }

        private IEnumerable<SelectListItem> GetFilterList(int? selected)
        {
            NavigationCardsManager navCardManager = new NavigationCardsManager(GeminiApp.Cache(), UserContext, GeminiContext);

            List<NavigationCard> allFilters = new List<NavigationCard>();

            // A "Default" entry with id 0 comes first, followed only by the current user's saved
            // cards for the Issues page.
            allFilters.Add(new NavigationCard { Title = "Default", Id = 0 });

            allFilters.AddRange(navCardManager.GetUser(CurrentUser.Entity.Id, true).FindAll(f => f.CardType == ProjectTemplatePageType.Issues)); //add Only Issue Filters

            var list = new SelectList(allFilters, "id", "ShortDisplay", selected);

            return list;
        }

        public IEnumerable<SelectListItem> GetTimeFilter(string[] selected, int[] projectIds)
        {
            // Building this list is delegated entirely to ReportManager, using the given
            // selections and project ids.
            var reportsManager = new ReportManager(Cache, UserContext, GeminiContext);
            return reportsManager.GetTimeFilter(selected, projectIds);
        }
    }
}
