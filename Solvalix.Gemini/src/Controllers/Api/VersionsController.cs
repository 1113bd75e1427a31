/*
 * Serves project versions, with permission checks on the project each version belongs to. Reading
 * needs view permission on that project. Creating, updating and deleting need the Member role and
 * report forbidden otherwise. Writes run in a transaction and pass the Version entity to the
 * version manager, which returns the resulting VersionDto.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Controllers.Api
{
    [ExceptionHandling]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class VersionsController : BaseApiController
    {
        [AuthorizeApi]
        [System.Web.Http.HttpPost]
        public List<VersionDto> GetProjectVersions(List<int> projectId)
        {
            var projects = ProjectManager.Get(projectId);

            var versions = new List<VersionDto>();

            // Versions for all requested projects are fetched in one call. They are then kept per
            // project only when the caller can view that project, so versions of hidden projects
            // are dropped silently instead of failing the request.
            var allVersions = VersionManager.GetProjectsVersions(projectId, false);

            foreach (var project in projects)
            {
                if (PermissionsManager.CanViewProject(project.Entity))
                    versions.AddRange(allVersions.Where(c => c.Project.Entity.Id == project.Entity.Id).ToList());
            }

            // Distinct removes repeated entries according to VersionDto's equality.
            return versions.Distinct().ToList();
        }

        [AuthorizeApi]
        public VersionDto Get(int id)
        {
            var version = VersionManager.Get(id);

            if (version == null)
            {
                NotifyNotFound("Not Found");
            }

            // View permission is judged on the version's own project, so knowing a version id is
            // not enough to read it.
            if (!PermissionsManager.CanViewProject(version.Project.Entity))
            {
                NotifyUnauthorized("Unauthorized");
            }

            return version;
        }

        [AuthorizeApi]
        [System.Web.Http.HttpPost]
        [Transactionable]
        public VersionDto PostVersion(Version Version)
        {
            var projectDto = ProjectManager.Get(Version.ProjectId);

            if (!PermissionsManager.IsInRole(projectDto.Entity, Roles.Member))
            {
                NotifyForbidden("Forbidden");
            }
            return VersionManager.Create(Version);
        }

        [Transactionable]
        [AuthorizeApi]
        public VersionDto Put(Version Version)
        {
            var projectDto = ProjectManager.Get(Version.ProjectId);

            var existingVersion = VersionManager.Get(Version.Id);

            // Both the target project and the project of the stored version must grant Member.
            // Moving a version from project 3 to project 5 therefore needs the role in both. When
            // no version has that id, only the target project is checked.
            if (!PermissionsManager.IsInRole(projectDto.Entity, Roles.Member) || (existingVersion != null && !PermissionsManager.IsInRole(existingVersion.Project.Entity, Roles.Member)))
            {
                NotifyForbidden("Forbidden");
            }
            return VersionManager.Update(Version);
        }

        [Transactionable]
        [AuthorizeApi]
        public void Delete(int id)
        {
            var version = VersionManager.Get(id);

            // Deleting needs the Member role on the project the stored version belongs to.
            if (!PermissionsManager.IsInRole(version.Project.Entity, Roles.Member))
            {
                NotifyForbidden("Forbidden");
            }
            VersionManager.Delete(id);
        }
    }
}
