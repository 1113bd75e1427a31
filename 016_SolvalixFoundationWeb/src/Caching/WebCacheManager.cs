using Solvalix.Foundation.Contracts;
using System.Web;
using System.Web.Caching;

namespace Solvalix.Foundation.Caching
{
    /// <summary>
    /// The in-process cache of the web application (HttpRuntime.Cache, which also works outside a
    /// request). Values stay until they are removed; the cache does not drop them on its own.
    /// </summary>
    public class WebCacheManager : ICacheManager
    {
        private static Cache Store
        {
            get { return HttpRuntime.Cache; }
        }

        public T Get<T>(string key)
        {
            var value = Store.Get(key);

            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// A null value removes the key, since the cache keeps no nulls.
        /// </summary>
        public bool Set<T>(string key, T value)
        {
            if (value == null)
            {
                return Remove(key);
            }

            Store.Insert(key, value, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

            return true;
        }

        public bool Remove(string key)
        {
            Store.Remove(key);

            return true;
        }

        /// <summary>
        /// The store belongs to the application, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
