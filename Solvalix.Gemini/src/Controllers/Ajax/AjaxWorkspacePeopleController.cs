/*
 * Builds a per-person workload summary of the issues matching a filter and returns it to the
 * browser as rendered HTML plus the names of client-side functions to call. GetPeoplePane resolves
 * the filter, loads the matching issues and hands both to GetModel. GetModel fills the model's own
 * fields with totals for issues that have no resources. It then adds one Person per resource on
 * the visible issues, followed by project resources or filtered users who have no visible tasks,
 * and finally sorts People by name. GetFormattedDate turns dates into Today or Tomorrow labels or
 * a short date for both parts.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers.Ajax
{
	[ValidateInput(false), OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None), SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class AjaxWorkspacePeopleController : BaseAjaxController
	{
        [HttpPost]
        public ActionResult GetPeoplePane(string filter)
        {
			// A posted filter string, or a new card, builds the filter from the string; otherwise
			// the filter held in session for this card id is used, with an empty IssuesFilter as
			// the default.
			var f = filter.HasValue() || CurrentCard.IsNew ? IssueFilterHelper.GetFilter(filter, UserContext) : HttpSessionManager.GetFilter(CurrentCard.Id, new IssuesFilter());

            var items = IssueManager.GetFiltered(f, false);

			WorkspacePeopleModel model = GetModel(f, items);

			// The client calls the render callback after inserting the html and the hide callback
			// when the pane is closed.
			return JsonSuccess(new
			{
                html = RenderPartialViewToString("~/Views/Workspace/People/People.cshtml", model),
				callback = "gemini_people.render",
				hidecallback = "gemini_people.hide"
			});
		}

		/// <summary>
		/// Time of day is ignored, and any date on or before today reads as Today, so an overdue
		/// date from yesterday also shows Today; tomorrow shows Tomorrow and anything later shows
		/// the current culture's short date.
		/// </summary>
		private string GetFormattedDate(DateTime date)
		{
			var today = DateTime.Today;

			if (date.ClearTime() <= today)
			{
				return GetResource(ResourceKeys.Today, Foundation.Commons.Enums.Resourcing.Layout);
			}

			var tomorrow = DateTime.Today.AddDays(1);

			if (date.ClearTime() == tomorrow)
			{
				return GetResource(ResourceKeys.Tomorrow, Foundation.Commons.Enums.Resourcing.Layout);
			}

			return date.ToShortDateString();
		}

		private WorkspacePeopleModel GetModel(IssuesFilter filter, List<IssueDto> allItems)
		{
			var model = new WorkspacePeopleModel();
			// Only issues whose AssignedTo field the user may see are kept, and every later count
			// and sum uses this list rather than allItems.
			var items = new List<IssueDto>(allItems.Count);

			foreach (var issue in allItems)
			{
				if (UserContext.PermissionsManager.CanDoAction(Commons.Permissions.UserAction.Search, Commons.Permissions.ItemAttributeVisibility.AssignedTo, issue.Project, issue))
				{
					items.Add(issue);
				}
			}

			// The model's own fields describe the unassigned bucket, meaning issues whose
			// Resources list is empty.
			model.UserId = 0;
			model.Gravatar = string.Empty;
			model.Fullname = GetResource(ResourceKeys.Unassigned, Foundation.Commons.Enums.Resourcing.System);
			model.TotalTasks = items.Count(x => x.Resources.Count == 0);

			// Points are summed only where the Points field is visible, while TotalTasks counts
			// every unassigned issue.
			model.TotalPoints = items.Where(x => x.Resources.Count == 0 && UserContext.PermissionsManager.CanDoAction(Commons.Permissions.UserAction.Search, Commons.Permissions.ItemAttributeVisibility.Points, x.Project, x)).Sum(i => i.Points);

			var firstItemsQuery = items.Where(x => x.Resources.Count == 0);

			// Missing start dates count as 1 Jan 3000, so if no unassigned issue has a start date
			// the minimum equals that value and FirstDate shows Unknown.
			var firstDate = firstItemsQuery.Any() ? firstItemsQuery.Min(i => i.StartDate ?? new DateTime(3000, 1, 1)) : new DateTime(3000, 1, 1);

            model.FirstDate = firstDate == new DateTime(3000, 1, 1) ? GetResource(ResourceKeys.Unknown, Foundation.Commons.Enums.Resourcing.Layout) : GetFormattedDate(firstDate);

			var lastItemsQuery = items.Where(x => x.Resources.Count == 0);

			// Missing due dates count as 1 Jan 1900 in the same way, and the latest due date is
			// taken instead.
			var lastDate = lastItemsQuery.Any() ? lastItemsQuery.Max(i => i.DueDate ?? new DateTime(1900, 1, 1)) : new DateTime(1900, 1, 1);

			model.LastDate = lastDate == new DateTime(1900, 1, 1) ? GetResource(ResourceKeys.Unknown, Foundation.Commons.Enums.Resourcing.Layout) : GetFormattedDate(lastDate);

			// Effort is held in minutes, so 2 hours 30 minutes adds 150; only issues with a
			// visible estimate count.
			model.EstimatedEffort = TimeHelper.FormatMinutes(items.Where(x => x.Resources.Count == 0 && UserContext.PermissionsManager.CanDoAction(Commons.Permissions.UserAction.Search, Commons.Permissions.ItemAttributeVisibility.EstimatedHours, x.Project, x)).Sum(i => (i.EstimatedHours * 60) + i.EstimatedMinutes));

			// Groups every resource entry by user id, so an issue with two resources counts once
			// for each of them.
			var resources = items.SelectMany(i => i.Resources).GroupBy(i => i.Entity.Id).Select(g => new {
				Id = g.Key,
				Count = g.Count()
			});

			var statusFilter = ItemFilterManager.TransformFilter(filter);

			var projects = statusFilter.ProjectsIn;

            var filteredProjects = new List<int>(projects.Count);

			foreach (var projectId in projects)
			{
				// A project is kept only if AssignedTo is visible in all of its types.
				if (UserContext.PermissionsManager.CanSeeAttributeInAllTypes(Commons.Permissions.ItemAttributeVisibility.AssignedTo, ProjectManager.Get(projectId).Entity))
				{
					filteredProjects.Add(projectId);
				}
			}

			// With no resources found, the method returns here, and the model holds only the
			// unassigned totals with no people at all.
			var allResources = filteredProjects.Count == 0 ? new List<IssueResourceDto>() : UserManager.GetProjectResources(filteredProjects);

			if (allResources.Count <= 0)
				return model;

			// Availability is fetched once for all project resources and looked up per person by
			// Key below.
			var availability = IssueManager.GetResourceAvailability(allResources.Select(r => r.Entity.Id));

			foreach(var resource in resources)
			{
				WorkspacePeopleModel.Person person = new WorkspacePeopleModel.Person();
				var user = UserManager.Get(resource.Id);

				person.Fullname = user.Fullname;
				person.TotalTasks = resource.Count;

				var ofTasks = items.FindAll(i => i.Entity.GetResources().Contains(resource.Id));

				// Grouping on a constant puts all of the person's issues in one group, so a single
				// object carries three sums, each with its own visibility check.
				var stats = ofTasks.GroupBy(i => 1)
						.Select(g => new { Points = g.Where(x => UserContext.PermissionsManager.CanDoAction(Commons.Permissions.UserAction.Search, Commons.Permissions.ItemAttributeVisibility.Points, x.Project, x)).Sum(x => x.Points), Estimate = g.Where(x => UserContext.PermissionsManager.CanDoAction(Commons.Permissions.UserAction.Search, Commons.Permissions.ItemAttributeVisibility.EstimatedHours, x.Project, x)).Sum(x => x.EstimatedHours * 60 + x.EstimatedMinutes), Logged = g.Where(x => UserContext.PermissionsManager.CanSeeAttribute(Commons.Permissions.ItemAction.Search, Commons.Permissions.ItemAttributeVisibility.LoggedHours, x.Project, x)).Sum(x => x.LoggedHours * 60 + x.LoggedMinutes) }).First();
				
				// Inactive users get a blank availability.
				if(!user.Entity.Active)
				{
					person.AvailableFrom = string.Empty;
				}
				else
				{
					var availableFrom = availability.Find(r => r.Key == user.Entity.Id);

					// No availability entry means the person is free today, while an entry whose
					// value is null shows blank.
					if (availableFrom == null)
					{
						person.AvailableFrom = GetResource(ResourceKeys.Today, Foundation.Commons.Enums.Resourcing.Layout);
					}
					else
					{
						if(availableFrom.Value == null)
						{
							person.AvailableFrom = string.Empty;
						}
						else
						{
							person.AvailableFrom = GetFormattedDate(availableFrom.Value.Value);
						}
					}
				}

				person.EstimatedEffort = TimeHelper.FormatMinutes(stats.Estimate);
				person.LoggedTime = TimeHelper.FormatMinutes(stats.Logged);
				// Remaining time is the absolute difference and Exceeded keeps the sign: an
				// estimate of 120 with 150 logged gives 30 minutes remaining and Exceeded true.
				person.RemainingTime = TimeHelper.FormatMinutes(Math.Abs(stats.Estimate - stats.Logged));
				person.Exceeded = ((stats.Estimate - stats.Logged) < 0);

				person.TotalPoints = stats.Points;

				person.UserId = resource.Id;

				var settings = user.GetSettings();

				// The picture URL is built only when the settings hold picture bytes.
				if (settings.Picture == null || settings.Picture.Length == 0)
				{
					person.Gravatar = string.Empty;
				}
				else
				{
					person.Gravatar = string.Format("{0}account/picture/{1}/1", UserContext.Url, user.Entity.Id);
				}

				model.People.Add(person);
			}

			var filteredResources = filter.GetResources();

			// ResolvedByMe adds the current user so they appear even without tasks.
			if(filter.SystemFilter == IssuesFilter.SystemFilterTypes.ResolvedByMe)
			{
				filteredResources.Add(UserContext.User.Entity.Id);
			}

			List<IssueResourceDto> unassignedAvailable;

			// An empty list, or a first entry of -1, makes every project resource a candidate;
			// otherwise only listed users not already in People are added, skipping ids 0 and -1
			// and ids that UserManager.Get returns as null.
			if (filteredResources.Count == 0 || filteredResources[0] == -1)
			{
				unassignedAvailable = allResources;
			}
			else
			{
				unassignedAvailable = new List<IssueResourceDto>();

				foreach (var filteredResource in filteredResources)
				{
					if (filteredResource != 0 && filteredResource != -1)
					{
						if (model.People.Find(p => p.UserId == filteredResource) == null)
						{
							var filteredResourceUser = UserManager.Get(filteredResource);

							if (filteredResourceUser != null)
							{
								unassignedAvailable.Add(new IssueResourceDto(filteredResourceUser));
							}
						}
					}
				}
			}

			//remove items already in assigned list
			unassignedAvailable.RemoveAll(u => model.People.Find(m => m.UserId == u.Entity.Id) != null);

			// These entries carry only name, picture, id and availability, with no task figures,
			// and the Active check used above is not applied.
			foreach (var unassigned in unassignedAvailable)
			{
				var person = new WorkspacePeopleModel.Person();

				person.Fullname = unassigned.Fullname;

				var settings = UserManager.Convert(unassigned.Entity ).GetSettings();

				if (settings.Picture == null || settings.Picture.Length == 0)
				{
					person.Gravatar = string.Empty;
				}
				else
				{
					person.Gravatar = string.Format("{0}account/picture/{1}/1", UserContext.Url, unassigned.Entity.Id);
				}

				person.UserId = unassigned.Entity.Id;

				var availableFrom = availability.Find(r => r.Key == unassigned.Entity.Id);

				if (availableFrom == null)
				{
					person.AvailableFrom = GetResource(ResourceKeys.Today, Foundation.Commons.Enums.Resourcing.Layout);
				}
				else
				{
					if (availableFrom.Value == null)
					{
						person.AvailableFrom = string.Empty;
					}
					else
					{
						person.AvailableFrom = GetFormattedDate(availableFrom.Value.Value);
					}
				}

				model.People.Add(person);
			}

			// Only People is sorted; the unassigned totals live on the model itself.
			model.People.Sort((x,y) => x.Fullname.CompareTo(y.Fullname));

			return model;
		}
	}
}
