/*
 * Caches NavigationCard entities under "NAVIGATIONCARD_" and wraps the base read and the base
 * reload in a retry loop, so a failure from the cache manager or the business layer is retried
 * before it reaches the caller.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class NavigationCardCache : BaseCache<NavigationCard, INavigationCards>, INavigationCardCache
    {
        public NavigationCardCache(ICacheManager cacheManager, INavigationCards business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "NAVIGATIONCARD_"; }
        }

        public override List<NavigationCard> GetAll()
        {
            // Up to ten attempts with 200 ms pauses, at most nine pauses or about 1.8 s of
            // waiting; the tenth failure is rethrown with its original stack trace.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    return base.GetAll();
                }
                catch (Exception)
                {
                    if (i == 9)
                        throw;

                    System.Threading.Thread.Sleep(200);
                }
            }
            return base.GetAll();
        }

        public override void Invalidate()
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    base.Invalidate();
                    // Leaves the loop after the first reload that succeeds.
                    break;
                }
                catch (Exception)
                {
                    if (i == 9)
                        throw;

                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        public override void Invalidate(NavigationCard entity)
        {
            // The entity is ignored; a change to one card reloads the full list through the
            // retrying Invalidate above.
            Invalidate();
        }
    }
}
