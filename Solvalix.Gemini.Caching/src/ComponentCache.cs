/*
 * Caches Component entities loaded through IComponents with the base read-through logic and the
 * key prefix "COMP_", so the full list is stored under "COMP_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class ComponentCache : BaseCache<Component, IComponents>, IComponentCache
    {
        public ComponentCache(ICacheManager cacheManager, IComponents business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "COMP_"; }
        }
    }
}
