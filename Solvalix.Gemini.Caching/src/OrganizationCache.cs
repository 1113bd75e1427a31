/*
 * Caches Organization entities loaded through IOrganizations with the base read-through logic and
 * the key prefix "ORGANIZATION_", so the full list lives under "ORGANIZATION_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;


namespace Solvalix.Gemini.Caching
{
    public class OrganizationCache : BaseCache<Organization, IOrganizations>, IOrganizationCache
    {
        public OrganizationCache(ICacheManager cacheManager, IOrganizations business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "ORGANIZATION_"; }
        }
    }
}
