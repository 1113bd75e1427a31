/*
 * Caches Version entities loaded through IVersions with the base read-through logic; the "VER_"
 * prefix puts the full list under "VER_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class VersionCache : BaseCache<Solvalix.Gemini.Commons.Entity.Version, IVersions>, IVersionCache
    {
        public VersionCache(ICacheManager cacheManager, IVersions business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "VER_"; }
        }
    }
}
