/*
 * Cache of languages, on the shared base cache contract, and disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface ILanguageCache : IBaseCache<Language>, IDisposable
    {
    }
}
