/*
 * Manages installed project templates. Writes go to GeminiContext.ProjectTemplates, wrapped in
 * before/after event dispatch, while reads are served from Cache.ProjectTemplates. Each write
 * passes the current user's entity to the dispatcher. The before hooks may return a replacement
 * entity, and that replacement is what gets stored.
 */
using Solvalix.Foundation.Commons.Exceptions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ProjectTemplateManager : BaseManager
    {
        /// <summary>
        /// Reuses the cache, user context and data context of an existing manager.
        /// </summary>
        public ProjectTemplateManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {

        }

        public ProjectTemplateManager(Contracts.Caching.ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {            
        }

        public InstalledProjectTemplate Create(InstalledProjectTemplate entity)
        {
            // The hook's return value replaces the caller's entity, so handlers can change what is
            // persisted.
            entity = GeminiEventDispatcher.Instance.BeforeCreated(UserContext.User.Entity, entity);
           
            entity = GeminiContext.ProjectTemplates.Create(entity);

            // Receives the entity as returned by the store, not the one passed in.
            GeminiEventDispatcher.Instance.AfterCreated(UserContext.User.Entity, entity);

            return entity;
        }

        public InstalledProjectTemplate Update(InstalledProjectTemplate entity)
        {
            // The stored version is read before the change, so both hooks get the old values next
            // to the new ones.
            var original = GeminiContext.ProjectTemplates.Get(entity.Id);

            entity = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, entity, original);

            entity = GeminiContext.ProjectTemplates.Update(entity);

            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, entity, original);

            return entity;
        }

        public void Delete(int id)
        {
            // Loaded before deletion so the after hook still has the entity to report.
            var entity = GeminiContext.ProjectTemplates.Get(id);

            GeminiEventDispatcher.Instance.BeforeDeleted(UserContext.User.Entity, entity);

            GeminiContext.ProjectTemplates.Delete(id);
            
            GeminiEventDispatcher.Instance.AfterDeleted(UserContext.User.Entity, entity);
        }

        public InstalledProjectTemplate Get(int id)
        {
            // Reads come from the cache, not from GeminiContext.
            return Cache.ProjectTemplates.Get(id);
        }

        public List<InstalledProjectTemplate> GetAll()
        {
            return Cache.ProjectTemplates.GetAll();
        }
    }
}
