/*
 * Turns shared view entities into DTOs that carry their resolved project and user, in a plain form
 * and in a typed SharedView<T> form. Create and Update set ProjectId to null when IsAllProjects
 * accepts the id, so such views are stored without a project, and conversion resolves a project
 * only when ProjectId has a value. The typed methods wrap base entities in SharedView<T> and
 * repeat the same project and user lookups. Deleting by key first finds the view through
 * GeminiContext.SharedViews and then deletes it by its id.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Caching;
using System.Collections.Generic;
namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class SharedViewManager : BaseManager<SharedView, SharedViewDto, Solvalix.Gemini.Contracts.Business.ISharedViews, ISharedViewCache>
    {
        ProjectManager _projectManager;
        UserManager _userManager;

        public SharedViewManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }
        public SharedViewManager(ICacheContainer cache, UserContext userContext, Solvalix.Gemini.Contracts.Business.IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.SharedViews, cache.SharedViews)
        {
            _projectManager = new ProjectManager(this);
            _userManager = new UserManager(this);
        }

        protected override SharedViewDto ConvertInternal(SharedView entity)
        {
            if (entity == null)
            {
                return null;
            }

            // Project and user are resolved through their own managers; a null id leaves the
            // matching DTO property unset.
            SharedViewDto dto = new SharedViewDto();
            dto.Entity = entity;

            if (entity.ProjectId != null)
            {
                dto.Project = _projectManager.Get(entity.ProjectId.Value);
            }
            if (entity.UserId != null)
            {
                dto.User = _userManager.Get(entity.UserId.Value);
            }

            return dto;
        }

        public override SharedViewDto Create(SharedView entity)
        {
            // This changes the caller's entity before it is stored, so the caller also sees the
            // null ProjectId afterwards.
            if (IsAllProjects(entity.ProjectId))
                entity.ProjectId = null;

            return base.Create(entity);
        }

        public SharedViewDto<T> Create<T>(SharedView<T> entity)
        {
            SharedView sharedView = (SharedView)entity;

            if (IsAllProjects(sharedView.ProjectId))
                sharedView.ProjectId = null;

            // The stored entity returned by base.Create is wrapped in a new SharedView<T>, so the
            // result reflects what was created rather than the object passed in.
            return Convert(new SharedView<T>(base.Create(sharedView).Entity));
        }

        public override SharedViewDto Update(SharedView entity)
        {
            if (IsAllProjects(entity.ProjectId))
                entity.ProjectId = null;

            return base.Update(entity);
        }

        /// <summary>
        /// Unlike ConvertInternal there is no null check, so entity must not be null because its
        /// ProjectId is read directly.
        /// </summary>
        public SharedViewDto<T> Convert<T>(SharedView<T> entity)
        {
            SharedViewDto<T> dto = new SharedViewDto<T>();
            dto.Entity = entity;

            if (entity.ProjectId != null)
            {
                dto.Project = _projectManager.Get(entity.ProjectId.Value);
            }
            if (entity.UserId != null)
            {
                dto.User = _userManager.Get(entity.UserId.Value);
            }

            return dto;
        }

        public List<SharedViewDto<T>> Convert<T>(List<SharedView<T>> entities)
        {
            // Output keeps the input order, one DTO per entity.
            List<SharedViewDto<T>> dtos = new List<SharedViewDto<T>>(entities.Count);
            entities.ForEach(e => dtos.Add(Convert(e)));
            return dtos;
        }

        public SharedViewDto<T> Get<T>(int id)
        {
            // base.Get already ran ConvertInternal, so its Project and User are reused instead of
            // being looked up again.
            var dtoBase = base.Get(id);
            if (dtoBase == null)
            {
                return null;
            }
            return new SharedViewDto<T>(new SharedView<T>(dtoBase.Entity), dtoBase.Project, dtoBase.User);
        }

        public void Delete(int? projectId, int userId, ProjectTemplatePageType pageType, string value)
        {
            // A view is matched by project, user, page type and value together; when none matches,
            // nothing is deleted and no error is raised.
            var sharedView = GeminiContext.SharedViews.Get(projectId, userId, pageType, value);

            if (sharedView != null)
            {
                this.Delete(sharedView.Id);
            }

        }

        /// <summary>
        /// Gets typed shared views for the specific project, user and page type
        /// </summary>
        public List<SharedViewDto<T>> Get<T>(int? projectId, int userId, ProjectTemplatePageType pageType)
        {
            // Each view is passed through the typed Convert, so the project and user are looked up
            // once per view.
            return Convert(MyBusiness.Get<T>(projectId, userId, pageType));
        }

        public List<SharedViewDto> Get(int? projectId, int userId, ProjectTemplatePageType pageType)
        {
            return Convert(MyBusiness.Get(projectId, userId, pageType));
        }
    }
}
