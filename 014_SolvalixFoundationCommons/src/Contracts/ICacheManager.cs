using System;

namespace Solvalix.Foundation.Contracts
{
    /// <summary>
    /// A store of cached values by key
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        T Get<T>(string key);

        /// <summary>
        /// Stores the value under the key, replacing what was there; true once it is stored
        /// </summary>
        bool Set<T>(string key, T value);

        /// <summary>
        /// Drops the key; true if a value was stored under it
        /// </summary>
        bool Remove(string key);
    }
}
