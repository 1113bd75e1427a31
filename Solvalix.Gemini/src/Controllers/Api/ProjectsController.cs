/*
 * Exposes HTTP API actions for projects and for the components, versions and resource users that
 * belong to a project. Each action loads the records it needs through the managers and checks the
 * caller, either with PermissionsManager or with the global-admin flag. It reports problems
 * through NotifyNotFound, NotifyForbidden and NotifyUnauthorized, then hands the read or write to
 * the matching manager. Version actions compare the stored or posted ProjectId with the route's
 * projectId. Component actions instead take the project from the payload or from the stored
 * component. Every action that writes is also marked Transactionable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Controllers.Api
{
    /// <summary>
    /// These attributes sit on the class, so every action below carries them: output caching is set
    /// to zero duration at no location, and input validation is turned off.
    /// </summary>
    [ExceptionHandling]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class ProjectsController : BaseApiController
    {
		/// <summary>
		/// Returns every project from ProjectManager.GetAll. Beyond AuthorizeApi, no per-project
		/// visibility check is made in this method.
		/// </summary>
		[AuthorizeApi]
        public List<ProjectDto> Get()
        {
            return ProjectManager.GetAll();
        }

        [AuthorizeApi]
        public ProjectDto Get(int id)
        {
            var result = ProjectManager.Get(id);

			// The not-found check comes before the visibility check, and CanSeeArea is given the
			// whole DTO rather than its Entity.
			if(result == null)
			{
				NotifyNotFound ("Not Found");
			}

			if (!PermissionsManager.CanSeeArea(AreaVisibility.Projects, result))
			{
				NotifyForbidden("Forbidden");
			}

			return result;
        }

        [Transactionable]
        [AuthorizeApi]
        public ProjectDto Post(Project project)
        {
			// Creating, updating and deleting projects depends only on the global-admin flag;
			// project roles such as Leader or Member are not consulted.
			if(!UserContext.User.IsGlobalAdmin)
			{
				NotifyForbidden("Forbidden");
			}

            return ProjectManager.Create(project);
        }

        [Transactionable]
        [AuthorizeApi]
        public ProjectDto Put(Project project)
        {
			if (!UserContext.User.IsGlobalAdmin)
			{
				NotifyForbidden("Forbidden");
			}

			return ProjectManager.Update(project);
        }

        [Transactionable]
        [AuthorizeApi]
        public void Delete(int id)
        {
			if (!UserContext.User.IsGlobalAdmin)
			{
				NotifyForbidden("Forbidden");
			}

            ProjectManager.Delete(id);
        }

        #region Components

        [AuthorizeApi]
        [System.Web.Http.HttpGet]
        public List<ComponentDto> GetProjectComponents(int projectId)
        {
            var project = ProjectManager.Get(projectId);

			// Listing a project's components needs only CanViewProject on the project's entity,
			// not a role.
			if(!PermissionsManager.CanViewProject(project.Entity))
			{
				NotifyForbidden("Forbidden");
			}

			return ComponentManager.GetProjectsComponents(projectId, false);
        }

        [AuthorizeApi]
        [System.Web.Http.HttpGet]
        public ComponentDto ComponentGet(int projectId, int id)
        {
            var component = ComponentManager.Get(id);

			if(component == null)
			{
				NotifyNotFound("Not Found");
			}

			// Access is judged by the project the stored component belongs to, found through
			// component.Project.
			if(!PermissionsManager.CanViewProject(component.Project.Entity))
			{
				NotifyUnauthorized("Unauthorized");
			}

            return component;
        }

        [System.Web.Http.HttpPost]
        [AuthorizeApi]
        [Transactionable]
        public ComponentDto PostComponent(int projectId, Component Component)
        {
            // The project comes from the posted component's ProjectId, so the check covers the
            // project the component will be created in.
            var project = ProjectManager.Get(Component.ProjectId);

			if(!PermissionsManager.CanViewProject(project.Entity))
			{
				NotifyUnauthorized("Unauthorized");
			}

            return ComponentManager.Create(Component);
        }

        [System.Web.Http.HttpPut]
        [Transactionable]
        [AuthorizeApi]
        public ComponentDto PutComponent(int projectId, Component Component)
        {
            var project = ProjectManager.Get(Component.ProjectId);

			// Leader is required on the project named in the payload here, and again below on the
			// project the stored component belongs to. For example, changing a component's
			// ProjectId from 3 to 5 needs Leader on both 5 and 3.
			if(!PermissionsManager.IsInRole(project.Entity, Roles.Leader))
			{
				NotifyUnauthorized("Unauthorized");
			}

			var existingComponent = ComponentManager.Get(Component.Id);

			if(existingComponent == null)
			{
				NotifyNotFound("Not Found");
			}

			if(!PermissionsManager.IsInRole(existingComponent.Project.Entity, Roles.Leader))
			{
				NotifyUnauthorized("Unauthorized");
			}

			return ComponentManager.Update(Component);
        }

        [Transactionable]
        [AuthorizeApi]
        [System.Web.Http.HttpDelete]
        public void ComponentDelete(int projectId, int id)
        {
            var component = ComponentManager.Get(id);

			// Deleting needs Leader on the component's own project, the same rule that update
			// applies.
			if(!PermissionsManager.IsInRole(component.Project.Entity, Roles.Leader))
			{
				NotifyUnauthorized("Unauthorized");
			}

            ComponentManager.Delete(id);
        }

        #endregion Components

        #region Versions

        [AuthorizeApi]
        [System.Web.Http.HttpGet]
        public List<VersionDto> GetProjectVersions(int projectId)
        {
            var project = ProjectManager.Get(projectId);

			if (project == null)
			{
				NotifyNotFound("Not Found");
			}
			// Every version action, whether it reads or writes, asks for the Member role on the
			// project.
			if (!PermissionsManager.IsInRole(project.Entity, Roles.Member))
			{
				NotifyForbidden("Forbidden");
			}

            return VersionManager.GetProjectsVersions(projectId, false, false);
        }

        [System.Web.Http.HttpGet]
        [AuthorizeApi]
        public VersionDto VersionGet(int projectId, int id)
        {
            var version = VersionManager.Get(id);

			// A version whose ProjectId differs from the route's projectId is reported as not
			// found. For example, asking for version 7 under projectId 2 when it belongs to
			// project 4 gives Not Found.
			if (version == null || version.Entity.ProjectId != projectId)
			{
				NotifyNotFound("Not Found");
			}
			if (!PermissionsManager.IsInRole(version.Project.Entity, Roles.Member))
			{
				NotifyUnauthorized("Unauthorized");
			}

            return version;
        }

        [AuthorizeApi]
        [System.Web.Http.HttpPost]
        [Transactionable]
        public VersionDto PostVersion(int projectId, Version Version)
        {
            var project = ProjectManager.Get(Version.ProjectId);

			// The posted version's ProjectId must name an existing project equal to the route's
			// projectId, and the caller must be Member there.
			if(project == null || project.Entity.Id != projectId)
			{
				NotifyNotFound("Not Found");
			}
			if (!PermissionsManager.IsInRole(project.Entity, Roles.Member))
			{
				NotifyUnauthorized("Unauthorized");
			}
            return VersionManager.Create(Version);
        }

        [System.Web.Http.HttpPut]
        [AuthorizeApi]
        [Transactionable]
        public VersionDto PutVersion(int projectId, Version Version)
        {
            var project = ProjectManager.Get(Version.ProjectId);

			if (project == null || project.Entity.Id != projectId)
			{
				NotifyNotFound("Not Found");
			}
			if (!PermissionsManager.IsInRole(project.Entity, Roles.Member))
			{
				NotifyUnauthorized("Unauthorized");
			}

            var existingVersion = VersionManager.Get(Version.Id);

			// Together with the check above, both the payload's ProjectId and the stored version's
			// ProjectId must equal the route's projectId before the update is made.
			if (existingVersion == null || existingVersion.Entity.ProjectId != projectId)
			{
				NotifyNotFound("Not Found");
			}

            return VersionManager.Update(Version);
        }

        [System.Web.Http.HttpDelete]
        [Transactionable]
        [AuthorizeApi]
        public void VersionDelete(int projectId, int id)
        {
            var version = VersionManager.Get(id);

			if (version == null || version.Entity.ProjectId != projectId)
			{
				NotifyNotFound("Not Found");
			}
			if (!PermissionsManager.IsInRole(version.Project.Entity, Roles.Member))
			{
				NotifyUnauthorized("Unauthorized");
			}
            VersionManager.Delete(id);
        }

        #endregion Versions

        #region Resources

        [AuthorizeApi]
        [System.Web.Http.HttpGet]
        public List<UserDto> GetProjectResources(int projectId)
        {
            var projectIds = new List<int>();

            // A projectId of 0 selects every active project from GetActive and makes no
            // per-project visibility check. Any other value names a single project, which must
            // exist and pass CanSeeArea.
            if (projectId == 0)
            {
                projectIds.AddRange(ProjectManager.GetActive().Select(p => p.Entity.Id));
            }
            else
            {
                var projectDto = ProjectManager.Get(projectId);
                
				if (projectDto == null)
				{
					NotifyNotFound("Not Found");
				}
				if (!PermissionsManager.CanSeeArea(AreaVisibility.Projects, projectDto))
				{
					NotifyForbidden("Forbidden");
				}
				
                projectIds.Add(projectId);
            }

            // The second argument is passed as false. Each returned entry's Entity is converted to
            // a UserDto in the same order, into a list sized to items.Count in advance.
            var items = UserManager.GetProjectResources(projectIds, false);
            List<UserDto> dtos = new List<UserDto>(items.Count);

            items.ForEach(r =>
            {
                dtos.Add(UserManager.Convert(r.Entity));
            });

            return dtos;
        }

        #endregion
    }
}
