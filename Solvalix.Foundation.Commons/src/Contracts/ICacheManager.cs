using System;

namespace Solvalix.Foundation.Contracts
{
    /// <summary>
    /// A store of cached values by key
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        /// <summary>
        /// The value kept under key, or default(T) when there is none.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Keeps value under key, replacing what was there; true when it was stored.
        /// </summary>
        bool Set<T>(string key, T value);

        /// <summary>
        /// Drops the value under key; true when the call succeeded (a missing key is no failure).
        /// </summary>
        bool Remove(string key);
    }
}
