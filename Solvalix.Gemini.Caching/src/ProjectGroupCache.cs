/*
 * Caches ProjectGroup entities loaded through IProjectGroups with the base read-through logic; the
 * "PGROUP_" prefix puts the full list under "PGROUP_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class ProjectGroupCache : BaseCache<ProjectGroup, IProjectGroups>, IProjectGroupCache
    {
        public ProjectGroupCache(ICacheManager cacheManager, IProjectGroups business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "PGROUP_"; }
        }  
    }
}
