/*
 * Cache of item type screens, on the shared base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IScreenCache : IBaseCache<Screen>, IDisposable
    {
    }
}
