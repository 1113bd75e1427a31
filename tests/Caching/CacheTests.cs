using System.Collections.Generic;
using Solvalix.Foundation.Caching;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Contracts.Business;
using Xunit;

namespace Gemini.Tests.Caching
{
    /// <summary>
    /// A cache of the site (ExpletivesCache) over the store the site registers (WebCacheManager).
    /// </summary>
    public class CacheTests
    {
        private class Source : IExpletives
        {
            public int Reads;

            public List<string> Get()
            {
                Reads++;
                return new List<string> { "from-source" };
            }
        }

        [Fact]
        public void PutValueIsReadBack_EvictedValueIsGone()
        {
            var source = new Source();
            var cache = new ExpletivesCache(new WebCacheManager(), source);

            cache.ExpletivesAdd(new List<string> { "put" });
            Assert.Equal(new[] { "put" }, cache.ExpletivesGet());

            // Each request builds its caches anew and disposes them; the values stay for the next one.
            cache.Dispose();
            cache = new ExpletivesCache(new WebCacheManager(), source);
            Assert.Equal(new[] { "put" }, cache.ExpletivesGet());
            Assert.Equal(0, source.Reads);

            Assert.True(cache.ExpletivesRemoveAll());
            Assert.Equal(new[] { "from-source" }, cache.ExpletivesGet());
            Assert.Equal(1, source.Reads);
        }
    }
}
