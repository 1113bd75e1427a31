/*
 * Handles Active Directory group records through the shared base manager, returning each entity as
 * is because the entity and DTO types are the same.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ActiveDirectoryGroupManager : BaseManager<ActiveDirectoryGroup, ActiveDirectoryGroup, IActiveDirectoryGroups, IADGroupCache>
    {
        /// <summary>
        /// Borrows the cache, user context and data context of an existing manager, so both
        /// managers work on the same state.
        /// </summary>
        public ActiveDirectoryGroupManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public ActiveDirectoryGroupManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext, geminiContext.ActiveDirectory) { }

        protected override ActiveDirectoryGroup ConvertInternal(ActiveDirectoryGroup entity)
        {
            // Identity conversion: the caller gets back the same object that was passed in.
            return entity;
        }
    }
}
