/*
 * Builds project label DTOs, each listing the cached projects that carry that label and that the
 * current user may see in the projects list, plus a synthetic group with id -3 that gathers the
 * projects with no label. Get sends id -3 to that synthetic group, and GetAll sorts the real
 * labels and then appends the synthetic one. Visibility is checked by converting each candidate
 * project through a ProjectManager that shares this manager's cache and contexts.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System;
namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ProjectLabelManager : BaseManager<ProjectLabel, ProjectLabelDto, IProjectLabels, IProjectLabelCache>
    {
        ProjectManager _projectManager;

        public ProjectLabelManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }
        public ProjectLabelManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.ProjectLabels, cache.ProjectLabels)
        {
            _projectManager = new ProjectManager(this);
        }


        public override ProjectLabelDto Get(int id)
        {
            // -3 is the id GetUnlabelled gives its synthetic label, so this id is built in memory
            // rather than looked up through base.Get.
            if (id == -3)
            {
                return GetUnlabelled();
            }
            return base.Get(id);
        }

        protected override ProjectLabelDto ConvertInternal(ProjectLabel entity)
        {
            if (entity == null)
            {
                return null;
            }
            ProjectLabelDto dto = new ProjectLabelDto(entity);

            // A project is converted to a DTO only to pass it to the permission check; projects
            // with a null LabelId are skipped here and appear in the unlabelled group instead.
            dto.Projects = Cache.Projects.FindAll(p => p.LabelId != null && p.LabelId.Value == entity.Id && UserContext.PermissionsManager.CanSeeArea(AreaVisibility.ProjectsList, _projectManager.Convert(p)));
            dto.Projects.Sort();

            return dto;
        }

        public ProjectLabelDto GetUnlabelled()
        {
            // The entity exists only in memory; its name is the resource text for the current
            // user's language.
            ProjectLabel entity = new ProjectLabel();
            entity.Id = -3;
            entity.Name = UserContext.ResourceManager.GetResource(UserContext.User.Entity.Language, ResourceKeys.Other);
            ProjectLabelDto dto = new ProjectLabelDto(entity);

            dto.Projects = Cache.Projects.FindAll(p => p.LabelId == null && UserContext.PermissionsManager.CanSeeArea(AreaVisibility.ProjectsList, _projectManager.Convert(p)));
            dto.Projects.Sort();

            return dto;
        }

        public override System.Collections.Generic.List<ProjectLabelDto> GetAll()
        {
            var labels = base.GetAll();
            labels.Sort();
            // Sorting before this Add keeps the unlabelled group last, whatever its name.
            labels.Add(GetUnlabelled());
            return labels;
        }
    }
}
