/*
 * Exposes Web API endpoints for project components, gated by per-project roles rather than by
 * license. Reading needs Issue_View on the owning project, while creating, updating and deleting
 * need Project_Review. Each action first loads the project or component through ProjectManager or
 * ComponentManager. It then asks PermissionsManager about the role, and only after that calls
 * ComponentManager to read or write. Write actions are marked Transactionable.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using OutputCacheAttribute = System.Web.Mvc.OutputCacheAttribute;
using ValidateInputAttribute = System.Web.Mvc.ValidateInputAttribute;
using Permissions = Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Controllers.Api
{
	[ExceptionHandling]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public class ComponentsController : BaseApiController
	{
		[HttpPost]
		[AuthorizeApi]
		public List<ComponentDto> GetProjectComponents(List<int> projectId)
		{
			// Loads all requested projects and all their components in one call each, then keeps
			// only the components of projects the user can view. For example, given projects 1 and
			// 2 with Issue_View only on 2, just project 2's components are returned.
			var projects = ProjectManager.Get(projectId);

			var components = new List<ComponentDto>();
			var projectComponents = ComponentManager.GetProjectsComponents(projectId, false);

			foreach (var project in projects)
			{
				if (PermissionsManager.IsInRole(project.Entity, Permissions.Roles.Issue_View))
                {
					components.AddRange(projectComponents.Where(c => c.Project.Entity.Id == project.Entity.Id).ToList());
				}
			}

			// Distinct drops repeats that arise if projects contains the same project twice, since
			// AddRange would then add that project's components twice. Whether two DTOs count as
			// equal depends on how ComponentDto defines equality.
			return components.Distinct().ToList(); 
		}

		// GET: api/Components/5
		[AuthorizeApi]
		[HttpGet]
		public ComponentDto Get(int id)
		{
			var comp = ComponentManager.Get(id);

			if (comp == null)
			{
				NotifyNotFound("Not Found");
			}
			if (!PermissionsManager.IsInRole(comp.Project.Entity, Permissions.Roles.Issue_View))
			{
				NotifyUnauthorized("Unauthorized");
			}

			return comp;
		}

		// POST: api/Components
		[HttpPost]
		[AuthorizeApi]
		[Transactionable]
		public ComponentDto PostComponent(Component Component)
		{
			// The project to check comes from ProjectId in the posted body, so permission is
			// judged on the project the new component claims to belong to.
			var project = ProjectManager.Get(Component.ProjectId);

			if (!PermissionsManager.IsInRole(project.Entity, Permissions.Roles.Project_Review))
			{
				NotifyUnauthorized("Unauthorized");
			}

			return ComponentManager.Create(Component);
		}

		// PUT: api/Components/5
		[AuthorizeApi]
		[Transactionable]
		public ComponentDto Put(Component Component)
		{
			var project = ProjectManager.Get(Component.ProjectId);

			if (!PermissionsManager.IsInRole(project.Entity, Permissions.Roles.Project_Review))
			{
				NotifyUnauthorized("Unauthorized");
			}

			// The check above covers the project named in the payload. This one covers the
			// component's current project, so moving a component between projects needs
			// Project_Review on both. If no existing component is found, only the payload's
			// project is checked.
			var existing = ComponentManager.Get(Component.Id);

			if (existing != null && !PermissionsManager.IsInRole(existing.Project.Entity, Permissions.Roles.Project_Review))
			{
				NotifyUnauthorized("Unauthorized");
			}

			return ComponentManager.Update(Component);
		}

		// DELETE: api/Components/5
		[AuthorizeApi]
		[Transactionable]
		public void Delete(int id)
		{
            var component = ComponentManager.Get(id);

            if (!PermissionsManager.IsInRole(component.Project.Entity, Permissions.Roles.Project_Review))
			{
				NotifyUnauthorized("Unauthorized");
			}

			ComponentManager.Delete(id);
		}
	}
}
