/*
 * Caches SLAData entities loaded through ISLAs with the base read-through logic; the "SLA_" prefix
 * puts the full list under "SLA_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class SLACache : BaseCache<SLAData, ISLAs>, ISLACache
    {
        public SLACache(ICacheManager cacheManager, ISLAs business)
            : base(cacheManager, business)
        {

        }

        public override string CacheKey
        {
            get { return "SLA_"; }
        }
    }
}
