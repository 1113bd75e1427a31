/*
 * Caches ProjectDefaultValues entities loaded through IProjectDefaultValues with the base
 * read-through logic; the key prefix "PROJECTDEFVAL_" puts the full list under
 * "PROJECTDEFVAL_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class ProjectDefaultValueCache : BaseCache<ProjectDefaultValues, IProjectDefaultValues>, IProjectDefaultValueCache
    {
        public ProjectDefaultValueCache(ICacheManager cacheManager, IProjectDefaultValues business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "PROJECTDEFVAL_"; }
        }
    }
}
