/*
 * Caches User entities loaded through IUsers with the base read-through logic; the "USER_" prefix
 * puts the full list under "USER_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class UserCache : BaseCache<User, IUsers>, IUserCache
    {
        public UserCache(ICacheManager cacheManager, IUsers business)
            : base(cacheManager, business)
        {

        }

        public override string CacheKey
        {
            get { return "USER_"; }
        }
    }
}
