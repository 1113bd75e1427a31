using System.Runtime.Caching;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Foundation.Caching
{
    /// <summary>
    /// The in-process cache of the web application: values live in this process's memory cache, by
    /// reference, until they are removed or replaced. The site registers one instance for the
    /// container's lifetime.
    /// </summary>
    public class WebCacheManager : ICacheManager
    {
        private static MemoryCache Store
        {
            get { return MemoryCache.Default; }
        }

        /// <summary>
        /// The value stored under the key, or default(T) when there is none (or it is of another type)
        /// </summary>
        public T Get<T>(string key)
        {
            object value = Store.Get(key);

            return value is T ? (T)value : default(T);
        }

        public bool Set<T>(string key, T value)
        {
            // The cache holds no nulls: storing null leaves the key empty.
            if (value == null)
            {
                Store.Remove(key);
                return true;
            }

            Store.Set(key, value, ObjectCache.InfiniteAbsoluteExpiration);

            return true;
        }

        public bool Remove(string key)
        {
            return Store.Remove(key) != null;
        }

        /// <summary>
        /// Every cache disposes its manager when it is done, but the values belong to the application
        /// and stay for the next request, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
