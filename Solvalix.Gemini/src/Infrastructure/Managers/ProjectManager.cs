/*
 * Turns stored projects into ProjectDto objects that carry their template, home page URL, label,
 * default values and permission set, and filters project lists by what the current user and an
 * app's permissions allow. Project lists come from the project cache, pass through
 * ConvertInternal, and are then narrowed by visibility, archive state and group membership.
 * ValidateDefaults repairs default issue values against the cached meta data. Per-project issue
 * sequences are kept in a dictionary that lives as long as this manager, keyed by project id, with
 * 0 used for the all-projects case.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
#endregion

namespace Solvalix.Gemini.Infrastructure.Managers
{
	/// <summary>
	/// Manager that deals with Projects
	/// Projects are top level containers that associate all Issues, Reports and Project Meta data together
	/// </summary>
	public class ProjectManager : BaseManager<Project, ProjectDto, Contracts.Business.IProjects, IProjectCache>
	{
		/// <summary>
		/// Builds a manager over the same cache, user context and Gemini context as an existing
		/// manager.
		/// </summary>
		public ProjectManager(BaseManager manager)
			: this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{
		}

		internal ProjectTemplateManager _templatesManager;
		/// <summary>
		/// Filled lazily by GetSequencedIssues and replaced by SaveSequencedIssues; key 0 holds the
		/// sequence requested for all projects, which the business layer receives as a null project
		/// id.
		/// </summary>
		Dictionary<int, ProjectIssueSequence> _projectIssueSequenceCache;
		internal PermissionSetManager PermissionsManager;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cache"></param>
		/// <param name="userContext"></param>
		/// <param name="geminiContext"></param>
		public ProjectManager(Contracts.Caching.ICacheContainer cache, UserContext userContext, Contracts.Business.IGeminiContext geminiContext)
			: base(cache, userContext, geminiContext, geminiContext.Projects, cache.Projects)
		{
			// The template and permission-set managers are built from this manager, after the base
			// constructor has set up its cache and contexts.
			_templatesManager = new ProjectTemplateManager(this);
			_projectIssueSequenceCache = new Dictionary<int, ProjectIssueSequence>();
			PermissionsManager = new PermissionSetManager(this);
		}

		/// <summary>
		/// Create a project
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>ProjectDto.</returns>
		public override ProjectDto Create(Project entity)
		{
			// Records the created-project experience on the current user the first time only,
			// saving the user through a UserManager before the project itself is created.
			if (!UserContext.User.Entity.HasExperienced(User.UserExperience.CreatedProject))
			{
				UserContext.User.Entity.AddExperience(User.UserExperience.CreatedProject);
				var userManager = new UserManager(this);
				userManager.Update(UserContext.User.Entity);
			}
	
			return base.Create(entity);
		}

		/// <summary>
		/// The DTO is built before the null check, so a null entity gives back a bare DTO without
		/// template, URL, label, defaults or permissions.
		/// </summary>
		protected override ProjectDto ConvertInternal(Project entity)
		{
			var project = new ProjectDto(entity);

			if (entity == null)
			{
				return project;
			}

			// The template is loaded only for a nonzero TemplateId.
			if (entity.TemplateId != 0)
				project.Template = _templatesManager.Get(entity.TemplateId);

			// A Control home page is addressed through the ControlId of the template's first menu
			// entry; other page types pass empty strings.
			if (project.Template.HomePageType == ProjectTemplatePageType.Control)
				project.HomePageUrl = NavigationHelper.GetProjectAuthorityUrl(UserContext, project, project.Template.HomePageType, string.Empty, project.Template.Menu[0].ControlId);
			else
				project.HomePageUrl = NavigationHelper.GetProjectAuthorityUrl(UserContext, project, project.Template.HomePageType, "", "");

			if (entity.LabelId != null)
				project.Label = Cache.ProjectLabels.Get(entity.LabelId.Value).Name;

			// Adds every cached default-value set whose ProjectId matches, one per issue type or
			// the null-type entry.
			project.DefaultValues.AddRange(Cache.ProjectDefaultValues.FindAll(d => d.ProjectId == entity.Id));

			// A project with no permission set of its own gets the default permission set.
			if (project.Entity.PermissionId == null)
			{
				project.Permissions = PermissionsManager.GetDefaults();
			}
			else
			{
				project.Permissions = PermissionsManager.Get(project.Entity.PermissionId.Value);
			}

			return project;
		}

		/// <summary>
		/// Marks the defaults as validated even when there are no values to check. Each meta id
		/// that is 0 or no longer found in the cache is replaced by the id of the first cached item
		/// of that kind for the given template.
		/// </summary>
		public void ValidateDefaults(ProjectDefaultValues defaults, int templateId)
		{
			defaults.Validated = true;

			if (defaults.Values == null)
			{
				return;
			}

			if (defaults.Values.TypeId == 0 || Cache.Meta.TypeGet(defaults.Values.TypeId) == null)
				defaults.Values.TypeId = Cache.Meta.TypeGet().Find(t => t.TemplateId == templateId).Id;

			if (defaults.Values.PriorityId == 0 || Cache.Meta.PriorityGet(defaults.Values.PriorityId) == null)
				defaults.Values.PriorityId = Cache.Meta.PriorityGet().Find(t => t.TemplateId == templateId).Id;

			if (defaults.Values.SeverityId == 0 || Cache.Meta.SeverityGet(defaults.Values.SeverityId) == null)
				defaults.Values.SeverityId = Cache.Meta.SeverityGet().Find(t => t.TemplateId == templateId).Id;

			if (defaults.Values.ResolutionId == 0 || Cache.Meta.ResolutionGet(defaults.Values.ResolutionId) == null)
				defaults.Values.ResolutionId = Cache.Meta.ResolutionGet().Find(t => t.TemplateId == templateId).Id;

			if (defaults.Values.StatusId == 0 || Cache.Meta.StatusGet(defaults.Values.StatusId) == null)
				defaults.Values.StatusId = Cache.Meta.StatusGet().Find(t => t.TemplateId == templateId).Id;

			// An unknown or zero visibility group falls back to group id 1; comment visibility
			// follows the same rule.
			if (defaults.Values.Visibility == 0 || Cache.ProjectGroups.Get(defaults.Values.Visibility) == null)
				defaults.Values.Visibility = 1;

			if (defaults.Values.CommentVisibility == 0 || Cache.ProjectGroups.Get(defaults.Values.CommentVisibility) == null)
				defaults.Values.CommentVisibility = 1;

			// A version id of 0 means no version and is left alone. Only an id that points at a
			// deleted version is replaced, with the project's first version, or 0 if none is left.
			if (defaults.Values.FixedInVersionId != 0 && Cache.Versions.Get(defaults.Values.FixedInVersionId) == null)
				defaults.Values.FixedInVersionId = Cache.Versions.GetAll().Where(t => t.ProjectId == defaults.ProjectId).Select(t => t.Id).FirstOrDefault();

			// The list is walked backwards so RemoveAt never shifts an item that is still to be
			// checked. Example: ids [5, 9, 7] with 9 deleted: i=2 keeps 7, i=1 removes 9, i=0
			// keeps 5, leaving [5, 7].
			if (defaults.Values.AffectedVersionIds.Count > 0)
			{
				for (int i = defaults.Values.AffectedVersionIds.Count - 1; i >= 0; i--)
					if (Cache.Versions.Get(defaults.Values.AffectedVersionIds[i]) == null)
						defaults.Values.AffectedVersionIds.RemoveAt(i);
			}

			if (defaults.Values.ComponentIds.Count > 0)
			{
				for (int i = defaults.Values.ComponentIds.Count - 1; i >= 0; i--)
					if (Cache.Components.Get(defaults.Values.ComponentIds[i]) == null)
						defaults.Values.ComponentIds.RemoveAt(i);
			}

			if (defaults.Values.ResourceIds.Count > 0)
			{
				for (int i = defaults.Values.ResourceIds.Count - 1; i >= 0; i--)
					if (Cache.Users.Get(defaults.Values.ResourceIds[i]) == null)
						defaults.Values.ResourceIds.RemoveAt(i);
			}

			if (defaults.Values.CustomFields.Count > 0)
			{
				// Custom fields are checked by their Key, and entries whose field no longer exists
				// are dropped.
				for (int i = defaults.Values.CustomFields.Count - 1; i >= 0; i--)
					if (Cache.CustomFields.Get(defaults.Values.CustomFields[i].Key) == null)
						defaults.Values.CustomFields.RemoveAt(i);
			}
		}

		/// <summary>
		/// Get project for specified project code
		/// </summary>
		/// <param name="projectCode">The project code.</param>
		/// <returns>ProjectDto.</returns>
		public ProjectDto Get(string projectCode)
		{
			// Looks the project up by its code in the project cache and converts it.
			var project = Cache.Projects.Get(projectCode);
			return Convert(project);
		}

		/// <summary>
		/// Create and Edit keep only projects that are not archived and where the user holds that
		/// item permission; any other action returns every visible project, archived ones included.
		/// </summary>
		public List<ProjectDto> GetAll(ItemAction action)
		{
			List<ProjectDto> projects = GetAll();

			switch (action)
			{
				case ItemAction.Create:
					return projects.FindAll(p => !p.Entity.Archived && UserContext.PermissionsManager.CanCreateItem(p.Entity));
				case ItemAction.Edit:
					return projects.FindAll(p => !p.Entity.Archived && UserContext.PermissionsManager.CanEditItem(p.Entity));
				default:
					return projects;
			}			
		}
		/// <summary>
		/// Gets all projects user can see (dto)
		/// </summary>
		/// <returns>List&lt;ProjectDto&gt;.</returns>
		public override List<ProjectDto> GetAll()
		{
			// Converts every cached project, then drops those the user may not see in the Projects
			// area.
			var projects = MyCache.GetAll();
			var projectsDto = Convert(projects);
			projectsDto.RemoveAll(p => !UserContext.PermissionsManager.CanSeeArea(AreaVisibility.Projects, p));
			return projectsDto;
		}

		/// <summary>
		/// Generates the ALL projects project
		/// </summary>
		/// <returns>ProjectDto.</returns>
		public ProjectDto GetAllProjectsProject()
		{
			// Builds a project that is never stored, with Id 0, code ALL and a localized name, so
			// callers can treat all projects as one.
			var project = new Project();
			project.Id = 0;
			project.Code = "ALL";
			project.Name = GetResource(ResourceKeys.AllProjects);
			return Convert(project);
		}

		/// <summary>
		/// Get a projectDto, where Project id = 0 return an ALL Projects Project object
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>ProjectDto.</returns>
		public new ProjectDto Get(int ? id)
		{
			// A null or 0 id yields the ALL projects object instead of a lookup.
			if (!id.HasValue || id.Value == 0)
			{
				return GetAllProjectsProject();
			}
			return base.Get(id.Value);
		}

		/// <summary>
		/// Gets projectDtos
		/// </summary>
		/// <param name="projectIds">The project ids.</param>
		/// <returns>List&lt;ProjectDto&gt;.</returns>
		public List<ProjectDto> Get(List<int> projectIds)
		{
			// Each id goes through Get(int?), so an id of 0 yields the ALL projects object; null
			// results for unknown ids are removed.
			var projects = new List<ProjectDto>(projectIds.Count);
			projectIds.ForEach(p => projects.Add(Get(p)));
			projects.RemoveAll(p => null == p);
			return projects;
		}

		/// <summary>
		/// Gets a project's sequenced issue entity
		/// </summary>
		/// <param name="projectId">The project id.</param>
		/// <returns>ProjectIssueSequence.</returns>
		public ProjectIssueSequence GetSequencedIssues(int ? projectId)
		{
			// Id stays 0 for the all-projects case, and projectId becomes null for the business
			// call.
			int id = 0;

			if (IsAllProjects(projectId))
			{
				projectId = null;
			}
			else
			{
				id = projectId.Value;
			}

			// Only the first request for an id reaches the business layer; later calls return the
			// stored object.
			if (!_projectIssueSequenceCache.ContainsKey(id))
				_projectIssueSequenceCache.Add(id, MyBusiness.GetProjectIssueSequence(projectId));

			return _projectIssueSequenceCache[id];
		}

		/// <summary>
		/// Saves a project's sequenced issue entity
		/// </summary>
		/// <param name="sequence">The sequence.</param>
		/// <returns>ProjectIssueSequence.</returns>
		public ProjectIssueSequence SaveSequencedIssues(ProjectIssueSequence sequence)
		{
			// The key is taken before a ProjectId of 0 is turned into null, so both forms share
			// key 0.
			int id = 0;
			if (!(IsAllProjects(sequence.ProjectId)))
			{
				id = sequence.ProjectId.Value;
			}
			if (sequence.ProjectId != null && sequence.ProjectId.Value == 0)
			{
				sequence.ProjectId = null;
			}

			// The old entry is removed first because Dictionary.Add throws on a duplicate key; the
			// saved result then becomes the stored entry.
			if (_projectIssueSequenceCache.ContainsKey(id))
			{
				_projectIssueSequenceCache.Remove(id);
			}

			var seq = MyBusiness.SaveProjectIssueSequence(sequence);
			_projectIssueSequenceCache.Add(id, seq);
			return seq;
		}

		/// <summary>
		/// Deletes a project's sequenced issue entity
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void DeleteSequencedIssues(int id)
		{
			this.MyBusiness.DeleteProjectIssueSequence(id);
		}

		/// <summary>
		/// Deletes a project's sequenced issue entity
		/// </summary>
		/// <param name="projectId">The project id.</param>
		public void DeleteSequencedIssuesByProject(int? projectId)
		{
			this.MyBusiness.DeleteProjectIssueSequenceByProject(projectId);
		}

		/// <summary>
		/// To the list item.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="selected">The selected.</param>
		/// <returns>List&lt;ListItem&gt;.</returns>
		public List<ListItem> ToListItem(List<ProjectDto> list, List<int> selected)
		{
			var data = new List<ListItem>(list.Count);

			// Each project becomes a ListItem with its id as text, its name and description,
			// selected when its id is in the selected list.
			list.ForEach(p => data.Add(new ListItem() { ItemId = p.Entity.Id.ToString(), ItemText = p.Entity.Name, ItemLabel = p.Entity.Description, IsSelected = selected.Contains(p.Entity.Id) }));

			return data;
		}

		public ProjectDefaultValues GetDefaults(Project project, int? typeId)
		{
			return GetDefaults(Convert(project), typeId);
		}

		public ProjectDefaultValues GetDefaults(ProjectDto project, int? typeId)
		{
			// Tries the defaults for the given type, then the project-wide null-type entry, then
			// an empty set. Example: typeId 4 with no entry for type 4 returns the null-key entry,
			// or a new ProjectDefaultValues if that is missing too.
			ProjectDefaultValues def = project.DefaultValues[typeId];
			
			if (def == null && typeId != null)
				def = project.DefaultValues[null];

			if (def == null)
				def = new ProjectDefaultValues();

			return def;
		}


		/// <summary>
		/// Visible projects that are not archived.
		/// </summary>
		public List<ProjectDto> GetActive()
		{
			return GetAll().FindAll(p => !p.Entity.Archived);
		}


		/// <summary>
		/// Returns an empty list unless the app has permissions naming projects and view groups. A
		/// project id of 0 in perms.Projects admits every active project. A project is kept when
		/// one of the user's project groups is a view group with members for it. Example: Projects
		/// [0] and ViewGroups [3] keep each active project where the user's group 3 has members.
		/// </summary>
		public List<ProjectDto> GetAppViewableProjects(BaseAppController app)
		{
			var perms = PermissionsManager.GetAppPermissions(app.AppGuid);

			if (perms == null || perms.Projects.Count == 0 || perms.ViewGroups.Count == 0)
			{
				return new List<ProjectDto>();
			}

			var projects = new List<ProjectDto>();

			foreach (var project in GetActive())
			{
				if (perms.Projects.Contains(project.Entity.Id) || perms.Projects.Contains(0))
				{
					if (UserContext.User.ProjectGroups.Any(g => perms.ViewGroups.Contains(g.Id) && g.MembersForProject(project.Entity.Id).Any()))
					{
						projects.Add(project);
					}
				}
			}

			return projects;
		}


		/// <summary>
		/// Same rule as GetAppViewableProjects, but using the app's edit groups.
		/// </summary>
		public List<ProjectDto> GetAppEditableProjects(BaseAppController app)
		{
			var perms = PermissionsManager.GetAppPermissions(app.AppGuid);

			if (perms == null || perms.Projects.Count == 0 || perms.EditGroups.Count == 0)
			{
				return new List<ProjectDto>();
			}

			var projects = new List<ProjectDto>();

			foreach (var project in GetActive())
			{
				if (perms.Projects.Contains(project.Entity.Id) || perms.Projects.Contains(0))
				{
					if (UserContext.User.ProjectGroups.Any(g => perms.EditGroups.Contains(g.Id) && g.MembersForProject(project.Entity.Id).Any()))
					{
						projects.Add(project);
					}
				}
			}

			return projects;
		}

		/// <summary>
		/// Same rule as GetAppViewableProjects, but using the app's create groups.
		/// </summary>
		public List<ProjectDto> GetAppCreateableProjects(BaseAppController app)
		{
			var perms = PermissionsManager.GetAppPermissions(app.AppGuid);

			if (perms == null || perms.Projects.Count == 0 || perms.CreateGroups.Count == 0)
			{
				return new List<ProjectDto>();
			}

			var projects = new List<ProjectDto>();

			foreach (var project in GetActive())
			{
				if (perms.Projects.Contains(project.Entity.Id) || perms.Projects.Contains(0))
				{
					if (UserContext.User.ProjectGroups.Any(g => perms.CreateGroups.Contains(g.Id) && g.MembersForProject(project.Entity.Id).Any()))
					{
						projects.Add(project);
					}
				}
			}

			return projects;
		}
		/// <summary>
		/// Same rule as GetAppViewableProjects, but using the app's delete groups.
		/// </summary>
		public List<ProjectDto> GetAppDeleteableProjects(BaseAppController app)
		{
			var perms = PermissionsManager.GetAppPermissions(app.AppGuid);

			if (perms == null || perms.Projects.Count == 0 || perms.DeleteGroups.Count == 0)
			{
				return new List<ProjectDto>();
			}

			var projects = new List<ProjectDto>();

			foreach (var project in GetActive())
			{
				if (perms.Projects.Contains(project.Entity.Id) || perms.Projects.Contains(0))
				{
					if (UserContext.User.ProjectGroups.Any(g => perms.DeleteGroups.Contains(g.Id) && g.MembersForProject(project.Entity.Id).Any()))
					{
						projects.Add(project);
					}
				}
			}

			return projects;
		}
	}
}
