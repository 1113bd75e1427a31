/*
 * Tests the project label cache over the web cache store, using a source that counts its reads.
 * Values set through one cache instance are read by a new instance over a new store object without
 * touching the source. After RemoveAll, the values that were only set are gone, and reads fall
 * back to the source's GetAll.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Solvalix.Foundation.Caching;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Xunit;

namespace Gemini.Tests.Caching
{
    /// <summary>
    /// An entity cache of the site (ProjectLabelCache, on BaseCache like the other entity caches) over
    /// the store the site registers (WebCacheManager).
    /// </summary>
    public class CacheTests
    {
        /// <summary>
        /// The source the cache falls back to on a miss. Only GetAll is implemented, and it counts
        /// its calls in Reads. Every other member throws, so the test fails if the cache reaches
        /// for one of them.
        /// </summary>
        private class Source : IProjectLabels
        {
            public int Reads;

            public List<ProjectLabel> GetAll()
            {
                Reads++;
                return new List<ProjectLabel> { new ProjectLabel { Id = 2, Name = "from-source" } };
            }

            public List<ProjectLabel> GetLatest(int max) => throw new NotSupportedException();
            public List<ProjectLabel> FindWhere(Expression<Func<ProjectLabel, bool>> filter, Expression<Func<ProjectLabel, object>> order, SortDirection sortDirection) => throw new NotSupportedException();
            public List<ProjectLabel> FindWhere(Expression<Func<ProjectLabel, bool>> filter) => throw new NotSupportedException();
            public ProjectLabel Get(int id) => throw new NotSupportedException();
            public ProjectLabel Create(ProjectLabel entity) => throw new NotSupportedException();
            public void Delete(ProjectLabel entity) => throw new NotSupportedException();
            public void Delete(int id) => throw new NotSupportedException();
            public ProjectLabel Update(ProjectLabel entity) => throw new NotSupportedException();
        }

        [Fact]
        public void PutValueIsReadBack_EvictedValueIsGone()
        {
            var source = new Source();
            var cache = new ProjectLabelCache(new WebCacheManager(), source);

            cache.Set(new List<ProjectLabel> { new ProjectLabel { Id = 1, Name = "put" } });

            // Each request builds its caches anew and disposes them; the values stay for the next one.
            cache.Dispose();
            cache = new ProjectLabelCache(new WebCacheManager(), source);
            Assert.Equal("put", cache.Get(1).Name);
            // Zero reads shows the value came from the store, not from the source.
            Assert.Equal(0, source.Reads);

            Assert.True(cache.RemoveAll());
            // Id 1 was only ever set and is absent from the source's list, so it is gone for good.
            // The two reads that follow call the source once between them, which leaves Reads at
            // 1.
            Assert.Null(cache.Get(1));
            Assert.Equal("from-source", cache.Get(2).Name);
            Assert.Equal(1, source.Reads);
        }
    }
}
