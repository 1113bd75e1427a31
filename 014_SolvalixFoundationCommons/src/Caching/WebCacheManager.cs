using System.Web;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Foundation.Caching
{
    /// <summary>
    /// The in-process cache of the web application: values live in the ASP.NET application cache
    /// (HttpRuntime.Cache) of this process, by reference, until they are removed or replaced. The
    /// site registers one instance for the container's lifetime.
    /// </summary>
    public class WebCacheManager : ICacheManager
    {
        /// <summary>
        /// The value stored under the key, or default(T) when there is none (or it is of another type)
        /// </summary>
        public T Get<T>(string key)
        {
            object value = HttpRuntime.Cache.Get(key);

            return value is T ? (T)value : default(T);
        }

        public bool Set<T>(string key, T value)
        {
            // The application cache holds no nulls: storing null leaves the key empty.
            if (value == null)
            {
                HttpRuntime.Cache.Remove(key);
                return true;
            }

            HttpRuntime.Cache.Insert(key, value);

            return true;
        }

        public bool Remove(string key)
        {
            return HttpRuntime.Cache.Remove(key) != null;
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
