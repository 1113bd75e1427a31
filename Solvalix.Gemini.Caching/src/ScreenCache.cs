/*
 * Specializes the generic base cache for screens and forwards both constructor arguments
 * unchanged, so its own key is all it adds.
 */
namespace Solvalix.Gemini.Caching
{
    using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Commons.Meta;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Caching;

    public class ScreenCache : BaseCache<Screen, IScreens>, IScreenCache
    {
        public ScreenCache(ICacheManager cacheManager, IScreens business)
            : base(cacheManager, business)
        {
        }

        /// <summary>
        /// "SCREEN_" differs from the issue filter cache's "IF_", so the two caches report distinct
        /// keys.
        /// </summary>
        public override string CacheKey { get { return "SCREEN_"; } }
    }
}
