/*
 * Cache of components, on the shared base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IComponentCache : IBaseCache<Component>, IDisposable
    {
    }
}
