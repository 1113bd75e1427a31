/*
 * Caches a list of strings from IExpletives under the single key "EX_All", loads it from the
 * business object on a miss and writes it back. It does not derive from BaseCache, so it keeps no
 * per-instance copy and no refresh time, and every read goes to the cache manager.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System.Collections.Generic;


namespace Solvalix.Gemini.Caching
{
    public class ExpletivesCache : IExpletivesCache
    {
        private ICacheManager _cacheManager;
        private IExpletives _business;

        private static readonly string _expletiveCacheKey = "EX_";

        public ExpletivesCache(ICacheManager cacheManager, IExpletives business)
        {
            _cacheManager = cacheManager;
            _business = business;
        }

        public List<string> ExpletivesGet()
        {
            var expletives = _cacheManager.Get<List<string>>(_expletiveCacheKey + "All");

            // Only null counts as a miss; an empty list from the manager is returned as it is,
            // without a reload.
            if (expletives == null)
            {
                expletives = _business.Get();
                ExpletivesAdd(expletives);
            }

            // Returns a copy, so callers can change the list without changing the cached one.
            return new List<string>(expletives);
        }

        public bool ExpletivesAdd(List<string> expletives)
        {
            return _cacheManager.Set<List<string>>(_expletiveCacheKey + "All", expletives);
        }

        public bool ExpletivesRemoveAll()
        {
            return _cacheManager.Remove(_expletiveCacheKey + "All");
        }

        public void Dispose()
        {
            _cacheManager.Dispose();
        }
    }
}
