/*
 * Specializes the generic base cache for issue filters and passes the cache manager and business
 * service unchanged to the base constructor.
 */
namespace Solvalix.Gemini.Caching
{
    using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Caching;

    public class IssuesFilterCache : BaseCache<IssuesFilter, IIssuesFilters>, IIssuesFilterCache
    {
        public IssuesFilterCache(ICacheManager cacheManager, IIssuesFilters business)
            : base(cacheManager, business)
        {
        }

        /// <summary>
        /// This override is the only behavior the class adds; the base cache reads "IF_" through
        /// CacheKey.
        /// </summary>
        public override string CacheKey { get { return "IF_"; } }
    }
}
