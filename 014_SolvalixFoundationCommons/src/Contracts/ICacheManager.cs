using System;

namespace Solvalix.Foundation.Contracts
{
    /// <summary>
    /// A store of cached values by key
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        T Get<T>(string key);

        void Set<T>(string key, T value);

        void Remove(string key);
    }
}
