/*
 * Manages templated content, converting each item into a response DTO that carries its associated
 * projects, viewing groups and areas. Reads can be filtered by area through the content cache or
 * the business object. GetByProjectAndArea further keeps only items that target a project and that
 * the current user can view through group membership in that project.
 */
#region using


using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System;
using System.Collections.Generic;
using System.Linq;



#endregion

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class TemplatedContentManager : BaseManager<TemplatedContent, TemplatedContentResponseDto, ITemplatedContent, ITemplateContentCache>
    {
        #region Constructors

        /// <summary>
        /// Reuses another manager's cache container and contexts, so both work for the same user.
        /// </summary>
        public TemplatedContentManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public TemplatedContentManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) 
            : base(cache, userContext, geminiContext, geminiContext.TemplatedContent, cache.TemplateContentCache) {}
        #endregion

        #region Methods

        /// <summary>
        /// With no areas given, every item comes from the business object; otherwise the content
        /// cache filters by the given areas.
        /// </summary>
        public List<TemplatedContentResponseDto> GetAll(params ETemplateAssociatedAreas[] type)
        {
            List<TemplatedContent> items = type.Any() ? Cache.TemplateContentCache.GetAll(type) : MyBusiness.GetAll();

            return Convert(items.ToList());
        }

        protected override TemplatedContentResponseDto ConvertInternal(TemplatedContent entity)
        {
            TemplatedContentResponseDto dto = new TemplatedContentResponseDto(entity);

            // New project and group managers are built for each converted item, so their kept DTOs
            // are not shared from one item to the next.
            ProjectManager projectManager = new ProjectManager(this);

            ProjectGroupManager groupManager = new ProjectGroupManager(this);

            dto.AssociatedProjects.AddRange(entity.GetAssociatedProjects().Select(p => projectManager.Get(p)));

            dto.GroupsCanView.AddRange(entity.GetGroupsCanUse().Select(g => groupManager.Get(g)));

            dto.AssociatedAreas = entity.GetAssociatedAreas();

            return dto;
        }

        public List<TemplatedContentResponseDto> GetByProject(int projectId)
        {
            // Passes the enum's default value as the single area filter.
            return GetByProjectAndArea(projectId, default(ETemplateAssociatedAreas));
        }

        public List<TemplatedContentResponseDto> GetByProjectAndArea(int projectId, params ETemplateAssociatedAreas[] templateAssociatedArea)
        {
            List<TemplatedContent> all = MyBusiness.GetByArea(templateAssociatedArea);

            List<TemplatedContentResponseDto> items = Convert(all);

            // Keeps an item only if it targets projectId and the current user belongs to at least
            // one of its viewing groups for that project; an item with no groups is always
            // excluded.
            items = items.FindAll(c => 
                c.Entity.IsForProject(projectId) && 
                c.GroupsCanView.Select(g => g.Id).Any(g => UserContext.PermissionsManager.IsInGroup(g, projectId)));

            return items.ToList();
        }

        #endregion
    }
}
