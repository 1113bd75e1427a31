/*
 * Cache of versions, on the shared base cache contract, and disposable.
 */
using System;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IVersionCache : IBaseCache<Solvalix.Gemini.Commons.Entity.Version>, IDisposable
    {
    }
}
