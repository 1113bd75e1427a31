/*
 * Caches SharedView entities loaded through ISharedViews with the base read-through logic; the
 * "SHAREDVIEW_" prefix puts the full list under "SHAREDVIEW_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class SharedViewCache : BaseCache<SharedView, ISharedViews>, ISharedViewCache
    {
        public SharedViewCache(ICacheManager cacheManager, ISharedViews business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "SHAREDVIEW_"; }
        }
    }
}
